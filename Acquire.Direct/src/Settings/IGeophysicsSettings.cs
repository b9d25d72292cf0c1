/*
 * Geophysics page settings built on geology settings, adding filters on depth step, run and
 * priority, each with its own enable flag and nullable required value, plus read-only fields for
 * depth step, run and depth.
 */
using Acquire.Direct.Definitions;

namespace Acquire.Direct.Settings
{
    public interface IGeophysicsSettings : IGeologySettings
    {
        #region Public Properties

        bool SelectOnlyDepthStep { get; set; }

        double? RequiredDepthStep { get; set; }

        bool SelectOnlyRun { get; set; }

        int? RequiredRun { get; set; }

        bool SelectOnlyPriority { get; set; }

        double? RequiredPriority { get; set; }

        IField DepthStepField { get; }

        IField RunField { get; }

        IField DepthField { get; }

        #endregion Public Properties
    }
}
