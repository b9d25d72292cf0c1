using System.Collections.Generic;
using System.Xml;
using Acquire.Library.Xml;

namespace Acquire.Library.Integration.Text
{
    /// <summary>
    /// Provides a base for text locators.
    /// </summary>
    [XmlFactory(typeof(ObjectFactory))]
    public abstract partial class TextLocation : IXmlObject
    {
        /// <summary>
        /// Registry keyed by internal name, matched against the element's local name when reading.
        /// </summary>
        private static readonly IDictionary<string, PropertyObjectType> TextLocationTypes = new Dictionary<string, PropertyObjectType>();

        /// <summary>
        /// Called by various subclasses of <see cref="PropertyObjectType"/> to register themselves for serialisation support.
        /// </summary>
        /// <param name="textLocationType">The type to register.</param>
        public static void Register(PropertyObjectType textLocationType)
        {
            // Registering the same internal name twice keeps only the last type.
            TextLocationTypes[textLocationType.InternalName] = textLocationType;
        }

        /// <summary>
        /// Initialises an instance of this type.
        /// </summary>
        protected TextLocation(string objectId)
        {

        }

        /// <summary>
        /// Gets the column of data on the specified <paramref name="line"/> that is matching for this locator.
        /// </summary>
        /// <param name="line">The full text of the line to find the data on.</param>
        /// <param name="lineNumber">The number of the <paramref name="line"/> parameter, for error handling purposes.</param>
        /// <returns>The index of the matching column (0-based) on the line, or -1 if not matched.</returns>
        public abstract int GetMatchingColumn(string line, int lineNumber);

        private class ObjectFactory : XmlObjectFactory<TextLocation>
        {
            public ObjectFactory() : base("TextLocation")
            {

            }

            /// <summary>
            /// Non-element nodes, unknown names, and types that produce something other than a
            /// TextLocation each throw an XmlException.
            /// </summary>
            public override IXmlObject FromXml(XmlReader xmlReader, XmlScope xmlScope)
            {
                if (xmlReader.NodeType == XmlNodeType.Element)
                {
                    var textLocationTypeName = xmlReader.LocalName;

                    if (TextLocationTypes.TryGetValue(textLocationTypeName, out var textLocationType))
                    {
                        if (textLocationType.FromXml(xmlReader, xmlScope) is TextLocation textLocation)
                            return textLocation;
                        throw new XmlException($"Could not deserialise text location of type \"{textLocationTypeName}\".");
                    }

                    throw new XmlException($"Unrecognised text location \"{textLocationTypeName}\".");
                }

                throw new XmlException($"TextLocation structure invalid.");
            }
        }

        /// <inheritdoc />
        public bool HandleMultipleReferences => false;
    }
}
