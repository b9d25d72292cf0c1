using Acquire.Library.Integration.Text;

namespace Acquire.Library.Integration
{
    /// <summary>
    /// An import: the source whose objects it reads.
    /// </summary>
    public class ImportDefinition
    {
        /// <summary>
        /// Registers the library's own import object types for reading from XML; <see cref="ImportSource"/> runs this first.
        /// </summary>
        static ImportDefinition()
        {
            ImportObject.Register(ImportField.Type);
            ImportObject.Register(TextImportField.Type);
        }

        /// <summary>
        /// Gets or sets the source of the data to import.
        /// </summary>
        public ImportSource Source { get; set; }
    }
}
