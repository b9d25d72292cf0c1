using Acquire.Library.Xml;

namespace Acquire.Library.Integration
{
    /// <summary>
    /// The XML half of <see cref="ImportObject"/>: the object's ID as an attribute of the element named by <see cref="ElementName"/>.
    /// </summary>
    public abstract partial class ImportObject
    {
        /// <inheritdoc />
        public abstract string ElementName { get; }

        /// <inheritdoc />
        public virtual void ToXml(XmlWriter xmlWriter)
        {
            xmlWriter.WriteAttribute(nameof(ObjectId), ObjectId, null);
        }

        /// <inheritdoc />
        public virtual IXmlObject FromXml(System.Xml.XmlReader xmlReader, XmlScope xmlScope)
        {
            ObjectId = xmlReader.ReadAttribute(nameof(ObjectId), ObjectId);
            return this;
        }
    }
}
