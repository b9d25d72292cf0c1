namespace Acquire.Library.Integration
{
    /// <summary>
    /// One value of an <see cref="ImportCompoundObject"/>.
    /// </summary>
    public class ImportCompoundObjectValue
    {
        /// <summary>
        /// Initialises an instance of this type.
        /// </summary>
        /// <param name="compoundObject">The row the value belongs to.</param>
        public ImportCompoundObjectValue(ImportCompoundObject compoundObject)
        {
            CompoundObject = compoundObject;
        }

        /// <summary>
        /// Gets the row the value belongs to.
        /// </summary>
        public ImportCompoundObject CompoundObject { get; }

        /// <summary>
        /// Gets or sets the value as read from the source.
        /// </summary>
        public object Value { get; set; }
    }
}
