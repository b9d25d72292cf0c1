namespace Acquire.Direct.Data
{
    /// <summary>
    /// Individual samples of assay data on the hole. 
    /// </summary>
    public interface ISampleData : IIntervalData, IData
    {
        #region Public Properties

        /// <summary>
        /// Gets the sample number.
        /// </summary>
        string SampleID { get; }

        #endregion Public Properties

    }
}
