using System.IO;
using Acquire.Direct.AcqDirectDefinitions;
using Acquire.Direct.Marshaling;

namespace Acquire.Direct.Definitions
{
    /// <summary>
    /// Defines the detection limits of an assay field
    /// </summary>
    internal class AssayDetection : IAssayDetection
    {
        #region Member Variables

        private double? minimum;
        private double? maximum;
        private int precision;

        #endregion Member Variables

        #region Construction / Destruction

        /// <summary>
        /// Null limits mean no limit was supplied; precision defaults to 0.
        /// </summary>
        public AssayDetection()
        {
            minimum = null;
            maximum = null;
            precision = 0;
        }

        /// <summary>
        /// Copy constructor that takes its values from any IAssayDetection.
        /// </summary>
        public AssayDetection(IAssayDetection detection)
        {
            minimum = detection.Minimum;
            maximum = detection.Maximum;
            precision = detection.Precision;
        }

        internal AssayDetection(CAssayDetection acqData)
        {
            SetData(acqData);
        }

        #endregion Construction / Destruction

        #region Published API

        #region IAssayDetection Members

        /// <summary>
        /// Minimum readable value.
        /// </summary>
        public double? Minimum { get { return minimum; } internal set { minimum = value; } }

        /// <summary>
        /// Maximum readable value.
        /// </summary>
        public double? Maximum { get { return maximum; } internal set { maximum = value; } }

        /// <summary>
        /// Decimal precision.
        /// </summary>
        public int Precision { get { return precision; } internal set { precision = value; } }

        #endregion IAssayDetection Members

        #endregion Published API

        #region Internal Functions

        /// <summary>
        /// Populate the detection limits from a detection limits structure
        /// </summary>
        /// <param name="acqData">Detection limits data structure</param>
        internal void SetData(CAssayDetection acqData)
        {
            // NumericValue converts the native value to a nullable double, so an absent limit
            // stays null.
            Minimum = TypesMapping.NumericValue(acqData.Minimum);
            Maximum = TypesMapping.NumericValue(acqData.Maximum);
            Precision = acqData.Precision;
        }

        /// <summary>
        /// Write the detection limits to the sample log
        /// </summary>
        /// <param name="writer">The StreamWriter used to write the log.</param>
        internal void LogData(StreamWriter writer)
        {
            // Null limits are written as empty text by string concatenation.
            writer.WriteLine("Detection Minimum : " + Minimum + " Maximum : " + Maximum + " Precision : " + Precision);
        }

        #endregion Internal Functions
    }
}
