/*
 * Writes an import source's ID, name and received date as XML attributes, and reads them back
 * under the same attribute names.
 */
using System;
using Acquire.Library.Xml;

namespace Acquire.Library.Integration
{
    /// <summary>
    /// The XML half of <see cref="ImportSource"/>: its ID, name and received date as attributes.
    /// </summary>
    public abstract partial class ImportSource
    {
        /// <inheritdoc />
        public virtual void ToXml(XmlWriter xmlWriter)
        {
            // The attribute names come from nameof, so renaming ObjectId, Name or DateReceived
            // also renames its attribute, and XML written before the rename no longer matches on
            // read.
            xmlWriter.WriteAttribute(nameof(ObjectId), ObjectId, null);
            xmlWriter.WriteAttribute(nameof(Name), Name, null);
            xmlWriter.WriteAttribute(nameof(DateReceived), DateReceived, default(DateTime));
        }

        /// <inheritdoc />
        public virtual IXmlObject FromXml(System.Xml.XmlReader xmlReader, XmlScope xmlScope)
        {
            ObjectId = xmlReader.ReadAttribute(nameof(ObjectId), ObjectId);
            Name = xmlReader.ReadAttribute(nameof(Name), Name);
            DateReceived = xmlReader.ReadAttribute(nameof(DateReceived), DateReceived);
            // Returns this same instance, filled in place, rather than a new object.
            return this;
        }
    }
}
