/*
 * Holds one assay stream as an array of SampleData marshalled from an AcqAssays structure, whose
 * Count and pInfo give the number of elements and the pointer array. The public parameterless
 * constructor and SetData(IAcqBase) let MarshalPtrToStructureArray create each instance with new
 * T() and fill it afterwards. LogData writes a heading and then every sample.
 */
using System.Collections.Generic;
using System.IO;
using Acquire.Direct.AcqDirectDefinitions;
using Acquire.Direct.Marshaling;

namespace Acquire.Direct.Data
{
    /// <summary>
    /// An assay stream from the file.
    /// </summary>
    internal class AssayArray : IAssayArray, IBase
    {
        #region Member variables

        private SampleData[] samples;

        #endregion Member variables

        #region Construction

        public AssayArray()
        {
        }

        internal AssayArray(AcqAssays acqData)
        {
            SetData(acqData);
        }

        #endregion Construction

        #region Published API

        #region IAssayArray Members

        public IEnumerable<ISampleData> Samples { get { return samples; } }

        /// <summary>
        /// The as cast passes null on to the internal overload when data is not an AcqAssays.
        /// </summary>
        public void SetData(IAcqBase data)
        {
            SetData(data as AcqAssays);
        }

        #endregion IAssayArray Members

        #endregion Published API

        #region Internal

        internal void SetData(AcqAssays acqData)
        {
            // Replaces any earlier sample array with a new one sized by acqData.Count.
            MarshalAcquireData.MarshalPtrToStructureArray<SampleData, AcqSampleData>(acqData.Count, acqData.pInfo, out samples);
        }

        internal void LogData(StreamWriter writer)
        {
            writer.WriteLine("\nAssay data");
            foreach (var sampleData in samples)
            {
                sampleData.LogData(writer);
            }
        }

        #endregion Internal
    }
}
