/*
 * Disposable connection contract that covers connecting, parameter files and the selection dialog,
 * fetching full or changed data, cache profiles and tables, and access to results by index, as
 * aggregates, as deleted object IDs and as error messages.
 */
using Acquire.Direct.AggregateData;
using Acquire.Direct.Data;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Acquire.Direct.Settings
{
    public interface ISybeViaConnection : IDisposable
    {

        #region Public Properties

        bool IsSilent { get; set; }

        /// <summary>
        /// Read-only here; OperationMode separates drillholes from point samples, each in a plain
        /// and an aggregate form.
        /// </summary>
        OperationMode Mode { get; }

        bool WasDataLoaded { get; }

        bool ShowConnectionPage { get; set; }

        bool IsGeophysicsEnabled { get; set; }

        bool IsMutlipleAssaySelectionEnabled { get; set; }

        bool IsCacheData { get; set; }

        IParamData FullParametersData { get; set; }

        ISelectionOptions Options { get; }

        /// <summary>
        /// Exposes the extended options, which add a sequence of assay settings and a cached-data
        /// flag to Options.
        /// </summary>
        ISelectionOptionsEx OptionsEx { get; }

        IGridDefinitionExt DestinationGridDefinition { get; }

        IGridDefinitionExt GeometryGridDefinition { get; set; }

        int CountAvailable { get; }

        #endregion Public Properties

        #region Public Methods

        bool Connect();

        void LoadAndSetParams(string fileName);

        /// <summary>
        /// Returns the loaded IParamData to the caller, whereas LoadAndSetParams returns nothing.
        /// </summary>
        IParamData LoadParams(string fileName);

        void ApplySelectionOptions();

        bool SaveParams(IParamData paramData, string fileName);

        void ResetSelection();

        void ApplyDestinationCoordinateSystem(string gridType, string datum, string transform, string projection);

        void ApplyLimitGeometryCoordinateSystem(string gridType, string datum, string transform, string projection);

        /// <summary>
        /// Returns the Windows Forms result of the dialog.
        /// </summary>
        DialogResult ShowSelectionDialog();

        bool GetDataFromAcquire();

        DateTime GetServerTime();

        bool CacheProfile(string profileName);

        void DeleteCacheTables();

        /// <summary>
        /// Takes a DateTime of the same type that GetServerTime returns.
        /// </summary>
        bool GetModifiedDataFromAcquire(DateTime timeChange);

        IEnumerable<IObjectID> GetDeletedObjects();

        IAcquireData GetData(int index);

        /// <summary>
        /// Returns the extended view, which adds the per-page assay arrays to IAcquireData.
        /// </summary>
        IAcquireDataEx GetDataEx(int index);

        /// <summary>
        /// The result carries grouping fields, function names and groups, each group with its
        /// extent, polygons and values.
        /// </summary>
        IAggregates GetAggregateData();

        IEnumerable<string> GetErrors();

        void SetErrorFileName(string fileName);

        void SetOutputPath(string path);

        void ForceDestinationGridSelection(bool force);

        void ForceEsriDestinationGridSelection(bool force);

        #endregion Public Methods
    }
}
