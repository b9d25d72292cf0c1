/*
 * Holds the settings of one page of an output stream: form definition name and category, the
 * selected fields, ID fields, and raw filter and order byte buffers. Each page kind (collar,
 * survey, assay, geology and geophysics) has a Set method that reads its own native struct. That
 * method turns the item-name pointer into strings and asks the connection to resolve them into
 * field definitions. A matching Get method writes the same values back as pointers and counts. The
 * assay, geology and geophysics pairs are virtual so derived pages can add their own data, and
 * LogData prints the page header, buffer sizes and selected fields.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using Acquire.Direct.AcqDirectDefinitions;
using Acquire.Direct.Marshaling;

namespace Acquire.Direct.Settings
{
    /// <summary>
    /// Interface defining settings for a page in an output stream
    /// </summary>
    internal class PageSettings : IPageSettings
    {
        #region Fields

        /// <summary>
        /// Filter and order hold raw bytes copied from the native structs; this class only passes
        /// them along and logs their lengths.
        /// </summary>
        private byte[] filter;
        private byte[] order;
        private string formDefinitionName;
        private string formCategory;
        /// <summary>
        /// Left null until set; no Set method here fills it, and LogData does not print it.
        /// </summary>
        private string cacheTableName;

        private Collection<Definitions.IField> fields;
        /// <summary>
        /// No Set method in this class touches the ID fields; they are filled by callers and
        /// derived classes.
        /// </summary>
        private Collection<Definitions.IField> idfields;

        #endregion

        #region Constructors

        public PageSettings()
        {
            formCategory = string.Empty;
            formDefinitionName = string.Empty;
            // Buffers start empty rather than null, so LogData can read their lengths before any
            // Set runs.
            filter = new byte[0];
            order = new byte[0];
            fields = new Collection<Definitions.IField>();
            idfields = new Collection<Definitions.IField>();
        }

        #endregion

        #region IPageSettings

        public string FormDefinitionName
        {
            get { return formDefinitionName; }
            set { formDefinitionName = value; }
        }

        public string FormCategory
        {
            get { return formCategory; }
            set { formCategory = value; }
        }

        public string CacheTableName
        {
            get { return cacheTableName; }
            set { cacheTableName = value; }
        }

        
        /// <summary>
        /// Returns the live collection, so anything a caller adds here is what the Get methods
        /// send.
        /// </summary>
        public ICollection<Definitions.IField> Fields
        {
            get { return fields; }
        }
        public ICollection<Definitions.IField> IDFields
        {
            get { return idfields; }
        }

        internal byte[] Filter
        {
            get { return filter; }
            set { filter = value; }
        }
        internal byte[] Order
        {
            get { return order; }
            set { order = value; }
        }
        #endregion

        internal void SetCollarData(SybeViaConnection connection, AcqParamStruct3 acqData)
        {
            FormDefinitionName = acqData.CollarFormDefinition;
            FormCategory = acqData.CollarCategory;

            // The names come from a count and a pointer; the connection turns them into full field
            // definitions.
            string[] fieldnames = MarshalAcquireData.MarshalStringArray(acqData.NumCollarFields, acqData.CollarFields);

            SetFields(connection.GetCollarFieldDefinitions(fieldnames));

            Filter = MarshalAcquireData.MarshalByteArray(acqData.CollarFilterSize, acqData.CollarFilter);
            // Order is read only for collar pages; the other page kinds leave it as it was.
            Order = MarshalAcquireData.MarshalByteArray(acqData.CollarOrderSize, acqData.CollarOrder);
        }
        internal void GetCollarData(AcqParamStruct3 acqData)
        {
            acqData.CollarFormDefinition = FormDefinitionName;
            acqData.CollarCategory = FormCategory;

            /* Output fields are defined without using a unique ID */
            acqData.CollarFields = MarshalAcquireData.CopyToPointer(fields); 
            // The count comes from fields.Count separately from the pointer copy, so both describe
            // the same collection as it is now.
            acqData.NumCollarFields = (uint)fields.Count;

            acqData.CollarFilter = MarshalAcquireData.CopyToPointer(Filter, out acqData.CollarFilterSize);
            acqData.CollarOrder = MarshalAcquireData.CopyToPointer(Order, out acqData.CollarOrderSize);
        }
        internal void SetSurveyData(SybeViaConnection connection, AcqParamStruct3 acqData)
        {
            FormDefinitionName = acqData.SurveyFormDefinition;
            FormCategory = acqData.SurveyCategory;

            string[] fieldnames = MarshalAcquireData.MarshalStringArray(acqData.NumSurveyItems, acqData.SurveyItems);

            // Survey pages carry no filter or order, so Filter and Order keep their earlier
            // values.
            SetFields(connection.GetSurveyFieldDefinitions(fieldnames));
        }
        internal void GetSurveyData(AcqParamStruct3 acqData)
        {
            acqData.SurveyFormDefinition = FormDefinitionName;
            acqData.SurveyCategory = FormCategory;

            /* Output fields are defined without using a unique ID */
            acqData.SurveyItems = MarshalAcquireData.CopyToPointer(fields);
            acqData.NumSurveyItems = (uint)fields.Count;
        }

        internal virtual void SetData(int pageIndex, SybeViaConnection connection, AcqAssaySelection acqData)
        {
            FormDefinitionName = acqData.FormDefinition;
            FormCategory = acqData.Category;

            string[] fieldnames = MarshalAcquireData.MarshalStringArray(acqData.NumItems, acqData.Items);
            // Unlike the collar and survey lookups, the assay, geology and geophysics lookups also
            // receive the page index, and the geophysics one also receives the stream index.
            SetFields(connection.GetAssayFieldDefinitions(fieldnames,pageIndex));
            Filter = MarshalAcquireData.MarshalByteArray(acqData.FilterSize, acqData.Filter);
        }
        internal virtual void GetData(AcqAssaySelection acqData)
        {
            acqData.FormDefinition = FormDefinitionName;
            acqData.Category = FormCategory;

            /* Output fields are defined without using a unique ID */
            acqData.Items = MarshalAcquireData.CopyToPointer(fields);
            acqData.NumItems = (uint)fields.Count;

            acqData.Filter = MarshalAcquireData.CopyToPointer(Filter, out acqData.FilterSize);
        }
        internal virtual void SetData(int pageIndex, SybeViaConnection connection, AcqGeolSelection acqData)
        {
            FormDefinitionName = acqData.FormDefinition;
            FormCategory = acqData.Category;

            string[] fieldnames = MarshalAcquireData.MarshalStringArray(acqData.NumGeologyItems, acqData.GeologyItems);
            SetFields(connection.GetGeologyFieldDefinitions(fieldnames, pageIndex));
            Filter = MarshalAcquireData.MarshalByteArray(acqData.GeologyFilterSize, acqData.GeologyFilter);
        }
        internal virtual void GetData(AcqGeolSelection acqData)
        {
            acqData.FormDefinition = FormDefinitionName;
            acqData.Category = FormCategory;

            /* Output fields are defined without using a unique ID */
            acqData.GeologyItems = MarshalAcquireData.CopyToPointer(fields);
            acqData.NumGeologyItems = (uint) fields.Count;

            acqData.GeologyFilter = MarshalAcquireData.CopyToPointer(Filter, out acqData.GeologyFilterSize);
        }
        internal virtual void SetData(int streamIndex, int pageIndex, SybeViaConnection connection, AcqGeophysSelection acqData)
        {
            // Writes the backing fields directly, which has the same effect as the property
            // setters used by the other Set methods.
            formDefinitionName = acqData.pFormDefinition;
            formCategory = acqData.pCategory;

            string[] fieldnames = MarshalAcquireData.MarshalStringArray(acqData.NumItems, acqData.pItems);
            SetFields(connection.GetGeophysicsFieldDefinitions(fieldnames, streamIndex, pageIndex));
            Filter = MarshalAcquireData.MarshalByteArray(acqData.FilterSize, acqData.pFilter);
        }
        internal virtual void GetData(AcqGeophysSelection acqData)
        {
            acqData.pFormDefinition = FormDefinitionName;
            acqData.pCategory = FormCategory;

            /* Output fields are defined without using a unique ID */
            acqData.pItems = MarshalAcquireData.CopyToPointer(fields);
            acqData.NumItems = (uint)fields.Count;

            acqData.pFilter = MarshalAcquireData.CopyToPointer(Filter, out acqData.FilterSize);
        }

        internal virtual void LogData(StreamWriter writer)
        {
            writer.WriteLine("Form definition: " + FormDefinitionName + " Category: " + FormCategory);
            // Lengths are printed with format D in the invariant culture, so a 12-byte filter
            // gives "Filter size: 12".
            writer.WriteLine("Filter size: " + Filter.Length.ToString("D", CultureInfo.InvariantCulture));
            writer.WriteLine("Order size: " + Order.Length.ToString("D", CultureInfo.InvariantCulture));

            writer.WriteLine("Selected fields");
            // Each element is cast to Definitions.Field, so every entry in Fields must be of that
            // type or the loop throws InvalidCastException.
            foreach (Definitions.Field field in Fields)
                field.LogData(writer);
            writer.WriteLine(string.Empty);
        }
        /// <summary>
        /// Clears before copying, so each Set replaces the selected fields instead of appending to
        /// them; the parameter shadows the field, hence this.fields.
        /// </summary>
        private void SetFields(IEnumerable<Definitions.IField> fields)
        {
            this.fields.Clear();
            foreach (Definitions.IField field in fields)
            {
                this.fields.Add(field);
            }
        }
    }
}
