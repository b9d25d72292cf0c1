/*
 * Moves a geology page's settings in and out of the native AcqGeolSelection, and also serves
 * geophysics pages. When the data is an AcqGeophysSelection, both directions hand off to the base
 * page code and skip the geology fields. A second SetData fills the ID, interval and priority
 * fields from a field array. LogData prints the page name before the base interval lines and the
 * geology flags after them.
 */
using System.IO;
using Acquire.Direct.AcqDirectDefinitions;
using Acquire.Direct.Definitions;

namespace Acquire.Direct.Settings
{
    /// <summary>
    /// One geology page with its function fields: two ID fields, from, to and priority. It is
    /// also the base of a geophysics page, whose selection is an AcqGeophysSelection.
    /// </summary>
    internal class GeologySettings : IntervalSettings, IGeologySettings, ISelectionBase
    {
        public GeologySettings()
        {
            // Strings start empty and the priority field starts as a new Field, so GetData and
            // LogData see no nulls before SetData runs.
            Name = string.Empty;
            PrimaryCode = string.Empty;
            PriorityField = new Field();
        }

        public string Name { get; set; }

        public bool UsePrimaryCode { get; set; }

        public string PrimaryCode { get; set; }

        public bool CombineIntervals { get; set; }

        public IField PriorityField { get; protected set; }

        /// <summary>
        /// The type test picks the geophysics path or the geology path. The method is virtual, so a
        /// derived page can extend the loading.
        /// </summary>
        public virtual void SetData(int parentIndex, int index, SybeViaConnection connection, IAcqBase data)
        {
            AcqGeophysSelection geophysics = data as AcqGeophysSelection;
            if (geophysics != null)
            {
                // The geophysics overload is passed the parent index, while the geology call below
                // does not pass it.
                base.SetData(parentIndex, index, connection, geophysics);
                return;
            }

            // A non-null object of any other type makes this cast throw InvalidCastException.
            AcqGeolSelection acqData = (AcqGeolSelection)data;
            base.SetData(index, connection, acqData);
            Name = acqData.Name;
            UsePrimaryCode = acqData.UsePrimaryCode != 0;
            PrimaryCode = acqData.PrimaryCode;
            CombineIntervals = acqData.CombineIntervals != 0;
        }

        /// <summary>
        /// This is an explicit interface member, so it is reached only through an ISelectionBase
        /// reference.
        /// </summary>
        void ISelectionBase.GetData(IAcqBase data)
        {
            AcqGeophysSelection geophysics = data as AcqGeophysSelection;
            if (geophysics != null)
            {
                // Called through PageSettings so a geophysics page's override also runs.
                ((PageSettings)this).GetData(geophysics);
                return;
            }

            AcqGeolSelection acqData = (AcqGeolSelection)data;
            base.GetData(acqData);
            acqData.Name = Name;
            acqData.UsePrimaryCode = UsePrimaryCode ? 1 : 0;
            acqData.PrimaryCode = PrimaryCode;
            acqData.CombineIntervals = CombineIntervals ? 1 : 0;
        }

        /// <summary>
        /// Expects ID, ID, from, to, priority; shorter arrays leave every field unchanged.
        /// </summary>
        internal void SetData(SybeViaConnection connection, IField[] acqData)
        {
            if (acqData.Length < 5)
                return;

            // Each list is cleared before filling, so the page ends with exactly two ID fields and
            // two interval fields. A six-element array fills from elements 0 to 4 and ignores the
            // sixth.
            IDFields.Clear();
            IDFields.Add(acqData[0]);
            IDFields.Add(acqData[1]);
            IntervalFields.Clear();
            IntervalFields.Add(acqData[2]);
            IntervalFields.Add(acqData[3]);
            // The array's own field object is stored, not a copy.
            PriorityField = acqData[4];
        }

        /// <summary>
        /// The header is written before the base lines, so the page name leads its block.
        /// </summary>
        internal override void LogData(StreamWriter writer)
        {
            writer.WriteLine("\nGeology page: " + Name);
            base.LogData(writer);
            writer.WriteLine("UsePrimaryCode: " + UsePrimaryCode + " PrimaryCode: " + PrimaryCode);
            writer.WriteLine("CombineIntervals: " + CombineIntervals);
        }
    }
}
