using System.IO;
using Acquire.Direct.AcqDirectDefinitions;
using Acquire.Direct.Definitions;
using Acquire.Direct.Marshaling;

namespace Acquire.Direct.Settings
{
    /// <summary>
    /// Drillhole page settings for surveys
    /// </summary>
    internal class SurveySettings : IntervalSettings, ISurveySettings
    {
        private DesurveyMethod method;
        private double? interval;
        private double? sampleSplitInterval;
        private bool usePriority;
        private bool invertDip;
        private double? priority;
        private bool useCollarFieldToDesurvey;
        private string collarDesurveyField;
        private bool desurveyWithAssays;
        private IField azimuthField;
        private IField dipfield;
        private IField depthfield;
        private IField survtypefield;

        /// <summary>
        /// Defaults are a 10.0 desurvey interval, a 20.0 sample split interval and no default
        /// priority. A null value goes to native code as the missing-value marker.
        /// </summary>
        public SurveySettings()
        {
            interval = 10.0;
            sampleSplitInterval = 20.0;
            priority = null;
            collarDesurveyField = string.Empty;
            azimuthField = new Field();
            depthfield = new Field();
            dipfield = new Field();
            survtypefield = new Field();
        }

        /// <summary>
        /// Defines which desurvey method will be used
        /// </summary>
        public DesurveyMethod Method { get { return method; } set { method = value; } }

        /// <summary>
        /// Defines the interval to be used in desurveying drillholes
        /// </summary>
        public double? Interval { get { return interval; } set { interval = value; } }

        /// <summary>
        /// Define the interval to be used in splitting sample data
        /// </summary>
        public double? SampleSplitInterval { get { return sampleSplitInterval; } set { sampleSplitInterval = value; } }

        /// <summary>
        /// True to split sample intervals based on SampleSplitInterval
        /// </summary>
        public bool SplitSampleIntervals { get; set; }

        /// <summary>
        /// True to split geology intervals based on gridded block model interval
        /// </summary>
        public bool SplitGeologyIntervals { get; set; }

        /// <summary>
        /// Whether survey priority should be used to sort surveys for the same drillholes
        /// </summary>
        public bool UsePriority { get { return usePriority; } set { usePriority = value; } }

        /// <summary>
        /// Whether the dip should be inverted (-dip = upwards, +dip = downwards)
        /// </summary>
        public bool InvertDip { get { return invertDip; } set { invertDip = value; } }

        /// <summary>
        /// Default priority
        /// </summary>
        public double? Priority { get { return priority; } set { priority = value; } }

        /// <summary>
        /// Whether to use collar field to define drillhole dip and azimuth
        /// </summary>
        public bool UseCollarFieldToDesurvey { get { return useCollarFieldToDesurvey; } set { useCollarFieldToDesurvey = value; } }

        /// <summary>
        /// Name of the collar field that contains the dip and azimuth
        /// </summary>
        public string CollarDesurveyFieldName {  get { return collarDesurveyField; } set { collarDesurveyField = value; } }

        /// <summary>
        /// Whether to desurvey drillholes, sample and geology data together
        /// </summary>
        public bool DesurveyWithAssays { get { return desurveyWithAssays; } set { desurveyWithAssays = value; } }

        /// <summary>
        /// Name of the field to be used to get depth of desurvey measurements
        /// </summary>
        public IField DepthField { get { return depthfield; } }

        /// <summary>
        /// Name of field to be used to get the azimuth for desurveying drillholes
        /// </summary>
        public IField AzimuthField { get { return azimuthField; } }

        /// <summary>
        /// Name of field to be used to get the dip for desurveying drillholes
        /// </summary>
        public IField DipField { get { return dipfield; } }

        /// <summary>
        /// Name of the field used to get type of survey (method of surveying)
        /// </summary>
        public IField SurveyTypeField { get { return survtypefield; } }

        /// <summary>
        /// The survey values are split across two native structures. Split flags come from
        /// acqParams and everything else comes from acqData.
        /// </summary>
        internal void SetData(SybeViaConnection connection, AcqParamStruct3 acqData, AcqParamStruct4 acqParams)
        {
            SetSurveyData(connection, acqData);
            Method = acqData.DeSurveyMethod.GetDesurveyMethod();
            // A native value equal to AcqDirectMissingValue becomes null, so Interval,
            // SampleSplitInterval and Priority can all come back as null.
            Interval = acqData.SurveyInterval.NumericValue();
            SampleSplitInterval = acqData.SampleSplitInterval.NumericValue();
            UsePriority = acqData.UseSurveyPriority != 0;
            InvertDip = acqData.InvertDip != 0;
            Priority = acqData.SurveyPriority.NumericValue();
            UseCollarFieldToDesurvey = acqData.UseCollarFieldToDesurvey != 0;
            CollarDesurveyFieldName = acqData.CollarDesurveyField;
            DesurveyWithAssays = acqData.DesurveyWithAssays != 0;

            SplitSampleIntervals = acqParams.SplitSampleIntervals != 0;
            SplitGeologyIntervals = acqParams.SplitGeologyIntervals != 0;
        }

        /// <summary>
        /// Mirrors SetData. A null nullable value is written back as AcqDirectMissingValue.
        /// </summary>
        internal void GetData(AcqParamStruct3 acqData, AcqParamStruct4 acqParams)
        {
            GetSurveyData(acqData);
            acqData.DeSurveyMethod = Method.GetDesurveyMethod();
            acqData.SurveyInterval = Interval.AcqNumericValue();
            acqData.SampleSplitInterval = SampleSplitInterval.AcqNumericValue();
            acqData.UseSurveyPriority = UsePriority ? 1 : 0;
            acqData.InvertDip = InvertDip ? 1 : 0;
            acqData.SurveyPriority = Priority.AcqNumericValue();
            acqData.UseCollarFieldToDesurvey = UseCollarFieldToDesurvey ? 1 : 0;
            acqData.CollarDesurveyField = CollarDesurveyFieldName;
            acqData.DesurveyWithAssays = DesurveyWithAssays ? 1 : 0;
            acqParams.SplitSampleIntervals = SplitSampleIntervals ? 1 : 0;
            acqParams.SplitGeologyIntervals = SplitGeologyIntervals ? 1 : 0;
        }

        /// <summary>
        /// Expects the field order ID, ID, depth, azimuth, dip, survey type. Arrays shorter than 6
        /// leave every field unchanged, and entries past index 5 are ignored.
        /// </summary>
        internal void SetData(SybeViaConnection connection, IField[] acqData)
        {
            if (acqData.Length < 6)
                return;

            // The two ID fields replace any existing IDFields rather than being added to them.
            IDFields.Clear();
            IDFields.Add(acqData[0]);
            IDFields.Add(acqData[1]);
            depthfield = acqData[2];
            azimuthField = acqData[3];
            dipfield = acqData[4];
            survtypefield = acqData[5];
        }

        internal override void LogData(StreamWriter writer)
        {
            writer.WriteLine("\nSurvey Settings");
            base.LogData(writer);
            writer.WriteLine("Method: " + Method.ToString());
            // A null nullable prints as an empty string after the label.
            writer.WriteLine("Interval: " + Interval.ToString());
            writer.WriteLine("SampleSplitInterval: " + SampleSplitInterval.ToString());
            writer.WriteLine("UsePriority: " + UsePriority.ToString());
            writer.WriteLine("InvertDip: " + InvertDip.ToString());
            writer.WriteLine("Priority: " + Priority.ToString());
            writer.WriteLine("UseCollarFieldToDesurvey: " + UseCollarFieldToDesurvey.ToString());
            writer.WriteLine("CollarDesurveyField: " + CollarDesurveyFieldName);
            writer.WriteLine("DesurveyWithAssays: " + DesurveyWithAssays.ToString());
        }
    }
}
