/*
 * A geophysics interval that extends a geology interval with optional depth, step and run values.
 */
namespace Acquire.Direct.Data
{
    public interface IGeophysicInterval : IGeologyInterval, IIntervalData, IData
    {
        #region Public Properties

        double? Depth { get; }

        double? Step { get; }

        double? Run { get; }

        #endregion Public Properties
    }
}
