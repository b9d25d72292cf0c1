namespace Acquire.Library.Serialization
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Text;

    using Acquire.Library.Xml;

    using Newtonsoft.Json;

    /// <summary>
    /// Writes objects as JSON in the form <see cref="JsonReader"/> presents as XML: each element is
    /// an object whose "_type" holds the element name, attributes are its properties, and text or
    /// child elements go under "_value" (child elements as an array of objects).
    /// </summary>
    internal class JsonWriter : Acquire.Library.Xml.XmlWriter
    {
        private const string ValueProperty = "_value";

        private const string TypeProperty = "_type";

        private readonly StringBuilder stringBuilder = new StringBuilder();

        private readonly JsonTextWriter jsonWriter;

        /// <summary>
        /// One entry per open element: true once its "_value" array of child elements is open.
        /// </summary>
        private readonly Stack<bool> childrenStarted = new Stack<bool>();

        internal JsonWriter()
        {
            this.jsonWriter = new JsonTextWriter(new StringWriter(this.stringBuilder, CultureInfo.InvariantCulture));
        }

        public override void WriteObject(IXmlObject xmlObject)
        {
            if (xmlObject == null)
            {
                return;
            }

            this.WriteStartElement(xmlObject.ElementName);
            xmlObject.ToXml(this);
            this.WriteEndElement();
        }

        public override void WriteAttribute(string name, string value)
        {
            this.jsonWriter.WritePropertyName(name);
            this.jsonWriter.WriteValue(value);
        }

        public override void WriteValue(string value)
        {
            this.jsonWriter.WritePropertyName(ValueProperty);
            this.jsonWriter.WriteValue(value);
        }

        public override void WriteStartElement(string name)
        {
            // The first child of an element opens the parent's "_value" array.
            if (this.childrenStarted.Count > 0 && !this.childrenStarted.Peek())
            {
                this.childrenStarted.Pop();
                this.childrenStarted.Push(true);
                this.jsonWriter.WritePropertyName(ValueProperty);
                this.jsonWriter.WriteStartArray();
            }

            this.jsonWriter.WriteStartObject();
            this.jsonWriter.WritePropertyName(TypeProperty);
            this.jsonWriter.WriteValue(name);
            this.childrenStarted.Push(false);
        }

        public override void WriteEndElement()
        {
            if (this.childrenStarted.Pop())
            {
                this.jsonWriter.WriteEndArray();
            }

            this.jsonWriter.WriteEndObject();
        }

        public override string ToString()
        {
            this.jsonWriter.Flush();
            return this.stringBuilder.ToString();
        }

        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                this.jsonWriter.Close();
            }

            base.Dispose(isDisposing);
        }
    }
}
