/*
 * Holds one assay page of a selection and its function fields, and moves it to and from the native
 * AcqAssaySelection. SetData and GetData hand the shared interval settings to the base class and
 * copy only the page name themselves. The function fields and the list of used items are filled
 * separately from arrays of assay fields, through the internal SetData and SetUsedFields. LogData
 * writes the page name, the base settings and the two loading flags.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using Acquire.Direct.AcqDirectDefinitions;
using Acquire.Direct.Definitions;

namespace Acquire.Direct.Settings
{
    /// <summary>
    /// One assay page with its function fields: two ID fields, the sample ID, from, to and the
    /// three coordinate fields.
    /// </summary>
    internal class AssaySettings : IntervalSettings, IAssaySettings, ISelectionBase
    {
        private Collection<IField> coordinateFields = new Collection<IField>();
        private Collection<IField> usedFields = new Collection<IField>();

        public AssaySettings()
        {
            // Name starts empty rather than null and SampleIdField as a blank Field, so both can
            // be read before any data arrives.
            Name = string.Empty;
            SampleIdField = new Field();
        }

        public string Name { get; set; }

        public ICollection<IField> CoordinateFields { get { return coordinateFields; } }

        public IField SampleIdField { get; private set; }

        public bool IsLoadingAllUsedAssayItems { get; set; }

        public bool IsLoadingSelectedFieldsWithData { get; set; }

        public ICollection<IField> AllItemsUsedinSelection { get { return usedFields; } }

        /// <summary>
        /// parentIndex is not used; index and connection go to the base SetData together with the
        /// selection.
        /// </summary>
        public void SetData(int parentIndex, int index, SybeViaConnection connection, IAcqBase data)
        {
            AcqAssaySelection acqData = (AcqAssaySelection)data;
            base.SetData(index, connection, acqData);
            Name = acqData.Name;
        }

        public void GetData(IAcqBase data)
        {
            AcqAssaySelection acqData = (AcqAssaySelection)data;
            base.GetData(acqData);
            // The base interval settings are written first, then the page name.
            acqData.Name = Name;
        }

        /// <summary>
        /// Expects ID, ID, sample ID, from, to, east, north, RL; shorter arrays leave every field
        /// unchanged.
        /// </summary>
        internal void SetData(SybeViaConnection connection, IAssayField[] acqData)
        {
            // With 7 fields nothing changes; with 9 fields the first 8 are used and the ninth is
            // ignored.
            if (acqData.Length < 8)
                return;

            // Each group is cleared before it is refilled, so a second call replaces the function
            // fields instead of appending to them.
            IDFields.Clear();
            IDFields.Add(acqData[0]);
            IDFields.Add(acqData[1]);
            SampleIdField = acqData[2];
            IntervalFields.Clear();
            IntervalFields.Add(acqData[3]);
            IntervalFields.Add(acqData[4]);
            coordinateFields.Clear();
            coordinateFields.Add(acqData[5]);
            coordinateFields.Add(acqData[6]);
            coordinateFields.Add(acqData[7]);
        }

        /// <summary>
        /// Replaces the items that the selection uses.
        /// </summary>
        internal void SetUsedFields(IAssayField[] fields)
        {
            // Clearing first makes the collection hold only the latest array; duplicate entries in
            // fields are kept as given.
            usedFields.Clear();
            foreach (IAssayField field in fields)
                usedFields.Add(field);
        }

        internal override void LogData(StreamWriter writer)
        {
            writer.WriteLine("Assay page: " + Name);
            base.LogData(writer);
            writer.WriteLine("IsLoadingAllUsedAssayItems: " + IsLoadingAllUsedAssayItems);
            writer.WriteLine("IsLoadingSelectedFieldsWithData: " + IsLoadingSelectedFieldsWithData);
        }
    }
}
