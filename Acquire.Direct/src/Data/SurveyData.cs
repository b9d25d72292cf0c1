/*
 * Reads one native survey row. SetData fills the shared interval through SetInterval, then
 * converts depth, azimuth and dip into nullable numbers and copies the survey type. LogData writes
 * those four values on one line before the base interval lines.
 */
using System.IO;
using Acquire.Direct.AcqDirectDefinitions;
using Acquire.Direct.Marshaling;

namespace Acquire.Direct.Data
{
    /// <summary>
    /// One survey of a hole.
    /// </summary>
    internal class SurveyData : IntervalData, ISurveyData, IBase
    {
        public double? Depth { get; private set; }

        public double? Azimuth { get; private set; }

        public double? Dip { get; private set; }

        public string SurveyType { get; private set; }

        public void SetData(IAcqBase data)
        {
            AcqSurveyData acqData = (AcqSurveyData)data;
            // The shared interval part is filled first, then the survey's own values.
            SetInterval(acqData.Interval);
            Depth = acqData.Depth.NumericValue();
            Azimuth = acqData.Azimuth.NumericValue();
            Dip = acqData.Dip.NumericValue();
            SurveyType = acqData.SurveyType;
        }

        internal override void LogData(StreamWriter writer)
        {
            writer.WriteLine("\nSurvey Depth: " + Depth + " Azimuth: " + Azimuth + " Dip: " + Dip + " Type: " + SurveyType);
            base.LogData(writer);
        }
    }
}
