/*
 * Options for combining interval pages: an on/off switch, the pages to combine, a method flag, a
 * controlling page, and flags for gap filling, code merging and zero-length intervals.
 */
using System.Collections.Generic;

namespace Acquire.Direct.Settings
{
    public interface ICombineSettings
    {
        #region Public Properties

        bool IsEnabled { get; set; }

        ICollection<string> PagesToCombine { get; }

        bool UseCommonIntervalsMethod { get; set; }

        string ControllingPage { get; set; }

        bool FillGaps { get; set; }

        bool CombineAllGeologyCodesToAssayIntervals { get; set; }

        bool AddSurveyCodesToAssayIntervals { get; set; }

        bool PreserveZeroLength { get; set; }

        #endregion Public Properties
    }
}
