using System;
using System.Xml;
using Acquire.Library.Xml;

namespace Acquire.Library.Integration
{
    /// <summary>
    /// Describes a class of import object at runtime: the name it is registered and read from XML under, and how to create one.
    /// It is also the XML factory of that class.
    /// </summary>
    public abstract class PropertyObjectType : IXmlObjectFactory
    {
        /// <summary>
        /// Initialises an instance of this type.
        /// </summary>
        /// <param name="type">The class this type describes.</param>
        /// <param name="internalName">The name this type is registered under, which is also its XML element name.</param>
        protected PropertyObjectType(Type type, string internalName)
        {
            XmlType = type;
            InternalName = internalName;
        }

        /// <summary>
        /// Gets the name this type is registered under.
        /// </summary>
        public string InternalName { get; }

        /// <summary>
        /// Gets the class this type describes.
        /// </summary>
        public Type XmlType { get; }

        string IXmlObjectFactory.DefaultTag => InternalName;

        /// <summary>
        /// Creates an instance with the ID on the element the reader is positioned on, then lets it read the rest of itself.
        /// </summary>
        public IXmlObject FromXml(XmlReader xmlReader, XmlScope xmlScope)
            => CreateInstance(xmlReader["ObjectId"]).FromXml(xmlReader, xmlScope);

        /// <summary>
        /// Creates a new instance of the described class.
        /// </summary>
        /// <param name="objectId">The ID of the new object.</param>
        protected internal abstract IXmlObject CreateInstance(string objectId);
    }
}
