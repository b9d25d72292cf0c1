/*
 * Extends selection options with a sequence of assay settings and a flag for using cached data.
 */
using System.Collections.Generic;

namespace Acquire.Direct.Settings
{
    public interface ISelectionOptionsEx : ISelectionOptions
    {
        #region Public Properties

        IEnumerable<IAssaySettings> AssaySettings { get; }

        bool UseCachedData { get; set; }

        #endregion Public Properties

    }
}
