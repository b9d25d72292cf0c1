using System;
using System.Runtime.InteropServices;

namespace Acquire.Direct.AcqDirectDefinitions
{
    // The native structures exchanged with the engine. They are classes with sequential layout,
    // because the managed code fills them in place and tests them against null; a field of one of
    // these class types is laid out inline, as a nested C structure. Counts and pointers come in
    // pairs; string arrays are arrays of pointers to ANSI strings.

    /// <summary>
    /// Marks a type as a native engine structure.
    /// </summary>
    internal interface IAcqBase
    {
    }

    /// <summary>
    /// A point; missing axes hold AcqDirectMissingValue.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal class AcqXCoordType : IAcqBase
    {
        public double X;
        public double Y;
        public double Z;
    }

    /// <summary>
    /// An array of strings.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal class AcqHStringArray : IAcqBase
    {
        public int Count;
        public IntPtr Str;
    }

    /// <summary>
    /// An array of 16-bit words.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal class AcqHWordArray : IAcqBase
    {
        public int Count;
        public IntPtr Val;
    }

    /// <summary>
    /// Name and value pairs of one row, as two string arrays of Count entries.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal class AcqDetails : IAcqBase
    {
        public uint Count;
        public IntPtr Names;
        public IntPtr Values;
    }

    /// <summary>
    /// The part every interval row shares: depths, their coordinates, details and key values.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal class AcqInterval : IAcqBase
    {
        public double From;
        public double To;
        public AcqXCoordType FromCoordinate = new AcqXCoordType();
        public AcqXCoordType ToCoordinate = new AcqXCoordType();
        public AcqDetails Details = new AcqDetails();
        public AcqDetails Keys = new AcqDetails();
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal class AcqCollarData : IAcqBase
    {
        public string HoleID;
        public string Project;
        public AcqXCoordType Location = new AcqXCoordType();
        public double Depth;
        public AcqDetails Details = new AcqDetails();
        public AcqDetails Keys = new AcqDetails();
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal class AcqSurveyData : IAcqBase
    {
        public AcqInterval Interval = new AcqInterval();
        public double Depth;
        public double Azimuth;
        public double Dip;
        public string SurveyType;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal class AcqSampleData : IAcqBase
    {
        public AcqInterval Interval = new AcqInterval();
        public string SampleID;
    }

    /// <summary>
    /// A geology or geophysics interval; geology leaves Depth, Step and Run missing.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal class AcqGeoInterval : IAcqBase
    {
        public AcqInterval Interval = new AcqInterval();
        public double Priority;
        public double Depth;
        public double Step;
        public double Run;
    }

    /// <summary>
    /// One geology stream or geophysics page: an array of pointers to AcqGeoInterval.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal class AcqGeoData : IAcqBase
    {
        public uint Count;
        public IntPtr pIntervals;
    }

    /// <summary>
    /// One geophysics stream: an array of pointers to its AcqGeoData pages.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal class AcqGeoStream : IAcqBase
    {
        public uint NumPages;
        public IntPtr pPages;
    }

    /// <summary>
    /// For a hole, an assay stream of pointers to AcqSampleData; for field definitions, a block of
    /// AcqAssayCode structures.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal class AcqAssays : IAcqBase
    {
        public uint Count;
        public IntPtr pInfo;
    }

    /// <summary>
    /// All data of one hole. The streams are arrays of pointers to their structures.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal class AcquireObject : IAcqBase
    {
        public int UpdateTime;
        public AcqCollarData CollarData = new AcqCollarData();
        public uint NumSurveys;
        public IntPtr pSurveys;
        public uint NumAssayStreams;
        public IntPtr pAssayStreams;
        public uint NumGeologyStreams;
        public IntPtr pGeologyStreams;
        public int NumGeophysicStreams;
        public IntPtr pGeophysStreams;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal class AcqCombineOptions : IAcqBase
    {
        public int IsEnabled;
        public IntPtr PagesToCombine;
        public uint NumPagesToCombine;
        public int UseCommonIntervalsMethod;
        public string ControllingPage;
        public int FillGaps;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal class AcqCombineOptionsExt : IAcqBase
    {
        public int CombineAllGeologyCodesToAssayIntervals;
        public int AddSurveyCodesToAssayIntervals;
        public int PreserveZeroLength;
    }

    /// <summary>
    /// Connection, field names, coordinates, collar, survey and geology settings.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal class AcqParamStruct3 : IAcqBase
    {
        public string ODBC;
        public string User;
        public string Password;

        public string EastFieldName;
        public string NorthFieldName;
        public string RLFieldName;
        public string DepthFieldName;
        public string DipFieldName;
        public string AzimuthFieldName;

        public string CollarFormDefinition;
        public string CollarCategory;
        public IntPtr CollarFields;
        public uint NumCollarFields;
        public IntPtr CollarFilter;
        public uint CollarFilterSize;
        public IntPtr CollarOrder;
        public uint CollarOrderSize;

        public int UseIncludeCoordinates;
        public AcqXCoordType MinimumInclude = new AcqXCoordType();
        public AcqXCoordType MaximumInclude = new AcqXCoordType();
        public int UseExcludeCoordinates;
        public AcqXCoordType MinimumExclude = new AcqXCoordType();
        public AcqXCoordType MaximumExclude = new AcqXCoordType();
        public int UseTransformCoordinates;
        public double OldEast;
        public double OldNorth;
        public double NewEast;
        public double NewNorth;
        public double Angle;

        public string SurveyFormDefinition;
        public string SurveyCategory;
        public IntPtr SurveyItems;
        public uint NumSurveyItems;
        public AcqDesurveyMethod DeSurveyMethod;
        public double SurveyInterval;
        public double SampleSplitInterval;
        public double SurveyPriority;
        public int UseSurveyPriority;
        public int InvertDip;
        public int UseCollarFieldToDesurvey;
        public int DesurveyWithAssays;
        public string CollarDesurveyField;

        public IntPtr GeologySelections;
        public uint NumGeologySelections;

        public AcqCombineOptions CombineOptions = new AcqCombineOptions();
    }

    /// <summary>
    /// The full settings: a pointer to AcqParamStruct3 plus the assay pages.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal class AcqParamStruct4 : IAcqBase
    {
        public IntPtr Params;
        public IntPtr Assays;
        public int NumAssaySelections;
        public int SplitSampleIntervals;
        public int SplitGeologyIntervals;
        public AcqCombineOptionsExt CombineOptions = new AcqCombineOptionsExt();
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal class AcqAssaySelection : IAcqBase
    {
        public string Name;
        public string FormDefinition;
        public string Category;
        public IntPtr Items;
        public uint NumItems;
        public IntPtr Filter;
        public uint FilterSize;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal class AcqGeolSelection : IAcqBase
    {
        public string Name;
        public string FormDefinition;
        public string Category;
        public IntPtr GeologyItems;
        public uint NumGeologyItems;
        public IntPtr GeologyFilter;
        public uint GeologyFilterSize;
        public int UsePrimaryCode;
        public string PrimaryCode;
        public int CombineIntervals;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal class AcqGeophysParam : IAcqBase
    {
        public int NumStreams;
        public IntPtr pStrm;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal class AcqGeophysStream : IAcqBase
    {
        public string pName;
        public int NumSelections;
        public IntPtr pSel;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal class AcqGeophysSelection : IAcqBase
    {
        public string pFormDefinition;
        public string pCategory;
        public IntPtr pItems;
        public uint NumItems;
        public IntPtr pFilter;
        public uint FilterSize;
        public int SelectDepthStepOnly;
        public double DepthStep;
        public int SelectOnlyRun;
        public int Run;
        public int SelectPriorityOnly;
        public double Priority;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal class AcqGridDefinition : IAcqBase
    {
        public string GridName;
        public string Description;
        public string GridType;
        public string Units;
        public string Datum;
        public string Elipsoid;
        public string ProjectionMethod;
        public string ProjectionType;
        public double XMin;
        public double XMax;
        public double YMin;
        public double YMax;
        public double ZMin;
        public double ZMax;
        public int NumParams;
        public IntPtr Params;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal class AcqGridInput : IAcqBase
    {
        public string GridName;
        public IntPtr CoordinateSets;
        public uint NumCoordinateSets;
    }

    /// <summary>
    /// Include and exclude boxes in a grid; Grid points to an AcqGridDefinition or is zero.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal class AcqGeographicRange : IAcqBase
    {
        public IntPtr Grid;
        public int UseIncludeCoordinates;
        public AcqXCoordType MinimumInclude = new AcqXCoordType();
        public AcqXCoordType MaximumInclude = new AcqXCoordType();
        public int UseExcludeCoordinates;
        public AcqXCoordType MinimumExclude = new AcqXCoordType();
        public AcqXCoordType MaximumExclude = new AcqXCoordType();
    }

    [StructLayout(LayoutKind.Sequential)]
    internal class AcqGeometryFilterOperation : IAcqBase
    {
        public AcqGeomOperType Operation;
        public int Active;
        public int Parameter;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal class AcqSpatialSettings : IAcqBase
    {
        public int AutoRankGrids;
        public int LimitByGeometry;
        public int IncludeGeometrySelection;
        public IntPtr DestinationGrid;
        public IntPtr GeogrRange;
        public IntPtr GridsSelected;
        public uint NumGridsSelected;
        public IntPtr GeomSelectionFilter;
        public uint NumFilterSelections;
        public string GeometryFile;
        public string GeometryType;
        public string GeometryGrid;
    }

    /// <summary>
    /// The engine's parameters as an opaque block of Size bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal class AcqDirectParam : IAcqBase
    {
        public uint Size;
        public IntPtr Params;
    }

    /// <summary>
    /// Cache table names; Geophysics is an array of pointers to one AcqHStringArray per stream.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal class AcqCacheTables : IAcqBase
    {
        public string Collar;
        public string Survey;
        public uint NumAssay;
        public IntPtr Assay;
        public uint NumGeology;
        public IntPtr Geology;
        public uint NumGeophysics;
        public IntPtr Geophysics;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal class CAssayDetection : IAcqBase
    {
        public double Minimum;
        public double Maximum;
        public int Precision;
    }

    /// <summary>
    /// A block of Count AcqAssayStandard structures.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal class AcqAssayStandards : IAcqBase
    {
        public int Count;
        public IntPtr pDefs;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal class AcqAssayStandard : IAcqBase
    {
        public string ID;
        public string Name;
        public double Value;
        public double Deviation;
        public double Range;
        public double AcceptableMin;
        public double AcceptableMax;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal class AcqAssayCode : IAcqBase
    {
        public string Assay;
        public int DataType;
        public int Length;
        public int UserPrecision;
        public int IsCode;
        public string Description;
        public string Comments;
        public string Units;
        public string AnalysisMethod;
        public double AnalyticalWeight;
        public string Element;
        public string DigestType;
        public string DigestDegree;
        public double Rank;
        public CAssayDetection Detection = new CAssayDetection();
        public AcqAssayStandards Standards = new AcqAssayStandards();
    }

    /// <summary>
    /// One aggregate value: a number, a time (seconds since 1970) or Count strings.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal class AcqAggregate : IAcqBase
    {
        public double Number;
        public int Time;
        public uint NumStrings;
        public IntPtr Strings;
    }

    /// <summary>
    /// Count field descriptions as parallel arrays: names and aliases are string arrays, the
    /// others int arrays.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal class AcqAggregateFields : IAcqBase
    {
        public int Count;
        public IntPtr Names;
        public IntPtr Types;
        public IntPtr Lengths;
        public IntPtr Precisions;
        public IntPtr Aliases;
    }

    /// <summary>
    /// A polygon as an array of pointers to its points.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal class AcqAggregatePolygon : IAcqBase
    {
        public uint NumPoints;
        public IntPtr Points;
    }

    /// <summary>
    /// One group; Polygons is an array of pointers, Values a block of one AcqAggregate per field.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal class AcqAggregateGroup : IAcqBase
    {
        public string Key;
        public AcqXCoordType Minimum = new AcqXCoordType();
        public AcqXCoordType Maximum = new AcqXCoordType();
        public uint NumPolygons;
        public IntPtr Polygons;
        public IntPtr Values;
    }

    /// <summary>
    /// Aggregate result; FunctionNames has one entry per field, Groups is an array of pointers.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal class AcqAggregateCatalog : IAcqBase
    {
        public string GridName;
        public AcqAggregateFields GroupFields = new AcqAggregateFields();
        public AcqAggregateFields Fields = new AcqAggregateFields();
        public IntPtr FunctionNames;
        public uint NumGroups;
        public IntPtr Groups;
    }
}
