/*
 * Carries a selection's include and exclude boxes and its coordinate transform between the native
 * AcqParamStruct3 and read-only properties. SetData replaces the four corner objects and copies
 * the flags and the transform values. GetData has each corner write itself into the structure's
 * matching field and copies the rest back. LogData prints the three groups. The setters are
 * private, so inside this class only SetData changes these values.
 */
using System.IO;
using Acquire.Direct.AcqDirectDefinitions;
using Acquire.Direct.Data;

namespace Acquire.Direct.Settings
{
    /// <summary>
    /// Include and exclude boxes and the coordinate transform of a selection, as the engine holds
    /// them.
    /// </summary>
    internal class CoordinateSettings : ICoordinateSettings
    {
        /// <summary>
        /// Corners start as new coordinates, so GetData and LogData work before any SetData call.
        /// </summary>
        private Coordinate minimumInclude = new Coordinate();
        private Coordinate maximumInclude = new Coordinate();
        private Coordinate minimumExclude = new Coordinate();
        private Coordinate maximumExclude = new Coordinate();

        public bool UseIncludeCoordinates { get; private set; }
        /// <summary>
        /// Returns the stored object itself. With no setter, only SetData replaces it.
        /// </summary>
        public ICoordinate MinimumInclude { get { return minimumInclude; } }
        public ICoordinate MaximumInclude { get { return maximumInclude; } }
        public bool UseExcludeCoordinates { get; private set; }
        public ICoordinate MinimumExclude { get { return minimumExclude; } }
        public ICoordinate MaximumExclude { get { return maximumExclude; } }
        public bool UseTransformCoordinates { get; private set; }
        public double OldEast { get; private set; }
        public double OldNorth { get; private set; }
        public double NewEast { get; private set; }
        public double NewNorth { get; private set; }
        public double Angle { get; private set; }

        internal void SetData(AcqParamStruct3 acqData)
        {
            UseIncludeCoordinates = acqData.UseIncludeCoordinates != 0;
            // New Coordinate objects are built rather than updated in place, so a corner read
            // earlier from a getter keeps its old values.
            minimumInclude = new Coordinate(acqData.MinimumInclude);
            maximumInclude = new Coordinate(acqData.MaximumInclude);
            UseExcludeCoordinates = acqData.UseExcludeCoordinates != 0;
            minimumExclude = new Coordinate(acqData.MinimumExclude);
            maximumExclude = new Coordinate(acqData.MaximumExclude);
            UseTransformCoordinates = acqData.UseTransformCoordinates != 0;
            OldEast = acqData.OldEast;
            OldNorth = acqData.OldNorth;
            NewEast = acqData.NewEast;
            NewNorth = acqData.NewNorth;
            Angle = acqData.Angle;
        }

        internal void GetData(AcqParamStruct3 acqData)
        {
            acqData.UseIncludeCoordinates = UseIncludeCoordinates ? 1 : 0;
            // Each corner writes itself into the native field rather than being assigned to it.
            minimumInclude.GetData(acqData.MinimumInclude);
            maximumInclude.GetData(acqData.MaximumInclude);
            acqData.UseExcludeCoordinates = UseExcludeCoordinates ? 1 : 0;
            minimumExclude.GetData(acqData.MinimumExclude);
            maximumExclude.GetData(acqData.MaximumExclude);
            // The flag is written as 1 or 0, while the five transform numbers are copied whatever
            // the flag's value.
            acqData.UseTransformCoordinates = UseTransformCoordinates ? 1 : 0;
            acqData.OldEast = OldEast;
            acqData.OldNorth = OldNorth;
            acqData.NewEast = NewEast;
            acqData.NewNorth = NewNorth;
            acqData.Angle = Angle;
        }

        internal void LogData(StreamWriter writer)
        {
            writer.WriteLine("\nCoordinate settings");
            // The flag comes first, so a box that is not in use is still printed with its corners,
            // through their ToString.
            writer.WriteLine("Include: " + UseIncludeCoordinates + " " + MinimumInclude + " to " + MaximumInclude);
            writer.WriteLine("Exclude: " + UseExcludeCoordinates + " " + MinimumExclude + " to " + MaximumExclude);
            // For example, this prints "Transform: True 100, 200 to 0, 0 angle 90".
            writer.WriteLine("Transform: " + UseTransformCoordinates + " " + OldEast + ", " + OldNorth + " to " + NewEast + ", " + NewNorth + " angle " + Angle);
        }
    }
}
