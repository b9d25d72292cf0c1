/*
 * Exposes a JSON document through the XmlReader API so that XML-based consumers can read it. On
 * the first Read, the whole root object is parsed from the Json.NET JsonTextReader into two
 * parallel arrays, names and values. Each object takes one header slot, holding its type name and
 * its end position, followed by MaxAttributes attribute slots, the last of which is kept for the
 * '_value' entry; nested objects and arrays are laid out after that block. Later Read calls only
 * walk the arrays using the cursor (current), the end of the open frame (end) and the per-depth
 * stacks (ends, localNames), so PushObject, PopObject and the Text/EndElement steps must keep
 * these in step. Scalar properties become attributes, '_value' becomes the element's text, and a
 * '_type' string names the element.
 */
namespace Acquire.Library.Serialization
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Xml;

    using Newtonsoft.Json;

    /// <summary>
    /// Provides a non-cached, read-only, forward-only
    /// XML reader for Javascript Object Notation (JSON).
    /// </summary>
    public class JsonReader : XmlReader, IReader
    {
        #region Constructors and Destructors

        /// <summary>Initializes a new instance of the <see cref="JsonReader"/> class.</summary>
        private JsonReader(JsonTextReader text, XmlNameTable nameTable)
        {
            this.text = text;
            this.nameTable = nameTable;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets input textual format expected by the reader.
        /// </summary>
        public SerializationFormat InputFormat => SerializationFormat.Json;

        /// <summary>
        /// Gets the type of the current node.
        /// </summary>
        /// <value>
        /// The type of the current node.
        /// </value>
        public override System.Xml.XmlNodeType NodeType => this.nodeType;

        /// <summary>
        /// Names may carry a prefix before the first colon, as searched for by GetAttribute(string,
        /// Uri); only the part after it is reported, so "q:id" gives "id".
        /// </summary>
        public override string LocalName
        {
            get
            {
                if (this.localName == null)
                {
                    return string.Empty;
                }
                else
                {
                    int i = this.localName.IndexOf(":", StringComparison.Ordinal);
                    if (i >= 0)
                    {
                        return this.localName.Substring(i + 1);
                    }
                    else
                    {
                        return this.localName;
                    }
                }
            }
        }

        /// <summary>
        /// The prefix before the first colon is resolved through LookupNamespace, so only "q" maps
        /// to a namespace and any other prefix yields null; a name without a colon yields the empty
        /// string.
        /// </summary>
        public override string NamespaceURI
        {
            get
            {
                if (this.localName == null)
                {
                    return string.Empty;
                }

                int i = this.localName.IndexOf(":", StringComparison.Ordinal);
                return i >= 0 ? this.LookupNamespace(this.localName.Substring(0, i)) : string.Empty;
            }
        }

        /// <summary>
        /// Prefixes are handled inside LocalName and NamespaceURI instead, so no prefix is ever
        /// reported.
        /// </summary>
        public override string Prefix => string.Empty;

        public override string Value
        {
            get
            {
                if (this.nodeType != System.Xml.XmlNodeType.Text && this.nodeType != System.Xml.XmlNodeType.Attribute)
                {
                    return string.Empty;
                }

                // On an attribute, current sits on its slot. On element text, Read has stepped
                // back onto the '_value' slot. On array text, current sits on an ArrayValue slot.
                var value = this.values[this.current];
                return value == null ? string.Empty : ToXmlText(value);
            }
        }

        public override int Depth => this.depth;

        public override string BaseURI => throw new NotSupportedException();

        public override bool IsEmptyElement
        {
            get
            {
                // current is the first attribute slot, so current + MaxAttributes is the slot
                // after the header block; a header at slot 0 gives attributes 1..10 and i = 11.
                // The element is empty only when nothing follows the block (end == i) and the
                // '_value' slot at i - 1 is unused.
                int i = this.current + MaxAttributes;
                return i == this.end && this.names[i - 1] == null;
            }
        }

        public override int AttributeCount
        {
            get
            {
                if (this.nodeType != System.Xml.XmlNodeType.Element)
                {
                    return 0;
                }

                int i = this.current;
                int count = 0;
                // Attributes fill slots in order from current, so the first unused slot ends the
                // list; the '_value' slot is skipped because it is element text, not an attribute.
                while (i != this.end && this.names[i] != null)
                {
                    if (this.names[i] != ValueAttribute)
                    {
                        count++;
                    }

                    i++;
                }

                return count;
            }
        }

        /// <summary>
        /// nodeType is None before the first Read as well, which is why ReadState tests for the
        /// initial state before EOF.
        /// </summary>
        public override bool EOF => this.nodeType == System.Xml.XmlNodeType.None;

        public override ReadState ReadState
        {
            get
            {
                // Nothing has been parsed yet, and the Json.NET reader has not moved.
                if (this.count == 0 && this.text.TokenType == JsonToken.None)
                {
                    return System.Xml.ReadState.Initial;
                }
                else if (this.EOF)
                {
                    return System.Xml.ReadState.EndOfFile;
                }
                else
                {
                    return System.Xml.ReadState.Interactive;
                }
            }
        }

        public override XmlNameTable NameTable => this.nameTable;

        /// <summary>
        /// Gives callers the underlying Json.NET reader, for example to change its settings before
        /// the first Read.
        /// </summary>
        public JsonTextReader TextReader => this.text;

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Wraps the stream in a StreamReader, which detects the encoding from a byte order mark,
        /// and delegates to Create(TextReader).
        /// </summary>
        public static JsonReader Create(Stream input)
        {
            return Create(new StreamReader(input));
        }

        /// <summary>
        /// Creates a reader over the specified JSON text.
        /// </summary>
        /// <param name="input">The JSON text to read.</param>
        /// <returns><see cref="JsonReader"/>.</returns>
        public static JsonReader Create(TextReader input)
        {
            JsonTextReader text = new JsonTextReader(input);
            // Json.NET converts parsed dates to local time, so ToXmlText writes them with the
            // local offset.
            text.DateTimeZoneHandling = DateTimeZoneHandling.Local;
            return new JsonReader(text, new NameFlyweight());
        }

        public static JsonReader Create(TextReader input, XmlNameTable nameTable)
        {
            JsonTextReader text = new JsonTextReader(input);
            text.DateTimeZoneHandling = DateTimeZoneHandling.Local;
            // A null name table falls back to a fresh interning table, as Create(TextReader) uses.
            return new JsonReader(text, nameTable == null ? new NameFlyweight() : nameTable);
        }

        public override string GetAttribute(string name)
        {
            int i = this.current;
            while (i != this.end && this.names[i] != null)
            {
                // Names are compared by string value, including any "q:" prefix.
                if (this.names[i] == name)
                {
                    var value = this.values[i];
                    if (value == null)
                    {
                        return null;
                    }

                    var result = ToXmlText(value);
                    // An empty string is reported as absent, so a property with the value "" reads
                    // the same as a missing one.
                    return string.IsNullOrEmpty(result) ? null : result;
                }

                i++;
            }

            return null;
        }

        public virtual string GetAttribute(string name, Uri namespaceUri)
        {
            // The library's custom namespace is stored under the prefix "q", mirrored by
            // LookupNamespace; any other namespace is used verbatim, so "urn:x" with the name "id"
            // searches for "urn:x:id".
            string uri = namespaceUri.OriginalString == Acquire.Library.Xml.XmlWriter.CustomNamespace ? "q" : namespaceUri.OriginalString;
            return this.GetAttribute(uri + ":" + name);
        }

        public override string GetAttribute(string name, string namespaceUri)
        {
            // An empty namespace names an attribute without a prefix.
            if (string.IsNullOrEmpty(namespaceUri))
            {
                return this.GetAttribute(name);
            }

            // A non-empty namespace must parse as an absolute Uri, or the Uri constructor throws.
            return this.GetAttribute(name, new Uri(namespaceUri));
        }

        public override string GetAttribute(int i)
        {
            // i counts from the first attribute slot; an index past the used slots throws, and a
            // null JSON value gives null.
            int position = this.current + i;
            if (position >= this.end || this.names[position] == null)
            {
                throw new ArgumentOutOfRangeException(nameof(i));
            }

            return this.values[position] == null ? null : ToXmlText(this.values[position]);
        }

        /// <summary>
        /// Attributes can only be visited in order, through MoveToFirstAttribute and
        /// MoveToNextAttribute.
        /// </summary>
        public override bool MoveToAttribute(string name)
        {
            throw new NotSupportedException();
        }

        public override bool MoveToAttribute(string name, string ns)
        {
            throw new NotSupportedException();
        }

        public override bool MoveToFirstAttribute()
        {
            if (this.nodeType != System.Xml.XmlNodeType.Element)
            {
                return false;
            }

            while (this.current != this.end && this.names[this.current] != null)
            {
                if (this.names[this.current] != ValueAttribute)
                {
                    // Remembers the first attribute slot so that MoveToElement can return; the
                    // header slot just before it holds the element name.
                    this.currentElement = this.current;
                    this.nodeType = System.Xml.XmlNodeType.Attribute;
                    this.localName = this.names[this.current];
                    return true;
                }

                this.current++;
            }

            return false;
        }

        public override bool MoveToNextAttribute()
        {
            // On the element itself, the next attribute is the first one.
            if (this.nodeType == System.Xml.XmlNodeType.Element)
            {
                // Delegating here keeps currentElement set for a later MoveToElement.
                return this.MoveToFirstAttribute();
            }

            // Attribute slots are contiguous, so the next candidate is the following slot; an
            // unused slot or end stops the scan.
            this.current++;
            while (this.current != this.end && this.names[this.current] != null)
            {
                if (this.names[this.current] != ValueAttribute)
                {
                    this.nodeType = System.Xml.XmlNodeType.Attribute;
                    this.localName = this.names[this.current];
                    return true;
                }

                this.current++;
            }

            return false;
        }

        public override bool MoveToElement()
        {
            // ReadAttributeValue leaves the reader on the attribute's text.
            if ((this.nodeType == System.Xml.XmlNodeType.Attribute || this.nodeType == System.Xml.XmlNodeType.Text) && this.currentElement > -1)
            {
                this.current = this.currentElement;
                // The element name is in the header slot, one before the first attribute slot.
                // Clearing currentElement makes a second call return false.
                this.localName = this.names[this.current - 1];
                this.currentElement = -1;
                this.nodeType = System.Xml.XmlNodeType.Element;
                return true;
            }

            return false;
        }

        public override bool ReadAttributeValue()
        {
            // Attributes only have one value: the first call moves onto it as text, the next ends.
            if (this.nodeType != System.Xml.XmlNodeType.Attribute)
            {
                return false;
            }

            // The text node reuses the attribute's slot, so Value is unchanged; a second call sees
            // Text and returns false.
            this.nodeType = System.Xml.XmlNodeType.Text;
            return true;
        }

        public override bool Read()
        {
            // Once the cursor reaches the last parsed slot at root level, the document is
            // finished.
            if (this.current == this.count && this.depth == 0)
            {
                return false;
            }

            // On the first call, the entire root object is parsed into the arrays before the root
            // element is returned; input that does not start with an object yields false.
            if (this.count == 0)
            {
                if (this.text.Read() && this.text.TokenType == JsonToken.StartObject)
                {
                    this.ReadObject();
                    this.current = 1;
                    // The root header is slot 0. Its value is the position after the whole
                    // document, and its name is the '_type' value, or null if the object had none.
                    this.end = (int)this.values[0];
                    this.localName = this.names[0];
                    this.nodeType = System.Xml.XmlNodeType.Element;
                    return true;
                }

                return false;
            }

            // Text is either an element's '_value', followed by EndElement, or one item of an
            // array of plain values.
            if (this.nodeType == System.Xml.XmlNodeType.Text)
            {
                if (this.names[this.current] == ArrayValue)
                {
                    this.current++;
                    if (this.current == this.end)
                    {
                        // Inside a nested array the parent frame is the ArrayToken one, so only an
                        // EndElement is reported; otherwise the enclosing element is popped.
                        if (this.localNames[this.depth - 1] == ArrayToken)
                        {
                            this.nodeType = System.Xml.XmlNodeType.EndElement;
                        }
                        else
                        {
                            this.PopObject();
                        }

                        return true;
                    }

                    // Another plain item follows, so the reader stays on Text and reads it next.
                    if (this.names[this.current] == ArrayValue && this.values[this.current] != null)
                    {
                        return true;
                    }

                    // A nested array item is one slot followed by its ArrayToken slot; stepping
                    // onto the token lets the next Read push into it.
                    if (this.names[this.current + 1] == ArrayToken)
                    {
                        this.current++;
                    }

                    this.nodeType = System.Xml.XmlNodeType.Element;
                }
                else
                {
                    // The element text is done; stepping past the '_value' slot returns to the
                    // slot after the header block.
                    this.current++;
                    this.nodeType = System.Xml.XmlNodeType.EndElement;
                }

                return true;
            }

            // After an end tag, the element's frame is closed and the reader moves to the next
            // sibling or to the parent's end.
            if (this.nodeType == System.Xml.XmlNodeType.EndElement)
            {
                this.PopObject();
                return true;
            }

            // end is 0 after a named property slot has been pushed, because that slot stores no
            // end position.
            if (this.end == 0 || this.names[this.current] == ArrayToken)
            {
                // Step into the current element or array without skipping
                // the attribute slots.
                this.PushObject();
            }
            else
            {
                // Skips the attribute slots and lands on the slot after the header block.
                this.current += MaxAttributes;

                // Check for data
                if (this.names[this.current - 1] != null)
                {
                    // This is a node with data
                    this.nodeType = System.Xml.XmlNodeType.Text;
                    // Steps back onto the '_value' slot so that Value reads it.
                    this.current--;
                }
                else if (this.current == this.count)
                {
                    if (this.depth != 0)
                    {
                        // deeper in the _depth, pop up
                        this.PopObject();
                    }
                    else
                    {
                        // Done
                        this.nodeType = System.Xml.XmlNodeType.None;
                        return false;
                    }
                }
                else if (this.current != this.end && this.end != 0)
                {
                    // just a starting node, push
                    this.PushObject();
                }
                else
                {
                    // done, pop up
                    this.PopObject();
                }
            }

            return true;
        }

        /// <summary>
        /// Inverse of the prefix mapping in GetAttribute(string, Uri): only "q" resolves.
        /// </summary>
        public override string LookupNamespace(string prefix)
        {
            return prefix == "q" ? Acquire.Library.Xml.XmlWriter.CustomNamespace : null;
        }

        public override void ResolveEntity()
        {
            throw new NotSupportedException();
        }

        #endregion

        #region Methods

        /// <summary>Gives a JSON value as XML text: lower-case booleans, round-trip dates, invariant numbers.</summary>
        private static string ToXmlText(object value)
        {
            // XML booleans are lower case, whereas bool.ToString gives "True".
            if (value is bool)
            {
                return (bool)value ? "true" : "false";
            }

            if (value is DateTime)
            {
                // The "o" format keeps the date's kind and full precision, so a local time carries
                // its offset.
                return ((DateTime)value).ToString("o", CultureInfo.InvariantCulture);
            }

            // The invariant culture keeps 1.5 as "1.5" on systems that use a comma as decimal
            // separator.
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        protected override void Dispose(bool disposing)
        {
            // Also disposes the Json.NET reader that this reader owns.
            base.Dispose(disposing);
            ((IDisposable)this.text).Dispose();
        }

        #endregion

        /// <summary>
        /// Interns names through a Flyweighter, so equal names read from the JSON share one string
        /// instance; Get also adds, unlike a lookup-only table.
        /// </summary>
        private class NameFlyweight : XmlNameTable
        {
            private Flyweighter<string> flyweighter = new Flyweighter<string>();

            public override string Get(char[] array, int offset, int length)
            {
                return this.flyweighter.Apply(new string(array, offset, length));
            }

            public override string Get(string array)
            {
                return this.flyweighter.Apply(array);
            }

            public override string Add(char[] array, int offset, int length)
            {
                return this.flyweighter.Apply(new string(array, offset, length));
            }

            public override string Add(string array)
            {
                return this.flyweighter.Apply(array);
            }
        }

        #region Constants

        /// <summary>
        /// Size of each object's block after its header slot; the last slot of the block is the
        /// '_value' slot, leaving 9 for attributes.
        /// </summary>
        private const int MaxAttributes = 10;
        /// <summary>
        /// Initial capacity of names and values; NextItem doubles it as needed.
        /// </summary>
        private const int MaxData = 32768;
        /// <summary>
        /// Capacity of the ends and localNames stacks, and so the deepest nesting PushObject
        /// accepts.
        /// </summary>
        private const int MaxDepth = 50;

        /// <summary>
        /// Marks an array frame slot, whose value is the position after the array's items.
        /// </summary>
        private const string ArrayToken = "__Array";
        /// <summary>
        /// Names each array item slot; a plain item keeps its value in the same slot.
        /// </summary>
        private const string ArrayValue = "__ArrayValue";
        /// <summary>
        /// Used as the slot name for an array property read with a null name.
        /// </summary>
        private const string UnnamedCollection = "__UnnamedArray";

        /// <summary>
        /// Property whose value becomes the element's text rather than an attribute.
        /// </summary>
        private const string ValueAttribute = "_value";
        /// <summary>
        /// Property whose string value becomes the element's name.
        /// </summary>
        private const string XmlTypeAttribute = "_type";

        #endregion

        #region Fields

        /// <summary>
        /// End positions of the enclosing frames, indexed by depth and restored by PopObject.
        /// </summary>
        private readonly int[] ends = new int[MaxDepth];

        /// <summary>
        /// Names of the enclosing frames, restored by PopObject; Read checks the top one to tell
        /// nested arrays apart.
        /// </summary>
        private readonly string[] localNames = new string[MaxDepth];

        private readonly JsonTextReader text;

        /// <summary>
        /// Number of slots filled by parsing; once parsing is done it is the total length.
        /// </summary>
        private int count;

        /// <summary>
        /// Cursor into names and values; -1 before the first Read.
        /// </summary>
        private int current = -1;

        /// <summary>
        /// First attribute slot of the element left by MoveToFirstAttribute; -1 when it is not set.
        /// </summary>
        private int currentElement = -1;

        private int depth;

        /// <summary>
        /// Position after the current frame's slots; 0 for a property slot that stores no end.
        /// </summary>
        private int end = -1;

        private string localName;

        private string[] names = new string[MaxData];

        private XmlNameTable nameTable;

        private System.Xml.XmlNodeType nodeType;

        private object[] values = new object[MaxData];

        #endregion

        /// <summary>
        /// Reads all the JSON tokens in a serialized JSON object and commits them
        /// to the reader internal lists.
        /// </summary>
        private void ReadObject()
        {
            // The first slot holds the type name and the position where the object ends,
            // followed by the attribute slots; the last of these holds the "_value" entry.
            int tokenCount = this.count;

            // Reserves the header slot plus MaxAttributes attribute slots; starting at count 0,
            // this fills slots 0..10 and count becomes 11.
            if (this.text.TokenType == JsonToken.StartObject)
            {
                this.NextItem(1 + MaxAttributes);
            }
            else
            {
                throw new XmlException("Invalid JSON");
            }

            // Attributes go from the slot after the header up to, but not including, the '_value'
            // slot.
            int attributeCount = tokenCount + 1;
            int valuePosition = this.count - 1;

            while (this.text.Read() && this.text.TokenType != JsonToken.EndObject)
            {
                // Property names are interned through the name table; the following Read moves
                // from the name to its value.
                string name = this.text.Value == null ? null : this.nameTable.Get(this.text.Value.ToString());
                this.text.Read();

                switch (this.text.TokenType)
                {
                    case JsonToken.String:

                        // '_type' is not stored as an attribute: it renames the element through
                        // the header slot.
                        if (name == XmlTypeAttribute)
                        {
                            this.names[tokenCount] = this.nameTable.Get(this.text.Value.ToString());
                        }
                        else if (name == ValueAttribute)
                        {
                            this.names[valuePosition] = name;
                            this.values[valuePosition] = this.text.Value;
                        }
                        else
                        {
                            // A tenth ordinary attribute would overwrite the '_value' slot, so the
                            // input is rejected.
                            if (attributeCount >= valuePosition)
                            {
                                throw new XmlException("Invalid JSON");
                            }

                            this.names[attributeCount] = name;
                            this.values[attributeCount] = this.text.Value;
                            attributeCount += 1;
                        }

                        break;
                    case JsonToken.Boolean:
                    case JsonToken.Integer:
                    case JsonToken.Float:
                    case JsonToken.Date:

                        if (name == ValueAttribute)
                        {
                            this.names[valuePosition] = name;
                            this.values[valuePosition] = this.text.Value;
                        }
                        else
                        {
                            if (attributeCount >= valuePosition)
                            {
                                throw new XmlException("Invalid JSON");
                            }

                            this.names[attributeCount] = name;
                            this.values[attributeCount] = this.text.Value;
                            attributeCount += 1;
                        }

                        break;
                    case JsonToken.StartArray:

                        // A '_value' array is appended right after the header block with no
                        // ArrayToken frame, item by item until EndArray.
                        if (name == ValueAttribute)
                        {
                            this.text.Read();
                            while (this.text.TokenType != JsonToken.EndArray)
                            {
                                if (this.text.TokenType == JsonToken.StartObject)
                                {
                                    // Array of objects.
                                    this.ReadObject();
                                }
                                else
                                {
                                    // Array of values
                                    this.names[this.count] = ArrayValue;
                                    this.values[this.count] = this.text.Value;
                                    this.NextItem();
                                }

                                this.text.Read();
                            }
                        }
                        else
                        {
                            // A named array gets one slot holding the property name, then an
                            // ArrayToken slot whose value is set, once the items are read, to the
                            // position after the last item.
                            this.names[this.count] = name ?? UnnamedCollection;

                            // We use the end, below. These values go somewhere in values[]
                            // but are never read again (since there is no backwards-seek).
                            this.NextItem();

                            // Store the current count for storage into the "values."
                            var location = this.count;

                            // Increment the count, this is where we start.
                            this.names[this.count] = ArrayToken;
                            // The reader moves to the first item before the ArrayToken slot is
                            // reserved; an empty array runs the loop zero times, and its end is
                            // the slot right after the token.
                            this.text.Read();
                            this.NextItem();
                            while (this.text.TokenType != JsonToken.EndArray)
                            {
                                if (this.text.TokenType == JsonToken.StartObject)
                                {
                                    // Array of objects.
                                    this.names[this.count] = ArrayValue;
                                    this.ReadObject();
                                }
                                else if (this.text.TokenType == JsonToken.StartArray)
                                {
                                    // Array of arrays
                                    this.names[this.count] = ArrayValue;
                                    this.ReadArray();
                                }
                                else
                                {
                                    // Append straight values
                                    this.names[this.count] = ArrayValue;
                                    this.values[this.count] = this.text.Value;
                                    this.NextItem();
                                }

                                this.text.Read();
                            }

                            // With the items written, the ArrayToken slot records where the array
                            // ends; PushObject takes this as end.
                            this.values[location] = this.count;
                        }

                        break;
                    case JsonToken.StartObject:

                        // The property slot keeps a null value, which PushObject turns into end =
                        // 0; the child's header block follows directly.
                        this.names[this.count] = name;

                        // We use the end, below. These values go somewhere in values[]
                        // but are never read again (since there is no backwards-seek).
                        this.NextItem();
                        this.ReadObject();
                        break;

                    case JsonToken.Null:
                        // A null takes an attribute slot with a null value, even when named
                        // '_value' or '_type'; GetAttribute reports it as absent.
                        if (attributeCount >= valuePosition)
                        {
                            throw new XmlException("Invalid JSON");
                        }

                        this.names[attributeCount] = name;
                        this.values[attributeCount] = null;
                        attributeCount += 1;
                        break;

                    // EndObject ends the loop, so any other token, such as a comment, is rejected.
                    default:
                        throw new XmlException("Invalid JSON");
                }
            }

            // Always commit the number of tokens extracted.
            this.values[tokenCount] = this.count;
        }

        /// <summary>
        /// Lays out an array nested in an array, as the named-array case in ReadObject does: the
        /// caller has already marked the item slot ArrayValue, this steps past it, writes an
        /// ArrayToken slot and the items, then stores the end position in the token's value.
        /// </summary>
        private void ReadArray()
        {
            // Insert a new item then go backwards to insert the true location
            this.NextItem();

            // Store the current count for storage into the "values."
            var location = this.count;

            // Increment the count, this is where we start.
            this.names[this.count] = ArrayToken;
            this.text.Read();
            this.NextItem();
            while (this.text.TokenType != JsonToken.EndArray)
            {
                if (this.text.TokenType == JsonToken.StartObject)
                {
                    // Array of objects.
                    this.names[this.count] = ArrayValue;
                    this.ReadObject();
                }
                else if (this.text.TokenType == JsonToken.StartArray)
                {
                    // Array of arrays
                    this.names[this.count] = ArrayValue;
                    this.ReadArray();
                }
                else
                {
                    // Append straight values
                    this.names[this.count] = ArrayValue;
                    this.values[this.count] = this.text.Value;
                    this.NextItem();
                }

                this.text.Read();
            }

            this.values[location] = this.count;
        }

        /// <summary>
        /// Opens the child at current. It saves end and localName for this depth, takes the child's
        /// name and stored end (0 when there is none), then moves to the child's first slot. An
        /// ArrayToken frame is never reported as an element: the reader either lands on the first
        /// plain value as Text or pushes again into the first item.
        /// </summary>
        private void PushObject()
        {
            // The stacks hold MaxDepth frames, so deeper input is rejected rather than overrunning
            // them.
            if (this.depth >= MaxDepth)
            {
                throw new XmlException("Invalid JSON");
            }

            this.ends[this.depth] = this.end;
            this.localNames[this.depth] = this.localName;
            this.localName = this.names[this.current];
            if (this.values[this.current] != null)
            {
                this.end = (int)this.values[this.current];
            }
            else
            {
                this.end = 0;
            }

            this.current += 1; // elements start after their value count
            this.depth += 1;

            if (this.localName == ArrayToken)
            {
                if (this.names[this.current] == ArrayValue
                    && this.values[this.current] != null)
                {
                    // Never returns values
                    this.nodeType = System.Xml.XmlNodeType.Text;

                    // All done. Do not push.
                    return;
                }

                this.PushObject();
            }
        }

        /// <summary>
        /// Closes the frame at depth - 1 and restores the parent's end and name. If the parent has
        /// no slots left, or no stored end, it ends with EndElement, and an array frame is closed
        /// silently by popping again; otherwise the next sibling is pushed at once and reported as
        /// Element.
        /// </summary>
        private void PopObject()
        {
            this.depth -= 1;
            this.end = this.ends[this.depth];
            this.localName = this.localNames[this.depth];

            // If all objects have been read, or this object is empty, pop it off.
            if (this.current == this.end || this.end == 0)
            {
                if (this.localName == ArrayToken)
                {
                    // End of array, pop again
                    this.PopObject();
                    return;
                }

                this.nodeType = System.Xml.XmlNodeType.EndElement;
            }
            else
            {
                // Still has nodes to enumerate
                this.PushObject();
                this.nodeType = System.Xml.XmlNodeType.Element;
            }
        }

        /// <summary>
        /// Creates enough space in an array to fit a specified increment
        /// of tokens. The array is an infinite stack, where every new version
        /// doubles in size.
        /// </summary>
        /// <param name="increment">
        /// The size increment (number of elements) of the stack.
        /// </param>
        private void NextItem(int increment = 1)
        {
            // Callers write names[count] before calling, so count must stay below the array length
            // after every call.
            this.count += increment;
            if (this.count >= this.names.Length)
            {
                // One doubling is enough because an increment is at most 1 + MaxAttributes: count
                // 32760 + 11 = 32771 ≥ 32768 grows both arrays to 65536 and copies the filled
                // slots.
                var total = this.names.Length * 2;
                var names = new string[total];
                var values = new object[total];
                Array.Copy(this.names, names, this.names.Length);
                Array.Copy(this.values, values, this.names.Length);
                this.names = names;
                this.values = values;
            }
        }
    }
}
