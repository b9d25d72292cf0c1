using System.Collections.Generic;

namespace Acquire.Direct.Data
{
    /// <summary>
    /// Adds the samples from all assay pages, while Samples covers one page.
    /// </summary>
    public interface IAcquireDataEx : IAcquireData
    {
        #region Public Properties

        /// <summary>
        /// Gets the collection of samples from assay pages
        /// </summary>
        IEnumerable<IAssayArray> AssayData { get; }

        #endregion Public Properties
    }
}
