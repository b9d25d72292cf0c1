// Stand-in for the device's positioning service: there is no positioning device here, so each reading takes its
// position from the ACQUIRE_LOCATION environment variable, "latitude,longitude,altitude,accuracy,hdop,pdop,spatialReferenceId"
// (invariant culture), and reports no position while that variable is absent or empty.
using System;
using System.Globalization;

namespace Acquire.Tools.WPF
{
    public class LocationAccess
    {
        /// <summary>
        /// The environment variable that holds the position this stand-in reports.
        /// </summary>
        public const string PositionVariable = "ACQUIRE_LOCATION";

        public bool IsAvailable { get; private set; }
        public double Latitude { get; private set; }
        public double Longitude { get; private set; }
        public double Altitude { get; private set; }
        public double Accuracy { get; private set; }
        public double HDOP { get; private set; }
        public double PDOP { get; private set; }
        public uint SpatialReferenceId { get; private set; }

        /// <summary>
        /// Takes one reading. A reading without a position carries no values, so every value is then zero.
        /// </summary>
        public void Location()
        {
            var position = Environment.GetEnvironmentVariable(PositionVariable);
            var values = string.IsNullOrEmpty(position) ? null : position.Split(',');
            IsAvailable = values != null;
            Latitude = Read(values, 0);
            Longitude = Read(values, 1);
            Altitude = Read(values, 2);
            Accuracy = Read(values, 3);
            HDOP = Read(values, 4);
            PDOP = Read(values, 5);
            SpatialReferenceId = (uint)Read(values, 6);
        }

        private static double Read(string[] values, int index)
        {
            return values == null ? 0.0 : double.Parse(values[index], CultureInfo.InvariantCulture);
        }
    }
}
