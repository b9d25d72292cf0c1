using System.Linq;
using System.Xml;

namespace Acquire.Library.Xml
{
    /// <summary>
    /// An object that writes itself to XML and reads itself back.
    /// </summary>
    public interface IXmlObject
    {
        /// <summary>
        /// Gets a value indicating the name of the element to use when 
        /// working with collections of IXmlObject instances.
        /// </summary>
        string ElementName { get; }

        /// <summary>
        /// Saves this instance to the given xmlwriter.
        /// </summary>
        /// <param name="xmlWriter"></param>
        void ToXml(XmlWriter xmlWriter);

        /// <summary>
        /// Constructs a new instance using values created from the given reader,
        /// using the fromScope object to track knowledge about objects created/referenced
        /// during this deserialisation event.
        /// Returns this instance.  Using this form ensures that any factories
        /// will pass on the correct fromScope object when deserialising.
        /// </summary>
        /// <param name="xmlReader"></param>
        /// <param name="xmlScope">Used to track &quot;what has gone before&quot; during
        /// object deserialisation, to ensure IDs are resolved to dynamic objects, or
        /// suitably unique strings are generated.</param>
        /// <returns></returns>
        IXmlObject FromXml(XmlReader xmlReader, XmlScope xmlScope);

    }
}
