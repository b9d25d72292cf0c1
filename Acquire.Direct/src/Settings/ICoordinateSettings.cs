/*
 * Read-only coordinate options: include and exclude boxes with their flags, as in ICoordinateRange
 * but without a grid, plus old and new east and north values and an angle, enabled by
 * UseTransformCoordinates.
 */
using Acquire.Direct.Data;
using Acquire.Direct.Definitions;

namespace Acquire.Direct.Settings
{
    public interface ICoordinateSettings
    {
        #region Public Properties

        bool UseIncludeCoordinates { get; }

        ICoordinate MinimumInclude { get; }

        ICoordinate MaximumInclude { get; }

        bool UseExcludeCoordinates { get; }

        ICoordinate MinimumExclude { get; }

        ICoordinate MaximumExclude { get; }

        bool UseTransformCoordinates { get; }

        double OldEast { get; }

        double OldNorth { get; }

        double NewEast { get; }

        double NewNorth { get; }

        double Angle { get; }

        #endregion Public Properties
    }
}
