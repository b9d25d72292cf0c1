/*
 * Holds one mail attachment's name and bytes and ties the type into the library's XML object
 * framework. The nested factory creates an empty instance and then has it read its own attributes,
 * while ToXml writes them back out. The static helpers convert a model to and from a string in the
 * JSON format through that framework. Equality compares the name and the byte contents.
 */
namespace Acquire.Library.Mail
{
    using System;
    using System.Linq;
    using System.Xml;

    using Acquire.Library.Serialization;
    using Acquire.Library.Xml;

    using XmlReader = System.Xml.XmlReader;
    using XmlWriter = Acquire.Library.Xml.XmlWriter;

    /// <summary>
    /// Links the type to its nested factory below, which creates instances and fills them from a
    /// reader.
    /// </summary>
    [XmlFactory(typeof(MailAttachmentModel.MailAttachmentModelType))]
    public class MailAttachmentModel : IXmlObject, IEquatable<MailAttachmentModel>
    {
        internal const string XmlTag = "MailAttachmentModel";

        public MailAttachmentModel()
        {
        }

        public byte[] AttachmentData { get; set; }

        public string Name { get; set; }

        public string ElementName => XmlTag;

        public static MailAttachmentModel Deserialize(string jsonData)
        {
            // Null or empty input yields null instead of an exception; Serialize does the same for
            // a null model.
            if (string.IsNullOrEmpty(jsonData))
            {
                return null;
            }

            return new XmlScopeFactory().CreateScope().Deserialize<MailAttachmentModel>(jsonData);
        }

        public static string Serialize(MailAttachmentModel mailAttachmentModel)
        {
            if (mailAttachmentModel == null)
            {
                return null;
            }

            using (XmlWriter xmlWriter = SerializationExtensions.CreateWriter(SerializationFormat.Json))
            {
                xmlWriter.InlineOnly = true;
                xmlWriter.WriteObject(mailAttachmentModel);
                return xmlWriter.ToString();
            }
        }

        public bool Equals(MailAttachmentModel other)
        {
            if (other == null
                || Name != other.Name)
            {
                return false;
            }

            // Two null byte arrays count as equal; otherwise both must be non-null with the same
            // bytes in the same order, so {1,2} matches {1,2} but not {2,1}.
            if ((AttachmentData == null && other.AttachmentData != null)
                || (AttachmentData != null && (other.AttachmentData == null || !AttachmentData.SequenceEqual(other.AttachmentData))))
            {
                return false;
            }

            return true;
        }

        public IXmlObject FromXml(XmlReader xmlReader, XmlScope xmlScope)
        {
            // Only the Name attribute is read; an element with no attributes leaves Name at its
            // current value.
            if (xmlReader.HasAttributes)
            {
                xmlReader.MoveToFirstAttribute();
                this.Name = xmlReader.ReadAttribute(MailAttachmentModel.MailAttachmentModelType.Properties.Name, this.Name);
            }

            return this;
        }

        public void ToXml(XmlWriter xmlWriter)
        {
            // Only Name is written, so AttachmentData is not part of this XML output.
            xmlWriter.WriteAttribute(MailAttachmentModel.MailAttachmentModelType.Properties.Name, this.Name);
        }

        private class MailAttachmentModelType : IXmlObjectFactory
        {
            public string InternalName => MailAttachmentModel.XmlTag;

            string IXmlObjectFactory.DefaultTag => this.InternalName;

            public Type XmlType => typeof(MailAttachmentModel);

            internal static class Properties
            {
                /// <summary>
                /// Properties.Name resolves to the Attribute constant, so reading and writing use
                /// the same attribute name.
                /// </summary>
                internal const string Name = MailAttachmentModel.MailAttachmentModelType.Attribute.Name;
            }

            internal static class Attribute
            {
                internal const string Name = "Name";
            }

            public IXmlObject FromXml(XmlReader xmlReader, XmlScope xmlScope)
            {
                // The overridable CreateFromXml supplies the empty instance first, and the
                // instance then fills itself from the reader.
                var xmlObject = (MailAttachmentModel)CreateFromXml(xmlReader, xmlScope);
                xmlObject.FromXml(xmlReader, xmlScope);
                return xmlObject;
            }

            protected internal virtual IXmlObject CreateFromXml(XmlReader xmlReader, XmlScope xmlScope)
            {
                return this.CreateInstance();
            }

            protected internal IXmlObject CreateInstance()
            {
                return new MailAttachmentModel();
            }
        }
    }
}
