namespace Acquire.Library.Integration
{
    /// <summary>
    /// Defines modes for importing data.
    /// </summary>
    public enum ImportMode
    {
        /// <summary>
        /// Only insert records.
        /// </summary>
        Insert,
        /// <summary>
        /// Only update records, do not attempt to import records
        /// that do not exist.
        /// </summary>
        Update,
        /// <summary>
        /// Insert new records and update existing ones.
        /// </summary>
        Merge,
    }
}
