namespace Acquire.Direct.Data
{
    /// <summary>
    /// Survey data on the hole.
    /// </summary>
    public interface ISurveyData : IIntervalData, IData
    {
        #region Public Properties

        /// <summary>
        /// Gets the survey depth.
        /// </summary>
        double? Depth { get;}

        /// <summary>
        /// Gets the azimuth of the hole.
        /// </summary>
        double? Azimuth { get; }

        /// <summary>
        /// Gets the dip of the hole.
        /// </summary>
        double? Dip { get; }

        /// <summary>
        /// Gets the type of the survey.
        /// </summary>
        string SurveyType { get; }

        #endregion Public Properties 
    }
}
