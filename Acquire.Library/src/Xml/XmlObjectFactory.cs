using System;
using System.Xml;

namespace Acquire.Library.Xml
{
    /// <summary>
    /// Base XmlObjectFactory implementation for dealing with the Xml de-serialisation of
    /// .Net objects implementing the <see cref="IXmlObject"/> interface.
    /// Specialisations must implement the method to de-serialise the Xml and 
    /// support methods for validating the Xml element and reading required attributes.
    /// </summary>
    public abstract class XmlObjectFactory<T> : IXmlObjectFactory where T : IXmlObject
    {
        /// <summary>
        /// Construct an XmlObjectFactory that reads T objects from Xml elements with the specified name.
        /// </summary>
        /// <param name="defaultTag">The name of the Xml Element expected by this factory while de-serialising an object of type T.</param>
        protected XmlObjectFactory(string defaultTag)
        {
            this.DefaultTag = defaultTag;
            this.XmlType = typeof(T);
        }

        public string DefaultTag { get; private set; }

        public Type XmlType { get; private set; }

        /// <summary>
        /// Implementations read one T from the element the reader is on, using xmlScope for shared
        /// state and nested objects.
        /// </summary>
        public abstract IXmlObject FromXml(XmlReader xmlReader, XmlScope xmlScope);

        protected void ValidateElement(XmlReader xmlReader)
        {
            ValidateElement(xmlReader, DefaultTag, false);
        }
	
        /// <summary>
        /// Same checks as the XmlReader extension ValidateElement: element node, matching local
        /// name, and non-empty unless allowed.
        /// </summary>
        protected void ValidateElement(XmlReader xmlReader, string tagName, bool allowEmptyElement = false)
        {
            if (xmlReader.NodeType != XmlNodeType.Element)
            {
                throw new XmlException("The XmlReader was expecting to be positioned on an Element node but was on a " + xmlReader.NodeType + " node.");
            }

            if (xmlReader.LocalName != tagName)
            {
                throw new XmlException("The XmlReader was expecting " + tagName + " but found " + xmlReader.LocalName + ".");
            }

            if (!allowEmptyElement && xmlReader.IsEmptyElement)
            {
                throw new XmlException("The XmlReader was expecting a populated " + tagName + " but found an empty " + tagName + ".");
            }
        }

        protected string ReadRequiredAttribute(XmlReader xmlReader, string attributeName)
        {
            // An attribute that is present but empty returns an empty string. Only a missing
            // attribute throws.
            string attributeValue = xmlReader[attributeName];

            if (attributeValue == null)
            {
                throw new XmlException("The XmlReader did not contain the required \"" + attributeName + "\" attribute on the " + xmlReader.LocalName + " element.");
            }

            return attributeValue;
        }
    }
}
