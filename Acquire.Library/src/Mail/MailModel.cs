/*
 * MailModel holds an email's recipients, subject, body, a context string, attachment expressions
 * and attachments, and turns itself into and out of the library's XML object form. On write, the
 * scalar fields become attributes and the expressions become nested AttachmentExpressions, Value
 * and AttachmentExpression elements. On read, the private MailModelType factory builds the
 * instance from the Id attribute and then calls FromXml, which reads the attributes, walks the
 * child elements and consumes the end tag. The reader must start on the MailModel start element.
 * SerializeMailModel and DeserializeMailModel wrap this in string round trips and turn null or
 * empty input into null.
 */
namespace Acquire.Library.Mail
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;

    using Acquire.Library.Serialization;
    using Acquire.Library.Xml;

    using XmlReader = System.Xml.XmlReader;
    using XmlWriter = Acquire.Library.Xml.XmlWriter;

    /// <summary>
    /// The attribute names MailModelType as the factory for this type; that factory creates the
    /// instance and then hands the reader to its FromXml.
    /// </summary>
    [XmlFactory(typeof(MailModel.MailModelType))]
    public class MailModel : IXmlObject, IEquatable<MailModel>
    {
        /// <summary>
        /// XmlTag is both ElementName and the factory's InternalName and DefaultTag, so writing and
        /// reading use the same element name.
        /// </summary>
        internal const string XmlTag = "MailModel";

        /// <summary>
        /// The id is passed in by the factory but not stored.
        /// </summary>
        public MailModel(string objectId = null)
        {
        }

        public string ElementName => XmlTag;

        public string ToAddresses { get; set; }

        public string CCAddresses { get; set; }

        public string BccAddresses { get; set; }

        public string Subject { get; set; }

        public string Body { get; set; }

        public string Context { get; set; }

        /// <summary>
        /// Both lists are get-only and created once, so callers fill them in place and they are
        /// never null.
        /// </summary>
        public List<string> AttachmentExpressions { get; } = new List<string>();

        public List<MailAttachmentModel> Attachments { get; } = new List<MailAttachmentModel>();

        protected void ReadValueFromXml(XmlReader reader)
        {
            // This runs once per attribute with the reader positioned on that attribute, so
            // LocalName is the attribute's name and ReadContentAsString returns its value. Names
            // are compared with ==, so matching is case-sensitive and an attribute named "subject"
            // would be ignored.
            var tag = reader.LocalName;
            if (tag == MailModel.MailModelType.Properties.ToAddresses)
            {
                this.ToAddresses = reader.ReadContentAsString();
            }
            else if (tag == MailModel.MailModelType.Properties.CCAddresses)
            {
                this.CCAddresses = reader.ReadContentAsString();
            }
            else if (tag == MailModel.MailModelType.Properties.BccAddresses)
            {
                this.BccAddresses = reader.ReadContentAsString();
            }
            else if (tag == MailModel.MailModelType.Properties.Subject)
            {
                this.Subject = reader.ReadContentAsString();
            }
            else if (tag == MailModel.MailModelType.Properties.Body)
            {
                this.Body = reader.ReadContentAsString();
            }
            else if (tag == MailModel.MailModelType.Properties.Context)
            {
                this.Context = reader.ReadContentAsString();
            }
        }

        /// <summary>
        /// The reader should be on the first Value start tag, just inside AttachmentExpressions.
        /// After the last &lt;/Value&gt; is consumed, the reader sits on the
        /// &lt;/AttachmentExpressions&gt; end tag, which fails the Value test and is left for the
        /// caller.
        /// </summary>
        protected internal void ReadAttachmentExpressions(XmlReader xmlReader)
        {
            // Consumes each Value wrapper in turn; empty Value elements are skipped without adding
            // anything.
            while (xmlReader.LocalName.Equals("Value", StringComparison.OrdinalIgnoreCase)
                   && xmlReader.NodeType != XmlNodeType.EndElement)
            {
                if (xmlReader.IsEmptyElement)
                {
                    xmlReader.Read();
                    continue;
                }

                xmlReader.ReadStartElement();

                // Each AttachmentExpression element adds its text content in document order; the
                // loop stops at the first node that is not such a start element.
                while (xmlReader.LocalName.Equals("AttachmentExpression", StringComparison.OrdinalIgnoreCase)
                       && xmlReader.NodeType == XmlNodeType.Element)
                {
                    if (xmlReader.NodeType != XmlNodeType.EndElement)
                    {
                        if (xmlReader.NodeType == XmlNodeType.Element)
                        {
                            // Inside this loop the node is always a start element, so
                            // ReadStartElement moves onto its text. For example,
                            // <AttachmentExpression>a.pdf</AttachmentExpression> adds "a.pdf", and
                            // ReadEndElement then consumes the closing tag.
                            xmlReader.ReadStartElement();
                        }

                        this.AttachmentExpressions.Add(xmlReader.ReadContentAsString());
                    }

                    // end element
                    xmlReader.ReadEndElement();
                }

                // </Value>
                xmlReader.ReadEndElement();
            }
        }

        /// <summary>
        /// A fresh scope from XmlScopeFactory is created on every call, so no state carries over
        /// from one deserialization to the next.
        /// </summary>
        public static MailModel DeserializeMailModel(string jsonData)
        {
            if (string.IsNullOrEmpty(jsonData))
            {
                return null;
            }

            return new XmlScopeFactory().CreateScope().Deserialize<MailModel>(jsonData);
        }

        /// <summary>
        /// The writer uses the Json serialization format and returns its text. A null model gives
        /// null, the same value DeserializeMailModel returns for null input, so a stored null stays
        /// null.
        /// </summary>
        public static string SerializeMailModel(MailModel mailModel)
        {
            if (mailModel == null)
            {
                return null;
            }

            using (XmlWriter xmlWriter = SerializationExtensions.CreateWriter(SerializationFormat.Json))
            {
                xmlWriter.InlineOnly = true;
                xmlWriter.WriteObject(mailModel);
                return xmlWriter.ToString();
            }
        }

        /// <summary>
        /// Context is not compared, so two messages differing only in Context are equal.
        /// </summary>
        public bool Equals(MailModel other)
        {
            // String fields are compared with ==, so null and "" count as different.
            // AttachmentExpressions must match in order. The count check comes first so that the
            // per-item check below only needs to run one way.
            if (other == null
                || ToAddresses != other.ToAddresses
                || CCAddresses != other.CCAddresses
                || BccAddresses != other.BccAddresses
                || Subject != other.Subject
                || Body != other.Body
                || !AttachmentExpressions.SequenceEqual(other.AttachmentExpressions)

                // check attachments
                || Attachments.Count != other.Attachments.Count)
            {
                return false;
            }

            // Attachments match regardless of order; each must occur as often in both lists.
            foreach (var attachment in Attachments)
            {
                // Example: [A, A, B] against [A, B, B] passes the count check (3 and 3), but A
                // occurs twice here and once there, so the result is false. This relies on
                // MailAttachmentModel.Equals. The work grows with the square of the attachment
                // count.
                if (Attachments.Count(o => o.Equals(attachment)) != other.Attachments.Count(o => o.Equals(attachment)))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The instance fills itself and returns itself, so the interface call and the factory path
        /// both yield the object that was read into.
        /// </summary>
        IXmlObject IXmlObject.FromXml(XmlReader xmlReader, XmlScope xmlScope)
        {
            this.FromXml(xmlReader, xmlScope);
            return this;
        }

        private class MailModelType : IXmlObjectFactory
        {
            public string InternalName => MailModel.XmlTag;

            string IXmlObjectFactory.DefaultTag => this.InternalName;

            public Type XmlType => typeof(MailModel);

            internal static class Properties
            {
                internal const string ToAddresses = "ToAddresses";

                internal const string CCAddresses = "CCAddresses";

                internal const string BccAddresses = "BccAddresses";

                internal const string Subject = "Subject";

                internal const string Body = "Body";

                internal const string Context = "Context";
            }

            internal static class Element
            {
                internal const string AttachmentExpressions = "AttachmentExpressions";

                internal const string Value = "Value";

                internal const string AttachmentExpression = "AttachmentExpression";
            }

            internal static class Attribute
            {
                internal const string Id = "Id";
            }

            protected internal IXmlObject CreateInstance(string objectId)
            {
                return new MailModel(objectId);
            }

            IXmlObject IXmlObjectFactory.FromXml(XmlReader xmlReader, XmlScope xmlScope)
            {
                return FromXml(xmlReader, xmlScope);
            }

            /// <summary>
            /// The instance is created first from the Id attribute. The reader still sits on the
            /// start element when this.FromXml runs, because the indexer in ReadIdAttribute reads
            /// the attribute without moving the reader.
            /// </summary>
            public virtual IXmlObject FromXml(XmlReader xmlReader, XmlScope xmlScope)
            {
                var xmlObject = (MailModel)CreateFromXml(xmlReader, xmlScope);
                xmlObject.FromXml(xmlReader, xmlScope);
                return xmlObject;
            }

            protected internal virtual IXmlObject CreateFromXml(XmlReader xmlReader, XmlScope xmlScope)
            {
                return CreateInstance(ReadIdAttribute(xmlReader));
            }

            protected virtual string ReadIdAttribute(XmlReader xmlReader)
            {
                var nodeId = xmlReader[MailModel.MailModelType.Attribute.Id];
                // A missing Id attribute and an empty one both give null.
                return string.IsNullOrEmpty(nodeId) ? null : nodeId;
            }
        }

        /// <summary>
        /// Every attribute goes through ReadValueFromXml, which matches by name; unknown attributes
        /// are ignored. Returns false after the last one to end the loop.
        /// </summary>
        protected virtual bool ReadXmlAttribute(XmlReader xmlReader, XmlScope scope)
        {
            this.ReadValueFromXml(xmlReader);
            return xmlReader.MoveToNextAttribute();
        }

        protected virtual void ReadXmlElement(XmlReader xmlReader, XmlScope xmlScope)
        {
            // Only the AttachmentExpressions start tag is handled here. Any other child element
            // goes through the else branch and is skipped whole.
            if (xmlReader.LocalName == MailModel.MailModelType.Element.AttachmentExpressions
                && xmlReader.NodeType != XmlNodeType.EndElement)
            {
                // <AttachmentExpressions>
                if (xmlReader.IsEmptyElement)
                {
                    // An empty <AttachmentExpressions/> is passed over with Read and leaves
                    // AttachmentExpressions as it was.
                    xmlReader.Read();
                }
                else
                {
                    // The Type attribute is read but its value is not used.
                    xmlReader.GetAttribute("Type");
                    // ReadStartElement moves past the AttachmentExpressions start tag, so
                    // ReadAttachmentExpressions begins on the first Value element.
                    xmlReader.ReadStartElement();
                    this.ReadAttachmentExpressions(xmlReader);

                    // </AttachmentExpressions>
                    xmlReader.ReadEndElement();
                }
            }
            else
            {
                // unknown element:
                xmlReader.Skip();
            }
        }

        protected virtual void ReadXmlAttributes(XmlReader xmlReader, XmlScope scope)
        {
            if (xmlReader.HasAttributes)
            {
                // The do-while has an empty body because ReadXmlAttribute does all the work and
                // advances the reader itself. MoveToFirstAttribute must run first so that the
                // first call sees an attribute.
                xmlReader.MoveToFirstAttribute();
                do
                {
                }
                while (this.ReadXmlAttribute(xmlReader, scope));

                // MoveToElement puts the reader back on the element. FromXml needs this, because
                // its IsEmptyElement and ReadStartElement calls must act on the element and not on
                // the last attribute.
                xmlReader.MoveToElement();
            }
        }

        /// <summary>
        /// ToAddresses, Subject and Context are always written, even when null; CC, Bcc and Body
        /// only when set.
        /// </summary>
        protected virtual void WriteXmlAttributes(XmlWriter writer)
        {
            // The order of attributes here does not matter on read, since ReadValueFromXml matches
            // each attribute by name.
            writer.WriteAttribute(MailModel.MailModelType.Properties.ToAddresses, this.ToAddresses);
            if (this.CCAddresses != null)
            {
                writer.WriteAttribute(MailModel.MailModelType.Properties.CCAddresses, this.CCAddresses);
            }

            if (this.BccAddresses != null)
            {
                writer.WriteAttribute(MailModel.MailModelType.Properties.BccAddresses, this.BccAddresses);
            }

            writer.WriteAttribute(MailModel.MailModelType.Properties.Subject, this.Subject);
            writer.WriteAttribute(MailModel.MailModelType.Properties.Context, this.Context);

            if (this.Body != null)
            {
                writer.WriteAttribute(MailModel.MailModelType.Properties.Body, this.Body);
            }
        }

        /// <summary>
        /// Reads child elements until the parent's end tag; each pass must consume a node or this
        /// loop never ends.
        /// </summary>
        protected virtual void ReadXmlElements(XmlReader xmlReader, XmlScope scope)
        {
            while (xmlReader.NodeType != XmlNodeType.EndElement)
            {
                // MoveToContent skips whitespace, comments and processing instructions, so
                // ReadXmlElement sees a real element.
                xmlReader.MoveToContent();
                this.ReadXmlElement(xmlReader, scope);
            }
        }

        /// <summary>
        /// Writes the wrapper and a single Value element even with no expressions, so the reader
        /// always meets the same nesting.
        /// </summary>
        protected virtual void WriteXmlElements(XmlWriter writer)
        {
            writer.WriteStartElement(MailModel.MailModelType.Element.AttachmentExpressions);

            writer.WriteStartElement(MailModel.MailModelType.Element.Value);

            // Example: expressions ["a", "b"] give one Value element holding two
            // AttachmentExpression elements, a and b, in list order, which is the order
            // ReadAttachmentExpressions adds them back.
            foreach (var expression in this.AttachmentExpressions)
            {
                writer.WriteStartElement(MailModel.MailModelType.Element.AttachmentExpression);
                writer.WriteValue(expression);
                writer.WriteEndElement();
            }

            // </Value>
            writer.WriteEndElement();

            // </AttachmentExpressions>
            writer.WriteEndElement();
        }

        public void FromXml(XmlReader xmlReader, XmlScope scope)
        {
            // Attributes are read before ReadStartElement, because once the reader moves past the
            // start tag its attributes can no longer be reached.
            this.ReadXmlAttributes(xmlReader, scope);

            // A self-closing element has no children or end tag, so only the start element is
            // consumed.
            if (!xmlReader.IsEmptyElement)
            {
                xmlReader.ReadStartElement();

                this.ReadXmlElements(xmlReader, scope);

                // This consumes the </MailModel> end tag and leaves the reader on whatever
                // follows, for the caller to continue from.
                xmlReader.ReadEndElement();
            }
            else
            {
                xmlReader.ReadStartElement();
            }
        }

        public virtual void ToXml(XmlWriter xmlWriter)
        {
            // Attributes have to be written while the start tag is still open, so
            // WriteXmlAttributes must run before any child element is started.
            this.WriteXmlAttributes(xmlWriter);
            this.WriteXmlElements(xmlWriter);
        }
    }
}
