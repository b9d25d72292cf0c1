namespace Acquire.Direct.Data
{
    /// <summary>
    /// Represents a part of hole defined by from and to depths.
    /// </summary>
    public interface IIntervalData : IData
    {
        #region Public Properties

        /// <summary>
        /// Gets the From depth.
        /// </summary>
        double? From { get; }

        /// <summary>
        /// Gets the To depth.
        /// </summary>
        double? To { get; }

        /// <summary>
        /// Gets the from depth 3D coordinates.
        /// </summary>
        ICoordinate FromCoordinate { get; }

        /// <summary>
        /// Gets the to depth 3D coordinates.
        /// </summary>
        ICoordinate ToCoordinate { get; }

        #endregion Public Properties     
    }
}
