/*
 * Spatial selection options: a destination grid with an auto-rank flag, the selected coordinate
 * sets per grid, a coordinate range, and limits from a geometry file or polygon with its type, its
 * grid and a list of geometry operations.
 */
using Acquire.Direct.Data;
using Acquire.Direct.Definitions;
using System.Collections.Generic;

namespace Acquire.Direct.Settings
{
    public interface ISpatialSettings
    {

        #region Public Properties

        IGridDefinitionExt DestinationGrid { get; set; }

        bool UseGridAutoRank { get; set; }

        bool LimitByGeometry { get; set; }

        bool IncludeGeometrySelection { get; set; }

        IEnumerable<IGridCoordinateSets> SelectedCoordinateSets { get; }

        ICoordinateRange CoordinateRange { get; set; }

        string GeometryFile { get; set; }

        GeometryType FileGeometryType { get; set; }

        string GeometryGridName { get; set; }

        IEnumerable<IGeometryOperation> GeometrySelection { get; }

        IEnumerable<ICoordinate> PolygonData { get; set; }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// GeometrySelection has only a getter, so operations are added through this method;
        /// deleteFirst is optional and defaults to false.
        /// </summary>
        void AddGeometrySelection(IGeometryOperation operation, bool deleteFirst = false);

        #endregion Public Methods
    }
}
