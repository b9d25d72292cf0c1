using System.Collections.Generic;

namespace Acquire.Direct.Data
{
    /// <summary>
    /// Represents collection of geophysics intervals.
    /// </summary>
    public interface IGeophysicsIntervalArray
    {
        #region Public Properties

        /// <summary>
        /// Gets the collection of geophysics intervals.
        /// </summary>
        IEnumerable<IGeophysicInterval> Intervals { get; }

        #endregion Public Properties
    }
}
