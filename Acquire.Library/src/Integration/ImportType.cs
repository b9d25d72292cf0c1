namespace Acquire.Library.Integration
{
    /// <summary>
    /// Defines modes for which type of data to import.
    /// </summary>
    public enum ImportType
    {
        /// <summary>
        /// Data is in file.
        /// </summary>
        File,
        /// <summary>
        /// Data is in database, use datasource query.
        /// </summary>
        Database,
    }
}
