using System;
using System.Collections.Generic;
using Acquire.Library.Database;

namespace Acquire.Library.Integration
{
    /// <summary>
    /// Provides a collection used for <see cref="ImportField"/>s related to a <see cref="ImportCompoundDefinition"/>, allowing adding and inserting whilst ensuring the IDs are assigned.
    /// </summary>
    public class ImportFieldCollection : List<ImportField>
    {
        /// <summary>
        /// The owning compound creates every field, so IDs and ownership come from it and not from
        /// this list.
        /// </summary>
        readonly ImportCompoundDefinition compound;
        internal ImportFieldCollection(ImportCompoundDefinition compound)
        {
            this.compound = compound;
        }

        /// <summary>
        /// Gets the <see cref="ImportCompoundDefinition"/> this collection belongs to.
        /// </summary>
        public ImportCompoundDefinition Compound => compound;

        /// <summary>
        /// Inserts a new <see cref="ImportField"/> at the specified index, optionally setting the <see cref="ImportField.Name"/>, <see cref="ImportField.ElementType"/> and <see cref="ImportObject.ObjectId"/> thereof.
        /// </summary>
        /// <param name="index">The 0-based index to insert the field at.</param>
        /// <param name="name">The value to assign to the inserted field's <see cref="ImportField.Name"/> if specified.</param>
        /// <param name="type">The value to assign to the inserted field's <see cref="ImportField.ElementType"/> if specified.</param>
        /// <param name="id">The value to assign to the inserted field's <see cref="ImportObject.ObjectId"/> if specified.</param>
        /// <returns>The newly created and inserted import field.</returns>
        public ImportField Insert(int index, string name = null, ElementType? type = null, string id = null)
        {
            // A caller-supplied ID is used as is, with no check for duplicates; without one a
            // fresh GUID-based ID such as "Field-3f2a..." is generated.
            var f = compound.CreateField(id ?? $"Field-{Guid.NewGuid()}");
            // Fields added through this collection always start out required, whatever the caller
            // passes.
            f.IsRequired = true;

            // A null name or type keeps whatever value the compound gave the new field.
            if (name != null)
                f.Name = name;

            if (type.HasValue)
                f.ElementType = type.Value;

            // Goes to the base List insert, so the index must be between 0 and Count or an
            // ArgumentOutOfRangeException is thrown.
            Insert(index, f);
            return f;
        }

        /// <summary>
        /// Adds a new <see cref="ImportField"/> on the end of the collection, optionally setting the <see cref="ImportField.Name"/>, <see cref="ImportField.ElementType"/> and <see cref="ImportObject.ObjectId"/> thereof.
        /// </summary>
        /// <param name="name">The value to assign to the inserted field's <see cref="ImportField.Name"/> if specified.</param>
        /// <param name="type">The value to assign to the inserted field's <see cref="ImportField.ElementType"/> if specified.</param>
        /// <param name="id">The value to assign to the inserted field's <see cref="ImportObject.ObjectId"/> if specified.</param>
        /// <returns>The newly created and inserted import field.</returns>
        public ImportField Add(string name = null, ElementType? type = null, string id = null) => Insert(Count, name, type, id);
    }
}
