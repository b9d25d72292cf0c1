using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Acquire.Library;
using Acquire.Library.Logging;
using Xunit;

namespace Acquire.Tests.Logging
{
    public class LogTests
    {
        /// <summary>
        /// A service's log, configured by the built-in default, writes errors to its rolling file and leaves out tracing,
        /// which that configuration's listener filter stops.
        /// </summary>
        [Fact]
        public void ErrorIsWrittenToTheLogFileAndTraceBelowTheConfiguredLevelIsLeftOut()
        {
            // Log is static, so another test may have initialised it first; the files are then found where it writes.
            var dataFolder = SystemInformation.DataFolder;
            SystemInformation.DataFolder = Path.Combine(Path.GetTempPath(), "Acquire.Tests", Guid.NewGuid().ToString("N"));
            try
            {
                Log.Initialise("Logging Tests", true);
            }
            finally
            {
                SystemInformation.DataFolder = dataFolder;
            }

            var marker = Guid.NewGuid().ToString("N");
            Log.General.Error(this.CreateLogEntry("Test", "Error {0}", null, marker));
            Log.General.Trace("Trace {0}", marker);

            // Entries from other tests may roll the file, so its archives are read as well.
            var lines = Log.LogFileDirectories
                .SelectMany(x => Directory.GetFiles(x, "General_Diagnostics*.log"))
                .SelectMany(File.ReadAllLines)
                .Where(x => x.Contains(marker))
                .ToList();
            Assert.Single(lines);
            Assert.EndsWith("Error [General] Error " + marker, lines[0]);
        }

        [Fact]
        public void DebugTraceListenerWritesTraceRecordsToTheDebugOutput()
        {
            var output = new StringWriter();
            var listener = new TextWriterTraceListener(output);
            Trace.Listeners.Add(listener);
            try
            {
                new DebugTraceListener().TraceData(null, "Tests", TraceEventType.Error, 1, "Trace record");
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }

            Assert.Contains("Trace record", output.ToString());
        }
    }
}
