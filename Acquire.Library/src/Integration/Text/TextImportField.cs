using System;
using Acquire.Library.Database;
using Acquire.Library.Xml;

namespace Acquire.Library.Integration.Text
{
    /// <summary>
    /// Makes data from a piece of text (generally a line) available to an import compound.
    /// </summary>
    [XmlFactory(typeof(TextImportFieldType))]
    public class TextImportField : ImportField, IXmlObject
    {
        /// <summary>
        /// Gets the <see cref="PropertyObjectType"/> that represents this class at runtime.
        /// </summary>
        public static readonly PropertyObjectType Type;

        internal const string XmlTag = "TextImportField";

        /// <summary>
        /// Creating the type in the static constructor means it exists before any instance can
        /// return it from PropertyObjectType.
        /// </summary>
        static TextImportField()
        {
            Type = new TextImportFieldType();
        }

        private class TextImportFieldType : PropertyObjectType
        {
            /// <summary>
            /// The XML tag serves as the internal name this type is registered and looked up by.
            /// </summary>
            public TextImportFieldType() : base(typeof(TextImportField), XmlTag)
            {
            }

            protected internal override IXmlObject CreateInstance(string objectId)
            {
                return new TextImportField(objectId);
            }
        }

        /// <summary>
        /// Initialises an instance of thie type.
        /// </summary>
        /// <param name="objectId">The ID of this object.</param>
        public TextImportField(string objectId) : base(objectId)
        {
        }

        /// <inheritdoc />
        public override PropertyObjectType PropertyObjectType => Type;

        /// <inheritdoc />
        public override string ElementName => XmlTag;
    }
}
