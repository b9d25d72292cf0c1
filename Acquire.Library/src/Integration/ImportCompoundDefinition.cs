using System.Collections.Generic;

namespace Acquire.Library.Integration
{
    /// <summary>
    /// A set of import fields (one section of a source) and the rows loaded for it.
    /// </summary>
    public class ImportCompoundDefinition : ImportObject
    {
        internal const string XmlTag = "ImportCompoundDefinition";

        private readonly List<ImportCompoundObject> compoundObjects = new List<ImportCompoundObject>();

        /// <summary>
        /// Initialises an instance of this type.
        /// </summary>
        /// <param name="objectId">The ID of this object.</param>
        public ImportCompoundDefinition(string objectId) : base(objectId)
        {
            Fields = new ImportFieldCollection(this);
        }

        /// <summary>
        /// Gets the fields of this compound, in column order.
        /// </summary>
        public ImportFieldCollection Fields { get; }

        /// <summary>
        /// Gets the rows loaded into this compound, each with one value per field.
        /// </summary>
        public IReadOnlyList<ImportCompoundObject> CompoundObjects => compoundObjects;

        /// <inheritdoc />
        public override string ElementName => XmlTag;

        /// <summary>
        /// Creates a field for this compound; <see cref="Fields"/> adds it.
        /// </summary>
        /// <param name="objectId">The ID of the new field.</param>
        public virtual ImportField CreateField(string objectId)
        {
            return new ImportField(objectId);
        }

        /// <summary>
        /// Adds a loaded row to this compound.
        /// </summary>
        public void AddValues(ImportCompoundObject compoundObject)
        {
            compoundObjects.Add(compoundObject);
        }

        /// <summary>
        /// Removes the loaded rows, keeping the fields.
        /// </summary>
        public void Clear()
        {
            compoundObjects.Clear();
        }
    }
}
