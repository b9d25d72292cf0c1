/*
 * Declares the P/Invoke entry points for the native engine library, plus one Kernel32 call for the
 * DLL search path. A session creates a handle with AcqHCreate, sets its mode, connection,
 * parameters and settings, connects, and runs a query. It then reads holes by index or aggregate
 * results by pointer. Each block a Get call returns goes back through its own Delete or Destroy
 * call, and AcqHDestroy ends the session. Strings cross with the default ANSI marshalling.
 * Structures cross as IntPtr, so callers must marshal them to and from the types in
 * AcqDirectStructures.
 */
using System;
using System.Runtime.InteropServices;

namespace Acquire.Direct.AcqDirectDefinitions
{
    /// <summary>
    /// P/Invoke entry points of the acQuire Direct engine. Every call but the array releases and
    /// AcqHSetDllsFolder takes the handle from AcqHCreate. Pointers returned by the Get calls are
    /// native memory, released with the matching Delete call; the array and structure pointers
    /// passed in are filled by the engine. Flags are ints, 0 or 1.
    /// </summary>
    internal static class AcqInterfaceNativeMethods
    {
        /// <summary>
        /// Every engine import names this one constant, so the library is loaded once, on the first
        /// call, through the normal Windows DLL search. SetDllDirectory can add a folder to that
        /// search.
        /// </summary>
        internal const string DllName = "GarriZo_64.ocx";

        /// <summary>
        /// Value the engine uses for a number that has no value.
        /// </summary>
        internal const double AcqDirectMissingValue = -1.0e30;

        /// <summary>
        /// Adds a folder to the process DLL search path. P/Invoke loads the engine library on its
        /// first call, so this must run before any call that uses DllName if the library sits
        /// outside the default search folders.
        /// </summary>
        [DllImport("Kernel32.dll")]
        internal static extern void SetDllDirectory(string path);

        /// <summary>
        /// Unlike the session calls, this one takes no handle, so the folder applies to the library
        /// as a whole rather than to one session.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AcqHSetDllsFolder(string path);

        /// <summary>
        /// Starts one engine session. The handle it returns is the first argument of every later
        /// session call and stays valid until AcqHDestroy.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AcqHCreate();

        /// <summary>
        /// Ends the session made by AcqHCreate. The handle must not be used after this call.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AcqHDestroy(IntPtr handle);

        /// <summary>
        /// The enum crosses as its int value, so AcqOperationMode must keep the engine's order:
        /// interactive and silent forms alternate, starting at 0.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AcqHSetOperationMode(IntPtr handle, AcqOperationMode mode);

        /// <summary>
        /// Returns the mode as the engine reports it, including the silent forms.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern AcqOperationMode AcqHGetOperationMode(IntPtr handle);

        /// <summary>
        /// Sets the operation mode from the current selection instead of from an explicit
        /// AcqOperationMode value.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AcqHSetOperationModeFromSelection(IntPtr handle);

        /// <summary>
        /// Controls whether the connection page is hidden.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AcqHHideConnectionPage(IntPtr handle, int hide);

        /// <summary>
        /// Forces the connection page to be shown.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AcqHForceShowConnectionPage(IntPtr handle, int force);

        /// <summary>
        /// Geophysics and multi-assay support are switched per handle, before the settings that use
        /// them are read or set.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AcqHEnableGeophysics(IntPtr handle, int enable);

        /// <summary>
        /// Turns on several assay pages; the page arguments of the assay calls below index into
        /// them.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AcqHEnableMultiAssay(IntPtr handle, int enable);

        /// <summary>
        /// Sets the whole connection as one string. AcqHSetConnection sets the data source, user
        /// and password as separate arguments.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AcqHSetConnectionString(IntPtr handle, string connectionString);

        /// <summary>
        /// Gives the data source name, user and password as three separate ANSI strings.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AcqHSetConnection(IntPtr handle, string odbc, string userName, string password);

        /// <summary>
        /// Sets the trusted flag; AcqHIsTrustedConnection reads it back.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AcqHSetConnectionTrusted(IntPtr handle, int trusted);

        /// <summary>
        /// Returns the trusted flag as an int.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int AcqHIsTrustedConnection(IntPtr handle);

        /// <summary>
        /// Returns a negative value when the data source cannot be opened.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int AcqHConnect(IntPtr handle);

        // Parameters: an AcqDirectParam block.

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AcqHGetCurrentParams(IntPtr handle);

        /// <summary>
        /// param is an AcqDirectParam block, such as one returned by AcqHGetCurrentParams or
        /// AcqHLoadParams.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AcqHSetParams(IntPtr handle, IntPtr param);

        /// <summary>
        /// Releases a parameter block returned by AcqHGetCurrentParams or AcqHLoadParams. The
        /// handle is passed along with the block.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AcqHDeleteParams(IntPtr handle, IntPtr param);

        /// <summary>
        /// Reads a parameter file into a new native block, which must be released with
        /// AcqHDeleteParams.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AcqHLoadParams(IntPtr handle, string fileName);

        /// <summary>
        /// Writes the given block to fileName and returns the engine's int result.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int AcqHSaveParams(IntPtr handle, string fileName, IntPtr param);

        // Selection settings: AcqParamStruct4, spatial and geophysics options.

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AcqHGetCurrentSettings4(IntPtr handle);

        /// <summary>
        /// Releases an AcqParamStruct4 from AcqHGetCurrentSettings4. Unlike the other Delete calls
        /// it takes no handle.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AcqHDeleteSettingStruct4(IntPtr settings);

        /// <summary>
        /// Sends an AcqParamStruct4 back to the engine. The caller fills the block before this
        /// call.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AcqHUpdateSettings4(IntPtr handle, IntPtr settings);

        /// <summary>
        /// Resets the selection settings.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AcqHResetSelection(IntPtr handle);

        /// <summary>
        /// Returns an AcqSpatialSettings block, released with AcqHDeleteSpatialOptions.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AcqHGetSpatialOptions(IntPtr handle);

        /// <summary>
        /// Sends an AcqSpatialSettings block to the engine. Its grid and range members are
        /// themselves pointers the caller fills.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AcqHSetSpatialOptions(IntPtr handle, IntPtr spatial);

        /// <summary>
        /// Releases a block returned by AcqHGetSpatialOptions.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AcqHDeleteSpatialOptions(IntPtr handle, IntPtr spatial);

        /// <summary>
        /// points is an array of count pointers to AcqXCoordType.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AcqHSetLimitPolygon(IntPtr handle, int count, IntPtr points);

        /// <summary>
        /// Returns an AcqGeophysParam block, released with AcqHDeleteGeophysicsOptions.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AcqHGetGeophysicsOptions(IntPtr handle);

        /// <summary>
        /// Sends an AcqGeophysParam block. Its pStrm points to NumStreams stream entries.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AcqHSetGeophysicsOptions(IntPtr handle, IntPtr geophysics);

        /// <summary>
        /// Releases a block returned by AcqHGetGeophysicsOptions.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AcqHDeleteGeophysicsOptions(IntPtr handle, IntPtr geophysics);

        /// <summary>
        /// Sets whether queries use cached data; AcqHGetUseCachedData reads the flag back.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AcqHSetUseCachedData(IntPtr handle, int useCache);

        /// <summary>
        /// Returns the cached-data flag as an int.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int AcqHGetUseCachedData(IntPtr handle);

        /// <summary>
        /// fields is an AcqHStringArray of the collar function fields.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AcqHSetCollarFields(IntPtr handle, IntPtr fields);

        /// <summary>
        /// page picks the assay page. The two flags choose whether to load all used fields or only
        /// the selected fields that have data.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AcqHSetLoadingAssayFieldsWithData(IntPtr handle, int page, int allUsed, int selectedWithData);

        /// <summary>
        /// These two calls read back, per page, the two flags set by
        /// AcqHSetLoadingAssayFieldsWithData.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int AcqHIsLoadingAllAssayFieldsWithData(IntPtr handle, int page);

        /// <summary>
        /// Reads back the selected-fields-with-data flag for one page.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int AcqHIsLoadingSelectedAssayFieldsWithData(IntPtr handle, int page);

        // Function fields and field definitions. Names come in and go out as AcqHStringArray,
        // lengths, precisions and types as AcqHWordArray, assay codes as AcqAssays.

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AcqHGetCollarFunctionFields(IntPtr handle, IntPtr fields);

        /// <summary>
        /// The caller passes an AcqHStringArray, which the engine fills and which is released with
        /// AcqHDestroyHStrArray.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AcqHGetSurveyFunctionFields(IntPtr handle, IntPtr fields);

        /// <summary>
        /// page is the zero-based assay page, matching the multi-assay pages.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AcqHGetPageAssayFunctionFields(IntPtr handle, int page, IntPtr fields);

        /// <summary>
        /// Fills items with the assay items selected on one page.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AcqHGetSelectedAssayItems(IntPtr handle, int page, IntPtr items);

        /// <summary>
        /// Fills fields with the geology function fields of one page.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AcqHGetGeologyFunctionFields(IntPtr handle, int page, IntPtr fields);

        /// <summary>
        /// A geophysics page is addressed by stream and then page. Geology and equipment fields
        /// come back in two separate arrays.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AcqHGetGeophysicsFunctionFields(IntPtr handle, int stream, int page, IntPtr geologyFields, IntPtr equipmentFields);

        /// <summary>
        /// The four arrays run in parallel: the entry at index i in each describes the same field.
        /// Names come back as strings; lengths, precisions and types come back as 16-bit words.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AcqHGetCollarFieldDefinitions(IntPtr handle, IntPtr fields, IntPtr lengths, IntPtr precisions, IntPtr types);

        /// <summary>
        /// Survey fields come back in the same parallel layout as the collar fields.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AcqHGetSurveyFieldDefinitions(IntPtr handle, IntPtr fields, IntPtr lengths, IntPtr precisions, IntPtr types);

        /// <summary>
        /// Assay fields come with AcqAssays holding AcqAssayCode entries instead of separate
        /// length, precision and type arrays. The AcqAssays is released with AcqHDestroyAcqAssays.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AcqHGetPageAssayFieldDefinitions(IntPtr handle, int page, IntPtr fields, IntPtr assayCodes);

        /// <summary>
        /// Geology fields for one page, in the same parallel layout as the collar fields.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AcqHGetPageGeologyFieldDefinitions(IntPtr handle, int page, IntPtr fields, IntPtr lengths, IntPtr precisions, IntPtr types);

        /// <summary>
        /// Adds a units array to the parallel layout, for one stream and page.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AcqHGetGeophysicsFieldDefinitions(IntPtr handle, int stream, int page, IntPtr fields, IntPtr lengths, IntPtr precisions, IntPtr types, IntPtr units);

        /// <summary>
        /// The three releases below take no handle. Each frees only the arrays the engine filled,
        /// in the type that matches its call.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AcqHDestroyHWordArray(IntPtr array);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AcqHDestroyHStrArray(IntPtr array);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AcqHDestroyAcqAssays(IntPtr assays);

        // Coordinate systems.

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AcqHApplyDestinationCoordinateSystem(IntPtr handle, string gridType, string datum, string transform, string projection);

        /// <summary>
        /// Takes the same four strings as the destination call, but applies them to the limiting
        /// geometry.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AcqHApplyLimitGeometryCoordinateSystem(IntPtr handle, string gridType, string datum, string transform, string projection);

        /// <summary>
        /// Returns a pointer to a native string for the named grid.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AcqHGetGridEsriString(IntPtr handle, string gridName);

        /// <summary>
        /// Returns the grid's EPSG code as an int.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int AcqHGetGridEPSGCode(IntPtr handle, string gridName);

        /// <summary>
        /// Sets the flag that forces destination grid selection.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AcqHForceDestinationGridSelection(IntPtr handle, int force);

        /// <summary>
        /// Sets the flag that forces the ESRI form of destination grid selection.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AcqHForceEsriDestinationGridSelection(IntPtr handle, int force);

        // Queries and their results.

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AcqHCacheData(IntPtr handle, int cache);

        /// <summary>
        /// Returns 1 when the selection finished.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int AcqHStartSelection(IntPtr handle);

        /// <summary>
        /// Runs the current selection. AcqHGetNumberOfHoles then gives how many holes can be read.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int AcqHGetDataFromAcquire(IntPtr handle);

        /// <summary>
        /// time is in seconds since 1970, as TypesMapping converts it.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int AcqHGetModifiedDataFromAcquire(IntPtr handle, int time);

        /// <summary>
        /// Returns the server time as an int, which the caller turns into a DateTime.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int AcqHGetServerTime(IntPtr handle);

        /// <summary>
        /// The count is a uint, but AcqHGetAcquireData takes an int index, so only the first
        /// int.MaxValue holes can be addressed.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern uint AcqHGetNumberOfHoles(IntPtr handle);

        /// <summary>
        /// Returns an AcquireObject for the hole at index, counted from 0. Each block is released
        /// with AcqHDeleteData once it has been read.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AcqHGetAcquireData(IntPtr handle, int index);

        /// <summary>
        /// Frees one AcquireObject, including its streams, which sit behind the object's pointers.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AcqHDeleteData(IntPtr handle, IntPtr data);

        /// <summary>
        /// Fills holes and projects (AcqHStringArray) with the deleted holes and their project
        /// codes; points asks for point samples instead of holes, maxCount -1 for all.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AcqHGetDeletedHoles(IntPtr handle, IntPtr holes, IntPtr projects, bool points, int maxCount);

        /// <summary>
        /// Returns an AcqAggregateCatalog for collars. AcqHGetPointAggregateData is the same call
        /// for point samples; both are released with AcqHDeleteAggregateData.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AcqHGetCollarAggregateData(IntPtr handle);

        /// <summary>
        /// Returns an AcqAggregateCatalog for point samples.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AcqHGetPointAggregateData(IntPtr handle);

        /// <summary>
        /// Frees one aggregate catalog and the groups and values it points to.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AcqHDeleteAggregateData(IntPtr handle, IntPtr data);

        // Cache tables.

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int AcqHCacheProfile(IntPtr handle, string profileName);

        /// <summary>
        /// Deletes the cache tables.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AcqHDeleteCacheTables(IntPtr handle);

        /// <summary>
        /// Returns an AcqCacheTables block, released with AcqHDeleteCacheTablesNames.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr AcqHGetCacheTablesNames(IntPtr handle);

        /// <summary>
        /// Frees a block returned by AcqHGetCacheTablesNames.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AcqHDeleteCacheTablesNames(IntPtr handle, IntPtr tables);

        // Diagnostics and files.

        /// <summary>
        /// Writes the last error into buffer, at most length characters with the ending null.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AcqHGetLastError(IntPtr handle, IntPtr buffer, int length);

        /// <summary>
        /// Sets the name of the file the engine writes its errors to.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AcqHSetErrorFileName(IntPtr handle, string fileName);

        /// <summary>
        /// Sets the engine's output folder.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void AcqHSetOutputPath(IntPtr handle, string path);
    }
}
