/*
 * Holds one geophysics output stream: its name and an array of page settings. The stream is loaded
 * from an AcqGeophysStream, either in the constructor or through SetData. Both hand the selection
 * count and pointer to the marshalling helper, which builds the page array. GetData turns the
 * pages back into a pointer and a count, and LogData prints the stream name followed by each page.
 */
using Acquire.Direct.AcqDirectDefinitions;
using Acquire.Direct.Marshaling;
using System.Collections.Generic;
using System.IO;

namespace Acquire.Direct.Settings
{
    internal class GeophysicsStreamSettings : IGeophysicsStreamSettings, ISelectionBase
    {
        #region Fields

        private int streamIndex;
        private string name;
        private GeophysicsSettings[] pages;

        #endregion
        /// <summary>
        /// Starts with an empty page array, so Pages and LogData work before anything is loaded.
        /// </summary>
        public GeophysicsStreamSettings()
        {
            streamIndex = 0;
            name = string.Empty;
            pages = new GeophysicsSettings[0];
        }
        internal GeophysicsStreamSettings(int index, SybeViaConnection connection, AcqGeophysStream acqData)
        {
            streamIndex = index;
            Name = acqData.pName;
            MarshalAcquireData.MarshalPtrToStructureArray<GeophysicsSettings, AcqGeophysSelection>(streamIndex,connection, (uint)acqData.NumSelections, acqData.pSel, out pages);
        }

        #region IGeophysicsStreamSettings
        public string Name
        {
            get { return name; } 
            set { name = value; }
        }

        public IEnumerable<IGeophysicsSettings> Pages { get { return pages; } }

        /// <summary>
        /// parentIndex is not used; index becomes this stream's index and is passed to the helper
        /// along with the selections.
        /// </summary>
        public void SetData(int parentIndex, int index, SybeViaConnection connection, IAcqBase data)
        {
            AcqGeophysStream acqSettings = data as AcqGeophysStream;
            streamIndex = index;
            Name = acqSettings.pName;
            MarshalAcquireData.MarshalPtrToStructureArray<GeophysicsSettings, AcqGeophysSelection>(streamIndex,connection, (uint)acqSettings.NumSelections, acqSettings.pSel, out pages);

        }
        public void GetData(IAcqBase data)
        {
            GetData(data as AcqGeophysStream);
        }
        internal void GetData(AcqGeophysStream acqData)
        {
            acqData.pName = Name;
            // The helper fills NumSelections through its out parameter in the same call that
            // returns the pointer, so the count and the pointer come from one array.
            acqData.pSel = MarshalAcquireData.MarshalArray<GeophysicsSettings, AcqGeophysSelection>(pages, out acqData.NumSelections);
        }
        #endregion

        internal void LogData(StreamWriter writer)
        {
            writer.WriteLine("\nGeophysics stream setting for: " + Name);
            foreach (GeophysicsSettings page in pages)
                page.LogData(writer);
        }
    }
}
