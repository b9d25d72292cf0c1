/*
 * Holds one geophysics stream as pages. SetData marshals NumPages AcqGeoData structures from
 * pPages into GeologyIntervalArray pages, and each page marshals its own intervals. LogData writes
 * a header and then every page in order.
 */
using System.Collections.Generic;
using System.IO;
using Acquire.Direct.AcqDirectDefinitions;
using Acquire.Direct.Marshaling;

namespace Acquire.Direct.Data
{
    /// <summary>
    /// The pages of one geophysics stream.
    /// </summary>
    internal class GeophysicsArray : IGeophysicsArray, IBase
    {
        /// <summary>
        /// Starts empty so Pages enumerates nothing until SetData has run.
        /// </summary>
        private GeologyIntervalArray[] pages = new GeologyIntervalArray[0];

        public IEnumerable<IGeophysicsIntervalArray> Pages { get { return pages; } }

        public void SetData(IAcqBase data)
        {
            AcqGeoStream acqData = (AcqGeoStream)data;
            MarshalAcquireData.MarshalPtrToStructureArray<GeologyIntervalArray, AcqGeoData>(acqData.NumPages, acqData.pPages, out pages);
        }

        internal void LogData(StreamWriter writer)
        {
            writer.WriteLine("\nGeophysics data");
            foreach (GeologyIntervalArray page in pages)
                page.LogData(writer);
        }
    }
}
