/*
 * Extends the geology page settings with the geophysics selection flags of one page in an output
 * stream. These are depth-step, run and priority filters, each a select-only switch with an
 * optional required value. A page is identified by a stream index and a page index, which must be
 * stored before loading because the base class's SetData is called with them. SetData reads an
 * AcqGeophysSelection, turning integer switches into booleans and numeric values into nullables,
 * and GetData does the reverse after letting the base write its part. A separate overload takes an
 * array of field definitions and sets the ID, depth-step, priority, run and depth fields from it.
 */
using Acquire.Direct.AcqDirectDefinitions;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace Acquire.Direct.Settings
{
    /// <summary>
    /// Interface defining settings for a page in an output stream
    /// </summary>
    internal class GeophysicsSettings : GeologySettings, IGeophysicsSettings
    {
        #region Fields

        private int streamIndex;
        private int pageIndex;  

        /// <summary>
        /// Each switch starts off with no required value, so a default-built page filters on none
        /// of them.
        /// </summary>
        private bool selectOnlyDepthStep = false;
        private double? requiredDepthStep = null;

        private bool selectOnlyRun = false;
        private int? requiredRun = null;

        private bool selectOnlyPriority = false;
        private double? requiredPriority = null;

        private Definitions.IField depthStepField = new Definitions.Field();
        private Definitions.IField runField = new Definitions.Field();
        private Definitions.IField depthField = new Definitions.Field();

        public GeophysicsSettings()
        {}
        /// <summary>
        /// The indexes are assigned before SetData because that call hands them to the base class.
        /// </summary>
        internal GeophysicsSettings(int stream, int page, SybeViaConnection connection, AcqGeophysSelection acqData):this()
        {
            streamIndex = stream;
            pageIndex = page;
            SetData(connection, acqData);
        }
        #endregion

        #region IGeophysicsPageSettings
        public bool SelectOnlyDepthStep
        {
            get { return selectOnlyDepthStep; }
            set { selectOnlyDepthStep = value; }
        }

        public double? RequiredDepthStep
        {
            get { return requiredDepthStep; }
            set { requiredDepthStep = value; }
        }

        public bool SelectOnlyRun
        {
            get { return selectOnlyRun; }
            set { selectOnlyRun = value; }
        }

        public int? RequiredRun
        {
            get { return requiredRun; }
            set { requiredRun = value; }
        }

        public bool SelectOnlyPriority
        {
            get { return selectOnlyPriority; }
            set { selectOnlyPriority = value; }
        }

        public double? RequiredPriority
        {
            get { return requiredPriority; }
            set { requiredPriority = value; }
        }

        public Definitions.IField DepthStepField { get { return depthStepField; } }
        public Definitions.IField RunField { get { return runField; } }
        public Definitions.IField DepthField { get { return depthField; } }

        #endregion

        #region Methods
        /// <summary>
        /// The path the marshalling helpers take: keeps the stream and page indexes, then loads
        /// the page with its geophysics flags.
        /// </summary>
        public override void SetData(int parentIndex, int index, SybeViaConnection connection, IAcqBase data)
        {
            streamIndex = parentIndex;
            pageIndex = index;
            SetData(connection, (AcqGeophysSelection)data);
        }
        /// <summary>
        /// The as cast yields null for any other type, and that null is passed on; the override
        /// above uses a direct cast, which throws InvalidCastException instead.
        /// </summary>
        public void SetData(SybeViaConnection connection, IAcqBase data)
        {
            SetData(connection, data as AcqGeophysSelection);
        }
        internal void SetData(SybeViaConnection connection, AcqGeophysSelection acqData)
        {
            // The base class loads the shared page data first, using the stored indexes; the
            // geophysics flags are read afterwards.
            base.SetData(streamIndex,pageIndex,connection, (IAcqBase)acqData);

            // Any nonzero value counts as on, so a stored 2 reads as true and GetData writes it
            // back as 1.
            SelectOnlyDepthStep = acqData.SelectDepthStepOnly != 0;
            RequiredDepthStep = Marshaling.TypesMapping.NumericValue(acqData.DepthStep);

            SelectOnlyRun = acqData.SelectOnlyRun != 0;
            RequiredRun = acqData.Run;

            SelectOnlyPriority = acqData.SelectPriorityOnly != 0;
            RequiredPriority = Marshaling.TypesMapping.NumericValue(acqData.Priority);
        }

        internal override void GetData(AcqGeophysSelection acqData)
        {
            base.GetData(acqData);
            
            acqData.SelectDepthStepOnly = SelectOnlyDepthStep ? 1 : 0;
            acqData.DepthStep = Marshaling.TypesMapping.AcqNumericValue(RequiredDepthStep);

            acqData.SelectOnlyRun = SelectOnlyRun ? 1 : 0;
            // A null run is written as 0, so after a round trip null and 0 cannot be told apart.
            acqData.Run = RequiredRun.GetValueOrDefault();

            acqData.SelectPriorityOnly = SelectOnlyPriority ? 1 : 0;
            acqData.Priority = Marshaling.TypesMapping.AcqNumericValue(RequiredPriority);
        }

        /// <summary>
        /// Expects the fields in a fixed order: two ID fields, then depth step, priority, run and
        /// depth. With fewer than six entries nothing changes, and entries past the sixth are
        /// ignored.
        /// </summary>
        internal void SetData(SybeViaConnection connection, Definitions.IField[] acqData)
        {
            if (acqData.Length < 6) return;

            // The ID fields are replaced, not added to.
            IDFields.Clear();
            IDFields.Add(acqData[0]);
            IDFields.Add(acqData[1]);
            depthStepField = acqData[2];
            PriorityField = acqData[3];
            runField = acqData[4];
            depthField = acqData[5];
        }

        #endregion

        internal override void LogData(StreamWriter writer)
        {
            writer.WriteLine("\nGeophysics page settings");
             
           base.LogData(writer);
            
            writer.WriteLine("SelectOnlyDepthStep: " + SelectOnlyDepthStep.ToString());
            // A null nullable prints as an empty string, giving "RequiredDepthStep: " with nothing
            // after it.
            writer.WriteLine("RequiredDepthStep: " + RequiredDepthStep.ToString());
            
            writer.WriteLine("SelectOnlyRun: " + SelectOnlyRun.ToString());
            writer.WriteLine("RequiredRun: " + RequiredRun.ToString());
            
            writer.WriteLine("SelectOnlyPriority: " + SelectOnlyPriority.ToString());
            writer.WriteLine("RequiredPriority: " + RequiredPriority.ToString());
        }
    }
}
