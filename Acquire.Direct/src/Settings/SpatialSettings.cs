/*
 * Holds the spatial part of the acquisition settings and converts it to and from the native
 * AcqSpatialSettings structure. SetData reads that structure: it dereferences its pointers into
 * the grid and range objects and marshals its counted arrays into the selected grid sets and
 * geometry operations. GetData does the reverse, allocating unmanaged copies and writing pointers
 * and counts back. A dataSet flag, raised by SetData and by the DestinationGrid, CoordinateRange
 * and GeometryFile setters, is what WasDataSet reports.
 */
using System.Collections.Generic;
using Acquire.Direct.Data;
using Acquire.Direct.Marshaling;
using Acquire.Direct.AcqDirectDefinitions;
using System.Runtime.InteropServices;

namespace Acquire.Direct.Settings
{
    public class SpatialSettings : ISpatialSettings
    {
        /// <summary>
        /// Stays false until SetData runs or one of those three setters is used; other property
        /// setters, PolygonData and AddGeometrySelection leave it unchanged.
        /// </summary>
        private bool dataSet;
        private GridDefinitionExt destinationGrid = new GridDefinitionExt();
        private GridCoordinateSets[] selectedCoordinateSets = new GridCoordinateSets[0];
        private CoordinateRange coordinateRange = new CoordinateRange();
        private string geometryFileName;
        private GeometryOperation[] geometryOperation = new GeometryOperation[0];
        private List<Coordinate> polygonCoordinates = new List<Coordinate>();

        public SpatialSettings()
        {
            // Both flags start true, while LimitByGeometry starts false.
            UseGridAutoRank = true;
            IncludeGeometrySelection = true;
        }

        public IGridDefinitionExt DestinationGrid
        {
            get { return this.destinationGrid; }
            // The as cast keeps only a GridDefinitionExt; any other implementation of the
            // interface is stored as null.
            set { this.destinationGrid = value as GridDefinitionExt; dataSet = true; }
        }

        public bool UseGridAutoRank { get; set; }
        public bool LimitByGeometry { get; set; }
        public bool IncludeGeometrySelection { get; set; }

        public IEnumerable<IGridCoordinateSets> SelectedCoordinateSets
        {
            get
            {
                return this.selectedCoordinateSets;
            }
        }

        public ICoordinateRange CoordinateRange
        {
            get { return this.coordinateRange; }
            set {  this.coordinateRange = value as CoordinateRange; dataSet = true; }
        }

        /// <summary>
        /// Name of the file containing the geometry
        /// </summary>
        public string GeometryFile {
            get
            {
                return geometryFileName;
            }
            set
            {
                geometryFileName = value; dataSet = true;
            } }

        public GeometryType FileGeometryType { get; set; }
        public string GeometryGridName { get; set; }

        public IEnumerable<IGeometryOperation> GeometrySelection
        {
            get
            {
                return geometryOperation;
            }
        }

        public IEnumerable<ICoordinate> PolygonData
        {
            get
            {
                return this.polygonCoordinates;
            }
            set
            {
                // Replaces the contents rather than the list object and copies each coordinate
                // into a new Coordinate, so the stored points share no objects with the input.
                this.polygonCoordinates.Clear();
                foreach(ICoordinate coord in value)
                {
                    this.polygonCoordinates.Add(new Coordinate(coord));
                }
            }
        }

        /// <summary>
        /// Add operation to the list of operations to be conducted on the geometry
        /// </summary>
        /// <param name="operation">Operation to be added</param>
        /// <param name="deleteFirst">True to delete previous operations</param>
        public void AddGeometrySelection(IGeometryOperation operation, bool deleteFirst = false)
        {
            // Example: with two operations stored, the new array has length 3, the old items fill
            // indexes 0 and 1 and the new one goes to index 2; with deleteFirst the result holds
            // only the new operation. A value that is not a GeometryOperation is stored as null by
            // the cast.
            if (deleteFirst) geometryOperation = new GeometryOperation[0];

            var newList = new GeometryOperation[geometryOperation.Length + 1];
            geometryOperation.CopyTo(newList, 0);
            newList[newList.Length - 1] = operation as GeometryOperation;
            geometryOperation = newList;
        }

        internal Coordinate[] PolygonCoordinates
        {
            get
            {
                // Builds a new array on each call, so changes to it do not reach the stored list.
                return this.polygonCoordinates.ToArray();
            }
        }

        internal bool WasDataSet()
        {
            return dataSet;
        }

        internal void SetData(AcqSpatialSettings settings)
        {
            // When the pointer is zero, the destination grid keeps its current values.
            if(settings.DestinationGrid != System.IntPtr.Zero)
                destinationGrid.SetData((AcqGridDefinition)Marshal.PtrToStructure(settings.DestinationGrid, typeof(AcqGridDefinition)));
            
            // Native flags are integers, and any nonzero value reads as true.
            UseGridAutoRank = settings.AutoRankGrids != 0;
            LimitByGeometry = settings.LimitByGeometry != 0;
            IncludeGeometrySelection = settings.IncludeGeometrySelection != 0;

            // Replaces the selected grid sets with NumGridsSelected items read from the
            // GridsSelected pointer.
            MarshalAcquireData.MarshalPtrToStructureArray<GridCoordinateSets, AcqGridInput>(settings.NumGridsSelected, settings.GridsSelected, out selectedCoordinateSets);
            coordinateRange.SetData((AcqGeographicRange)Marshal.PtrToStructure(settings.GeogrRange, typeof(AcqGeographicRange)));

            // Assigning through the property also sets dataSet. The last line sets it again regardless.
            GeometryFile = settings.GeometryFile;
            FileGeometryType = settings.GeometryType.GetGeometryType();
            GeometryGridName = settings.GeometryGrid;

            MarshalAcquireData.MarshalPtrToStructureArray<GeometryOperation, AcqGeometryFilterOperation>(settings.NumFilterSelections, settings.GeomSelectionFilter, out geometryOperation);
            dataSet = true;
        }

        internal void GetData(AcqSpatialSettings acqSpatial)
        {
            acqSpatial.AutoRankGrids = UseGridAutoRank ? 1 : 0;
            acqSpatial.LimitByGeometry = LimitByGeometry ? 1 : 0;
            acqSpatial.IncludeGeometrySelection = IncludeGeometrySelection ? 1 : 0;

            // Each call allocates fresh unmanaged copies of the grid and range structures and
            // stores their pointers in the native settings.
            acqSpatial.DestinationGrid = MarshalAcquireData.AllocatePointerToStructure(destinationGrid.AcqDirectGrid);
            acqSpatial.GeogrRange = MarshalAcquireData.AllocatePointerToStructure(coordinateRange.AcqRange);
            // The out argument writes the element count straight into the structure's count field,
            // which keeps the array and its count in step; the filter operations below work the
            // same way.
            acqSpatial.GridsSelected = MarshalAcquireData.MarshalArray<GridCoordinateSets, AcqGridInput>(selectedCoordinateSets, out acqSpatial.NumGridsSelected);

            acqSpatial.GeometryFile = GeometryFile;
            acqSpatial.GeometryType = FileGeometryType.GetGeometryType();
            acqSpatial.GeometryGrid = GeometryGridName;
            acqSpatial.GeomSelectionFilter = MarshalAcquireData.MarshalArray<GeometryOperation, AcqGeometryFilterOperation>(geometryOperation, out acqSpatial.NumFilterSelections);
        }
    }
}
