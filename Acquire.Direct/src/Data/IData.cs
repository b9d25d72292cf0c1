using System.Collections.Generic;

namespace Acquire.Direct.Data
{
    /// <summary>
    /// Interface to data with collection of details. 
    /// </summary>
    public interface IData
    {
        #region Public Properties

        /// <summary>
        /// Collection of details. 
        /// </summary>
        IEnumerable<IDetail> Details { get; }

        /// <summary>
        /// Key values of the row, separate from Details.
        /// </summary>
        IEnumerable<IDetail> PrimaryKeyValues { get; }

        #endregion Public Properties
    }
}
