using System.IO;
using Acquire.Direct.AcqDirectDefinitions;
using Acquire.Direct.Marshaling;

namespace Acquire.Direct.Definitions
{
    /// <summary>
    /// The standard definition for a given assay.
    /// </summary>
    internal class Standard : IStandard, IDefinitionBase
    {
        #region Member Variables

        private string id;
        private string name;
        private double? standardValue;
        private double? deviation;
        private double? range;
        private double? acceptableMinimum;
        private double? acceptableMaximum;

        #endregion Member Variables

        #region Construction

        /// <summary>
        /// Null numeric values mean the native record gave no value.
        /// </summary>
        public Standard()
        {
            standardValue = null;
            deviation = null;
            range = null;
            acceptableMinimum = null;
            acceptableMaximum = null;
        }

        internal Standard(AcqAssayStandard acqData)
        {
            SetData(acqData);
        }

        #endregion Construction

        #region Published

        #region IStandard Members

        /// <summary>
        /// Standard Identifier.
        /// </summary>
        public string ID { get { return id; } internal set { id = value; } }

        /// <summary>
        /// Standard Name.
        /// </summary>
        public string Name { get { return name; } internal set { name = value; } }

        /// <summary>
        ///  The reported value of the standard.
        /// </summary>
        public double? Value { get { return standardValue; } internal set { standardValue = value; } }

        /// <summary>
        /// Deviation of result.
        /// </summary>
        public double? Deviation { get { return deviation; } internal set { deviation = value; } }

        /// <summary>
        /// The range of the error.
        /// </summary>
        public double? Range { get { return range; } internal set { range = value; } }

        /// <summary>
        /// The acceptable minimum value of the standard.
        /// </summary>
        public double? AcceptableMinimum { get { return acceptableMinimum; } internal set { acceptableMinimum = value; } }

        /// <summary>
        /// The acceptable maximum value of the standard.
        /// </summary>
        public double? AcceptableMaximum { get { return acceptableMaximum; } internal set { acceptableMaximum = value; } }

        #endregion IStandard Members

        #region IDataBase Members

        public void SetData(IAcqBase data, object param)
        {
            SetData(data as AcqAssayStandard);
        }

        #endregion IDataBase Members

        #endregion Published

        #region Internal Functions

        /// <summary>
        /// Marshalls a native structure into a my C# representation
        /// </summary>
        /// <param name="acqData">native structure</param>
        internal void SetData(AcqAssayStandard acqData)
        { 
            ID = acqData.ID;
            Name = acqData.Name;
            Value = TypesMapping.NumericValue(acqData.Value);
            Deviation = TypesMapping.NumericValue(acqData.Deviation);
            Range = TypesMapping.NumericValue(acqData.Range);
            AcceptableMinimum = TypesMapping.NumericValue(acqData.AcceptableMin);
            AcceptableMaximum = TypesMapping.NumericValue(acqData.AcceptableMax);
        }

        /// <summary>
        /// Logs the standard to a file stream
        /// </summary>
        /// <param name="writer">File Log</param>
        internal void LogData(StreamWriter writer)
        {
            // Built from several Write calls and ended by WriteLine so each standard stays on one
            // log line.
            writer.Write("Standard : " + ID + " Name : " + Name + " Value : " + Value);
            writer.Write(" Deviation : " + Deviation);
            writer.Write(" Range : " + Range);
            writer.Write(" Acceptable Minimum : " + AcceptableMinimum);
            writer.WriteLine(" AcceptableMaximum : " + AcceptableMaximum);
        }

        #endregion Internal Functions
    }
}
