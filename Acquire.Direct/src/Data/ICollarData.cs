namespace Acquire.Direct.Data
{
    /// <summary>
    /// Collar data.
    /// </summary>
    public interface ICollarData : IData
    {
        #region Public Properties

        /// <summary>
        /// Gets ID of collar.
        /// </summary>
        IObjectID ID { get; }

        /// <summary>
        /// Gets collar location.
        /// </summary>
        ICoordinate Location { get; }

        /// <summary>
        /// Gets the hole depth.
        /// </summary>
        double? Depth { get; }

        #endregion Public Properties
    }
}
