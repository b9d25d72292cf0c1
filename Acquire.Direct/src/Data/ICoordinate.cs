namespace Acquire.Direct.Data
{
    /// <summary>
    /// Defiens a point in space as East, North and RL. 
    /// All values can be null, in this case they shoild be ignored.
    /// </summary>
    public interface ICoordinate
    {
        #region Public Properties

        /// <summary>
        /// Each axis can be null independently; ignore null axes when you compare or filter.
        /// </summary>
        double? East { get; }

        double? North { get; }

        double? RL { get; }

        #endregion Public Properties
    }
}
