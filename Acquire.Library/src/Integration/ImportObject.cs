using System.Collections.Generic;
using System.Xml;
using Acquire.Library.Database;
using Acquire.Library.Xml;

namespace Acquire.Library.Integration
{
    /// <summary>
    /// Provides the default behaviours for an import compound / field.
    /// </summary>
    [XmlFactory(typeof(ObjectFactory))]
    public abstract partial class ImportObject : IXmlObject
    {
        /// <summary>
        /// Registry keyed by the type's internal name, which is also the XML element name looked up
        /// when reading.
        /// </summary>
        private static readonly IDictionary<string, PropertyObjectType> ImportObjectTypes = new Dictionary<string, PropertyObjectType>();

        /// <summary>
        /// Called by various subclasses of <see cref="PropertyObjectType"/> to register themselves for serialisation support.
        /// </summary>
        /// <param name="importObjectType">The type to register.</param>
        public static void Register(PropertyObjectType importObjectType)
        {
            // Registering the same internal name again replaces the earlier type with no error.
            ImportObjectTypes[importObjectType.InternalName] = importObjectType;
        }

        /// <summary>
        /// Initialises an instance of this type.
        /// </summary>
        /// <param name="objectId">The unique object ID of the object.</param>
        protected ImportObject(string objectId)
        {
            ObjectId = objectId;
        }

        public ImportSource Source { get; set; } // the original sounce of this import object

        public int IntegrationSectionId { get; set; }

        /// <summary>
        /// The ID of this import object, used for referencing in mappings.
        /// </summary>
        public string ObjectId { get; set; }

        /// <inheritdoc />
        public bool HandleMultipleReferences => true;

        private class ObjectFactory : XmlObjectFactory<ImportObject>
        {
            public ObjectFactory() : base("ImportObject")
            {

            }

            /// <summary>
            /// The reader must be positioned on an element whose local name was registered; text,
            /// end or other nodes are rejected.
            /// </summary>
            public override IXmlObject FromXml(XmlReader xmlReader, XmlScope xmlScope)
            {
                if (xmlReader.NodeType == XmlNodeType.Element)
                {
                    var importObjectTypeName = xmlReader.LocalName;

                    if (ImportObjectTypes.TryGetValue(importObjectTypeName, out var importObjectType))
                    {
                        // A registered type that produces something other than an ImportObject is
                        // reported separately from an unknown name.
                        if (importObjectType.FromXml(xmlReader, xmlScope) is ImportObject importObject)
                            return importObject;
                        throw new XmlException($"Could not deserialise import object of type \"{importObjectTypeName}\".");
                    }

                    throw new XmlException($"Unrecognised import object \"{importObjectTypeName}\".");
                }

                throw new XmlException("ImportObject structure invalid.");
            }
        }
    }
}
