/*
 * Base settings for one data page: form definition name, form category and cache table name, plus
 * collections of selected fields and ID fields.
 */
using Acquire.Direct.Definitions;
using System.Collections.Generic;

namespace Acquire.Direct.Settings
{
    public interface IPageSettings
    {
        #region Public Properties

        string FormDefinitionName { get; set; }

        string FormCategory { get; set; }

        string CacheTableName { get; set; }

        ICollection<IField> Fields { get; }

        ICollection<IField> IDFields { get; }

        #endregion Public Properties
    }
}
