/*
 * XML object that can also serialise itself to an Acquire XmlWriter or to an IWriter.
 */
using Acquire.Library.Xml;

namespace Acquire.Library.Serialization
{
    public interface ISerializableObject : IXmlObject
    {
        void Serialize(Acquire.Library.Xml.XmlWriter xmlWriter);
        void Serialize(IWriter writer);
    }
}
