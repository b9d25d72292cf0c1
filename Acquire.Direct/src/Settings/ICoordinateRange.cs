/*
 * Settable coordinate limits tied to a grid: an include box and an exclude box, each given by
 * minimum and maximum coordinates and switched by its own flag.
 */
using Acquire.Direct.Data;

namespace Acquire.Direct.Settings
{
    public interface ICoordinateRange
        {
            #region Public Properties

            IGridDefinition Grid { get; set; }

            bool UseIncludeCoordinates { get; set; }

            ICoordinate MinimumInclude { get; set; }

            ICoordinate MaximumInclude { get; set; }

            bool UseExcludeCoordinates { get; set; }

            ICoordinate MinimumExclude { get; set; }

            ICoordinate MaximumExclude { get; set; }

            #endregion Public Properties
        }
}
