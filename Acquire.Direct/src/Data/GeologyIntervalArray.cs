/*
 * Marshals one native AcqGeoData page. pIntervals points to Count AcqGeoInterval structures, and
 * each one becomes a GeologyInterval through its own SetData. The same array is exposed as geology
 * intervals and, through the explicit interface member, as geophysics intervals.
 */
using System.Collections.Generic;
using System.IO;
using Acquire.Direct.AcqDirectDefinitions;
using Acquire.Direct.Marshaling;

namespace Acquire.Direct.Data
{
    /// <summary>
    /// The intervals of one geology page, or of one geophysics page.
    /// </summary>
    internal class GeologyIntervalArray : IGeologyIntervalArray, IGeophysicsIntervalArray, IBase
    {
        /// <summary>
        /// Starts empty so both Intervals properties enumerate nothing before SetData.
        /// </summary>
        private GeologyInterval[] intervals = new GeologyInterval[0];

        public IEnumerable<IGeologyInterval> Intervals { get { return intervals; } }

        /// <summary>
        /// The explicit implementation lets the geophysics interface return the very same array as
        /// the geology one.
        /// </summary>
        IEnumerable<IGeophysicInterval> IGeophysicsIntervalArray.Intervals { get { return intervals; } }

        public void SetData(IAcqBase data)
        {
            AcqGeoData acqData = (AcqGeoData)data;
            MarshalAcquireData.MarshalPtrToStructureArray<GeologyInterval, AcqGeoInterval>(acqData.Count, acqData.pIntervals, out intervals);
        }

        internal void LogData(StreamWriter writer)
        {
            writer.WriteLine("\nInterval data");
            foreach (GeologyInterval interval in intervals)
                interval.LogData(writer);
        }
    }
}
