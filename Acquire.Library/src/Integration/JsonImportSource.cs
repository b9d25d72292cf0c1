/*
 * Defines an import source of file type whose data is held in a StreamMimeData; each new instance
 * starts with an empty in-memory stream typed text/plain. A nested PropertyObjectType ties the
 * JsonImportSource XML tag to this class and builds instances from an object ID. Loading and
 * auto-configuration do nothing here, and subclasses can override either.
 */
using System.IO;
using Acquire.Library.Database;
using Acquire.Library.Xml;

namespace Acquire.Library.Integration
{
    [XmlFactory(typeof(JsonImportSourceType))]
    public class JsonImportSource : ImportSource
    {
        private const string JsonXmlTag = "JsonImportSource";

        public JsonImportSource(string objectId) : base(objectId)
        {
            var ms = new MemoryStream();
            ms.Position = 0;
            Source = new StreamMimeData(ms, "text/plain");
        }

        public StreamMimeData Source { get; set; }

        public string ElementName => JsonXmlTag;

        internal override ImportType ImportType => ImportType.File;

        public virtual void AutoConfigure()
        {

        }

        /// <inheritdoc />
        protected override void LoadCore()
        {

        }

        private class JsonImportSourceType : PropertyObjectType
        {
            public JsonImportSourceType() : base(typeof(JsonImportSource), JsonXmlTag)
            {
            }

            protected internal override IXmlObject CreateInstance(string objectId)
            {
                return new JsonImportSource(objectId);
            }
        }

        /// <summary>
        /// Returns true only when the value is a Stream; any other value, null included, gives
        /// false.
        /// </summary>
        private static bool ConvertSource(object valueToConvert)
        {
            if (valueToConvert is Stream)
            {
                return true;
            }

            return false;
        }
    }
}
