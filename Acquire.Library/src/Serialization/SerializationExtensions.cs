namespace Acquire.Library.Serialization
{
    using System.Xml;

    using XmlWriter = Acquire.Library.Xml.XmlWriter;

    public static class SerializationExtensions
    {
        /// <summary>
        /// Creates a writer for the given format; XML is written with the same settings as
        /// XmlExtensions.ToXml.
        /// </summary>
        public static XmlWriter CreateWriter(this SerializationFormat format)
        {
            if (format == SerializationFormat.Json)
            {
                return new JsonWriter();
            }

            return new XmlWriter(new XmlWriterSettings { Encoding = null }, SerializationVersion.Default);
        }
    }
}
