/*
 * Keeps a grid's name, description, type, units, datum, ellipsoid, projection, parameter strings
 * and coordinate bounds, and moves them to and from the AcqGridDefinition interop structure.
 * AcqDirectGrid builds a structure from the properties, and SetData reads one back into them.
 * Type, Units, Datum, Ellipsoid and the projection values have internal setters, so only code in
 * this assembly can set them. LocalDatumTransform takes part in neither conversion.
 */
using Acquire.Direct.Data;
using Acquire.Direct.Marshaling;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Acquire.Direct.Settings
{
    /// <summary>
    /// Describes a grid and its projection, and converts to and from the AcqGridDefinition interop
    /// structure.
    /// </summary>
    public class GridDefinition : IGridDefinition
    {
        #region Properties

        public string GridName { get; set; }
        public string Description { get; set; }
        private string type;
        /// <summary>
        /// Type is written to and read from the interop field named GridType.
        /// </summary>
        public string Type { get { return type; } internal set { type = value; } }
        private string units;
        public string Units { get { return units; } internal set { units = value; } }
        private string datum;
        private string ellipsoid;
        public string Ellipsoid { get { return ellipsoid; } internal set { ellipsoid = value; } }
        /// <summary>
        /// Protected so derived classes can replace the array; it starts empty rather than null, so
        /// Params and AcqDirectGrid have an array to work with before any data is loaded.
        /// </summary>
        protected string[] Parameters = new string[0];
        public IEnumerable<string> Params { get { return Parameters; } }
        public string Datum { get { return datum; } internal set { datum = value; } }
        private string projectionMethod;
        public string ProjectionMethod { get { return projectionMethod; } internal set { projectionMethod = value; } }
        private string projectionType;
        public string ProjectionType { get { return projectionType; } internal set { projectionType = value; } }
        #region ICoordinateLimits

        public ICoordinate Minimum { get; set; }
        public ICoordinate Maximum { get; set; }

        #endregion
        #endregion
        #region Methods

        /// <summary>
        /// A new structure is built on every read. A null Minimum or Maximum leaves those bounds at
        /// the structure's defaults.
        /// </summary>
        internal AcqDirectDefinitions.AcqGridDefinition AcqDirectGrid
        {
            get
            {
                AcqDirectDefinitions.AcqGridDefinition acqGrid = new AcqDirectDefinitions.AcqGridDefinition();

                acqGrid.Datum = Datum;
                acqGrid.Description = Description;
                // The interop field is spelled Elipsoid.
                acqGrid.Elipsoid = Ellipsoid;
                acqGrid.GridName = GridName;
                acqGrid.GridType = Type;
                acqGrid.ProjectionMethod = ProjectionMethod;
                acqGrid.ProjectionType = ProjectionType;
                acqGrid.Units = Units;
                // NumParams is filled through the out argument of CopyToPointer, so the count
                // always belongs to the pointer written on the same line.
                acqGrid.Params = MarshalAcquireData.CopyToPointer(Parameters, out acqGrid.NumParams);
                if(Maximum!=null)
                {
                    // East, North and RL map to X, Y and Z, in that order, for both bounds.
                    acqGrid.XMax = TypesMapping.AcqNumericValue(Maximum.East);
                    acqGrid.YMax = TypesMapping.AcqNumericValue(Maximum.North);
                    acqGrid.ZMax = TypesMapping.AcqNumericValue(Maximum.RL);
                }
                if( Minimum != null)
                {
                    acqGrid.XMin = TypesMapping.AcqNumericValue(Minimum.East);
                    acqGrid.YMin = TypesMapping.AcqNumericValue(Minimum.North);
                    acqGrid.ZMin = TypesMapping.AcqNumericValue(Minimum.RL);
                }

                return acqGrid;
            }
        }
        /// <summary>
        /// Reverses AcqDirectGrid, but a round trip is not exact for bounds: a Maximum that was
        /// null comes back as a Coordinate built from the structure's default XMax, YMax and ZMax.
        /// </summary>
        internal void SetData(AcqDirectDefinitions.AcqGridDefinition acqGrid)
        {
            GridName = acqGrid.GridName;
            Description = acqGrid.Description;
            Type = acqGrid.GridType;
            Units = acqGrid.Units;
            Datum = acqGrid.Datum;
            // The backing field is set here instead of the Ellipsoid property; the result is the
            // same because that setter only stores the value.
            ellipsoid = acqGrid.Elipsoid;
            ProjectionMethod = acqGrid.ProjectionMethod;
            ProjectionType = acqGrid.ProjectionType;
            // Bounds are always replaced with new coordinates, so Minimum and Maximum are never
            // null after this call.
            Minimum = new Coordinate(acqGrid.XMin, acqGrid.YMin, acqGrid.ZMin);
            Maximum = new Coordinate(acqGrid.XMax, acqGrid.YMax, acqGrid.ZMax);
            // NumParams is cast to uint for MarshalStringArray, and the returned array replaces
            // the old Parameters rather than being added to it.
            Parameters = MarshalAcquireData.MarshalStringArray((uint)acqGrid.NumParams, acqGrid.Params);
        }
        #endregion
        /// <summary>
        /// Internal here and exposed publicly as DatumTransform by GridDefinitionExt.
        /// </summary>
        internal string LocalDatumTransform { get; set; }
    }
}
