/*
 * Assay page settings that add a name, coordinate and sample ID fields, flags that control which
 * assay items are loaded, and the items used in the selection.
 */
using Acquire.Direct.Definitions;
using System.Collections.Generic;

namespace Acquire.Direct.Settings
{
    public interface IAssaySettings : IIntervalSettings
    {
        #region Public Properties

        string Name { get; set; }
        ICollection<IField> CoordinateFields { get; }
        IField SampleIdField { get; }
        bool IsLoadingAllUsedAssayItems { get; set; }
        bool IsLoadingSelectedFieldsWithData { get; set; }
        ICollection<IField> AllItemsUsedinSelection { get; }

        #endregion Public Properties

    }
}
