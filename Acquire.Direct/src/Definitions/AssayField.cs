using System.Collections.Generic;
using System.IO;
using Acquire.Direct.AcqDirectDefinitions;
using Acquire.Direct.Marshaling;

namespace Acquire.Direct.Definitions
{
    /// <summary>
    /// Defines the properties of an Assay valued field
    /// </summary>
    internal class AssayField : Field, IAssayField, IDefinitionBase
    {
        #region Member Variables

        private bool isCode;
        private string description;
        private string comments;
        private string analysisMethod;
        private double? analyticalWeight;
        private string element;
        private string digestType;
        private string digestDegree;
        private double? rank;
        private AssayDetection detection;
        private Standard[] standards;

        #endregion Member Variables

        #region Construction

        public AssayField()
        {
            analyticalWeight = null;
            rank = null;
            // A detection object always exists so SetData can fill it in place and Detection never
            // returns null.
            detection = new AssayDetection();
            // Standards starts empty so logging and enumeration work before SetData runs.
            standards = new Standard[0];
        }

        internal AssayField(AcqAssayCode assayCode) : this()
        {
            SetData(assayCode);
        }

        #endregion Construction

        #region Published API

        #region IAssayField Members

        /// <summary>
        /// The field represents a value Coded lithology or alteration.
        /// </summary>
        public bool IsCode { get { return isCode; } internal set { isCode = value; } }

        /// <summary>
        /// The description of the field.
        /// </summary>
        public string Description { get { return description; } internal set { description = value; } }

        /// <summary>
        /// Comments about the assay's origin.
        /// </summary>
        public string Comments { get { return comments; } internal set { comments = value; } }

        /// <summary>
        /// Analytical method used to generate the values of this field.
        /// </summary>
        public string AnalysisMethod
        {
            get { return analysisMethod; }
            internal set { analysisMethod = value; }
        }

        /// <summary>
        /// Analytical weight.
        /// </summary>
        public double? AnalyticalWeight
        {
            get { return analyticalWeight; }
            internal set { analyticalWeight = value; }
        }

        /// <summary>
        /// Element Name
        /// </summary>
        public string Element { get { return element; } internal set { element = value; } }

        /// <summary>
        /// Digestion type
        /// </summary>
        public string DigestType
        {
            get { return digestType; }
            internal set { digestType = value; }
        }

        /// <summary>
        /// Digest Degree
        /// </summary>
        public string DigestDegree
        {
            get { return digestDegree; }
            internal set { digestDegree = value; }
        }

        /// <summary>
        /// Rank of the assay field.
        /// </summary>
        public double? Rank { get { return rank; } internal set { rank = value; } }

        /// <summary>
        /// Detection Limits of the field.
        /// </summary>
        public IAssayDetection Detection { get { return detection; } }

        /// <summary>
        /// Standards definition of the Assay Field.
        /// </summary>
        public IEnumerable<IStandard> Standards { get { return standards; } }

        #endregion IAssayField Members

        #region IDataBase Members

        public void SetData(IAcqBase data, object param)
        {
            // A different structure type makes the cast yield null, which then fails inside
            // SetData.
            SetData(data as AcqAssayCode);
        }

        #endregion IDataBase Members

        #endregion Published API

        #region Internal Functions

        /// <summary>
        /// Creates a log entry of the acquired -data.
        /// </summary>
        /// <param name="writer">The log file writer.</param>
        public override void LogData(StreamWriter writer)
        {
            base.LogData(writer);
            writer.WriteLine("Code field : " + IsCode + " Description : " + Description + " Comments : " + Comments +
                             " Units : " + Units);
            writer.WriteLine("Method : " + AnalysisMethod + " Weight : " + AnalyticalWeight + " Element " + Element +
                             " DigestType : " + DigestType + " DigestDegree : " + DigestDegree + " Rank : " + Rank);
            detection.LogData(writer);
            // Each standard is logged after the detection limits, in native order.
            foreach (Standard standard in Standards)
            {
                standard.LogData(writer);
            }
        }

        /// <summary>
        /// Creates an assay field definition from an Acq Assay Definition
        /// </summary>
        /// <param name="acqData">The unmanaged C++ Acq Assay Definition</param>
        internal void SetData(AcqAssayCode acqData)
        {
            Name = acqData.Assay;
            Type = TypesMapping.GetFieldType(acqData.DataType);
            Length = acqData.Length;
            // Uses the user precision; the Precision setter turns values over 1000 into -1.
            Precision = acqData.UserPrecision;
            // Native flag is numeric; only the value 1 counts as a code field.
            IsCode = (acqData.IsCode == 1);
            Description = acqData.Description;
            Comments = acqData.Comments;
            Units = acqData.Units;
            AnalysisMethod = acqData.AnalysisMethod;
            AnalyticalWeight = TypesMapping.NumericValue(acqData.AnalyticalWeight);
            Element = acqData.Element;
            DigestType = acqData.DigestType;
            DigestDegree = acqData.DigestDegree;
            Rank = TypesMapping.NumericValue(acqData.Rank);
            detection.SetData(acqData.Detection);
            // Standards are read as a contiguous block of Count structures starting at pDefs and
            // replace the current array.
            MarshalAcquireData.MarshalStructureArray<Standard, AcqAssayStandard, object>((uint)acqData.Standards.Count, acqData.Standards.pDefs, null, out standards);
        }

        #endregion Internal Functions
    }
}
