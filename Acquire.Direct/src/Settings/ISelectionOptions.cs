using System.Collections.Generic;

namespace Acquire.Direct.Settings
{
    /// <summary>
    /// Interface for set of options for data selection
    /// </summary>
    public interface ISelectionOptions
    {
        #region Public Properties

        /// <summary>
        /// Connection detailes sub-options for the selection. 
        /// </summary>
        IConnectionDetails Connection { get; }

        /// <summary>
        /// Fields names definitions sub-options for the selection. 
        /// </summary>
        IFieldNamesDefinitions FieldNames { get; }

        /// <summary>
        /// Coordinates settings sub-options for the selection. 
        /// </summary>
        ICoordinateSettings Coordinates { get; }

        /// <summary>
        /// Spatial settings sub-options for the selection. 
        /// </summary>
        ISpatialSettings SpatialSelection { get; }

        /// <summary>
        /// Collar settings sub-options for the selection. 
        /// </summary>
        ICollarSettings Collar { get; }

        /// <summary>
        /// Assay settings sub-options for the selection. 
        /// </summary>
        IAssaySettings Assay { get; }

        /// <summary>
        /// Survey settings sub-options for the selection. 
        /// </summary>
        ISurveySettings Survey { get; }

        /// <summary>
        /// Collection of geology settings sub-options for the selection. 
        /// </summary>
        IEnumerable<IGeologySettings> Geology { get; }

        /// <summary>
        /// Collection of geophysics settings sub-options for the selection. 
        /// </summary>
        IEnumerable<IGeophysicsStreamSettings> Geophysics { get; }

        /// <summary>
        /// Additional settings sub-options for the selection. 
        /// </summary>
        ICombineSettings CombineOptions { get; }

        #endregion Public Properties
    }
}
