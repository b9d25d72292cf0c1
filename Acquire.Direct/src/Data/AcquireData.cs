/*
 * Turns one hole's unmanaged AcquireObject into managed arrays of collar, surveys, assay streams,
 * geology streams and geophysics streams, and keeps the update time of the data. The constructor
 * fills each array through MarshalAcquireData.MarshalPtrToStructureArray when its count is
 * non-zero, and gives it an empty array otherwise. The interface properties expose these arrays,
 * and AcquireDataEx adds a view of every assay stream through the protected Assays property.
 * LogData writes the collar first, then each collection in turn.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Acquire.Direct.AcqDirectDefinitions;
using Acquire.Direct.Marshaling;

namespace Acquire.Direct.Data
{
    /// <summary>
    /// Encapsulates data accessed from a data source
    /// </summary>
    internal class AcquireData : IAcquireData
    {
        #region Member variables

        private readonly CollarData collar;
        private readonly SurveyData[] surveys;
        private readonly AssayArray[] samples;
        private readonly GeologyIntervalArray[] geologies;
        private readonly GeophysicsArray[] geophysics;
        private readonly DateTime dataAccessTime;

        #endregion Member variables

        #region Construction

        internal AcquireData()
        {
            // The parameterless constructor only sets the time to the DateTime default
            // (DateTime.MinValue); the collar and every array stay unset.
            dataAccessTime = new DateTime();
        }

        /// <summary>
        /// Chains to this() and then overwrites the default time with the converted UpdateTime.
        /// </summary>
        internal AcquireData(AcquireObject holeData)
            : this()
        {
            dataAccessTime = TypesMapping.GetTimeFromAcqDirectTime(holeData.UpdateTime);
            collar = new CollarData(holeData.CollarData);
            if (holeData.NumSurveys != 0)
                MarshalAcquireData.MarshalPtrToStructureArray<SurveyData, AcqSurveyData>(holeData.NumSurveys, holeData.pSurveys, out surveys);
            else
            {
                // Empty arrays instead of null let the properties and the foreach loops in LogData
                // run over zero elements.
                surveys = new SurveyData[0];
            }
            if (holeData.NumAssayStreams != 0)
                MarshalAcquireData.MarshalPtrToStructureArray<AssayArray, AcqAssays>(holeData.NumAssayStreams, holeData.pAssayStreams, out samples);
            else
            {
                samples = new AssayArray[0];
            }
                if (holeData.NumGeologyStreams != 0)
                MarshalAcquireData.MarshalPtrToStructureArray<GeologyIntervalArray, AcqGeoData>(holeData.NumGeologyStreams, holeData.pGeologyStreams, out geologies);
            else
            {
                geologies = new GeologyIntervalArray[0];
            }
            // This count is tested with > 0 before the cast to uint, so a count that is not
            // positive gives an empty array.
            if (holeData.NumGeophysicStreams > 0)
                MarshalAcquireData.MarshalPtrToStructureArray<GeophysicsArray, AcqGeoStream>((uint)holeData.NumGeophysicStreams, holeData.pGeophysStreams, out geophysics);
            else
            {
                geophysics = new GeophysicsArray[0];
            }
        }

        #endregion Construction

        #region Published API

        #region IAcquireData Members

        public ICollarData Collar { get { return collar; } }

        public IEnumerable<ISurveyData> Surveys { get { return surveys; } }

        /// <summary>
        /// Only the first assay stream's samples are returned: with 3 streams, the samples of
        /// stream 0; with none, null rather than an empty sequence.
        /// </summary>
        public IEnumerable<ISampleData> Samples { get { return samples.Length != 0 ? samples[0].Samples : null; } }

        public IEnumerable<IGeologyIntervalArray> Geologies { get { return geologies; } }

        public IEnumerable<IGeophysicsArray> Geophysics { get { return geophysics; } }

        public DateTime DataAccessTime { get { return dataAccessTime; } }

        #endregion IAcquireData Members

        #endregion Published API

        #region Internal

        /// <summary>
        /// Exposes all assay streams, which AcquireDataEx returns as AssayData.
        /// </summary>
        protected IEnumerable<IAssayArray> Assays { get { return samples; } }

        public void LogData(StreamWriter writer)
        {
            collar.LogData(writer);
            foreach (var survey in surveys)
            {
                survey.LogData(writer);
            }
            foreach (var assay in samples)
            {
                assay.LogData(writer);
            }
            foreach (var geos in geologies)
            {
                geos.LogData(writer);
            }
            // Unlike the loops above, geophysics is checked for null before its loop runs.
            if (geophysics != null)
            {
                foreach (var geos in geophysics)
                {
                    geos.LogData(writer);
                }
            }
        }

        #endregion Internal
    }

    /// <summary>
    /// Encapsulates data accessed from a data source, with assay stream support.
    /// </summary>
    internal class AcquireDataEx : AcquireData, IAcquireDataEx
    {
        #region Construction

        internal AcquireDataEx(AcquireObject holeData)
            : base(holeData)
        {
        }

        #endregion Construction

        #region Published API

        #region IAcquireDataEx Members

        /// <summary>
        /// Assay Streams.
        /// </summary>
        public IEnumerable<IAssayArray> AssayData { get { return Assays; } }

        #endregion IAcquireDataEx Members

        #endregion Published API
    }
}
