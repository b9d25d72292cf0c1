/*
 * Describes a coordinate grid: name and description can be set, while type, units, parameters,
 * datum, ellipsoid and projection details are read-only; minimum and maximum coordinates give its
 * settable extent.
 */
using Acquire.Direct.Data;
using System.Collections.Generic;

namespace Acquire.Direct.Settings
{
    public interface IGridDefinition
    {
        #region Public Properties

        string GridName { get; set; }

        string Description { get; set; }

        string Type { get; }

        string Units { get; }

        IEnumerable<string> Params { get; }

        string Datum { get; }

        string Ellipsoid { get; }

        string ProjectionMethod { get; }

        string ProjectionType { get; }

        ICoordinate Minimum { get; set; }

        ICoordinate Maximum { get; set; }

        #endregion Public Properties

    }
}
