/*
 * Survey page settings: the desurvey method with an optional interval, sample and geology
 * splitting options, priority and dip inversion flags, collar-based desurvey options, and
 * read-only depth, azimuth, dip and survey type fields.
 */
using Acquire.Direct.Definitions;

namespace Acquire.Direct.Settings
{
    public interface ISurveySettings : IIntervalSettings
    {
        #region Public Properties

        DesurveyMethod Method { get; set; }

        double? Interval { get; set; }

        double? SampleSplitInterval { get; set; }

        bool SplitSampleIntervals { get; set; }

        bool SplitGeologyIntervals { get; set; }

        bool UsePriority { get; set; }

        bool InvertDip { get; set; }

        double? Priority { get; set; }

        /// <summary>
        /// Works together with CollarDesurveyFieldName, which names the collar field involved.
        /// </summary>
        bool UseCollarFieldToDesurvey { get; set; }

        string CollarDesurveyFieldName { get; set; }

        bool DesurveyWithAssays { get; set; }

        IField DepthField { get; }

        IField AzimuthField { get; }

        IField DipField { get; }

        IField SurveyTypeField { get; }

        #endregion Public Properties
    }
}
