using System.Collections.Generic;

namespace Acquire.Direct.Data
{
    /// <summary>
    /// Represents collection of geophysics pages. 
    /// </summary>
    public interface IGeophysicsArray
    {
        #region Public Properties

        /// <summary>
        /// Gets the collection of intervalas that belongs to one page of geophysics.
        /// </summary>
        IEnumerable<IGeophysicsIntervalArray> Pages { get; }

        #endregion Public Properties
    }
}
