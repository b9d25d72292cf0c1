/*
 * Serializes object graphs to XML, either into an in-memory string builder or onto a
 * caller-supplied stream, by wrapping a System.Xml writer. Objects are written by calling back
 * into the element, attribute and value methods here, through ToXml or Serialize. Collections and
 * dictionaries are written as fixed element layouts around those calls. Per-instance state is
 * shared across calls: a flag that declares the custom "q" namespace once, a map that turns
 * repeated objects into reference elements, and a type-keyed scope bag. Every start element must
 * be matched by an end element in nesting order.
 */
namespace Acquire.Library.Xml
{
    public class XmlWriter : Acquire.Library.Serialization.IWriter, System.IDisposable
    {
        internal const string ReferenceElement = "XmlReference";

        internal const string NameAttribute = "CompoundName";

        internal const string ObjectReferenceElementName = "Reference";

        internal const string ObjectIdAttributeName = "ObjectId";

        /// <summary>
        /// Namespace URI built from this class's full type name; it is bound to the "q" prefix on
        /// the first element and qualifies the reference element and id attributes.
        /// </summary>
        internal static readonly string CustomNamespace = "urn:" + typeof(XmlWriter).FullName;

        private readonly System.Xml.XmlWriter xmlWriter;

        private readonly System.Text.StringBuilder stringBuilder;

        private readonly Serialization.SerializationVersion version;

        /// <summary>
        /// Arbitrary per-writer context keyed by the exact type argument used when storing it;
        /// values live as long as the writer.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<System.Type, object> scopeData =
            new System.Collections.Generic.Dictionary<System.Type, object>();

        /// <summary>
        /// Created lazily on the first WriteReference call; maps each object already written to its
        /// numeric id, using the object's own Equals and GetHashCode.
        /// </summary>
        private System.Collections.Generic.IDictionary<IXmlObject, int> idsByObject;

        /// <summary>
        /// Set once the xmlns:q declaration has been emitted, so only the first element started
        /// through WriteStartElement(string) carries it.
        /// </summary>
        private bool isNamespaceAdded;

        /// <summary>
        /// Last id handed out; starts at 0, so the first object registered gets id 1.
        /// </summary>
        private int lastId;

        public XmlWriter(
            System.Xml.XmlWriterSettings settings,
            Acquire.Library.Serialization.SerializationVersion version = Serialization.SerializationVersion.Default)
        {
            if (settings == null)
            {
                throw new System.ArgumentNullException("settings");
            }

            this.InlineOnly = false;

            // Version 2 is currently opt in by the code actually creating
            // the serializer - this is a workaround.
            this.version = version == Serialization.SerializationVersion.Default
                               ? Serialization.SerializationVersion.Version2
                               : version;

            this.stringBuilder = new System.Text.StringBuilder();
            // Output is buffered into stringBuilder through a text writer that is given
            // settings.Encoding, so ToString can return the document text.
            this.xmlWriter = System.Xml.XmlWriter.Create(
                new StringWriterWithEncoding(
                    this.stringBuilder, System.Globalization.CultureInfo.InvariantCulture, settings.Encoding),
                    settings);
        }

        public XmlWriter(
            System.Xml.XmlWriterSettings settings,
            System.IO.Stream stream,
            Acquire.Library.Serialization.SerializationVersion version = Serialization.SerializationVersion.Default)
        {
            if (settings == null)
            {
                throw new System.ArgumentNullException("settings");
            }

            this.InlineOnly = false;
            // An unspecified version resolves to Version1 for stream output.
            this.version = version == Serialization.SerializationVersion.Default
                               ? Serialization.SerializationVersion.Version1
                               : version;

            // With this constructor the XML goes to the stream, so the builder is never written
            // and StringBuilder and ToString show no output.
            this.stringBuilder = new System.Text.StringBuilder();
            // Whether closing this writer also closes the stream follows settings.CloseOutput.
            this.xmlWriter = System.Xml.XmlWriter.Create(stream, settings);
        }

        /// <summary>
        /// Leaves xmlWriter null and version at its default; Dispose tolerates the null writer
        /// through its null-conditional call.
        /// </summary>
        internal XmlWriter()
        {
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="XmlWriter"/> class. 
        /// </summary>
        ~XmlWriter()
        {
            // Passes false, so the finalizer never closes the underlying writer; only an explicit
            // Dispose or Close does.
            this.Dispose(false);
        }

        public bool InlineOnly { get; set; }

        public virtual Serialization.SerializationVersion OutputVersion
        {
            get
            {
                return this.version;
            }
        }

        public virtual Serialization.SerializationFormat OutputFormat
        {
            get
            {
                return Acquire.Library.Serialization.SerializationFormat.Xml;
            }
        }

        public virtual bool CompressOutput
        {
            get
            {
                return false;
            }
        }

        public virtual System.Text.StringBuilder StringBuilder
        {
            get
            {
                return this.stringBuilder;
            }
        }

        /// <summary>
        /// Lookup is by exact type: after SetScopeData&lt;Derived&gt;(x),
        /// ResolveScopeData&lt;Derived&gt;() returns x but ResolveScopeData&lt;Base&gt;() returns
        /// null, as does any type never set.
        /// </summary>
        public T ResolveScopeData<T>()
            where T : class
        {
            object data;

            if (this.scopeData.TryGetValue(typeof(T), out data))
            {
                return data as T;
            }

            return null;
        }

        public void SetScopeData<T>(T scopeDataValue)
            where T : class
        {
            // Overwrites any earlier value for the same type; storing null makes later lookups
            // return null.
            this.scopeData[typeof(T)] = scopeDataValue;
        }

        /// <summary>
        /// Opens an element named by the object's ElementName, lets ToXml add attributes and
        /// content inside it, then closes it; a null object writes nothing.
        /// </summary>
        public virtual void WriteObject(IXmlObject xmlObject)
        {
            if (xmlObject == null)
            {
                return;
            }

            this.WriteStartElement(xmlObject.ElementName);
            xmlObject.ToXml(this);
            this.xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Unlike the IXmlObject overload, no element is opened here; Serialize alone decides what
        /// is written.
        /// </summary>
        public virtual void WriteObject(Acquire.Library.Serialization.ISerializableObject xmlObject)
        {
            if (xmlObject == null)
            {
                return;
            }

            xmlObject.Serialize(this);
        }

        /// <summary>
        /// Produces two nested elements: with name "Owner" and an object whose ElementName is
        /// "Person", the output is &lt;Owner&gt;&lt;Person .../&gt;&lt;/Owner&gt;. A null object
        /// writes neither element.
        /// </summary>
        public virtual void WriteObject(string name, IXmlObject xmlObject)
        {
            if (name == null)
            {
                throw new System.ArgumentNullException("name");
            }

            if (xmlObject != null)
            {
                this.WriteStartElement(name);
                this.WriteObject(xmlObject);
                this.xmlWriter.WriteEndElement();
            }
        }

        public virtual void WriteObject(string name, Acquire.Library.Serialization.ISerializableObject xmlObject)
        {
            if (name == null)
            {
                throw new System.ArgumentNullException("name");
            }

            if (xmlObject != null)
            {
                this.WriteStartElement(name);
                this.WriteObject(xmlObject);
                this.xmlWriter.WriteEndElement();
            }
        }

        public virtual void WriteObject(string name, string serialisedObject)
        {
            if (name == null)
            {
                throw new System.ArgumentNullException("name");
            }

            if (serialisedObject != null)
            {
                // Checked through XmlScope.IsXml before insertion, because WriteRaw copies the
                // text into the output without escaping.
                if (!XmlScope.IsXml(serialisedObject))
                {
                    throw new System.ArgumentException(
                        "Text does not contain XML.",
                        "serialisedObject");
                }

                this.WriteStartElement(name);
                this.xmlWriter.WriteRaw(serialisedObject);
                this.xmlWriter.WriteEndElement();
            }
        }

        public virtual bool CanWriteRaw(string serialisedObject)
        {
            return XmlScope.IsXml(serialisedObject);
        }

        /// <summary>
        /// Writes straight to the underlying writer, so unlike WriteStartElement(string) this never
        /// adds the namespace declaration; must be paired with EndCollection.
        /// </summary>
        public virtual void StartCollection(string name)
        {
            if (name == null)
            {
                throw new System.ArgumentNullException("name");
            }

            this.xmlWriter.WriteStartElement(name);
        }

        public virtual void EndCollection()
        {
            this.xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// The collection name is checked for null inside StartCollection, after the items check;
        /// null items are skipped by WriteObject and leave no element.
        /// </summary>
        public virtual void WriteCollection(string name, System.Collections.Generic.IEnumerable<IXmlObject> xmlObjects)
        {
            if (xmlObjects == null)
            {
                throw new System.ArgumentNullException("xmlObjects");
            }

            this.StartCollection(name);

            foreach (var xmlObject in xmlObjects)
            {
                this.WriteObject(xmlObject);
            }

            this.EndCollection();
        }

        public virtual void WriteCollection(string name, System.Collections.Generic.IEnumerable<Acquire.Library.Serialization.ISerializableObject> xmlObjects)
        {
            if (name == null)
            {
                throw new System.ArgumentNullException("name");
            }

            if (xmlObjects == null)
            {
                throw new System.ArgumentNullException("xmlObjects");
            }

            this.xmlWriter.WriteStartElement(name);

            foreach (var xmlObject in xmlObjects)
            {
                this.WriteObject(xmlObject);
            }

            this.xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Each value becomes a text element, e.g. values "a" and "b" with elementName "Item" give
        /// &lt;collectionName&gt;&lt;Item&gt;a&lt;/Item&gt;&lt;Item&gt;b&lt;/Item&gt;&lt;/collectionName&gt;.
        /// </summary>
        public virtual void WriteCollection(
            string collectionName, string elementName, System.Collections.Generic.IEnumerable<string> values)
        {
            if (collectionName == null)
            {
                throw new System.ArgumentNullException("collectionName");
            }

            if (elementName == null)
            {
                throw new System.ArgumentNullException("elementName");
            }

            if (values == null)
            {
                throw new System.ArgumentNullException("values");
            }

            this.xmlWriter.WriteStartElement(collectionName);

            foreach (var value in values)
            {
                this.xmlWriter.WriteElementString(elementName, value);
            }

            this.xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Each entry becomes an empty kv element carrying Key and Value attributes formatted with
        /// the invariant culture, so a double key 1.5 is written as "1.5" whatever the current
        /// culture.
        /// </summary>
        public virtual void WritePrimitiveDictionary<TKey, TValue>(
            string name, System.Collections.Generic.IDictionary<TKey, TValue> dictionary)
                where TKey : System.IConvertible
                where TValue : System.IConvertible
        {
            if (name == null)
            {
                throw new System.ArgumentNullException("name");
            }

            if (dictionary == null)
            {
                throw new System.ArgumentNullException("dictionary");
            }

            // Goes through WriteStartElement(string), so this element gets the xmlns:q declaration
            // if it is the first one written.
            this.WriteStartElement(name);

            foreach (var kvp in dictionary)
            {
                this.WriteStartElement("kv");
                this.WriteAttribute("Key", System.Convert.ToString(kvp.Key, System.Globalization.CultureInfo.InvariantCulture));
                this.WriteAttribute("Value", System.Convert.ToString(kvp.Value, System.Globalization.CultureInfo.InvariantCulture));
                this.WriteEndElement();
            } 

            this.WriteEndElement();
        }

        /// <summary>
        /// Layout is &lt;name&gt;&lt;KeyValue
        /// Key="..."&gt;&lt;Values&gt;...&lt;/Values&gt;&lt;/KeyValue&gt;&lt;/name&gt;, one
        /// KeyValue per entry, with the values written by WriteCollection.
        /// </summary>
        public virtual void WriteCollectionDictionary<TKey, TValue>(
            string name, System.Collections.Generic.IDictionary<TKey, TValue> dictionary)
                where TKey : System.IConvertible
                where TValue : System.Collections.Generic.IEnumerable<IXmlObject>
        {
            if (name == null)
            {
                throw new System.ArgumentNullException("name");
            }

            if (dictionary == null)
            {
                throw new System.ArgumentNullException("dictionary");
            }

            this.xmlWriter.WriteStartElement(name);

            foreach (var kvp in dictionary)
            {
                this.xmlWriter.WriteStartElement("KeyValue");
                this.xmlWriter.WriteAttributeString(
                    "Key", System.Convert.ToString(kvp.Key, System.Globalization.CultureInfo.InvariantCulture));

                // A null value collection makes WriteCollection throw ArgumentNullException,
                // leaving the elements opened so far unclosed.
                this.WriteCollection("Values", kvp.Value);

                this.xmlWriter.WriteEndElement();
            }

            this.xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Writes all keys under Keys and then all values under Values in two passes, so a reader
        /// pairs them by position. A null value writes nothing and leaves Values with fewer
        /// children than Keys.
        /// </summary>
        public virtual void WriteDictionary<TKey, TValue>(
            string name, System.Collections.Generic.IDictionary<TKey, TValue> dictionary)
                where TKey : IXmlObject
                where TValue : IXmlObject
        {
            if (name == null)
            {
                throw new System.ArgumentNullException("name");
            }

            if (dictionary == null)
            {
                throw new System.ArgumentNullException("dictionary");
            }

            this.xmlWriter.WriteStartElement(name);

            this.xmlWriter.WriteStartElement("Keys");

            foreach (var kvp in dictionary)
            {
                this.WriteObject(kvp.Key);
            }

            this.xmlWriter.WriteEndElement();

            this.xmlWriter.WriteStartElement("Values");

            foreach (var kvp in dictionary)
            {
                this.WriteObject(kvp.Value);
            }

            this.xmlWriter.WriteEndElement();

            this.xmlWriter.WriteEndElement();
        }

        public virtual void WriteAttribute(string name, string value)
        {
            this.xmlWriter.WriteAttributeString(name, value);
        }

        public virtual void WriteAttribute(string name, int value)
        {
            this.xmlWriter.WriteAttributeString(
                name, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Attributes with a default are omitted when the value equals it, so a reader must apply
        /// the same default. WriteAttribute("Count", 3, 0) writes Count="3", while a value of 0
        /// writes nothing.
        /// </summary>
        public virtual void WriteAttribute(string name, bool value, bool defaultValue)
        {
            if (value != defaultValue)
            {
                // bool.ToString() gives "True" or "False", the same text the invariant-culture
                // overloads produce.
                this.xmlWriter.WriteAttributeString(name, value.ToString());
            }
        }

        public virtual void WriteAttribute(string name, string value, string defaultValue)
        {
            if (value != defaultValue)
            {
                this.xmlWriter.WriteAttributeString(name, value);
            }
        }

        public virtual void WriteAttribute(string name, int value, int defaultValue)
        {
            if (value != defaultValue)
            {
                this.xmlWriter.WriteAttributeString(
                    name, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        public virtual void WriteAttribute(string name, System.DateTime value, System.DateTime defaultValue)
        {
            if (value != defaultValue)
            {
                // Uses the invariant general date format rather than the XML Schema dateTime
                // format that WriteValue(DateTime) produces.
                this.xmlWriter.WriteAttributeString(
                    name, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
        }
        
        public virtual void WriteAttribute(string name, double value)
        {
            this.xmlWriter.WriteAttributeString(
                name, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        public virtual void WriteAttribute(string name, double value, double defaultValue)
        {
            // NaN never compares equal, so a NaN value is always written even when the default is
            // NaN.
            if (value != defaultValue)
            {
                this.xmlWriter.WriteAttributeString(
                    name, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        public virtual void WriteAttribute(string name, bool value)
        {
            this.xmlWriter.WriteAttributeString(name, value.ToString());
        }

        public virtual void WriteAttributeBool(string name, string ns, bool value)
        {
            this.xmlWriter.WriteAttributeString(name, ns, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }
        
        public virtual void WriteAttributeString(string name, string ns, string value)
        {
            this.xmlWriter.WriteAttributeString(name, ns, value);
        }

        public virtual void WriteAttributeInt(string name, string ns, int value)
        {
            this.xmlWriter.WriteAttributeString(
                name, ns, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// For an enum the invariant ToString gives the member name, or the number if the value
        /// matches no member.
        /// </summary>
        public virtual void WriteAttribute<TEnum>(string name, TEnum value)
            where TEnum : struct, System.IConvertible, System.IComparable, System.IFormattable
        {
            this.xmlWriter.WriteAttributeString(name, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        public virtual void WriteAttribute<TEnum>(string name, TEnum value, TEnum defaultValue)
            where TEnum : struct, System.IConvertible, System.IComparable, System.IFormattable
        {
            // Compared through boxed Equals, so two enum values with the same underlying number
            // count as equal.
            if (!value.Equals(defaultValue))
            {
                this.xmlWriter.WriteAttributeString(name, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        public virtual void WriteValue(int value)
        {
            this.xmlWriter.WriteValue(value);
        }

        public virtual void WriteValue(long value)
        {
            this.xmlWriter.WriteValue(value);
        }

        public virtual void WriteValue(double value)
        {
            this.xmlWriter.WriteValue(value);
        }

        public virtual void WriteValue(string value)
        {
            this.xmlWriter.WriteValue(value);
        }

        public virtual void WriteValue(System.DateTime value)
        {
            this.xmlWriter.WriteValue(value);
        }

        public virtual void WriteValue(bool value)
        {
            this.xmlWriter.WriteValue(value);
        }

        /// <summary>
        /// Nulls leave no trace in the XML, so readers treat an absent element or attribute as
        /// null.
        /// </summary>
        public virtual void WriteNull()
        {
        }

        public virtual void WriteStartElement(string name)
        {
            this.xmlWriter.WriteStartElement(name);

            if (!this.isNamespaceAdded)
            {
                // Binds the prefix "q" to CustomNamespace on the first element, so later names
                // qualified with that namespace reuse the "q" prefix.
                this.xmlWriter.WriteAttributeString("xmlns", "q", null, CustomNamespace);
                this.isNamespaceAdded = true;
            }
        }

        /// <summary>
        /// Does not touch the namespace flag; the writer binds ns to an existing or generated
        /// prefix itself.
        /// </summary>
        public virtual void WriteStartElement(string name, string ns)
        {
            this.xmlWriter.WriteStartElement(name, ns);
        }

        public virtual void WriteEndElement()
        {
            this.xmlWriter.WriteEndElement();
        }

        public virtual void WriteStartContent()
        {
        }

        public virtual void EndWrite()
        {
        }

        public override string ToString()
        {
            // Flushes first so output still buffered in the XML writer appears in the returned
            // text.
            this.xmlWriter.Flush();
            return this.stringBuilder.ToString();
        }

        public void Flush()
        {
            this.xmlWriter.Flush();
        }

        public void Close()
        {
            this.Dispose();
        }

        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Emits q:ObjectId with lastId, which right after a WriteReference call that returned
        /// false is the id just assigned to that object; an element must be open to take the
        /// attribute.
        /// </summary>
        internal void WriteReferenceId()
        {
            this.WriteAttributeString(
                ObjectIdAttributeName,
                CustomNamespace,
                this.lastId.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Returns true after writing a q:Reference element that points at an earlier id, or false
        /// after registering the object under a new id so the caller writes it in full. For objects
        /// A, B, A the calls return false (id 1), false (id 2), then true with ObjectId="1".
        /// </summary>
        internal bool WriteReference(IXmlObject xmlObject)
        {
            int id;

            // The first call only creates the map and falls through to register the object, since
            // an empty map can hold no match.
            if (this.idsByObject == null)
            {
                this.idsByObject = new System.Collections.Generic.Dictionary<IXmlObject, int>();
            }
            else if (this.idsByObject.TryGetValue(xmlObject, out id))
            {
                this.WriteStartElement(ObjectReferenceElementName, CustomNamespace);
                this.WriteAttributeString(
                    ObjectIdAttributeName,
                    CustomNamespace,
                    id.ToString(System.Globalization.CultureInfo.InvariantCulture));

                this.WriteEndElement();
                return true;
            }

            // Pre-increment makes lastId equal the new id, which WriteReferenceId then reads. A
            // null object is rejected by the dictionary with ArgumentNullException.
            this.idsByObject[xmlObject] = ++this.lastId;
            return false;
        }

        protected virtual void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                // Only the explicit disposal path closes the XML writer, which also flushes its
                // pending output.
                this.xmlWriter?.Close();
            }
        }
    }
}
