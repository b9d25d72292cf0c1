using System;
using System.Collections.Generic;

namespace Acquire.Direct.Data
{
    /// <summary>
    /// All loaded data for one hole.
    /// </summary>
    public interface IAcquireData
    {
        #region Public Properties

        /// <summary>
        /// Gets the collar data.
        /// </summary>
        ICollarData Collar { get; }

        /// <summary>
        /// Gets the collection of surveys.
        /// </summary>
        IEnumerable<ISurveyData> Surveys { get; }

        /// <summary>
        /// Gets the collection of samples from one assay page.
        /// </summary>
        IEnumerable<ISampleData> Samples { get; }

        /// <summary>
        /// Gets the collection of geology intervals from different geology pages.
        /// </summary>
        IEnumerable<IGeologyIntervalArray> Geologies { get; }

        /// <summary>
        /// Gets the collection of geophisics intervals from different geophisics pages.
        /// </summary>
        IEnumerable<IGeophysicsArray> Geophysics { get; }

        /// <summary>
        /// Time when the data was read; use it for later change queries.
        /// </summary>
        DateTime DataAccessTime { get; }

        #endregion Public Properties
    }
}
