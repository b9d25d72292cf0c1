/*
 * Pairs a grid name with the names of the coordinate sets selected for that grid.
 */
using System.Collections.Generic;

namespace Acquire.Direct.Settings
{
    public interface IGridCoordinateSets
    {
        #region Public Properties

        string GridName { get; set; }

        IEnumerable<string> CoordinateSets { get; }

        #endregion Public Properties

    }
}
