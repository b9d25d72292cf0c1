using Acquire.Library.Database;
using Acquire.Library.Xml;

namespace Acquire.Library.Integration
{
    /// <summary>
    /// One named, typed column of an <see cref="ImportCompoundDefinition"/>.
    /// </summary>
    [XmlFactory(typeof(ImportFieldType))]
    public class ImportField : ImportObject
    {
        /// <summary>
        /// Gets the <see cref="PropertyObjectType"/> that represents this class at runtime.
        /// </summary>
        public static readonly PropertyObjectType Type = new ImportFieldType();

        internal const string XmlTag = "ImportField";

        private class ImportFieldType : PropertyObjectType
        {
            public ImportFieldType() : base(typeof(ImportField), XmlTag)
            {
            }

            protected internal override IXmlObject CreateInstance(string objectId)
            {
                return new ImportField(objectId);
            }
        }

        /// <summary>
        /// Initialises an instance of this type.
        /// </summary>
        /// <param name="objectId">The ID of this object.</param>
        public ImportField(string objectId) : base(objectId)
        {
        }

        /// <summary>
        /// Gets or sets the name of the field, by which the source's data is matched.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the type of the field's values.
        /// </summary>
        public ElementType ElementType { get; set; }

        /// <summary>
        /// Gets or sets whether the field must have a value.
        /// </summary>
        public bool IsRequired { get; set; }

        /// <summary>
        /// Gets the <see cref="PropertyObjectType"/> of this object.
        /// </summary>
        public virtual PropertyObjectType PropertyObjectType => Type;

        /// <inheritdoc />
        public override string ElementName => XmlTag;

        /// <inheritdoc />
        public override void ToXml(XmlWriter xmlWriter)
        {
            base.ToXml(xmlWriter);
            xmlWriter.WriteAttribute(nameof(Name), Name, null);
            xmlWriter.WriteAttribute(nameof(ElementType), (int)ElementType);
            xmlWriter.WriteAttribute(nameof(IsRequired), IsRequired, false);
        }

        /// <inheritdoc />
        public override IXmlObject FromXml(System.Xml.XmlReader xmlReader, XmlScope xmlScope)
        {
            Name = xmlReader.ReadAttribute(nameof(Name), Name);
            ElementType = xmlReader.ReadAttribute(nameof(ElementType), ElementType);
            IsRequired = xmlReader.ReadAttribute(nameof(IsRequired), IsRequired);
            return base.FromXml(xmlReader, xmlScope);
        }
    }
}
