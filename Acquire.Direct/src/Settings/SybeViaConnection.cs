using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Acquire.Direct.AcqDirectDefinitions;
using Acquire.Direct.AggregateData;
using Acquire.Direct.Definitions;
using Acquire.Direct.Marshaling;
using Acquire.Direct.Data;

namespace Acquire.Direct.Settings
{
    class SybeViaConnection : ISybeViaConnection, IDisposable
    {
        /// <summary>
        /// Pointer to native object of acQuire Direct.  This object will be created when an
        /// instance of this class gets created.
        /// </summary>
        IntPtr sybeViaHandle = IntPtr.Zero;

        bool isSilentMode;
        OperationMode mode;
        bool enableGeophysics;
        bool enableMultipleAssaySelections;
        bool calledGetData;
        bool showConnectionPage;
        SelectionOptionsEx selection;
        string connectionString;
        GridDefinitionExt appliedGridDefinition;

        /// <summary>
        /// Constructs an instance of the <see cref="SybeViaConnection"/>.
        /// An error will be thrown if acQuire_direct could not be created.
        /// </summary>
        internal SybeViaConnection()
        {
            showConnectionPage = true;
            try
            {
                sybeViaHandle = AcqInterfaceNativeMethods.AcqHCreate();
                IsSilent = true;
            }
            catch (DllNotFoundException)
            {
                // Unable to show error message here - this class is being called from C++
            }
            // A missing native library is caught above and leaves the handle at zero. This check
            // turns both that case and a failed create into a SybeViaException.
            if (sybeViaHandle == IntPtr.Zero)
                throw new SybeViaException("Failed to create the acQuire direct object. Make sure GarriZo_64.ocx is in the system path.");

            mode = OperationMode.Drillholes;
            UpdateMode();
        }

        /// <summary>
        /// Constructs an instance of the <see cref="SybeViaConnection"/>.
        /// <param name="operationMode">Selection mode of drillholes, point samples, etc.
        /// <see cref="OperationMode.Drillholes"/> is the default.</param>
        /// <param name="isSilent">True if there is to be no user interface.</param>
        /// </summary>
        internal SybeViaConnection(OperationMode operationMode, bool isSilent) : this()
        {
            mode = operationMode;
            // This writes the field directly and skips the IsSilent setter, so the UpdateMode call
            // below is what sends both values to the native side.
            isSilentMode = isSilent;

            UpdateMode();
        }

        /// <summary>
        /// Releases acQuire Direct since the destructor was called.
        /// </summary>
        ~SybeViaConnection()
        {
            // This is the finalizer path. Dispose releases the native object only if the handle is
            // still nonzero.
            Dispose();
        }

        /// <summary>
        /// True if acQuire_direct is silent with no user interface.
        /// </summary>
        public bool IsSilent
        {
            get { return isSilentMode; }
            set
            {
                isSilentMode = value;
                UpdateMode();
            }
        }

        /// <summary>
        /// Selection mode that acQuire_Direct should use. This option controls which
        /// types of data are to be selected from the source data.
        /// </summary>
        public OperationMode Mode
        {
            get { return mode; }
            set
            {
                mode = value;
                UpdateMode();
            }
        }

        /// <summary>
        /// True if data was loaded from the database
        /// </summary>
        public bool WasDataLoaded { get { return calledGetData; } }

        /// <summary>
        /// True if acQuiire_direct prompts the Connection page with each selection.
        /// This is useful for long data exports to restart the process if it fails.
        /// </summary>
        public bool ShowConnectionPage
        {
            get { return showConnectionPage; }
            set
            {
                showConnectionPage = value;
                // The native call takes a hide flag, so the value is inverted: true sends 0 and
                // false sends 1.
                AcqInterfaceNativeMethods.AcqHHideConnectionPage(sybeViaHandle, showConnectionPage ? 0 : 1);
                // Showing also forces the page. Setting false only hides it and makes no force
                // call.
                if (value)
                    AcqInterfaceNativeMethods.AcqHForceShowConnectionPage(sybeViaHandle, 1);
            }
        }

        /// <summary>
        /// True if geophysics is enabled for the user interface.  This option is
        /// automatically set by the version of acQuire.
        /// </summary>
        public bool IsGeophysicsEnabled
        {
            get { return enableGeophysics; }
            set
            {
                enableGeophysics = value;
                AcqInterfaceNativeMethods.AcqHEnableGeophysics(sybeViaHandle, enableGeophysics ? 1 : 0);
            }
        }

        /// <summary>
        /// If true, the user can select multiple assay item name fields. This option is
        /// automatically set by the version of acQuire.
        /// </summary>
        public bool IsMutlipleAssaySelectionEnabled
        {
            get { return enableMultipleAssaySelections; }
            set
            {
                enableMultipleAssaySelections = value;
                AcqInterfaceNativeMethods.AcqHEnableMultiAssay(sybeViaHandle, enableMultipleAssaySelections ? 1 : 0);
            }
        }

        /// <summary>
        /// True if cached tables from a prior selection should be used.
        /// Cached data should be used for persistent data and it should be updated.
        /// </summary>
        public bool IsCacheData { get; set; }

        /// <summary>
        /// Parameter data is to hold the acQuire settings including the selection fields.
        /// This data is saved as a .dtd file using <see cref="SaveParams(IParamData,string)"/>
        /// </summary>
        public IParamData FullParametersData
        {
            get
            {
                // The native side returns its own copy. It is marshalled into ParamData first and
                // only then released, so the two steps must stay in this order.
                IntPtr ptrParamData = AcqInterfaceNativeMethods.AcqHGetCurrentParams(sybeViaHandle);
                if (ptrParamData != IntPtr.Zero)
                {
                    // The structure is copied out here, before AcqHDeleteParams releases the
                    // native memory.
                    ParamData paramData = new ParamData((AcqDirectParam)Marshal.PtrToStructure(ptrParamData, typeof(AcqDirectParam)));

                    AcqInterfaceNativeMethods.AcqHDeleteParams(sybeViaHandle, ptrParamData);

                    return paramData;
                }
                else
                    throw new SybeViaException("Failed to get the parameters from acQuire direct.\n" +
                        GetErrorsAsString());
            }
            set
            {
                // Only the concrete ParamData can be marshalled. Any other IParamData throws.
                ParamData paramData = value as ParamData;
                if (paramData != null)
                {
                    IntPtr ptrParameters = MarshalAcquireData.AllocatePointerToStructure(paramData.AcqDirectParameters);
                    AcqInterfaceNativeMethods.AcqHSetParams(sybeViaHandle, ptrParameters);
                    
                    // Replaces the cached selection so Options reflects the parameters just set.
                    GetCurrentOptions();
                }
                else
                    throw new SybeViaException("Unsupported implementation of IParamData");
            }
        }

        /// <summary>
        /// Gets the current connection selection options that are defined for work templates.
        /// </summary>
        public ISelectionOptions Options
        {
            get 
            { 
                // Options are read lazily on first access and refreshed after any call that
                // changes native settings.
                if (selection == null)
                    GetCurrentOptions();

                return selection;
            }
        }

        /// <summary>
        /// Settings with geophysics equipment option
        /// </summary>
        public ISelectionOptionsEx OptionsEx { get { return Options as ISelectionOptionsEx; } }

        /// <summary>
        /// The current coordinate system for selection destination coordinates.
        /// </summary>
        public IGridDefinitionExt DestinationGridDefinition
        {
            get
            {
                // A new definition is built on every call. The ESRI string and EPSG code are
                // looked up by the destination grid name.
                GridDefinitionExt gridDefn = new GridDefinitionExt(Options.SpatialSelection.DestinationGrid);
                gridDefn.EsriDefinition = Marshal.PtrToStringAnsi(AcqInterfaceNativeMethods.AcqHGetGridEsriString(sybeViaHandle,
                    Options.SpatialSelection.DestinationGrid.GridName));
                gridDefn.EPSGCode = AcqInterfaceNativeMethods.AcqHGetGridEPSGCode(sybeViaHandle,
                    Options.SpatialSelection.DestinationGrid.GridName);
                return gridDefn;
            }
        }

        /// <summary>
        /// Extracting borehole geometry is relative to a 3D coordinate system.  This grid object
        /// defines the geometry coordinate system used by other acQuire details and the
        /// geometry aspects of this export.
        /// </summary>
        public IGridDefinitionExt GeometryGridDefinition { get; set; }

        /// <summary>
        /// The number of drillholes that were selected
        /// </summary>
        public int CountAvailable
        {
            get 
            { 
                // This requires GetDataFromAcquire or GetModifiedDataFromAcquire to have been
                // called on this instance.
                if (!calledGetData)
                    throw new SybeViaException("Call GetDataFromAcquire first.");
                return (int)AcqInterfaceNativeMethods.AcqHGetNumberOfHoles(sybeViaHandle);
            }
        }

        /// <summary>
        /// Release acQuire_direct when it can be released
        /// </summary>
        public void Dispose()
        {
            // Zeroing the handle makes a second Dispose a no-op. The finalizer is suppressed only
            // once the native object is released.
            if (sybeViaHandle != IntPtr.Zero)
            {
                AcqInterfaceNativeMethods.AcqHDestroy(sybeViaHandle);
                sybeViaHandle = IntPtr.Zero;
                GC.SuppressFinalize(this);
            }
        }

        public bool Connect()
        {
            // Only a negative native result counts as failure. Zero and positive values return
            // true.
            return AcqInterfaceNativeMethods.AcqHConnect(sybeViaHandle) >= 0;
        }

        /// <summary>
        /// Load the parameter data from a binary DataFile file.
        /// </summary>
        /// <param name="fileName">The parameter file name. The default extension is .dtd.</param>
        public void LoadAndSetParams(string fileName)
        {
            IntPtr ptrGarriZoParam = AcqInterfaceNativeMethods.AcqHLoadParams(sybeViaHandle, fileName);
            if (ptrGarriZoParam != IntPtr.Zero)
            {
                AcqInterfaceNativeMethods.AcqHSetParams(sybeViaHandle, ptrGarriZoParam);
                AcqInterfaceNativeMethods.AcqHDeleteParams(sybeViaHandle, ptrGarriZoParam);

                // The stored connection string is set after the file's parameters. A connection
                // given through SetConnectionString therefore takes precedence over the one loaded
                // from the file.
                if (connectionString != null)
                {
                    AcqInterfaceNativeMethods.AcqHSetConnectionString(sybeViaHandle, connectionString);
                    GetConnectionOptions();
                }

                GetCurrentOptions();
            }
            else
                throw new SybeViaException("Failed to load parameters from the file: " + fileName);
        }

        public void SetModeFromSelection()
        {
            // The native side picks the mode from the current selection. The field is written
            // directly, not through Mode, so UpdateMode does not send the mode back.
            AcqInterfaceNativeMethods.AcqHSetOperationModeFromSelection(sybeViaHandle);
            mode = TypesMapping.GetMode(AcqInterfaceNativeMethods.AcqHGetOperationMode(sybeViaHandle));
            GetCurrentOptions();
        }

        /// <summary>
        /// Loads the parameters from a file
        /// </summary>
        /// <param name="fileName">The parameter file name. The default extension is .dtd.</param>
        /// <returns>An interface to query the acQuire settings such as selection options.</returns>
        public IParamData LoadParams(string fileName)
        {
            // The loaded parameters are returned as a managed copy and are not applied to this
            // session.
            IntPtr ptrGarriZoParam = AcqInterfaceNativeMethods.AcqHLoadParams(sybeViaHandle, fileName);
            if (ptrGarriZoParam != IntPtr.Zero)
            {
                ParamData paramData = new ParamData((AcqDirectParam)Marshal.PtrToStructure(ptrGarriZoParam, typeof(AcqDirectParam)));

                AcqInterfaceNativeMethods.AcqHDeleteParams(sybeViaHandle, ptrGarriZoParam);

                return paramData;
            }
            else
                throw new SybeViaException("Failed to load parameters from the file: " + fileName + 
                    "\n" + GetErrorsAsString());
        }

        /// <summary>
        /// Saves the parameter data to a binary DataFile file.
        /// </summary>
        /// <param name="paramData">An interface to query the acQuire settings such as selection options.</param>
        /// <param name="fileName">The parameter file name to create.</param>
        /// <returns>true if the data was saved.</returns>
        public bool SaveParams(IParamData paramData, string fileName)
        {
            ParamData p = paramData as ParamData;
            if (p != null)
            {
                // This writes the given parameters, not the session's current ones. A nonzero
                // native result means saved.
                IntPtr ptrParameters = MarshalAcquireData.AllocatePointerToStructure(p.AcqDirectParameters);
                return AcqInterfaceNativeMethods.AcqHSaveParams(sybeViaHandle, fileName, ptrParameters) != 0;
            }
            else throw new NotSupportedException("Unknown IParamData implementation.");
        }

        /// <summary>
        /// Applys the coordinate system for selection destination coordinates.
        /// </summary>
        /// <param name="gridType">The grid type is cartesian or projected.</param>
        /// <param name="datum">The datum represents the shape and origin of the earth.
        /// GRS80 is the same as WGS84.</param>
        /// <param name="transform">The transform is an optional transform method.</param>
        /// <param name="projection">The projection is the method to flatten 3D coordinates to XY.
        /// Transverse Mercator is a common projection used around the world.</param>
        public void ApplyDestinationCoordinateSystem(string gridType, string datum, string transform, string projection)
        {
            // Kept so ApplySelectionOptions can send the grid again on later calls. It is assigned
            // before the call below, so ApplySelectionOptions already applies this new grid once.
            appliedGridDefinition = new GridDefinitionExt() { Datum = datum, Type = gridType, ProjectionMethod = projection, LocalDatumTransform = transform};

            // need to call setSelection to ensure the destination grid settings are lost if the destination
            // grid was modified.
            ApplySelectionOptions();

            // Applied after ApplySelectionOptions so this grid is the last one sent.
            // GetCurrentOptions then reads back what the native side now holds.
            AcqInterfaceNativeMethods.AcqHApplyDestinationCoordinateSystem(sybeViaHandle, gridType, datum, transform, projection);
            GetCurrentOptions();
        }

        /// <summary>
        /// Applies the coordinate system for extracting borehole geometry relative to a 3D coordinate system.
        /// </summary>
        /// <param name="gridType">The grid type is cartesian or projected.</param>
        /// <param name="datum">The datum represents the shape and origin of the earth.
        /// GRS80 is the same as WGS84.</param>
        /// <param name="transform">The transform is an optional transform method.</param>
        /// <param name="projection">The projection is the method to flatten 3D coordinates to XY.
        /// Transverse Mercator is a common projection used around the world.</param>
        public void ApplyLimitGeometryCoordinateSystem(string gridType, string datum, string transform, string projection)
        {
            // Stored so ApplySelectionOptions sends this grid again. Unlike the destination grid,
            // options are not re-read here.
            GeometryGridDefinition = new GridDefinitionExt() 
            { 
                  Datum = datum,
                  Type = gridType, 
                  ProjectionMethod = projection, 
                  LocalDatumTransform = transform
            };

            AcqInterfaceNativeMethods.AcqHApplyLimitGeometryCoordinateSystem(sybeViaHandle, gridType, datum, transform, projection);
        }

        /// <summary>
        /// Resets the selection settings if a user computer is revisiting acQuire Direct.
        /// </summary>
        /// <remarks>
        /// When appying settings to acQuire Direct, the work template settings are picked up from the settings and
        /// applied and thus the prior selection settings are not carried through to the current settings.
        /// A work template defines the fields to be always be used if not appropriate to ask the user for
        /// fields to select.
        /// 
        /// It is common to request the same settings as the last time a person exported data.
        /// It can be useful to show the last selection settings or restore them easily.  Restoring the last settings
        /// requires a few steps.  Be sure to reset this before trying to export data.
        /// </remarks>
        public void ResetSelection()
        {
            AcqInterfaceNativeMethods.AcqHResetSelection(sybeViaHandle);
            GetCurrentOptions();
        }

        /// <summary>
        /// Gets the collar fields definitions that match the native field name in the database.
        /// </summary>
        /// <param name="fields">native field names</param>
        /// <returns>array of IField with definitions</returns>
        /// <seealso cref="IField"/>
        public IField[] GetCollarFieldDefinitions(string[] fields)
        {
            // The native call fills the three output arrays for the given names. GetFields
            // combines them with the names into IField objects.
            IntPtr ptrFields = MarshalAcquireData.MarshalToHStringArray(fields);
            IntPtr ptrCharacteristics = MarshalAcquireData.CreatePtrToHWordArray();
            IntPtr ptrPrecision = MarshalAcquireData.CreatePtrToHWordArray();
            IntPtr ptrFieldType = MarshalAcquireData.CreatePtrToHWordArray();
            
            AcqInterfaceNativeMethods.AcqHGetCollarFieldDefinitions(sybeViaHandle, ptrFields, ptrCharacteristics, ptrPrecision, ptrFieldType);
            return FieldDefinitions.GetFields(fields, ptrFieldType, ptrCharacteristics, ptrPrecision);
        }

        /// <summary>
        /// Get the borehole survey field definitions that match the native field name in the database.
        /// </summary>
        /// <param name="fields">native field names</param>
        /// <returns>array of IField with definitions</returns>
        /// <seealso cref="IField"/>
        public IField[] GetSurveyFieldDefinitions(string[] fields)
        {
            IntPtr ptrFields = MarshalAcquireData.MarshalToHStringArray(fields);
            IntPtr ptrCharacteristics = MarshalAcquireData.CreatePtrToHWordArray();
            IntPtr ptrPrecision = MarshalAcquireData.CreatePtrToHWordArray();
            IntPtr ptrFieldType = MarshalAcquireData.CreatePtrToHWordArray();

            AcqInterfaceNativeMethods.AcqHGetSurveyFieldDefinitions(sybeViaHandle, ptrFields, ptrCharacteristics, ptrPrecision, ptrFieldType);
            return FieldDefinitions.GetFields(fields, ptrFieldType, ptrCharacteristics, ptrPrecision);
        }

        /// <summary>
        /// Gets one page's field definitions.
        /// </summary>
        /// <param name="fields">native field names</param>
        /// <param name="page">The zero based pagecode in acqdatabase.h</param>
        /// <returns>A page of field definition interfaces</returns>
        /// <seealso cref="IField"/>
        public IAssayField[] GetAssayFieldDefinitions(string[] fields, int page)
        {
            IntPtr ptrFields = MarshalAcquireData.MarshalToHStringArray(fields);
            // Assay pages return codes instead of characteristic arrays. The names are not passed
            // to GetAssayFields.
            IntPtr ptrAssayCodes = MarshalAcquireData.CreatePtrToAssayCodes();

            AcqInterfaceNativeMethods.AcqHGetPageAssayFieldDefinitions(sybeViaHandle, page, ptrFields, ptrAssayCodes);
            return FieldDefinitions.GetAssayFields(ptrAssayCodes);
        }

        /// <summary>
        /// Get one page's field definitions.
        /// </summary>
        /// <param name="fields">native field names</param>
        /// <param name="page">The zero based pagecode in acqdatabase.h</param>
        /// <returns>A page of field definition interfaces</returns>
        /// <seealso cref="IField"/>
        public IField[] GetGeologyFieldDefinitions(string[] fields, int page)
        {
            IntPtr ptrFields = MarshalAcquireData.MarshalToHStringArray(fields);
            IntPtr ptrCharacteristics = MarshalAcquireData.CreatePtrToHWordArray();
            IntPtr ptrPrecision = MarshalAcquireData.CreatePtrToHWordArray();
            IntPtr ptrFieldType = MarshalAcquireData.CreatePtrToHWordArray();

            AcqInterfaceNativeMethods.AcqHGetPageGeologyFieldDefinitions(sybeViaHandle, page, ptrFields, ptrCharacteristics, ptrPrecision, ptrFieldType);
            return FieldDefinitions.GetFields(fields, ptrFieldType, ptrCharacteristics, ptrPrecision);
        }

        /// <summary>
        /// Get the geophysics equipment fields definitions that match the native field name in the database.
        /// 
        /// </summary>
        /// <param name="fields">native field names</param>
        /// <param name="stream">The instrument stream index.</param>
        /// <param name="page">The page code is zero for the equipment and 1 to 4 for the equipment's readings.</param>
        /// <returns>Field definition interfaces</returns>
        /// <seealso cref="IField"/>
        public IField[] GetGeophysicsFieldDefinitions(string[] fields, int stream, int page)
        {
            IntPtr ptrFields = MarshalAcquireData.MarshalToHStringArray(fields);
            IntPtr ptrCharacteristics = MarshalAcquireData.CreatePtrToHWordArray();
            IntPtr ptrPrecision = MarshalAcquireData.CreatePtrToHWordArray();
            IntPtr ptrFieldType = MarshalAcquireData.CreatePtrToHWordArray();
            // Geophysics fields also return units. A page of 0 means the equipment, and 1 to 4
            // mean its readings.
            IntPtr ptrUnits = MarshalAcquireData.CreatePtrToHStringArray();

            AcqInterfaceNativeMethods.AcqHGetGeophysicsFieldDefinitions(sybeViaHandle, stream, page, ptrFields, 
                ptrCharacteristics, ptrPrecision, ptrFieldType, ptrUnits);

            return FieldDefinitions.GetFields(fields, ptrFieldType, ptrCharacteristics, ptrPrecision, ptrUnits);
        }

        /// <summary>
        /// Used internally to update acQuire Direct with saved changes for selection options.
        /// This method updates acQuire with settings that applied to the current operation mode.
        /// </summary>
        public void ApplySelectionOptions()
        {
            // Nothing is pushed until options have been read at least once.
            if (selection == null)
                return;

            // The base settings struct is sent only in the two selection modes. The aggregate
            // modes skip it.
            if (Mode == OperationMode.Drillholes || Mode == OperationMode.PointSamples)
            {
                IntPtr ptrParameters = MarshalAcquireData.AllocatePointerToStructure(selection.AcqDirectOptions);
                AcqInterfaceNativeMethods.AcqHUpdateSettings4(sybeViaHandle, ptrParameters);
            }

            // In Acquire Direct, setting spatial settings does not change the destination grid.
            // Set the destination grid and setup the spatial settings.
            if (appliedGridDefinition != null && !String.IsNullOrEmpty(appliedGridDefinition.Datum))
            {
                // An empty Datum is taken to mean no destination grid was applied. In that case
                // nothing is sent here.
                AcqInterfaceNativeMethods.AcqHApplyDestinationCoordinateSystem(sybeViaHandle,
                    appliedGridDefinition.Type, appliedGridDefinition.Datum,
                    appliedGridDefinition.LocalDatumTransform, appliedGridDefinition.ProjectionMethod);
            }

            SpatialSettings spatial = selection.SpatialSelection as SpatialSettings;
            // Spatial options are pushed only when SpatialSettings reports that data was set. The
            // polygon is sent only when it has points, as a count plus a marshalled coordinate
            // array.
            if (spatial != null && spatial.WasDataSet())
            {
                IntPtr ptrSpatialSettings = MarshalAcquireData.AllocatePointerToStructure(selection.AcqDirectSpatialSettings);
                AcqInterfaceNativeMethods.AcqHSetSpatialOptions(sybeViaHandle, ptrSpatialSettings);

                int cnt = spatial.PolygonData.Count();
                if (cnt > 0)
                {
                    IntPtr ptrPoints = MarshalAcquireData.MarshalArray<Data.Coordinate, AcqDirectDefinitions.AcqXCoordType>(spatial.PolygonCoordinates);
                    AcqInterfaceNativeMethods.AcqHSetLimitPolygon(sybeViaHandle, cnt, ptrPoints);
                }
            }

            // Streams are read only while geophysics is enabled; an empty list, read without it,
            // would clear the engine's streams.
            if (selection.Geophysics.Any())
                AcqInterfaceNativeMethods.AcqHSetGeophysicsOptions(sybeViaHandle,
                    MarshalAcquireData.AllocatePointerToStructure(selection.AcqDirectGeophysicsParams));

            if (GeometryGridDefinition != null && !String.IsNullOrEmpty(GeometryGridDefinition.Datum))
            {
                AcqInterfaceNativeMethods.AcqHApplyLimitGeometryCoordinateSystem(sybeViaHandle,
                    GeometryGridDefinition.Type, GeometryGridDefinition.Datum, GeometryGridDefinition.DatumTransform,
                    GeometryGridDefinition.ProjectionMethod);
            }

            // This is the selection's cached-data flag. It is separate from IsCacheData, which
            // goes through AcqHCacheData.
            AcqInterfaceNativeMethods.AcqHSetUseCachedData(sybeViaHandle, selection.UseCachedData ? 1 : 0);

            // Collar fields are sent only in Drillholes mode, so the selected collar fields are
            // used instead of the template's.
            if (Mode == OperationMode.Drillholes)
            {
                // Applying the collar fields ensure that this information is used rather than a template.
                // The collar defines the query tables.
                CollarSettings collar = selection.Collar as CollarSettings;
                AcqInterfaceNativeMethods.AcqHSetCollarFields(sybeViaHandle,
                    MarshalAcquireData.AllocatePointerToStructure(collar.AcqDirectFieldSettings));
            }

            // pageIndex is the position in AssaySettings. It must follow the same order
            // GetCurrentOptions uses, where the same index reads these flags back.
            int pageIndex = 0;
            foreach (IAssaySettings assay in OptionsEx.AssaySettings)
            {
                AcqInterfaceNativeMethods.AcqHSetLoadingAssayFieldsWithData(sybeViaHandle, pageIndex++,
                    assay.IsLoadingAllUsedAssayItems ? 1 : 0, assay.IsLoadingSelectedFieldsWithData ? 1 : 0);
            }
        }

        /// <summary>
        /// Displays the dialog to let the user know the progress.
        /// </summary>
        /// <returns>DialogResult.OK if the selection finished. Otherwise DialogResult.Cancel.</returns>
        public DialogResult ShowSelectionDialog()
        {
            // IsCacheData is an automatic property. It only reaches the native side here and in
            // GetDataFromAcquire.
            AcqInterfaceNativeMethods.AcqHCacheData(sybeViaHandle, IsCacheData ? 1 : 0);
            int result = AcqInterfaceNativeMethods.AcqHStartSelection(sybeViaHandle);

            // Only a native result of 1 counts as finished, and only then are options re-read. Any
            // other value returns Cancel.
            switch (result)
            {
                case 1:
                    GetCurrentOptions();
                    return DialogResult.OK;
            }

            return DialogResult.Cancel;
        }

        /// <summary>
        /// Executes acQuire Direct and query the database for the selection parameters given by the
        /// <see cref="Options"/>.
        /// </summary>
        /// <returns>true if any drillholes are selected</returns>
        public bool GetDataFromAcquire()
        {
            // The flag is set before the query runs, so CountAvailable is allowed afterwards even
            // if the query returns false or throws.
            calledGetData = true;
            // Order matters: the cache flag is set first, then the selection options are pushed,
            // and only then is the query run.
            AcqInterfaceNativeMethods.AcqHCacheData(sybeViaHandle, IsCacheData ? 1 : 0);
            ApplySelectionOptions();
            
            return AcqInterfaceNativeMethods.AcqHGetDataFromAcquire(sybeViaHandle) != 0;
        }

        /// <summary>
        /// Caches a saved profile and executes acQuire Direct and query the database for the selection
        /// parameters for the specified profile.
        /// </summary>
        /// <param name="profileName">The name of the cached profile.</param>
        /// <returns>true if any drillholes are selected</returns>
        public bool CacheProfile(string profileName)
        {
            // This does not set calledGetData, so CountAvailable still throws after only this
            // call.
            int result = AcqInterfaceNativeMethods.AcqHCacheProfile(sybeViaHandle, profileName);
            return result != 0;
        }

        /// <summary>
        /// Removes all cache tables.
        /// </summary>
        public void DeleteCacheTables()
        {
            AcqInterfaceNativeMethods.AcqHDeleteCacheTables(sybeViaHandle);
        }

        /// <summary>
        /// Gets the date/time on the database server for the initial connection.
        /// Days are counted from January 1st, 1899.
        /// </summary>
        /// <returns>The relative date time for 1899</returns>
        public DateTime GetServerTime()
        {
            return TypesMapping.GetTimeFromAcqDirectTime(AcqInterfaceNativeMethods.AcqHGetServerTime(sybeViaHandle));
        }

        /// <summary>
        /// Executes acQuire Direct and query the database for the selection parameters given by the
        /// for the specified time selection date.
        /// </summary>
        /// <param name="timeChange">The relative date time for 1899 when changes after this date are extracted.</param>
        /// <returns>true if any drillholes/samples are selected</returns>
        public bool GetModifiedDataFromAcquire(DateTime timeChange)
        {
            // Unlike GetDataFromAcquire, this does not send IsCacheData before querying.
            calledGetData = true;
            ApplySelectionOptions();

            return AcqInterfaceNativeMethods.AcqHGetModifiedDataFromAcquire(sybeViaHandle,
                TypesMapping.GetAcqDirectTime(timeChange)) != 0;
        }

        /// <summary>
        /// Gets the list of objects that are deleted since the prior call to <see cref="GetModifiedDataFromAcquire"/>.
        /// </summary>
        /// <returns>objects that are no longer active</returns>
        public IEnumerable<IObjectID> GetDeletedObjects()
        {
            IntPtr ptrHoles = MarshalAcquireData.CreatePtrToHStringArray();
            IntPtr ptrProjects = MarshalAcquireData.CreatePtrToHStringArray();
            AcqInterfaceNativeMethods.AcqHGetDeletedHoles(sybeViaHandle, ptrHoles, ptrProjects, false, -1);

            return FieldDefinitions.GetObjectIDs(ptrHoles, ptrProjects);
        }

        /// <summary>
        /// Extracts acquire data from the query by the index.
        /// </summary>
        /// <param name="index">The index is between 0 and <see cref="CountAvailable"/>.</param>
        /// <returns>The header data for the query.  Used with <see cref="Settings.ISelectionOptionsEx"/></returns>
        public IAcquireData GetData(int index)
        {
            // The data is copied into AcquireDataEx before AcqHDeleteData releases the native
            // object.
            IntPtr ptrData = AcqInterfaceNativeMethods.AcqHGetAcquireData(sybeViaHandle, index);
            if (ptrData.ToInt64() != 0)
            {
                AcqDirectDefinitions.AcquireObject acqObject =
                    (AcqDirectDefinitions.AcquireObject)Marshal.PtrToStructure(
                    ptrData, typeof(AcqDirectDefinitions.AcquireObject));

                Data.AcquireDataEx data = new Data.AcquireDataEx(acqObject);

                AcqInterfaceNativeMethods.AcqHDeleteData(sybeViaHandle, ptrData);

                return data;
            }
            else
                throw new SybeViaException("Failed to get the data #: " + index.ToString() + "\n" + 
                    GetErrorsAsString());
        }

        /// <summary>
        /// Extracts acquire data from the query by the index.
        /// </summary>
        /// <param name="index">The index is between 0 and <see cref="CountAvailable"/>.</param>
        /// <returns>The header data for the query.  Used with <see cref="Settings.ISelectionOptionsEx"/></returns>
        public IAcquireDataEx GetDataEx(int index)
        {
            // Returns null if the object from GetData does not implement IAcquireDataEx.
            return GetData(index) as IAcquireDataEx;
        }

        /// <summary>
        /// Extracts aggregates data associated with a query. The aggregates includes
        /// well data statistics from aggregates tables.
        /// </summary>
        /// <returns>interface to the aggregate data.</returns>
        public IAggregates GetAggregateData()
        {
            // DrillholesAggregate reads collar aggregates. Every other mode, including Drillholes
            // and PointSamples, reads point aggregates.
            IntPtr ptrData = mode == OperationMode.DrillholesAggregate ? AcqInterfaceNativeMethods.AcqHGetCollarAggregateData(sybeViaHandle) :
                AcqInterfaceNativeMethods.AcqHGetPointAggregateData(sybeViaHandle);

            // The catalog is copied into managed objects before the native data is released. The
            // pointer must not be used after AcqHDeleteAggregateData.
            if (ptrData.ToInt64() != 0)
            {
                AcqDirectDefinitions.AcqAggregateCatalog catalog =
                    (AcqDirectDefinitions.AcqAggregateCatalog)Marshal.PtrToStructure(
                    ptrData, typeof(AcqDirectDefinitions.AcqAggregateCatalog));

                AggregateData.Aggregates data = new AggregateData.Aggregates(catalog);

                AcqInterfaceNativeMethods.AcqHDeleteAggregateData(sybeViaHandle, ptrData);

                return data;
            }
            else
                throw new SybeViaException("Failed to get the aggregate data" + "\n" +
                    GetErrorsAsString());
        }

        /// <summary>
        /// Extracts errors from the error file.
        /// </summary>
        /// <returns>errors that occurred during the session</returns>
        public IEnumerable<string> GetErrors()
        {
            // This is a 120 character ANSI buffer of spaces for the native side to write into. The
            // text is read back up to the first null, and the trailing padding is trimmed.
            string str = new string(' ', 120);
            IntPtr ptrError = Marshal.StringToHGlobalAnsi(str);
            AcqInterfaceNativeMethods.AcqHGetLastError(sybeViaHandle, ptrError, str.Length);
            str = Marshal.PtrToStringAnsi(ptrError);
            Marshal.FreeHGlobal(ptrError);
            // Always a single entry, which may be empty.
            return new string[] { str.TrimEnd() };
        }

        /// <summary>
        /// Sets the file name to write errors to.
        /// </summary>
        /// <param name="fileName">Error file name</param>
        public void SetErrorFileName(string fileName)
        {
            AcqInterfaceNativeMethods.AcqHSetErrorFileName(sybeViaHandle, fileName);
        }

        /// <summary>
        /// Sets the path for where files are localy stored such as geophysics .mat files.
        /// </summary>
        /// <param name="path">The complete path to the local folder.</param>
        public void SetOutputPath(string path)
        {
            AcqInterfaceNativeMethods.AcqHSetOutputPath(sybeViaHandle, path);
        }

        public void ForceDestinationGridSelection(bool force)
        {
            AcqInterfaceNativeMethods.AcqHForceDestinationGridSelection(sybeViaHandle, force ? 1 : 0);
        }

        public void ForceEsriDestinationGridSelection(bool force)
        {
            AcqInterfaceNativeMethods.AcqHForceEsriDestinationGridSelection(sybeViaHandle, force ? 1 : 0);
        }

        internal void SetConnectionString(string connectionString)
        {
            this.connectionString = connectionString;
            // The string is kept so LoadAndSetParams can apply it again after loading a file.
            AcqInterfaceNativeMethods.AcqHSetConnectionString(sybeViaHandle, connectionString);
            GetConnectionOptions();
        }

        internal void SetConnection(string odbc, string userName, string password, bool trusted)
        {
            AcqInterfaceNativeMethods.AcqHSetConnectionTrusted(sybeViaHandle, trusted ? 1 : 0);
            // A null user name or password is sent as empty, while the selection keeps the values
            // as given.
            AcqInterfaceNativeMethods.AcqHSetConnection(sybeViaHandle, odbc, userName ?? string.Empty, password ?? string.Empty);

            // Without cached options there is nothing to update locally. The native side already
            // holds the new connection.
            if (selection == null)
                return;

            selection.Connection.Odbc = odbc;
            selection.Connection.UserName = userName;
            selection.Connection.SetPassword(password);
            selection.Connection.IsTrustedConnection = trusted;
        }

        private void GetCurrentOptions()
        {
            IntPtr opt = AcqInterfaceNativeMethods.AcqHGetCurrentSettings4(sybeViaHandle);
            // A failed read leaves a default SelectionOptionsEx rather than null, so
            // ApplySelectionOptions still runs afterwards.
            if (opt == IntPtr.Zero)
            {
                selection = new SelectionOptionsEx();
                return;
            }

            // AcqParamStruct3 is reached through the Params pointer inside the native struct. Both
            // structs must be copied before AcqHDeleteSettingStruct4 releases opt at the end of
            // this method.
            AcqParamStruct4 s4 = (AcqParamStruct4)Marshal.PtrToStructure(opt, typeof(AcqParamStruct4));
            AcqParamStruct3 s3 = (AcqParamStruct3)Marshal.PtrToStructure(s4.Params, typeof(AcqParamStruct3));

            IntPtr ptrGeophysics = IntPtr.Zero;
            AcqGeophysParam geophysics = null;
            // Geophysics options are read only when enabled. The pointer is kept so it can be
            // released at the end of this method.
            if (IsGeophysicsEnabled)
            {
                ptrGeophysics = AcqInterfaceNativeMethods.AcqHGetGeophysicsOptions(sybeViaHandle);
                geophysics = (AcqGeophysParam)Marshal.PtrToStructure(ptrGeophysics, typeof(AcqGeophysParam));
            }

            selection = new SelectionOptionsEx(this, s4, s3, geophysics);
            // The trust and cache flags are not taken from the settings struct, so they are
            // queried separately.
            selection.Connection.IsTrustedConnection = AcqInterfaceNativeMethods.AcqHIsTrustedConnection(sybeViaHandle) != 0;
            selection.UseCachedData = AcqInterfaceNativeMethods.AcqHGetUseCachedData(sybeViaHandle) != 0;

            if (selection.Collar as CollarSettings != null)
            {
                IntPtr ptrFields = MarshalAcquireData.CreatePtrToHStringArray();
                AcqInterfaceNativeMethods.AcqHGetCollarFunctionFields(sybeViaHandle, ptrFields);

                CollarSettings coll = selection.Collar as CollarSettings;
                if (coll != null)
                {
                    IField[] fields = GetCollarFieldDefinitions(MarshalAcquireData.GetFromHStringArray(ptrFields));
                    coll.SetData(this, fields);
                }
            }

            // need at least one assay set for selection
            int pageIndex = 0;
            // pageIndex is zero based and passed to the native calls. It counts every entry,
            // including those that are not AssaySettings, so positions stay aligned with the
            // native pages.
            foreach (IAssaySettings assaySettings in selection.AssaySettings)
            {
                IntPtr ptrFields = MarshalAcquireData.CreatePtrToHStringArray();
                AcqInterfaceNativeMethods.AcqHGetPageAssayFunctionFields(sybeViaHandle, pageIndex, ptrFields);

                AssaySettings assay = assaySettings as AssaySettings;
                if (assay != null)
                {
                    IAssayField[] fields = GetAssayFieldDefinitions(MarshalAcquireData.GetFromHStringArray(ptrFields), pageIndex);
                    assay.SetData(this, fields);
                    assay.IsLoadingAllUsedAssayItems = AcqInterfaceNativeMethods.AcqHIsLoadingAllAssayFieldsWithData(sybeViaHandle, pageIndex) != 0;
                    assay.IsLoadingSelectedFieldsWithData = AcqInterfaceNativeMethods.AcqHIsLoadingSelectedAssayFieldsWithData(sybeViaHandle, pageIndex) != 0;
                    // Used fields are only fetched when one of the two loading flags is on.
                    // Otherwise SetUsedFields is not called for this assay.
                    if (assay.IsLoadingAllUsedAssayItems || assay.IsLoadingSelectedFieldsWithData)
                    {
                        IntPtr ptrAssayItems = MarshalAcquireData.CreatePtrToHStringArray();
                        AcqInterfaceNativeMethods.AcqHGetSelectedAssayItems(sybeViaHandle, pageIndex, ptrAssayItems);
                        fields = GetAssayFieldDefinitions(MarshalAcquireData.GetFromHStringArray(ptrAssayItems), pageIndex);
                        assay.SetUsedFields(fields);
                    }
                }

                pageIndex++;
            }

            // need at least one geology set for selection
            pageIndex = 0;
            foreach (IGeologySettings geologySettings in selection.Geology)
            {
                IntPtr ptrFields = MarshalAcquireData.CreatePtrToHStringArray();
                AcqInterfaceNativeMethods.AcqHGetGeologyFunctionFields(sybeViaHandle, pageIndex, ptrFields);

                GeologySettings geo = geologySettings as GeologySettings;
                if (geo != null)
                {
                    geo.SetData(this, GetGeologyFieldDefinitions(MarshalAcquireData.GetFromHStringArray(ptrFields), pageIndex));
                }

                pageIndex++;
            }

            if (selection.Survey as SurveySettings != null)
            {
                IntPtr ptrFields = MarshalAcquireData.CreatePtrToHStringArray();
                AcqInterfaceNativeMethods.AcqHGetSurveyFunctionFields(sybeViaHandle, ptrFields);

                SurveySettings s = selection.Survey as SurveySettings;
                s.SetData(this, GetSurveyFieldDefinitions(MarshalAcquireData.GetFromHStringArray(ptrFields)));
            }

            // Geophysics is read as streams of pages. instream and page are the same indexes that
            // GetGeophysicsFieldDefinitions passes on.
            int instream = 0;
            foreach (IGeophysicsStreamSettings streamSettings in selection.Geophysics)
            {
                int page = 0;
                foreach (IGeophysicsSettings pageSettings in streamSettings.Pages)
                {
                    IntPtr ptrGeoFields = MarshalAcquireData.CreatePtrToHStringArray();
                    IntPtr ptrEqFields = MarshalAcquireData.CreatePtrToHStringArray();
                    AcqInterfaceNativeMethods.AcqHGetGeophysicsFunctionFields(sybeViaHandle, instream, page, ptrGeoFields, ptrEqFields);

                    GeophysicsSettings s = pageSettings as GeophysicsSettings;
                    if (s != null)
                    {
                        s.SetData(this, GetGeophysicsFieldDefinitions(MarshalAcquireData.GetFromHStringArray(ptrEqFields), instream, page));
                    }

                    page++;
                }

                instream++;
            }

            IntPtr ptrSpatial = AcqInterfaceNativeMethods.AcqHGetSpatialOptions(sybeViaHandle);
            if (ptrSpatial != IntPtr.Zero)
            {
                if (selection.SpatialSelection as SpatialSettings != null)
                {
                    SpatialSettings s = selection.SpatialSelection as SpatialSettings;
                    s.SetData((AcqDirectDefinitions.AcqSpatialSettings)Marshal.PtrToStructure(
                        ptrSpatial, typeof(AcqDirectDefinitions.AcqSpatialSettings)));

                    // Options is safe from recursion here only because selection was assigned
                    // above, so the getter does not call GetCurrentOptions again. Both lookups use
                    // the destination grid name just read by SetData.
                    s.DestinationGrid.EsriDefinition = Marshal.PtrToStringAnsi(AcqInterfaceNativeMethods.AcqHGetGridEsriString(sybeViaHandle,
                        Options.SpatialSelection.DestinationGrid.GridName));
                    s.DestinationGrid.EPSGCode = AcqInterfaceNativeMethods.AcqHGetGridEPSGCode(sybeViaHandle,
                        Options.SpatialSelection.DestinationGrid.GridName);
                }

                AcqInterfaceNativeMethods.AcqHDeleteSpatialOptions(sybeViaHandle, ptrSpatial);
            }

            if (ptrGeophysics != IntPtr.Zero)
                AcqInterfaceNativeMethods.AcqHDeleteGeophysicsOptions(sybeViaHandle, ptrGeophysics);

            // Releases the struct read at the start. Nothing may read from opt or s4.Params after this
            // line.
            AcqInterfaceNativeMethods.AcqHDeleteSettingStruct4(opt);

            // Cache table names are a separate native read. They are copied into CacheTables
            // before AcqHDeleteCacheTablesNames.
            IntPtr ptrTables = AcqInterfaceNativeMethods.AcqHGetCacheTablesNames(sybeViaHandle);
            if (ptrTables != IntPtr.Zero)
            {
                AcqDirectDefinitions.AcqCacheTables tables = (AcqDirectDefinitions.AcqCacheTables)Marshal.PtrToStructure(ptrTables, typeof(AcqDirectDefinitions.AcqCacheTables));
                CacheTables tbls = new CacheTables();
                tbls.SetData(tables);
                tbls.GetData(selection);

                AcqInterfaceNativeMethods.AcqHDeleteCacheTablesNames(sybeViaHandle, ptrTables);
            }
        }

        private void GetConnectionOptions()
        {
            // This only refreshes connection details on existing options and never creates them.
            if (selection == null)
                return;

            IntPtr opt = AcqInterfaceNativeMethods.AcqHGetCurrentSettings4(sybeViaHandle);
            if (opt == IntPtr.Zero)
                return;

            AcqParamStruct4 s4 = (AcqParamStruct4)Marshal.PtrToStructure(opt, typeof(AcqParamStruct4));
            AcqParamStruct3 s3 = (AcqParamStruct3)Marshal.PtrToStructure(s4.Params, typeof(AcqParamStruct3));

            selection.Connection.IsTrustedConnection = AcqInterfaceNativeMethods.AcqHIsTrustedConnection(sybeViaHandle) != 0;
            ConnectionDetails cn = selection.Connection as ConnectionDetails;
            if (cn != null)
                cn.SetData(s3);

            AcqInterfaceNativeMethods.AcqHDeleteSettingStruct4(opt);
        }

        private void UpdateMode()
        {
            // Any mode not handled below falls back to interactive drillhole selection.
            AcqOperationMode opMode = AcqOperationMode.SELECT_DRILLHOLES;

            switch (Mode)
            {
                case OperationMode.Drillholes:
                    opMode = IsSilent ? AcqOperationMode.SELECT_DRILLHOLES_SILENT : AcqOperationMode.SELECT_DRILLHOLES;
                    break;
                case OperationMode.PointSamples:
                    opMode = IsSilent ? AcqOperationMode.SELECT_POINTSAMPLES_SILENT : AcqOperationMode.SELECT_POINTSAMPLES;
                    break;
                case OperationMode.DrillholesAggregate:
                    opMode = IsSilent ? AcqOperationMode.SELECT_DRILLHOLES_AGGREGATE_SILENT : AcqOperationMode.SELECT_DRILLHOLES_AGGREGATE;
                    break;
                case OperationMode.PointSamplesAggregate:
                    opMode = IsSilent ? AcqOperationMode.SELECT_POINTSAMPLES_AGGREGATE_SILENT : AcqOperationMode.SELECT_POINTSAMPLES_AGGREGATE;
                    break;
            }

            AcqInterfaceNativeMethods.AcqHSetOperationMode(sybeViaHandle, opMode);
        }

        private string GetErrorsAsString()
        {
            // Each error is followed by a newline and a space. For example, one error "X" gives
            // "X\n ".
            string s = string.Empty;
            IEnumerable<string> errors = GetErrors();
            foreach (string e in errors)
                s += e + "\n ";
            return s;
        }
    }
}
