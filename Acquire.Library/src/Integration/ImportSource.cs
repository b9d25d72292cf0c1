using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml;
using Acquire.Library.Xml;

namespace Acquire.Library.Integration
{
    /// <summary>
    /// Provides a base for import source classes to derive from.
    /// </summary>
    [XmlFactory(typeof(ObjectFactory))]
    public abstract partial class ImportSource : IXmlObject
    {
        /// <summary>
        /// Registry keyed by internal name, shared by all sources and filled during static init of
        /// each source type.
        /// </summary>
        private static readonly IDictionary<string, PropertyObjectType> ImportSourceTypes = new Dictionary<string, PropertyObjectType>();

        private List<ImportObject> importObjects;

        internal const string XmlTag = "ImportSource";

        /// <summary>
        /// Called by various subclasses of <see cref="PropertyObjectType"/> to register themselves for serialisation support.
        /// </summary>
        /// <param name="importSourceType">The type to register.</param>
        public static void Register(PropertyObjectType importSourceType)
        {
            // A later registration under the same name replaces the earlier one.
            ImportSourceTypes[importSourceType.InternalName] = importSourceType;
        }

        /// <summary>
        /// Forcing ImportDefinition's static constructor first means types that register themselves
        /// during static init find it already initialised.
        /// </summary>
        static ImportSource()
        {
            // ensure this is already done, or custom import sources (e.g. the default one) that are registered at static init time will fail if the import object hasn't inited yet (as class instances are initialised when their static init has run, which cascades up through inherited classes also being initialised)
            RuntimeHelpers.RunClassConstructor(typeof(ImportDefinition).TypeHandle);
        }

        /// <summary>
        /// Initialises an instance of this type.
        /// </summary>
        /// <param name="id">The initial value of <see cref="ObjectId"/> if specified, otherwise the default will be used.</param>
        protected ImportSource(string id = null)
        {
            // With a null id, ObjectId keeps its default value instead of being overwritten.
            if (id != null)
                this.ObjectId = id;
        }

        /// <summary>
        /// Gets the <see cref="ImportDefinition"/> this source belongs to.
        /// </summary>
        public ImportDefinition Import { get; set; }

        /// <summary>
        /// Gets or sets the ID of this import source.
        /// </summary>
        public string ObjectId { get; set; }

        /// <summary>
        /// Gets whether this import source was successfully loaded on the last call to <see cref="Load"/>.
        /// </summary>
        public bool IsLoaded { get; protected set; }

        #region Common properties (not used in import logic)

        /// <summary>
        /// Gets or sets the name of the import source, used for display purposes only.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the date on which the import source was received or generated.
        /// </summary>
        public DateTime DateReceived { get; set; }

        #endregion

        #region Abstract members

        /// <summary>
        /// Gets the <see cref="ImportType"/> this will return.
        /// </summary>
        internal abstract ImportType ImportType { get; }

        /// <summary>
        /// Called by <see cref="Load"/> to do the actual loading, which is defined differently based on the type of import.
        /// </summary>
        protected abstract void LoadCore();

        /// <summary>
        /// Gets a list of import objects contained within this source.
        /// </summary>
        public IList<ImportObject> ImportObjects => importObjects ?? (importObjects = new List<ImportObject>());

        #endregion

        /// <summary>
        /// Loads the source data into the import object workspace.
        /// </summary>
        public void Load()
        {
            // reset any source contents so we don't create duplicate records
            foreach (var c in ImportObjects.OfType<ImportCompoundDefinition>())
                c.Clear();

            // load import objects
            LoadCore();

            // Set only when LoadCore returns; if it throws, IsLoaded keeps its previous value.
            IsLoaded = true;
        }

        /// <summary>
        /// Clears the workspace of any imported objects, and removes them from import data caches.
        /// </summary>
        public virtual void Clear()
        {
            // Reset before the compounds are cleared, so a failure part way through still leaves
            // the source marked as not loaded.
            IsLoaded = false;

            foreach (var c in ImportObjects.OfType<ImportCompoundDefinition>())
                c.Clear();
        }

        /// <inheritdoc />
        public bool HandleMultipleReferences => false;

        /// <inheritdoc />
        public string ElementName => XmlTag;

        private class ObjectFactory : XmlObjectFactory<ImportSource>
        {
            public ObjectFactory() : base(XmlTag)
            {

            }

            /// <summary>
            /// Picks the concrete source type from the element's local name; unknown names and
            /// non-element nodes throw XmlException.
            /// </summary>
            public override IXmlObject FromXml(XmlReader xmlReader, XmlScope xmlScope)
            {
                if (xmlReader.NodeType == XmlNodeType.Element)
                {
                    var importSourceTypeName = xmlReader.LocalName;

                    if (ImportSourceTypes.TryGetValue(importSourceTypeName, out var importSourceType))
                    {
                        if (importSourceType.FromXml(xmlReader, xmlScope) is ImportSource importSource)
                            return importSource;
                        throw new XmlException($"Could not deserialise import source of type \"{importSourceTypeName}\".");
                    }

                    throw new XmlException($"Unrecognised import source \"{importSourceTypeName}\".");
                }

                throw new XmlException($"ImportSource structure invalid.");
            }

        }
    }
}
