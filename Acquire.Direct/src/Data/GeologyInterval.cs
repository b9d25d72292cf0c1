/*
 * Reads one native AcqGeoInterval. The shared depths, coordinates and details go through the base
 * class's SetInterval, and priority, depth, step and run are converted to nullable numbers.
 * LogData prints those four values before the base interval lines.
 */
using System.IO;
using Acquire.Direct.AcqDirectDefinitions;
using Acquire.Direct.Marshaling;

namespace Acquire.Direct.Data
{
    /// <summary>
    /// A geology interval, or a geophysics reading with its depth, step and run.
    /// </summary>
    internal class GeologyInterval : IntervalData, IGeophysicInterval, IBase
    {
        public double? Priority { get; private set; }

        public double? Depth { get; private set; }

        public double? Step { get; private set; }

        public double? Run { get; private set; }

        public void SetData(IAcqBase data)
        {
            AcqGeoInterval acqData = (AcqGeoInterval)data;
            // The shared interval part is filled through the base class before the
            // geology-specific values.
            SetInterval(acqData.Interval);
            Priority = acqData.Priority.NumericValue();
            Depth = acqData.Depth.NumericValue();
            Step = acqData.Step.NumericValue();
            Run = acqData.Run.NumericValue();
        }

        internal override void LogData(StreamWriter writer)
        {
            writer.WriteLine("\nInterval Priority: " + Priority + " Depth: " + Depth + " Step: " + Step + " Run: " + Run);
            // The base lines come after this header, so each interval's output starts with its
            // priority line.
            base.LogData(writer);
        }
    }
}
