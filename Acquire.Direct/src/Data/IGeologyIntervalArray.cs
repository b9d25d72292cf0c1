using System.Collections.Generic;

namespace Acquire.Direct.Data
{
    /// <summary>
    /// Represents collection of geology intervals.
    /// </summary>
    public interface IGeologyIntervalArray
    {
        #region Public Properties

        /// <summary>
        /// Gets the collection of geology intervals.
        /// </summary>
        IEnumerable<IGeologyInterval> Intervals { get; }

        #endregion Public Properties
    }
}
