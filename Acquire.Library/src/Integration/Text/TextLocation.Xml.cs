using Acquire.Library.Xml;

namespace Acquire.Library.Integration.Text
{
    /// <summary>
    /// The XML half of <see cref="TextLocation"/>: the base holds no state, so each locator writes and reads its own.
    /// </summary>
    public abstract partial class TextLocation
    {
        /// <inheritdoc />
        public abstract string ElementName { get; }

        /// <inheritdoc />
        public abstract void ToXml(XmlWriter xmlWriter);

        /// <inheritdoc />
        public abstract IXmlObject FromXml(System.Xml.XmlReader xmlReader, XmlScope xmlScope);
    }
}
