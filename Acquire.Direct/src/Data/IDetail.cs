namespace Acquire.Direct.Data
{
    /// <summary>
    /// Detail is pair of two strings one to define the name another is the value.
    /// </summary>
    public interface IDetail
    {
        #region Public Properties

        /// <summary>
        /// Gets the name of the detail.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the value of the detail.
        /// </summary>
        string Value { get; }

        #endregion Public Properties
    }
}
