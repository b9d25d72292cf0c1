using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Acquire.Library.Serialization;

namespace Acquire.Library.Xml
{
    /// <summary>
    /// The XmlScope is responsible for maintaining information that needs
    /// to persist while decoding a complete XML object graph. For example,
    /// it maintains information regarding any references to the same
    /// instance of an object multiple times within the object graph, and also
    /// information on the context of the request - e.g. it would contain the current
    /// user during decoding of a command request.
    /// </summary>
    public class XmlScope
    {
        /// <summary>
        /// Keyed by the exact static type used in SetScopeData, so data stored as a derived type is
        /// not found when looked up by its base type.
        /// </summary>
        private readonly Dictionary<Type, object> scopeData;
        private readonly XmlScopeFactory scopeFactory;

        /// <summary>
        /// Cache of factories already resolved by this scope. Each scope has its own cache, so
        /// XmlScope-scoped factories are created once per scope.
        /// </summary>
        private readonly Dictionary<Type, IXmlObjectFactory> factories = new Dictionary<Type, IXmlObjectFactory>();
        /// <summary>
        /// Maps ObjectId to the decoded instance so that later Reference elements resolve to the
        /// same object. Child scopes share this dictionary.
        /// </summary>
        private readonly IDictionary<string, IXmlObject> objectInstances;

        private XmlNameTable nameTable;

        internal XmlScope(XmlScopeFactory scopeFactory, IDictionary<Type, object> initialScopeData)
            : this(scopeFactory, initialScopeData, new Dictionary<string, IXmlObject>()) {}

        /// <summary>
        /// Create a child scope from an existing XmlScope.
        /// </summary>
        /// <param name="initialScopeData">A collection of scope data from which to populate the child scope.</param>
        /// <param name="objectInstances">The object instance dictionary. We pass the reference to the parent scope, as an object may be referenced by one scope and then referenced by another (i.e. common infrastructure across multiple operations).</param>
        private XmlScope(XmlScopeFactory scopeFactory, IDictionary<Type, object> initialScopeData, IDictionary<string, IXmlObject> objectInstances)
        {
            this.scopeFactory = scopeFactory;
            // A copy is taken, so SetScopeData on this scope never changes the parent scope or the
            // factory's data.
            this.scopeData = new Dictionary<Type, object>(initialScopeData);
            this.objectInstances = objectInstances;
            this.AllowExternalReferenceQueries = false;
        }

        public bool AllowExternalReferenceQueries { get; set; }

        public XmlNameTable NameTable
        {
            get { return this.nameTable; }
            set { this.nameTable = value; }
        }

        public static bool IsJson(string input)
        {
            input = input.Trim();
            // A rough shape check only: after trimming, the text must start and end with matching
            // braces or brackets. A null input throws NullReferenceException.
            return input.StartsWith("{") && input.EndsWith("}") || input.StartsWith("[") && input.EndsWith("]");
        }

        public static bool IsXml(string input)
        {
            return !String.IsNullOrEmpty(input) && input.TrimStart().StartsWith("<");
        }

        /// <summary>
        /// Retrieve data of a specified type from the current scope.
        /// Returns null if there is no data in the scope of the specified type.
        /// </summary>
        /// <typeparam name="T">The type of data to be retrieved.</typeparam>
        public T ResolveScopeData<T>() where T : class
        {
            object o = null;
            if (this.scopeData.TryGetValue(typeof(T), out o))
            {
                // If the stored value is not a T, the result is null, the same as when nothing is
                // stored.
                return o as T;
            }

            return null;
        }

        /// <summary>
        /// Retrieve data of a specified type from the current scope.
        /// Returns the default value if there is no data in the scope of the specified type.
        /// </summary>
        /// <typeparam name="T">The type of data to be retrieved.</typeparam>
        public T ResolveScopeData<T>(T defaultValue)
        {
            T data;
            if (!this.TryResolveScopeData(out data))
                return defaultValue;

            return data;
        }

        /// <summary>
        /// Retrieve data of a specified type from the current scope. Returns true if data is
        /// found for the specified type, otherwise false, with the outparam set to default.
        /// </summary>
        /// <typeparam name="T">The type of data to be retrieved.</typeparam>
        public bool TryResolveScopeData<T>(out T data)
        {
            object o = null;
            if (this.scopeData.TryGetValue(typeof(T), out o))
            {
                // A direct cast, so a stored value of an incompatible type throws
                // InvalidCastException.
                data = (T)o;
                return true;
            }

            data = default(T);
            return false;
        }

        /// <summary>
        /// Set data in this scope.
        /// </summary>
        /// <typeparam name="T">The type of the data to be set.</typeparam>
        /// <param name="scopeDataValue">The data value to be stored in the scope against this type.</param>
        public void SetScopeData<T>(T scopeDataValue)
        {
            this.scopeData[typeof(T)] = scopeDataValue;
        }

        /// <summary>
        /// JSON is checked first. Text that is neither JSON nor XML returns null instead of
        /// throwing.
        /// </summary>
        public IXmlObject Deserialize(string text, Type type)
        {
            if (IsJson(text))
            {
                return this.FromJson(text, type);
            }

            if (IsXml(text))
            {
                return this.FromXml(text, type);
            }

            return null;
        }

        public T Deserialize<T>(string text) where T : class, IXmlObject
        {
            if (IsJson(text))
            {
                return this.FromJson<T>(text);
            }

            if (IsXml(text))
            {
                return this.FromXml<T>(text);
            }

            return null;
        }

        public T Deserialize<T>(Stream s) where T : class, IXmlObject
        {
            if (!s.CanRead)
            {
                throw new InvalidOperationException("Cannot read stream");
            }

            // A non-seekable stream cannot be rewound after peeking, so the whole stream is read
            // into a string and the format is detected from that text.
            if (!s.CanSeek)
            {
                // Disposing the StreamReader also closes the caller's stream.
                using (StreamReader sr = new StreamReader(s))
                    return this.Deserialize<T>(sr.ReadToEnd());
            }

            var start = s.Position;
            using (StreamReader sr = new StreamReader(s))
            {
                char nextNonSpaceChar = ' ';
                // Skips white space, as the string overload does; the reader takes a byte-order
                // mark itself. At the end of the stream, Read returns -1, which becomes a
                // non-space character and stops the loop.
                while (char.IsWhiteSpace(nextNonSpaceChar))
                {
                    nextNonSpaceChar = (char)sr.Read();
                }

                SerializationFormat serializationFormat;
                // Only '{' is taken as JSON here, so a top-level JSON array is rejected, even
                // though IsJson accepts it for string input.
                if (nextNonSpaceChar == '{')
                {
                    serializationFormat = SerializationFormat.Json;
                }
                else if (nextNonSpaceChar == '<')
                {
                    serializationFormat = SerializationFormat.Xml;
                }
                else
                {
                    throw new InvalidOperationException("Stream does not look like Xml or Json");
                }

                // Rewinds past the peeked characters. The StreamReader's buffer is not used again,
                // because the format-specific reader reads from the stream directly.
                s.Seek(start, SeekOrigin.Begin);

                return serializationFormat == SerializationFormat.Json
                           ? this.FromJson<T>(s)
                           : this.FromXml<T>(s);
            }
        }

        public T Deserialize<T>(XmlReader xmlReader) where T : class, IXmlObject
        {
            Type type = typeof(T);
            return FromXml(xmlReader, type) as T;
        }

        public T FromFormat<T>(string xml, SerializationFormat format) where T : class, IXmlObject
        {
            return format == SerializationFormat.Json
                ? this.FromJson<T>(xml)
                : this.FromXml<T>(xml);
        }

        /// <summary>
        /// Picks the first cached factory whose tag matches the current element and whose type
        /// derives from T. Only factories already resolved in this scope are considered, and the
        /// order of iteration over the cache is unspecified.
        /// </summary>
        public T FromDerivedXml<T>(XmlReader xmlReader) where T : class, IXmlObject
        {
            Type baseType = typeof(T);

            string tag = xmlReader.LocalName;

            foreach (IXmlObjectFactory factory in this.factories.Values)
            {
                if (tag.Equals(factory.DefaultTag) && factory.XmlType.IsSubclassOf(baseType))
                {
                    return FromXml(xmlReader, factory.XmlType) as T;
                }
            }

            throw new InvalidOperationException("Could not deserialise object; a suitable derived class could not be found.");
        }

        public virtual IXmlObject FromXml(XmlReader xmlReader, Type type)
        {
            // Positions the reader on content so that the ObjectId and Reference checks see the
            // element and not a declaration or whitespace.
            xmlReader.MoveToContent();

            string objectId = xmlReader.GetAttribute("ObjectId", XmlWriter.CustomNamespace);
            IXmlObject target;
            bool isReference = xmlReader.NodeType == XmlNodeType.Element &&
                                xmlReader.LocalName == "Reference" &&
                                xmlReader.NamespaceURI == XmlWriter.CustomNamespace;
            if (isReference)
            {
                // A Reference whose ObjectId was seen earlier returns the shared instance, and the
                // reader moves past the Reference element.
                if (objectId != null && this.objectInstances.TryGetValue(objectId, out target))
                {
                    xmlReader.Read();
                    return target;
                }

                // An unknown reference yields null unless external queries are allowed. In that
                // case, decoding continues with the factory for the requested type.
                if (!this.AllowExternalReferenceQueries)
                {
                    xmlReader.Read();
                    return null;
                }
            }

            IXmlObjectFactory factory = this.GetFactory(type);

            try
            {
                IXmlObject xmlObject = factory == null ? null : factory.FromXml(xmlReader, this);

                // The result is recorded even when it is null. Registering it after decoding means
                // a Reference to this object from inside its own content is not resolved.
                if (objectId != null)
                {
                    this.objectInstances[objectId] = xmlObject;
                }

                return xmlObject;
            }
            catch (XmlException)
            {
                // XmlExceptions pass through unchanged. Any other failure is wrapped with the
                // target type name.
                throw;
            }
            catch(Exception ex)
            {
                throw new XmlException("Cannot decode XML for type " + type.FullName, ex);
            }
        }

        public virtual IXmlObject Deserialize(XmlReader xmlReader)
        {
            // Finds a factory by element local name, searching only the factories this scope has
            // already cached.
            IXmlObjectFactory factory = this.factories.Values.FirstOrDefault(f => f.DefaultTag == xmlReader.LocalName);
            if (factory != null)
            {
                return FromXml(xmlReader, factory.XmlType);
            }

            throw new XmlException("Cannot decode XML for tag " + xmlReader.LocalName);
        }

        public XmlScope CreateChildScope()
        {
            // The child gets a copy of the scope data but shares the object-instance map, so
            // references can cross between scopes.
            return new XmlScope(this.scopeFactory, this.scopeData, this.objectInstances);
        }

        protected virtual XmlReaderSettings CreateReaderSettings()
        {
            return new XmlReaderSettings
                {
                    IgnoreComments = true,
                    IgnoreProcessingInstructions = true,
                    IgnoreWhitespace = true,
                };
        }

        private T FromJson<T>(string json) where T : class, IXmlObject
        {
            using (StringReader sr = new StringReader(json))
            {
                // Passes this scope's NameTable. The other JsonReader paths do not pass it.
                using (JsonReader jr = JsonReader.Create(sr, nameTable))
                {
                    jr.MoveToContent();
                    return this.FromJson<T>(jr);
                }
            }
        }

        private IXmlObject FromJson(string json, Type type)
        {
            using (StringReader sr = new StringReader(json))
            {
                using (JsonReader jr = JsonReader.Create(sr))
                {
                    jr.MoveToContent();
                    return FromXml(jr, type);
                }
            }
        }

        private T FromJson<T>(Stream stream) where T : class, IXmlObject
        {
            using (JsonReader jr = JsonReader.Create(stream))
            {
                jr.MoveToContent();
                return this.FromJson<T>(jr);
            }
        }

        private T FromXml<T>(string xml) where T : class, IXmlObject
        {
            using (StringReader sr = new StringReader(xml))
            {
                using (XmlReader xmlReader = XmlReader.Create(sr, this.CreateReaderSettings()))
                {
                    xmlReader.MoveToContent();
                    return this.FromXml<T>(xmlReader);
                }
            }
        }

        private T FromXml<T>(Stream stream) where T : class, IXmlObject
        {
            using (XmlReader xr = XmlReader.Create(stream, this.CreateReaderSettings()))
            {
                xr.MoveToContent();
                return this.FromXml<T>(xr);
            }
        }

        private T FromXml<T>(XmlReader xmlReader) where T : class, IXmlObject
        {
            Type type = typeof(T);
            return FromXml(xmlReader, type) as T;
        }

        private T FromJson<T>(XmlReader xmlReader) where T : class, IXmlObject
        {
            Type type = typeof(T);
            return FromXml(xmlReader, type) as T;
        }

        /// <summary>
        /// Uses fixed settings instead of CreateReaderSettings, so overrides of that method do not
        /// affect this path.
        /// </summary>
        private IXmlObject FromXml(string xml, Type type)
        {
            XmlReaderSettings settings = new XmlReaderSettings()
                {
                    IgnoreComments = true,
                    IgnoreProcessingInstructions = true,
                    IgnoreWhitespace = true
                };

            using (StringReader sr = new StringReader(xml))
            {
                using (XmlReader xmlReader = XmlReader.Create(sr, settings))
                {
                    xmlReader.MoveToContent();
                    return this.FromXml(xmlReader, type);
                }
            }
        }

        private IXmlObjectFactory GetFactory(Type type)
        {
            IXmlObjectFactory factory;
            if (this.factories.TryGetValue(type, out factory))
            {
                return factory;
            }

            factory = this.scopeFactory.GetFactory(type);

            if (factory != null)
            {
                // Every factory returned by the scope factory is cached here, including ones
                // created per XmlScope, so each scope reuses its own instance.
                this.factories.Add(type, factory);
            }

            return factory;
        }
    }
}
