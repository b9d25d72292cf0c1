/*
 * A geology interval with details, extended by an optional priority value.
 */
namespace Acquire.Direct.Data
{
    public interface IGeologyInterval : IIntervalData, IData
    {
        #region Public Properties

        double? Priority { get; }

        #endregion Public Properties     
    }
}
