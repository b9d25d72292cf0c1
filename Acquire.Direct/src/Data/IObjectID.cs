namespace Acquire.Direct.Data
{
    /// <summary>
    /// Unique identifier of the hole.
    /// </summary>
    public interface IObjectID
    {
        #region Public Properties

        /// <summary>
        /// Gets the hole name.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the project code.
        /// </summary>
        string ProjectCode { get; }

        #endregion Public Properties
    }
}
