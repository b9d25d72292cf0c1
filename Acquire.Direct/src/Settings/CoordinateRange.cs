/*
 * Holds a spatial selection's include and exclude boxes with an optional grid, and converts them
 * to and from the native AcqGeographicRange. SetData reads the grid through its pointer when that
 * pointer is non-zero, then copies each corner. AcqRange builds a new native structure on every
 * read. Corners are rebuilt as Coordinate instances in both directions.
 */
using System;
using System.Runtime.InteropServices;
using Acquire.Direct.AcqDirectDefinitions;
using Acquire.Direct.Data;
using Acquire.Direct.Marshaling;

namespace Acquire.Direct.Settings
{
    /// <summary>
    /// Include and exclude boxes of a spatial selection in a given grid.
    /// </summary>
    internal class CoordinateRange : ICoordinateRange
    {
        /// <summary>
        /// Kept as the concrete type because AcqRange needs its AcqDirectGrid.
        /// </summary>
        private GridDefinition grid;

        public CoordinateRange()
        {
            // All four corners start as new coordinates, so AcqRange can be read before SetData
            // runs.
            MinimumInclude = new Coordinate();
            MaximumInclude = new Coordinate();
            MinimumExclude = new Coordinate();
            MaximumExclude = new Coordinate();
        }

        /// <summary>
        /// Only a GridDefinition is kept; any other implementation is stored as null.
        /// </summary>
        public IGridDefinition Grid
        {
            get { return grid; }
            set { grid = value as GridDefinition; }
        }

        public bool UseIncludeCoordinates { get; set; }
        public ICoordinate MinimumInclude { get; set; }
        public ICoordinate MaximumInclude { get; set; }
        public bool UseExcludeCoordinates { get; set; }
        public ICoordinate MinimumExclude { get; set; }
        public ICoordinate MaximumExclude { get; set; }

        internal void SetData(AcqGeographicRange acqData)
        {
            // Reset first, so a zero pointer leaves no grid behind from an earlier call.
            grid = null;
            if (acqData.Grid != IntPtr.Zero)
            {
                grid = new GridDefinition();
                // Marshal.PtrToStructure copies the native grid into a managed AcqGridDefinition,
                // which the new GridDefinition then reads.
                grid.SetData((AcqGridDefinition)Marshal.PtrToStructure(acqData.Grid, typeof(AcqGridDefinition)));
            }
            UseIncludeCoordinates = acqData.UseIncludeCoordinates != 0;
            MinimumInclude = new Coordinate(acqData.MinimumInclude);
            MaximumInclude = new Coordinate(acqData.MaximumInclude);
            UseExcludeCoordinates = acqData.UseExcludeCoordinates != 0;
            MinimumExclude = new Coordinate(acqData.MinimumExclude);
            MaximumExclude = new Coordinate(acqData.MaximumExclude);
        }

        internal AcqGeographicRange AcqRange
        {
            get
            {
                AcqGeographicRange acqRange = new AcqGeographicRange();
                // Without a grid, the Grid field keeps IntPtr.Zero, which is what SetData reads as
                // no grid.
                if (grid != null)
                    acqRange.Grid = MarshalAcquireData.AllocatePointerToStructure(grid.AcqDirectGrid);
                acqRange.UseIncludeCoordinates = UseIncludeCoordinates ? 1 : 0;
                // Each corner is wrapped in a new Coordinate, so an ICoordinate of any class can
                // be written into the native field.
                new Coordinate(MinimumInclude).GetData(acqRange.MinimumInclude);
                new Coordinate(MaximumInclude).GetData(acqRange.MaximumInclude);
                acqRange.UseExcludeCoordinates = UseExcludeCoordinates ? 1 : 0;
                new Coordinate(MinimumExclude).GetData(acqRange.MinimumExclude);
                new Coordinate(MaximumExclude).GetData(acqRange.MaximumExclude);
                return acqRange;
            }
        }
    }
}
