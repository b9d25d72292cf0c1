/*
 * Tests LocationRef, which takes its position from the environment variable named by
 * LocationAccess.PositionVariable. That variable is a comma-separated list whose fields, as the
 * asserts show, are latitude, longitude, elevation, accuracy, HDOP, PDOP and spatial reference id.
 * Each test sets and clears the variable between calls to GetCurrentLocation, then checks the fix
 * written through the pointers, the cached fix when none is taken, and what GetSatelliteData
 * reports.
 */
using System;
using Acquire.Tools.WPF;
using Xunit;

namespace Acquire.Tests.Location
{
    public class LocationRefTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with no position set;
        /// the variable is process-wide.
        /// </summary>
        public LocationRefTests()
        {
            Environment.SetEnvironmentVariable(LocationAccess.PositionVariable, null);
        }

        /// <summary>
        /// Clearing it again keeps a position from one test out of the next.
        /// </summary>
        public void Dispose()
        {
            Environment.SetEnvironmentVariable(LocationAccess.PositionVariable, null);
        }

        /// <summary>
        /// A fix is handed back and cached with its satellite data; without a position the call fails but still
        /// hands back the cached fix, and the satellite data stays that of the cached fix.
        /// </summary>
        [Fact]
        public unsafe void CurrentLocationReturnsTheNewFixAndKeepsItWhenNoneIsAvailable()
        {
            using (var location = new LocationRef())
            {
                double lat = -1, lon = -1, elev = -1, accuracy = -1, hdop, pdop;
                uint spatialReferenceId;

                // With no position and nothing cached, the call fails but still writes zeros over
                // the -1 starting values.
                Assert.False(location.GetCurrentLocation(&lat, &lon, &elev, &accuracy));
                Assert.Equal(new[] { 0.0, 0.0, 0.0, 0.0 }, new[] { lat, lon, elev, accuracy });

                Environment.SetEnvironmentVariable(LocationAccess.PositionVariable, "-31.95,115.86,12.5,4,0.9,1.6,4326");
                Assert.True(location.GetCurrentLocation(&lat, &lon, &elev, &accuracy));
                Assert.Equal(new[] { -31.95, 115.86, 12.5, 4.0 }, new[] { lat, lon, elev, accuracy });

                Environment.SetEnvironmentVariable(LocationAccess.PositionVariable, null);
                // The -1 reset shows that the values checked next are written back from the cache,
                // not left over from before.
                lat = lon = elev = accuracy = -1;
                Assert.False(location.GetCurrentLocation(&lat, &lon, &elev, &accuracy));
                Assert.Equal(new[] { -31.95, 115.86, 12.5, 4.0 }, new[] { lat, lon, elev, accuracy });

                location.GetSatelliteData(&hdop, &pdop, &spatialReferenceId);
                Assert.Equal(new[] { 0.9, 1.6 }, new[] { hdop, pdop });
                Assert.Equal(4326u, spatialReferenceId);
            }
        }

        /// <summary>
        /// While stopped, an available position is not taken: the cached fix comes back and the call fails, until
        /// the reader is started again.
        /// </summary>
        [Fact]
        public unsafe void StoppedReaderReturnsTheCachedFixUntilStarted()
        {
            using (var location = new LocationRef())
            {
                double lat, lon, elev, accuracy, hdop, pdop;
                uint spatialReferenceId;
                Environment.SetEnvironmentVariable(LocationAccess.PositionVariable, "10,20,30,5,1.1,2.2,28350");
                Assert.True(location.GetCurrentLocation(&lat, &lon, &elev, &accuracy));

                // After Stop the second position is ignored, so the first fix and its 28350
                // reference id stay.
                location.Stop();
                Environment.SetEnvironmentVariable(LocationAccess.PositionVariable, "11,21,31,6,1.2,2.3,4326");
                Assert.False(location.GetCurrentLocation(&lat, &lon, &elev, &accuracy));
                Assert.Equal(new[] { 10.0, 20.0, 30.0, 5.0 }, new[] { lat, lon, elev, accuracy });
                location.GetSatelliteData(&hdop, &pdop, &spatialReferenceId);
                Assert.Equal(28350u, spatialReferenceId);

                // Start makes the reader take the variable again, so 11,21,31,6 comes through.
                location.Start();
                Assert.True(location.GetCurrentLocation(&lat, &lon, &elev, &accuracy));
                Assert.Equal(new[] { 11.0, 21.0, 31.0, 6.0 }, new[] { lat, lon, elev, accuracy });
            }
        }
    }
}
