/*
 * Page settings for interval data, adding a collection of interval fields to the inherited page
 * fields.
 */
using Acquire.Direct.Definitions;
using System.Collections.Generic;

namespace Acquire.Direct.Settings
{
    public interface IIntervalSettings : IPageSettings
    {
        #region Public Properties

        ICollection<IField> IntervalFields { get; }

        #endregion Public Properties
    }
}
