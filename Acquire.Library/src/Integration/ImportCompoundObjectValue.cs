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
        /// <param name="compoundObject">The row the value belongs to; not kept, as nothing reads it back.</param>
        public ImportCompoundObjectValue(ImportCompoundObject compoundObject)
        {
        }

        /// <summary>
        /// Gets or sets the value as read from the source.
        /// </summary>
        public object Value { get; set; }
    }
}
