using System.Collections.Generic;

namespace Acquire.Library.Integration
{
    /// <summary>
    /// One row of an <see cref="ImportCompoundDefinition"/>: its values in the order of the compound's fields.
    /// </summary>
    public class ImportCompoundObject
    {
        /// <summary>
        /// Initialises an instance of this type.
        /// </summary>
        /// <param name="compound">The compound the row belongs to.</param>
        public ImportCompoundObject(ImportCompoundDefinition compound)
        {
            Compound = compound;
        }

        /// <summary>
        /// Gets the compound the row belongs to.
        /// </summary>
        public ImportCompoundDefinition Compound { get; }

        /// <summary>
        /// Gets the row's values, one per field of <see cref="Compound"/>.
        /// </summary>
        public IList<ImportCompoundObjectValue> Values { get; } = new List<ImportCompoundObjectValue>();
    }
}
