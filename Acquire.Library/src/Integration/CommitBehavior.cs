namespace Acquire.Library.Integration
{
    /// <summary>
    /// Defines how to commit data changes.
    /// </summary>
    public enum CommitBehavior
    {
        /// <summary>
        /// The stored data module determines the commit behavior.
        /// </summary>
        NoError = 0,

        /// <summary>
        /// Always commit the data, even if an exception is thrown.
        /// </summary>
        Always = 1,
        
        /// <summary>
        /// Commit the data if the row is valid.
        /// If a row generates a validation error,
        /// then all changes to the row are rolled back.
        /// </summary>
        ValidRow = 2,
        
        /// <summary>
        /// Never commit data.
        /// </summary>
        Never = 3
    }
}
