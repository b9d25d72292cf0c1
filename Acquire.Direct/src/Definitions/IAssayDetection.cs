/*
 * Detection limits for an assay field: an optional minimum and maximum, plus an integer precision.
 */
namespace Acquire.Direct.Definitions
{
    public interface IAssayDetection
    {
        #region Public Properties

        double? Minimum { get; }

        double? Maximum { get; }

        int Precision { get; }

        #endregion Public Properties
    }
}
