/*
 * Reads one sample row from a native AcqSampleData. SetData fills the shared interval through
 * SetInterval and then copies the sample ID, and LogData starts the base lines with that ID.
 */
using System.IO;
using Acquire.Direct.AcqDirectDefinitions;

namespace Acquire.Direct.Data
{
    /// <summary>
    /// One sample of an assay page.
    /// </summary>
    internal class SampleData : IntervalData, ISampleData, IBase
    {
        public string SampleID { get; private set; }

        public void SetData(IAcqBase data)
        {
            AcqSampleData acqData = (AcqSampleData)data;
            SetInterval(acqData.Interval);
            SampleID = acqData.SampleID;
        }

        internal override void LogData(StreamWriter writer)
        {
            writer.WriteLine("\nSample: " + SampleID);
            base.LogData(writer);
        }
    }
}
