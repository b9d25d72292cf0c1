/*
 * Stand-in for the acQuire Direct data engine, the native library Acquire.Direct loads as
 * GarriZo_64.ocx (Acquire.Direct.dll.config maps that name to libAcqEngine.so). It is not the
 * engine: it has no selection wizard, no database and no desurvey, compositing or geometry work.
 * It exports the AcqH* functions that AcqInterfaceNativeMethods declares and does the plain part
 * of each:
 *  - it keeps the settings it is given per handle as key=value text, which is also the format of
 *    its parameter blocks and files;
 *  - it reads holes from a plain data file that the connection names (SERVER=<file> in a
 *    connection string, or the file itself as the ODBC name);
 *  - it applies the simple parts of a selection: the fields of each page, a geophysics page's
 *    run and priority, the include and exclude boxes, and "changed since" times;
 *  - it returns the results in the structures Acquire.Direct marshals.
 * Point sample modes read the same holes as drillhole modes; both aggregate calls group the
 * selected holes by project.
 *
 * Data file: sections "[KIND]" or "[KIND NAME]", where KIND is COLLAR, SURVEY, ASSAY, GEOLOGY,
 * GEOPHYSICS or DELETED and the bracket text is the page's form name. A section's first line
 * names its columns ("NAME" or "NAME:units"), the next lines are rows. Columns are separated by
 * '|'; lines starting with '#' are comments. COLLAR rows may carry UPDATED and DELETED rows
 * DELETED, both in seconds since 1970.
 */
#include <ctype.h>
#include <math.h>
#include <pthread.h>
#include <stddef.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <time.h>

#define MISSING (-1.0e30)
#define ACQ_C_STRING 1
#define ACQ_C_DBL 5
#define ACQ_C_DATE 11
#define PARAMS_HEADER "ACQDIRECT PARAMS 1\n"

/* ---- Structures shared with Acquire.Direct (AcqDirectStructures.cs) ---- */

typedef struct { double X, Y, Z; } AcqXCoordType;
typedef struct { int Count; char **Str; } AcqHStringArray;
typedef struct { int Count; short *Val; } AcqHWordArray;
typedef struct { unsigned Count; char **Names; char **Values; } AcqDetails;
typedef struct { double From, To; AcqXCoordType FromCoordinate, ToCoordinate; AcqDetails Details, Keys; } AcqInterval;
typedef struct { char *HoleID, *Project; AcqXCoordType Location; double Depth; AcqDetails Details, Keys; } AcqCollarData;
typedef struct { AcqInterval Interval; double Depth, Azimuth, Dip; char *SurveyType; } AcqSurveyData;
typedef struct { AcqInterval Interval; char *SampleID; } AcqSampleData;
typedef struct { AcqInterval Interval; double Priority, Depth, Step, Run; } AcqGeoInterval;
typedef struct { unsigned Count; AcqGeoInterval **pIntervals; } AcqGeoData;
typedef struct { unsigned NumPages; AcqGeoData **pPages; } AcqGeoStream;
typedef struct { unsigned Count; void *pInfo; } AcqAssays;
typedef struct {
    int UpdateTime; AcqCollarData CollarData;
    unsigned NumSurveys; AcqSurveyData **pSurveys;
    unsigned NumAssayStreams; AcqAssays **pAssayStreams;
    unsigned NumGeologyStreams; AcqGeoData **pGeologyStreams;
    int NumGeophysicStreams; AcqGeoStream **pGeophysStreams;
} AcquireObject;

typedef struct { int IsEnabled; char **PagesToCombine; unsigned NumPagesToCombine; int UseCommonIntervalsMethod; char *ControllingPage; int FillGaps; } AcqCombineOptions;
typedef struct { int CombineAllGeologyCodesToAssayIntervals, AddSurveyCodesToAssayIntervals, PreserveZeroLength; } AcqCombineOptionsExt;
typedef struct { char *Name, *FormDefinition, *Category; char **Items; unsigned NumItems; unsigned char *Filter; unsigned FilterSize; } AcqAssaySelection;
typedef struct {
    char *Name, *FormDefinition, *Category; char **GeologyItems; unsigned NumGeologyItems;
    unsigned char *GeologyFilter; unsigned GeologyFilterSize; int UsePrimaryCode; char *PrimaryCode; int CombineIntervals;
} AcqGeolSelection;
typedef struct {
    char *ODBC, *User, *Password;
    char *EastFieldName, *NorthFieldName, *RLFieldName, *DepthFieldName, *DipFieldName, *AzimuthFieldName;
    char *CollarFormDefinition, *CollarCategory; char **CollarFields; unsigned NumCollarFields;
    unsigned char *CollarFilter; unsigned CollarFilterSize; unsigned char *CollarOrder; unsigned CollarOrderSize;
    int UseIncludeCoordinates; AcqXCoordType MinimumInclude, MaximumInclude;
    int UseExcludeCoordinates; AcqXCoordType MinimumExclude, MaximumExclude;
    int UseTransformCoordinates; double OldEast, OldNorth, NewEast, NewNorth, Angle;
    char *SurveyFormDefinition, *SurveyCategory; char **SurveyItems; unsigned NumSurveyItems;
    int DeSurveyMethod; double SurveyInterval, SampleSplitInterval, SurveyPriority;
    int UseSurveyPriority, InvertDip, UseCollarFieldToDesurvey, DesurveyWithAssays; char *CollarDesurveyField;
    AcqGeolSelection **GeologySelections; unsigned NumGeologySelections;
    AcqCombineOptions CombineOptions;
} AcqParamStruct3;
typedef struct { AcqParamStruct3 *Params; AcqAssaySelection **Assays; int NumAssaySelections; int SplitSampleIntervals, SplitGeologyIntervals; AcqCombineOptionsExt CombineOptions; } AcqParamStruct4;
typedef struct {
    char *pFormDefinition, *pCategory; char **pItems; unsigned NumItems; unsigned char *pFilter; unsigned FilterSize;
    int SelectDepthStepOnly; double DepthStep; int SelectOnlyRun; int Run; int SelectPriorityOnly; double Priority;
} AcqGeophysSelection;
typedef struct { char *pName; int NumSelections; AcqGeophysSelection **pSel; } AcqGeophysStream;
typedef struct { int NumStreams; AcqGeophysStream **pStrm; } AcqGeophysParam;
typedef struct {
    char *GridName, *Description, *GridType, *Units, *Datum, *Elipsoid, *ProjectionMethod, *ProjectionType;
    double XMin, XMax, YMin, YMax, ZMin, ZMax; int NumParams; char **Params;
} AcqGridDefinition;
typedef struct { char *GridName; char **CoordinateSets; unsigned NumCoordinateSets; } AcqGridInput;
typedef struct {
    AcqGridDefinition *Grid; int UseIncludeCoordinates; AcqXCoordType MinimumInclude, MaximumInclude;
    int UseExcludeCoordinates; AcqXCoordType MinimumExclude, MaximumExclude;
} AcqGeographicRange;
typedef struct { int Operation, Active, Parameter; } AcqGeometryFilterOperation;
typedef struct {
    int AutoRankGrids, LimitByGeometry, IncludeGeometrySelection;
    AcqGridDefinition *DestinationGrid; AcqGeographicRange *GeogrRange;
    AcqGridInput **GridsSelected; unsigned NumGridsSelected;
    AcqGeometryFilterOperation **GeomSelectionFilter; unsigned NumFilterSelections;
    char *GeometryFile, *GeometryType, *GeometryGrid;
} AcqSpatialSettings;
typedef struct { unsigned Size; char *Params; } AcqDirectParam;
typedef struct { char *Collar, *Survey; unsigned NumAssay; char **Assay; unsigned NumGeology; char **Geology; unsigned NumGeophysics; AcqHStringArray **Geophysics; } AcqCacheTables;
typedef struct { double Minimum, Maximum; int Precision; } CAssayDetection;
typedef struct { char *ID, *Name; double Value, Deviation, Range, AcceptableMin, AcceptableMax; } AcqAssayStandard;
typedef struct { int Count; AcqAssayStandard *pDefs; } AcqAssayStandards;
typedef struct {
    char *Assay; int DataType, Length, UserPrecision, IsCode; char *Description, *Comments, *Units, *AnalysisMethod;
    double AnalyticalWeight; char *Element, *DigestType, *DigestDegree; double Rank;
    CAssayDetection Detection; AcqAssayStandards Standards;
} AcqAssayCode;
typedef struct { double Number; int Time; unsigned NumStrings; char **Strings; } AcqAggregate;
typedef struct { int Count; char **Names; int *Types, *Lengths, *Precisions; char **Aliases; } AcqAggregateFields;
typedef struct { unsigned NumPoints; AcqXCoordType **Points; } AcqAggregatePolygon;
typedef struct { char *Key; AcqXCoordType Minimum, Maximum; unsigned NumPolygons; AcqAggregatePolygon **Polygons; AcqAggregate *Values; } AcqAggregateGroup;
typedef struct { char *GridName; AcqAggregateFields GroupFields, Fields; char **FunctionNames; unsigned NumGroups; AcqAggregateGroup **Groups; } AcqAggregateCatalog;

/* ---- Arenas: everything handed out in one call is freed together by its release call ---- */

typedef struct Block { struct Block *next; double align[1]; } Block;
typedef struct { Block *head; } Arena;
typedef struct Given { struct Given *next; void *key; Arena arena; } Given;
static Given *given;
static pthread_mutex_t givenLock = PTHREAD_MUTEX_INITIALIZER;

static void *aalloc(Arena *a, size_t n)
{
    Block *b = calloc(1, sizeof(Block) + n);
    b->next = a->head;
    a->head = b;
    return b->align;
}

static char *astr(Arena *a, const char *s)
{
    if (!s) s = "";
    return strcpy(aalloc(a, strlen(s) + 1), s);
}

static void afree(Arena *a)
{
    while (a->head) {
        Block *b = a->head;
        a->head = b->next;
        free(b);
    }
}

/* Hands an arena out under a key (the pointer the caller gets back); take frees it. */
static void *give(Arena *a, void *key)
{
    Given *g = calloc(1, sizeof(Given));
    g->key = key;
    g->arena = *a;
    pthread_mutex_lock(&givenLock);
    g->next = given;
    given = g;
    pthread_mutex_unlock(&givenLock);
    return key;
}

static void take(void *key)
{
    Given *g = NULL;
    pthread_mutex_lock(&givenLock);
    for (Given **p = &given; key && *p; p = &(*p)->next) {
        if ((*p)->key == key) {
            g = *p;
            *p = g->next;
            break;
        }
    }
    pthread_mutex_unlock(&givenLock);
    if (g) {
        afree(&g->arena);
        free(g);
    }
}

/* Splits s at sep; an empty s gives no entries. */
static char **split(Arena *a, const char *s, char sep, int *n)
{
    int count = (s && *s) ? 1 : 0;
    for (const char *p = s; count && *p; p++)
        if (*p == sep) count++;
    char **out = aalloc(a, (count + 1) * sizeof(char *));
    for (int i = 0; i < count; i++) {
        const char *e = strchr(s, sep);
        size_t len = e ? (size_t)(e - s) : strlen(s);
        out[i] = memcpy(aalloc(a, len + 1), s, len);
        s += len + 1;
    }
    *n = count;
    return out;
}

/* ---- Settings: a key=value dictionary ---- */

typedef struct { char *k, *v; } KV;
typedef struct { KV *kv; int n, cap; } Dict;

static const char *dget(const Dict *d, const char *k)
{
    for (int i = 0; i < d->n; i++)
        if (strcmp(d->kv[i].k, k) == 0) return d->kv[i].v;
    return NULL;
}

static void dset(Dict *d, const char *k, const char *v)
{
    for (int i = 0; i < d->n; i++) {
        if (strcmp(d->kv[i].k, k) == 0) {
            free(d->kv[i].v);
            d->kv[i].v = strdup(v ? v : "");
            return;
        }
    }
    if (d->n == d->cap) {
        d->cap = d->cap ? d->cap * 2 : 64;
        d->kv = realloc(d->kv, d->cap * sizeof(KV));
    }
    d->kv[d->n].k = strdup(k);
    d->kv[d->n++].v = strdup(v ? v : "");
}

static void dclear(Dict *d)
{
    for (int i = 0; i < d->n; i++) {
        free(d->kv[i].k);
        free(d->kv[i].v);
    }
    d->n = 0;
}

/* Reads "key=value" lines after the header; 0 if the header is missing. */
static int dparse(Dict *d, const char *text, size_t len)
{
    size_t hl = strlen(PARAMS_HEADER);
    if (len < hl || memcmp(text, PARAMS_HEADER, hl) != 0) return 0;
    char *copy = malloc(len + 1);
    memcpy(copy, text, len);
    copy[len] = 0;
    for (char *line = copy + hl, *next; line && *line; line = next) {
        next = strchr(line, '\n');
        if (next) *next++ = 0;
        char *eq = strchr(line, '=');
        if (eq) {
            *eq = 0;
            dset(d, line, eq + 1);
        }
    }
    free(copy);
    return 1;
}

static char *dtext(const Dict *d, size_t *len)
{
    size_t n = strlen(PARAMS_HEADER) + 1;
    for (int i = 0; i < d->n; i++) n += strlen(d->kv[i].k) + strlen(d->kv[i].v) + 2;
    char *s = malloc(n), *p = s + sprintf(s, "%s", PARAMS_HEADER);
    for (int i = 0; i < d->n; i++) p += sprintf(p, "%s=%s\n", d->kv[i].k, d->kv[i].v);
    *len = (size_t)(p - s);
    return s;
}

/* ---- Table-driven copies between settings structures and the dictionary ---- */

enum { T_INT, T_DBL, T_STR, T_STRS, T_BYTES, T_EMB, T_PTR, T_PTRS };
typedef struct Desc Desc;
typedef struct { const char *key; int type; size_t off, count; const Desc *sub; } Fld;
struct Desc { size_t size; Fld f[48]; };

#define F_INT(S, k, m) { k, T_INT, offsetof(S, m), 0, NULL }
#define F_DBL(S, k, m) { k, T_DBL, offsetof(S, m), 0, NULL }
#define F_STR(S, k, m) { k, T_STR, offsetof(S, m), 0, NULL }
#define F_STRS(S, k, m, c) { k, T_STRS, offsetof(S, m), offsetof(S, c), NULL }
#define F_BYTES(S, k, m, c) { k, T_BYTES, offsetof(S, m), offsetof(S, c), NULL }
#define F_EMB(S, k, m, d) { k, T_EMB, offsetof(S, m), 0, &d }
#define F_PTR(S, k, m, d) { k, T_PTR, offsetof(S, m), 0, &d }
#define F_PTRS(S, k, m, c, d) { k, T_PTRS, offsetof(S, m), offsetof(S, c), &d }

static const Desc XYZ = { sizeof(AcqXCoordType), { F_DBL(AcqXCoordType, "x", X), F_DBL(AcqXCoordType, "y", Y), F_DBL(AcqXCoordType, "z", Z) } };
static const Desc COMBINE = { sizeof(AcqCombineOptions), {
    F_INT(AcqCombineOptions, "enabled", IsEnabled), F_STRS(AcqCombineOptions, "pages", PagesToCombine, NumPagesToCombine),
    F_INT(AcqCombineOptions, "common", UseCommonIntervalsMethod), F_STR(AcqCombineOptions, "controlling", ControllingPage),
    F_INT(AcqCombineOptions, "fillgaps", FillGaps) } };
static const Desc COMBINE_EXT = { sizeof(AcqCombineOptionsExt), {
    F_INT(AcqCombineOptionsExt, "allgeology", CombineAllGeologyCodesToAssayIntervals),
    F_INT(AcqCombineOptionsExt, "surveycodes", AddSurveyCodesToAssayIntervals),
    F_INT(AcqCombineOptionsExt, "zerolength", PreserveZeroLength) } };
static const Desc ASSAY = { sizeof(AcqAssaySelection), {
    F_STR(AcqAssaySelection, "name", Name), F_STR(AcqAssaySelection, "form", FormDefinition),
    F_STR(AcqAssaySelection, "category", Category), F_STRS(AcqAssaySelection, "items", Items, NumItems),
    F_BYTES(AcqAssaySelection, "filter", Filter, FilterSize) } };
static const Desc GEOLOGY = { sizeof(AcqGeolSelection), {
    F_STR(AcqGeolSelection, "name", Name), F_STR(AcqGeolSelection, "form", FormDefinition),
    F_STR(AcqGeolSelection, "category", Category), F_STRS(AcqGeolSelection, "items", GeologyItems, NumGeologyItems),
    F_BYTES(AcqGeolSelection, "filter", GeologyFilter, GeologyFilterSize), F_INT(AcqGeolSelection, "useprimary", UsePrimaryCode),
    F_STR(AcqGeolSelection, "primary", PrimaryCode), F_INT(AcqGeolSelection, "combineintervals", CombineIntervals) } };
static const Desc PARAMS3 = { sizeof(AcqParamStruct3), {
    F_STR(AcqParamStruct3, "odbc", ODBC), F_STR(AcqParamStruct3, "user", User), F_STR(AcqParamStruct3, "password", Password),
    F_STR(AcqParamStruct3, "east", EastFieldName), F_STR(AcqParamStruct3, "north", NorthFieldName),
    F_STR(AcqParamStruct3, "rl", RLFieldName), F_STR(AcqParamStruct3, "depth", DepthFieldName),
    F_STR(AcqParamStruct3, "dip", DipFieldName), F_STR(AcqParamStruct3, "azimuth", AzimuthFieldName),
    F_STR(AcqParamStruct3, "collar.form", CollarFormDefinition), F_STR(AcqParamStruct3, "collar.category", CollarCategory),
    F_STRS(AcqParamStruct3, "collar.fields", CollarFields, NumCollarFields),
    F_BYTES(AcqParamStruct3, "collar.filter", CollarFilter, CollarFilterSize),
    F_BYTES(AcqParamStruct3, "collar.order", CollarOrder, CollarOrderSize),
    F_INT(AcqParamStruct3, "include", UseIncludeCoordinates), F_EMB(AcqParamStruct3, "include.min", MinimumInclude, XYZ),
    F_EMB(AcqParamStruct3, "include.max", MaximumInclude, XYZ), F_INT(AcqParamStruct3, "exclude", UseExcludeCoordinates),
    F_EMB(AcqParamStruct3, "exclude.min", MinimumExclude, XYZ), F_EMB(AcqParamStruct3, "exclude.max", MaximumExclude, XYZ),
    F_INT(AcqParamStruct3, "transform", UseTransformCoordinates), F_DBL(AcqParamStruct3, "transform.oldeast", OldEast),
    F_DBL(AcqParamStruct3, "transform.oldnorth", OldNorth), F_DBL(AcqParamStruct3, "transform.neweast", NewEast),
    F_DBL(AcqParamStruct3, "transform.newnorth", NewNorth), F_DBL(AcqParamStruct3, "transform.angle", Angle),
    F_STR(AcqParamStruct3, "survey.form", SurveyFormDefinition), F_STR(AcqParamStruct3, "survey.category", SurveyCategory),
    F_STRS(AcqParamStruct3, "survey.items", SurveyItems, NumSurveyItems), F_INT(AcqParamStruct3, "survey.method", DeSurveyMethod),
    F_DBL(AcqParamStruct3, "survey.interval", SurveyInterval), F_DBL(AcqParamStruct3, "survey.split", SampleSplitInterval),
    F_DBL(AcqParamStruct3, "survey.priority", SurveyPriority), F_INT(AcqParamStruct3, "survey.usepriority", UseSurveyPriority),
    F_INT(AcqParamStruct3, "survey.invertdip", InvertDip), F_INT(AcqParamStruct3, "survey.usecollarfield", UseCollarFieldToDesurvey),
    F_INT(AcqParamStruct3, "survey.withassays", DesurveyWithAssays), F_STR(AcqParamStruct3, "survey.collarfield", CollarDesurveyField),
    F_PTRS(AcqParamStruct3, "geology", GeologySelections, NumGeologySelections, GEOLOGY),
    F_EMB(AcqParamStruct3, "combine", CombineOptions, COMBINE) } };
static const Desc PARAMS4 = { sizeof(AcqParamStruct4), {
    F_PTRS(AcqParamStruct4, "assay", Assays, NumAssaySelections, ASSAY),
    F_INT(AcqParamStruct4, "splitsamples", SplitSampleIntervals), F_INT(AcqParamStruct4, "splitgeology", SplitGeologyIntervals),
    F_EMB(AcqParamStruct4, "combine", CombineOptions, COMBINE_EXT) } };
static const Desc GEOPHYS_SEL = { sizeof(AcqGeophysSelection), {
    F_STR(AcqGeophysSelection, "form", pFormDefinition), F_STR(AcqGeophysSelection, "category", pCategory),
    F_STRS(AcqGeophysSelection, "items", pItems, NumItems), F_BYTES(AcqGeophysSelection, "filter", pFilter, FilterSize),
    F_INT(AcqGeophysSelection, "depthsteponly", SelectDepthStepOnly), F_DBL(AcqGeophysSelection, "depthstep", DepthStep),
    F_INT(AcqGeophysSelection, "runonly", SelectOnlyRun), F_INT(AcqGeophysSelection, "run", Run),
    F_INT(AcqGeophysSelection, "priorityonly", SelectPriorityOnly), F_DBL(AcqGeophysSelection, "priority", Priority) } };
static const Desc GEOPHYS_STREAM = { sizeof(AcqGeophysStream), {
    F_STR(AcqGeophysStream, "name", pName), F_PTRS(AcqGeophysStream, "pages", pSel, NumSelections, GEOPHYS_SEL) } };
static const Desc GEOPHYS = { sizeof(AcqGeophysParam), { F_PTRS(AcqGeophysParam, "geophysics", pStrm, NumStreams, GEOPHYS_STREAM) } };
static const Desc GRID = { sizeof(AcqGridDefinition), {
    F_STR(AcqGridDefinition, "name", GridName), F_STR(AcqGridDefinition, "description", Description),
    F_STR(AcqGridDefinition, "type", GridType), F_STR(AcqGridDefinition, "units", Units),
    F_STR(AcqGridDefinition, "datum", Datum), F_STR(AcqGridDefinition, "ellipsoid", Elipsoid),
    F_STR(AcqGridDefinition, "projection", ProjectionMethod), F_STR(AcqGridDefinition, "projectiontype", ProjectionType),
    F_DBL(AcqGridDefinition, "xmin", XMin), F_DBL(AcqGridDefinition, "xmax", XMax), F_DBL(AcqGridDefinition, "ymin", YMin),
    F_DBL(AcqGridDefinition, "ymax", YMax), F_DBL(AcqGridDefinition, "zmin", ZMin), F_DBL(AcqGridDefinition, "zmax", ZMax),
    F_STRS(AcqGridDefinition, "params", Params, NumParams) } };
static const Desc GRID_INPUT = { sizeof(AcqGridInput), {
    F_STR(AcqGridInput, "name", GridName), F_STRS(AcqGridInput, "sets", CoordinateSets, NumCoordinateSets) } };
static const Desc RANGE = { sizeof(AcqGeographicRange), {
    F_PTR(AcqGeographicRange, "grid", Grid, GRID), F_INT(AcqGeographicRange, "include", UseIncludeCoordinates),
    F_EMB(AcqGeographicRange, "include.min", MinimumInclude, XYZ), F_EMB(AcqGeographicRange, "include.max", MaximumInclude, XYZ),
    F_INT(AcqGeographicRange, "exclude", UseExcludeCoordinates), F_EMB(AcqGeographicRange, "exclude.min", MinimumExclude, XYZ),
    F_EMB(AcqGeographicRange, "exclude.max", MaximumExclude, XYZ) } };
static const Desc GEOM_OP = { sizeof(AcqGeometryFilterOperation), {
    F_INT(AcqGeometryFilterOperation, "operation", Operation), F_INT(AcqGeometryFilterOperation, "active", Active),
    F_INT(AcqGeometryFilterOperation, "parameter", Parameter) } };
static const Desc SPATIAL = { sizeof(AcqSpatialSettings), {
    F_INT(AcqSpatialSettings, "autorank", AutoRankGrids), F_INT(AcqSpatialSettings, "limitbygeometry", LimitByGeometry),
    F_INT(AcqSpatialSettings, "includegeometry", IncludeGeometrySelection), F_PTR(AcqSpatialSettings, "grid", DestinationGrid, GRID),
    F_PTR(AcqSpatialSettings, "range", GeogrRange, RANGE), F_PTRS(AcqSpatialSettings, "grids", GridsSelected, NumGridsSelected, GRID_INPUT),
    F_PTRS(AcqSpatialSettings, "filters", GeomSelectionFilter, NumFilterSelections, GEOM_OP),
    F_STR(AcqSpatialSettings, "geometryfile", GeometryFile), F_STR(AcqSpatialSettings, "geometrytype", GeometryType),
    F_STR(AcqSpatialSettings, "geometrygrid", GeometryGrid) } };

#define AT(s, off, type) (*(type *)((char *)(s) + (off)))
#define COUNTED(f) ((f)->type == T_STRS || (f)->type == T_BYTES || (f)->type == T_PTRS)

/* Joins n strings with '|', the separator of lists in the settings. */
static char *join(char **a, int n)
{
    size_t len = 1;
    for (int i = 0; a && i < n; i++) len += strlen(a[i] ? a[i] : "") + 1;
    char *v = calloc(1, len);
    for (int i = 0; a && i < n; i++) {
        if (i) strcat(v, "|");
        strcat(v, a[i] ? a[i] : "");
    }
    return v;
}

/* Copies a structure the caller filled into the dictionary, under prefix pre. */
static void put(Dict *d, const char *pre, const Desc *desc, void *s)
{
    char key[256], sub[300], buf[64];
    for (const Fld *f = desc->f; f->key; f++) {
        snprintf(key, sizeof key, "%s%s", pre, f->key);
        snprintf(sub, sizeof sub, "%s.", key);
        int n = COUNTED(f) ? AT(s, f->count, int) : 0;
        switch (f->type) {
        case T_INT: snprintf(buf, sizeof buf, "%d", AT(s, f->off, int)); dset(d, key, buf); break;
        case T_DBL: snprintf(buf, sizeof buf, "%.17g", AT(s, f->off, double)); dset(d, key, buf); break;
        case T_STR: dset(d, key, AT(s, f->off, char *)); break;
        case T_STRS: {
            char *v = join(AT(s, f->off, char **), n);
            dset(d, key, v);
            free(v);
            break;
        }
        case T_BYTES: {
            unsigned char *b = AT(s, f->off, unsigned char *);
            char *v = calloc(1, 2 * (size_t)n + 1);
            for (int i = 0; b && i < n; i++) sprintf(v + 2 * i, "%02x", b[i]);
            dset(d, key, v);
            free(v);
            break;
        }
        case T_EMB: put(d, sub, f->sub, (char *)s + f->off); break;
        case T_PTR: {
            void *q = AT(s, f->off, void *);
            dset(d, key, q ? "1" : "0");
            if (q) put(d, sub, f->sub, q);
            break;
        }
        case T_PTRS: {
            void **a = AT(s, f->off, void **);
            snprintf(buf, sizeof buf, "%d", a ? n : 0);
            dset(d, key, buf);
            for (int i = 0; a && i < n; i++) {
                snprintf(sub, sizeof sub, "%s.%d.", key, i);
                if (a[i]) put(d, sub, f->sub, a[i]);
            }
            break;
        }
        }
    }
}

/* Fills a structure from the dictionary; all memory comes from arena a. */
static void get(const Dict *d, Arena *a, const char *pre, const Desc *desc, void *s)
{
    char key[256], sub[300];
    for (const Fld *f = desc->f; f->key; f++) {
        snprintf(key, sizeof key, "%s%s", pre, f->key);
        snprintf(sub, sizeof sub, "%s.", key);
        const char *v = dget(d, key);
        int n = 0;
        switch (f->type) {
        case T_INT: AT(s, f->off, int) = v ? atoi(v) : 0; break;
        case T_DBL: AT(s, f->off, double) = (v && *v) ? strtod(v, NULL) : MISSING; break;
        case T_STR: AT(s, f->off, char *) = astr(a, v); break;
        case T_STRS: AT(s, f->off, char **) = split(a, v, '|', &n); break;
        case T_BYTES: {
            n = v ? (int)strlen(v) / 2 : 0;
            unsigned char *b = aalloc(a, (size_t)n + 1);
            for (int i = 0; i < n; i++) sscanf(v + 2 * i, "%2hhx", &b[i]);
            AT(s, f->off, unsigned char *) = b;
            break;
        }
        case T_EMB: get(d, a, sub, f->sub, (char *)s + f->off); break;
        case T_PTR:
            AT(s, f->off, void *) = NULL;
            if (v && atoi(v)) {
                void *q = aalloc(a, f->sub->size);
                get(d, a, sub, f->sub, q);
                AT(s, f->off, void *) = q;
            }
            break;
        case T_PTRS: {
            n = v ? atoi(v) : 0;
            void **arr = aalloc(a, ((size_t)n + 1) * sizeof(void *));
            for (int i = 0; i < n; i++) {
                snprintf(sub, sizeof sub, "%s.%d.", key, i);
                arr[i] = aalloc(a, f->sub->size);
                get(d, a, sub, f->sub, arr[i]);
            }
            AT(s, f->off, void **) = arr;
            break;
        }
        }
        if (COUNTED(f)) AT(s, f->count, int) = n;
    }
}

/* ---- The data file ---- */

typedef struct {
    char *form, kind[16];
    int ncols, nrows;
    char **cols, **units, ***rows;
} Table;

typedef struct {
    Dict set;
    int mode, geophysics, cache, cached, defaults;
    int modifiedSince, *holes, nholes;
    char *source, *errorFile;
    Arena data;
    Table *tables;
    int ntables;
    char error[256], gridText[512];
} Handle;

/* Defaults of a new selection; the pages themselves come from the data file. */
static const char DEFAULTS[] = PARAMS_HEADER
    "mode=0\neast=EAST\nnorth=NORTH\nrl=RL\ndepth=DEPTH\ndip=DIP\nazimuth=AZIMUTH\n"
    "collar.form=COLLAR\nsurvey.form=SURVEY\nsurvey.method=3\nsurvey.interval=10\nsurvey.split=20\n"
    "transform.oldeast=0\ntransform.oldnorth=0\ntransform.neweast=0\ntransform.newnorth=0\ntransform.angle=0\n"
    "spatial.autorank=1\nspatial.includegeometry=1\nspatial.grid=1\nspatial.grid.name=Local\nspatial.grid.type=Cartesian\n"
    "spatial.range=1\nspatial.geometrytype=none\nassay=0\ngeology=0\ngeophysics=0\n"
    "func.collar=HOLEID|PROJECT|EAST|NORTH|RL|DEPTH\nfunc.survey=HOLEID|PROJECT|DEPTH|AZIMUTH|DIP|SURVTYPE\n"
    "func.assay=HOLEID|PROJECT|SAMPLEID|FROM|TO|EAST|NORTH|RL\nfunc.geology=HOLEID|PROJECT|FROM|TO|PRIORITY\n"
    "func.geophysics=HOLEID|PROJECT|FROM|TO\nfunc.equipment=HOLEID|PROJECT|STEP|PRIORITY|RUN|DEPTH\n";

static void fail(Handle *h, const char *fmt, const char *arg)
{
    snprintf(h->error, sizeof h->error, fmt, arg ? arg : "");
    if (h->errorFile) {
        FILE *f = fopen(h->errorFile, "a");
        if (f) {
            fprintf(f, "%s\n", h->error);
            fclose(f);
        }
    }
}

static const char *setting(Handle *h, const char *key)
{
    const char *v = dget(&h->set, key);
    return v ? v : "";
}

static int isetting(Handle *h, const char *key)
{
    return atoi(setting(h, key));
}

static void isetf(Handle *h, const char *fmt, int i, const char *value)
{
    char key[128];
    snprintf(key, sizeof key, fmt, i);
    dset(&h->set, key, value);
}

static const char *ssetf(Handle *h, const char *fmt, int i, int j)
{
    char key[128];
    snprintf(key, sizeof key, fmt, i, j);
    return setting(h, key);
}

static char **list(Handle *h, Arena *a, const char *key, int *n)
{
    return split(a, setting(h, key), '|', n);
}

static Table *table(Handle *h, const char *form)
{
    for (int i = 0; i < h->ntables; i++)
        if (strcasecmp(h->tables[i].form, form) == 0) return &h->tables[i];
    return NULL;
}

static int column(const Table *t, const char *name)
{
    for (int i = 0; t && name && i < t->ncols; i++)
        if (strcasecmp(t->cols[i], name) == 0) return i;
    return -1;
}

static const char *cell(const Table *t, int row, int col)
{
    return col < 0 || col >= t->ncols ? NULL : t->rows[row][col];
}

static double number(const char *s)
{
    char *end;
    if (!s || !*s) return MISSING;
    double v = strtod(s, &end);
    return *end ? MISSING : v;
}

/* The data file named by the connection: SERVER= of a connection string, else the name. */
static char *source_of(Handle *h, char *buf, size_t size)
{
    const char *odbc = setting(h, "odbc");
    if (!strchr(odbc, '=')) {
        snprintf(buf, size, "%s", odbc);
        return buf;
    }
    buf[0] = 0;
    for (const char *p = odbc; *p; p++) {
        if ((p == odbc || p[-1] == ';' || p[-1] == '[' || p[-1] == ' ') && strncasecmp(p, "SERVER=", 7) == 0) {
            snprintf(buf, size, "%.*s", (int)strcspn(p + 7, ";]"), p + 7);
            break;
        }
    }
    return buf;
}

static char *connection_value(const char *cs, const char *name, char *buf, size_t size)
{
    size_t n = strlen(name);
    buf[0] = 0;
    for (const char *p = cs; *p; p++)
        if ((p == cs || p[-1] == ';') && strncasecmp(p, name, n) == 0 && p[n] == '=')
            snprintf(buf, size, "%.*s", (int)strcspn(p + n + 1, ";"), p + n + 1);
    return buf;
}

static void add_pages(Handle *h);
static int load(Handle *h);

/* Loads the data source when the connection names one; a call without one is no error. */
static Table *source_table(Handle *h, const char *form)
{
    if (*setting(h, "odbc")) load(h);
    return table(h, form);
}

/* Loads the data file once per data source; returns 0 and sets the error when it cannot. */
static int load(Handle *h)
{
    char path[1024];
    source_of(h, path, sizeof path);
    if (h->source && strcmp(h->source, path) == 0) return 1;
    if (!*path) {
        fail(h, "No data source in the connection.%s", NULL);
        return 0;
    }
    FILE *f = fopen(path, "rb");
    if (!f) {
        fail(h, "Cannot open the data source %s.", path);
        return 0;
    }
    afree(&h->data);
    free(h->tables);
    free(h->source);
    h->tables = NULL;
    h->ntables = 0;
    h->nholes = 0;
    h->source = strdup(path);

    fseek(f, 0, SEEK_END);
    long len = ftell(f);
    fseek(f, 0, SEEK_SET);
    char *text = aalloc(&h->data, (size_t)len + 1);
    len = (long)fread(text, 1, (size_t)len, f);
    text[len] = 0;
    fclose(f);

    int nlines;
    char **lines = split(&h->data, text, '\n', &nlines);
    Table *t = NULL;
    for (int i = 0; i < nlines; i++) {
        char *line = lines[i];
        line[strcspn(line, "\r")] = 0;
        if (!*line || *line == '#') continue;
        if (*line == '[') {
            line[strcspn(line, "]")] = 0;
            h->tables = realloc(h->tables, (h->ntables + 1) * sizeof(Table));
            t = memset(&h->tables[h->ntables++], 0, sizeof(Table));
            t->form = line + 1;
            snprintf(t->kind, sizeof t->kind, "%.*s", (int)strcspn(t->form, " "), t->form);
        } else if (t && !t->cols) {
            t->cols = split(&h->data, line, '|', &t->ncols);
            t->units = aalloc(&h->data, t->ncols * sizeof(char *));
            for (int c = 0; c < t->ncols; c++) {
                char *u = strchr(t->cols[c], ':');
                t->units[c] = u ? u + 1 : "";
                if (u) *u = 0;
            }
        } else if (t) {
            int n;
            char **row = split(&h->data, line, '|', &n);
            if (n < t->ncols) {
                char **full = aalloc(&h->data, t->ncols * sizeof(char *));
                for (int c = 0; c < t->ncols; c++) full[c] = c < n ? row[c] : "";
                row = full;
            }
            t->rows = realloc(t->rows, (t->nrows + 1) * sizeof(char **));
            t->rows[t->nrows++] = row;
        }
    }
    for (int i = 0; i < h->ntables; i++) {
        /* Row arrays are moved into the arena so that reloading frees them with it. */
        char ***rows = aalloc(&h->data, (h->tables[i].nrows + 1) * sizeof(char **));
        memcpy(rows, h->tables[i].rows, h->tables[i].nrows * sizeof(char **));
        free(h->tables[i].rows);
        h->tables[i].rows = rows;
    }
    h->defaults = 1;
    add_pages(h);
    return 1;
}

static char *all_columns(Handle *h, const Table *t)
{
    static char buf[4096];
    buf[0] = 0;
    for (int c = 0; t && c < t->ncols; c++) {
        if (c) strncat(buf, "|", sizeof buf - strlen(buf) - 1);
        strncat(buf, t->cols[c], sizeof buf - strlen(buf) - 1);
    }
    return buf;
}

/* Like the engine's work template: a selection without pages gets one page per data file
   section, and pages without fields get all the section's columns. */
static void add_pages(Handle *h)
{
    if (!h->defaults || !h->source) return;
    h->defaults = 0;
    if (!*setting(h, "collar.fields")) dset(&h->set, "collar.fields", all_columns(h, table(h, setting(h, "collar.form"))));
    if (!*setting(h, "survey.items")) dset(&h->set, "survey.items", all_columns(h, table(h, setting(h, "survey.form"))));
    int assays = isetting(h, "assay"), geology = isetting(h, "geology"), streams = isetting(h, "geophysics");
    char count[16];
    for (int i = 0; i < h->ntables; i++) {
        Table *t = &h->tables[i];
        if (strcmp(t->kind, "ASSAY") == 0 && isetting(h, "assay") == 0) {
            isetf(h, "assay.%d.name", assays, t->form);
            isetf(h, "assay.%d.form", assays, t->form);
            isetf(h, "assay.%d.items", assays, all_columns(h, t));
            snprintf(count, sizeof count, "%d", ++assays);
        } else if (strcmp(t->kind, "GEOLOGY") == 0 && isetting(h, "geology") == 0) {
            isetf(h, "geology.%d.name", geology, t->form);
            isetf(h, "geology.%d.form", geology, t->form);
            isetf(h, "geology.%d.items", geology, all_columns(h, t));
            snprintf(count, sizeof count, "%d", ++geology);
        } else if (strcmp(t->kind, "GEOPHYSICS") == 0 && isetting(h, "geophysics") == 0) {
            isetf(h, "geophysics.%d.name", streams, t->form);
            isetf(h, "geophysics.%d.pages", streams, "1");
            isetf(h, "geophysics.%d.pages.0.form", streams, t->form);
            isetf(h, "geophysics.%d.pages.0.items", streams, all_columns(h, t));
            snprintf(count, sizeof count, "%d", ++streams);
        }
    }
    /* The counts are written last, so each kind is only filled when it had no pages before. */
    snprintf(count, sizeof count, "%d", assays);
    if (isetting(h, "assay") == 0) dset(&h->set, "assay", count);
    snprintf(count, sizeof count, "%d", geology);
    if (isetting(h, "geology") == 0) dset(&h->set, "geology", count);
    snprintf(count, sizeof count, "%d", streams);
    if (isetting(h, "geophysics") == 0) dset(&h->set, "geophysics", count);
}

/* ---- Selection ---- */

static int inside(Handle *h, const char *pre, double x, double y, double z)
{
    char key[128];
    double v[3] = { x, y, z }, lo, hi;
    for (int i = 0; i < 3; i++) {
        snprintf(key, sizeof key, "%s.min.%c", pre, "xyz"[i]);
        lo = number(setting(h, key));
        snprintf(key, sizeof key, "%s.max.%c", pre, "xyz"[i]);
        hi = number(setting(h, key));
        if ((lo != MISSING && v[i] < lo) || (hi != MISSING && v[i] > hi)) return 0;
    }
    return 1;
}

typedef struct { Table *t; int hole, project, east, north, rl, depth; } Collars;

static int collars(Handle *h, Arena *a, Collars *c)
{
    int n;
    char **f = list(h, a, "func.collar", &n);
    c->t = table(h, setting(h, "collar.form"));
    if (!c->t || n < 6) return 0;
    c->hole = column(c->t, f[0]);
    c->project = column(c->t, f[1]);
    c->east = column(c->t, f[2]);
    c->north = column(c->t, f[3]);
    c->rl = column(c->t, f[4]);
    c->depth = column(c->t, f[5]);
    return 1;
}

/* Selects the collars that pass the selection and changed after since (-1: any time). */
static int query(Handle *h, int since)
{
    Arena a = { 0 };
    Collars c;
    h->nholes = 0;
    if (!load(h)) return 0;
    if (!collars(h, &a, &c)) {
        afree(&a);
        fail(h, "The data source has no collar section %s.", setting(h, "collar.form"));
        return 0;
    }
    free(h->holes);
    h->holes = calloc((size_t)c.t->nrows + 1, sizeof(int));
    int updated = column(c.t, "UPDATED");
    for (int r = 0; r < c.t->nrows; r++) {
        double x = number(cell(c.t, r, c.east)), y = number(cell(c.t, r, c.north)), z = number(cell(c.t, r, c.rl));
        if (isetting(h, "include") && !inside(h, "include", x, y, z)) continue;
        if (isetting(h, "exclude") && inside(h, "exclude", x, y, z)) continue;
        if (isetting(h, "spatial.range.include") && !inside(h, "spatial.range.include", x, y, z)) continue;
        if (isetting(h, "spatial.range.exclude") && inside(h, "spatial.range.exclude", x, y, z)) continue;
        if (since >= 0 && number(cell(c.t, r, updated)) <= since) continue;
        h->holes[h->nholes++] = r;
    }
    afree(&a);
    if (h->cache) h->cached = 1;
    return h->nholes > 0;
}

/* ---- Building the results ---- */

static int same_hole(const Table *t, int row, char **f, const char *hole, const char *project)
{
    const char *ph = cell(t, row, column(t, f[0])), *pp = cell(t, row, column(t, f[1]));
    return ph && hole && strcmp(ph, hole) == 0 && (!pp || !project || strcmp(pp, project) == 0);
}

static void details(Arena *a, AcqDetails *out, const Table *t, int row, char **names, int n)
{
    out->Count = (unsigned)n;
    out->Names = aalloc(a, ((size_t)n + 1) * sizeof(char *));
    out->Values = aalloc(a, ((size_t)n + 1) * sizeof(char *));
    for (int i = 0; i < n; i++) {
        out->Names[i] = astr(a, names[i]);
        out->Values[i] = astr(a, cell(t, row, column(t, names[i])));
    }
}

static void set_missing(AcqXCoordType *p)
{
    p->X = p->Y = p->Z = MISSING;
}

/* Point at a depth down the hole: straight segments from the collar, each along the azimuth
   and dip of the survey at its top (the first survey above the first one). */
static void position(Handle *h, Arena *a, const Collars *c, int crow, double depth, AcqXCoordType *out)
{
    double e = number(cell(c->t, crow, c->east)), n = number(cell(c->t, crow, c->north)), z = number(cell(c->t, crow, c->rl));
    set_missing(out);
    if (isetting(h, "survey.method") == 0 || depth == MISSING || e == MISSING || n == MISSING || z == MISSING) return;
    int nf;
    char **f = list(h, a, "func.survey", &nf);
    Table *s = table(h, setting(h, "survey.form"));
    const char *hole = cell(c->t, crow, c->hole), *project = cell(c->t, crow, c->project);
    double at = 0, azimuth = 0, dip = -90, sign = isetting(h, "survey.invertdip") ? -1 : 1, step;
    int first = 1;
    for (int r = 0; s && nf >= 5 && r < s->nrows; r++) {
        if (!same_hole(s, r, f, hole, project)) continue;
        double sd = number(cell(s, r, column(s, f[2])));
        if (!first && sd >= depth) break;
        step = (first ? 0 : sd - at);
        e += step * cos(sign * dip * M_PI / 180) * sin(azimuth * M_PI / 180);
        n += step * cos(sign * dip * M_PI / 180) * cos(azimuth * M_PI / 180);
        z += step * sin(sign * dip * M_PI / 180);
        at = first ? 0 : sd;
        azimuth = number(cell(s, r, column(s, f[3])));
        dip = number(cell(s, r, column(s, f[4])));
        first = 0;
    }
    step = depth - at;
    out->X = e + step * cos(sign * dip * M_PI / 180) * sin(azimuth * M_PI / 180);
    out->Y = n + step * cos(sign * dip * M_PI / 180) * cos(azimuth * M_PI / 180);
    out->Z = z + step * sin(sign * dip * M_PI / 180);
}

static void interval(Handle *h, Arena *a, const Collars *c, int crow, AcqInterval *out, double from, double to,
                     const Table *t, int row, char **items, int nitems, char **f)
{
    out->From = from;
    out->To = to;
    position(h, a, c, crow, from, &out->FromCoordinate);
    position(h, a, c, crow, to, &out->ToCoordinate);
    details(a, &out->Details, t, row, items, nitems);
    details(a, &out->Keys, t, row, f, 2);
}

/* The geology or geophysics intervals of one hole in one page. */
static AcqGeoData *intervals(Handle *h, Arena *a, const Collars *c, int crow, const char *pre, int page, int geophysics)
{
    char key[128];
    int nf, ne, nitems;
    char **f = list(h, a, geophysics ? "func.geophysics" : "func.geology", &nf);
    char **e = list(h, a, "func.equipment", &ne);
    snprintf(key, sizeof key, "%s.%d.items", pre, page);
    char **items = list(h, a, key, &nitems);
    snprintf(key, sizeof key, "%s.%d.form", pre, page);
    Table *t = table(h, setting(h, key));
    /* Only geophysics pages carry the run and priority choices. */
    snprintf(key, sizeof key, "%s.%d.runonly", pre, page);
    int runOnly = isetting(h, key);
    snprintf(key, sizeof key, "%s.%d.run", pre, page);
    double run = number(setting(h, key));
    snprintf(key, sizeof key, "%s.%d.priorityonly", pre, page);
    int priorityOnly = isetting(h, key);
    snprintf(key, sizeof key, "%s.%d.priority", pre, page);
    double priority = number(setting(h, key));
    AcqGeoData *g = aalloc(a, sizeof *g);
    g->pIntervals = aalloc(a, ((t ? t->nrows : 0) + 1) * sizeof(void *));
    const char *hole = cell(c->t, crow, c->hole), *project = cell(c->t, crow, c->project);
    for (int r = 0; t && nf >= 4 && ne >= 6 && r < t->nrows; r++) {
        if (!same_hole(t, r, f, hole, project)) continue;
        if (runOnly && number(cell(t, r, column(t, e[4]))) != run) continue;
        if (priorityOnly && number(cell(t, r, column(t, e[3]))) != priority) continue;
        AcqGeoInterval *gi = aalloc(a, sizeof *gi);
        interval(h, a, c, crow, &gi->Interval, number(cell(t, r, column(t, f[2]))), number(cell(t, r, column(t, f[3]))),
                 t, r, items, nitems, f);
        gi->Priority = number(cell(t, r, column(t, geophysics ? e[3] : nf > 4 ? f[4] : NULL)));
        gi->Depth = geophysics ? number(cell(t, r, column(t, e[5]))) : MISSING;
        gi->Step = geophysics ? number(cell(t, r, column(t, e[2]))) : MISSING;
        gi->Run = geophysics ? number(cell(t, r, column(t, e[4]))) : MISSING;
        g->pIntervals[g->Count++] = gi;
    }
    return g;
}

static AcquireObject *hole_data(Handle *h, int index)
{
    Arena a = { 0 };
    Collars c;
    if (index < 0 || index >= h->nholes || !collars(h, &a, &c)) {
        afree(&a);
        fail(h, "There is no selected hole at this index.%s", NULL);
        return NULL;
    }
    int crow = h->holes[index], n, nitems;
    char key[128];
    AcquireObject *o = aalloc(&a, sizeof *o);
    AcqCollarData *cd = &o->CollarData;
    const char *hole = cell(c.t, crow, c.hole), *project = cell(c.t, crow, c.project);
    char **f = list(h, &a, "func.collar", &n), **items = list(h, &a, "collar.fields", &nitems);
    o->UpdateTime = (int)number(cell(c.t, crow, column(c.t, "UPDATED")));
    if (o->UpdateTime < 0) o->UpdateTime = 0;
    cd->HoleID = astr(&a, hole);
    cd->Project = astr(&a, project);
    cd->Location.X = number(cell(c.t, crow, c.east));
    cd->Location.Y = number(cell(c.t, crow, c.north));
    cd->Location.Z = number(cell(c.t, crow, c.rl));
    cd->Depth = number(cell(c.t, crow, c.depth));
    details(&a, &cd->Details, c.t, crow, items, nitems);
    details(&a, &cd->Keys, c.t, crow, f, 2);

    /* Surveys: each runs from its depth to the next survey's, the last to the hole's depth. */
    Table *s = table(h, setting(h, "survey.form"));
    f = list(h, &a, "func.survey", &n);
    items = list(h, &a, "survey.items", &nitems);
    o->pSurveys = aalloc(&a, ((s ? s->nrows : 0) + 1) * sizeof(void *));
    for (int r = 0; s && n >= 6 && r < s->nrows; r++) {
        if (!same_hole(s, r, f, hole, project)) continue;
        AcqSurveyData *sd = aalloc(&a, sizeof *sd);
        sd->Depth = number(cell(s, r, column(s, f[2])));
        sd->Azimuth = number(cell(s, r, column(s, f[3])));
        sd->Dip = number(cell(s, r, column(s, f[4])));
        sd->SurveyType = astr(&a, cell(s, r, column(s, f[5])));
        if (o->NumSurveys) o->pSurveys[o->NumSurveys - 1]->Interval.To = sd->Depth;
        interval(h, &a, &c, crow, &sd->Interval, sd->Depth, cd->Depth, s, r, items, nitems, f);
        o->pSurveys[o->NumSurveys++] = sd;
    }
    for (unsigned i = 0; i < o->NumSurveys; i++)
        position(h, &a, &c, crow, o->pSurveys[i]->Interval.To, &o->pSurveys[i]->Interval.ToCoordinate);

    /* One sample stream per assay page. */
    f = list(h, &a, "func.assay", &n);
    o->NumAssayStreams = (unsigned)isetting(h, "assay");
    o->pAssayStreams = aalloc(&a, (o->NumAssayStreams + 1) * sizeof(void *));
    for (unsigned p = 0; p < o->NumAssayStreams; p++) {
        AcqAssays *stream = o->pAssayStreams[p] = aalloc(&a, sizeof *stream);
        Table *t = table(h, ssetf(h, "assay.%d.form", (int)p, 0));
        snprintf(key, sizeof key, "assay.%u.items", p);
        items = list(h, &a, key, &nitems);
        AcqSampleData **samples = stream->pInfo = aalloc(&a, ((t ? t->nrows : 0) + 1) * sizeof(void *));
        for (int r = 0; t && n >= 5 && r < t->nrows; r++) {
            if (!same_hole(t, r, f, hole, project)) continue;
            AcqSampleData *sample = samples[stream->Count++] = aalloc(&a, sizeof *sample);
            sample->SampleID = astr(&a, cell(t, r, column(t, f[2])));
            interval(h, &a, &c, crow, &sample->Interval, number(cell(t, r, column(t, f[3]))),
                     number(cell(t, r, column(t, f[4]))), t, r, items, nitems, f);
        }
    }

    o->NumGeologyStreams = (unsigned)isetting(h, "geology");
    o->pGeologyStreams = aalloc(&a, (o->NumGeologyStreams + 1) * sizeof(void *));
    for (unsigned p = 0; p < o->NumGeologyStreams; p++)
        o->pGeologyStreams[p] = intervals(h, &a, &c, crow, "geology", (int)p, 0);

    o->NumGeophysicStreams = h->geophysics ? isetting(h, "geophysics") : 0;
    o->pGeophysStreams = aalloc(&a, ((size_t)o->NumGeophysicStreams + 1) * sizeof(void *));
    for (int st = 0; st < o->NumGeophysicStreams; st++) {
        AcqGeoStream *gs = o->pGeophysStreams[st] = aalloc(&a, sizeof *gs);
        snprintf(key, sizeof key, "geophysics.%d.pages", st);
        gs->NumPages = (unsigned)isetting(h, key);
        gs->pPages = aalloc(&a, (gs->NumPages + 1) * sizeof(void *));
        snprintf(key, sizeof key, "geophysics.%d.pages", st);
        for (unsigned p = 0; p < gs->NumPages; p++)
            gs->pPages[p] = intervals(h, &a, &c, crow, key, (int)p, 1);
    }
    return give(&a, o);
}

/* Type, length and precision of a column, read from its values. */
static void column_type(const Table *t, int col, int *type, int *length, int *precision)
{
    int numeric = 0, text = 0, len = 0, decimals = 0;
    for (int r = 0; t && col >= 0 && r < t->nrows; r++) {
        const char *v = cell(t, r, col);
        if (!v || !*v) continue;
        if (number(v) == MISSING) text = 1;
        else numeric = 1;
        if ((int)strlen(v) > len) len = (int)strlen(v);
        const char *dot = strchr(v, '.');
        if (dot && (int)strlen(dot + 1) > decimals) decimals = (int)strlen(dot + 1);
    }
    *type = col < 0 ? 0 : numeric && !text ? ACQ_C_DBL : ACQ_C_STRING;
    *length = col < 0 ? -1 : *type == ACQ_C_DBL ? 8 : len;
    *precision = *type == ACQ_C_DBL ? decimals : -1;
}

static void give_strings(AcqHStringArray *out, char **names, int n)
{
    Arena a = { 0 };
    out->Count = n;
    out->Str = aalloc(&a, ((size_t)n + 1) * sizeof(char *));
    for (int i = 0; i < n; i++) out->Str[i] = astr(&a, names[i]);
    give(&a, out->Str);
}

static void give_words(AcqHWordArray *out, const int *values, int n)
{
    Arena a = { 0 };
    out->Count = n;
    out->Val = aalloc(&a, ((size_t)n + 1) * sizeof(short));
    for (int i = 0; i < n; i++) out->Val[i] = (short)values[i];
    give(&a, out->Val);
}

static void field_definitions(Handle *h, const char *form, AcqHStringArray *fields, AcqHWordArray *lengths,
                              AcqHWordArray *precisions, AcqHWordArray *types, AcqHStringArray *units)
{
    Table *t = source_table(h, form);
    int n = fields->Count;
    int *l = calloc((size_t)n + 1, sizeof(int)), *p = calloc((size_t)n + 1, sizeof(int)), *ty = calloc((size_t)n + 1, sizeof(int));
    char **u = calloc((size_t)n + 1, sizeof(char *));
    for (int i = 0; i < n; i++) {
        int col = column(t, fields->Str[i]);
        column_type(t, col, &ty[i], &l[i], &p[i]);
        u[i] = col < 0 ? "" : t->units[col];
    }
    give_words(lengths, l, n);
    give_words(precisions, p, n);
    give_words(types, ty, n);
    if (units) give_strings(units, u, n);
    free(l);
    free(p);
    free(ty);
    free(u);
}

static void function_fields(Handle *h, const char *key, AcqHStringArray *out)
{
    Arena a = { 0 };
    int n;
    char **f = list(h, &a, key, &n);
    give_strings(out, f, n);
    afree(&a);
}

/* ---- Exported functions ---- */

void AcqHSetDllsFolder(const char *path) { }

void *AcqHCreate(void)
{
    Handle *h = calloc(1, sizeof *h);
    dparse(&h->set, DEFAULTS, strlen(DEFAULTS));
    return h;
}

void AcqHDestroy(Handle *h)
{
    dclear(&h->set);
    free(h->set.kv);
    afree(&h->data);
    free(h->tables);
    free(h->holes);
    free(h->source);
    free(h->errorFile);
    free(h);
}

void AcqHSetOperationMode(Handle *h, int mode)
{
    char v[16];
    h->mode = mode;
    snprintf(v, sizeof v, "%d", mode);
    dset(&h->set, "mode", v);
}

int AcqHGetOperationMode(Handle *h) { return h->mode; }
void AcqHSetOperationModeFromSelection(Handle *h) { h->mode = isetting(h, "mode"); }
void AcqHHideConnectionPage(Handle *h, int hide) { }
void AcqHForceShowConnectionPage(Handle *h, int force) { }
void AcqHEnableGeophysics(Handle *h, int enable) { h->geophysics = enable; }
void AcqHEnableMultiAssay(Handle *h, int enable) { }
void AcqHSetConnectionTrusted(Handle *h, int trusted) { dset(&h->set, "trusted", trusted ? "1" : "0"); }
int AcqHIsTrustedConnection(Handle *h) { return isetting(h, "trusted"); }

void AcqHSetConnectionString(Handle *h, const char *cs)
{
    char v[256];
    dset(&h->set, "odbc", cs);
    dset(&h->set, "user", connection_value(cs, "UID", v, sizeof v));
    dset(&h->set, "password", connection_value(cs, "PWD", v, sizeof v));
    connection_value(cs, "TRUSTED_CONNECTION", v, sizeof v);
    dset(&h->set, "trusted", strcasecmp(v, "yes") == 0 || strcasecmp(v, "true") == 0 ? "1" : "0");
}

void AcqHSetConnection(Handle *h, const char *odbc, const char *user, const char *password)
{
    dset(&h->set, "odbc", odbc);
    dset(&h->set, "user", user);
    dset(&h->set, "password", password);
}

int AcqHConnect(Handle *h) { return load(h) ? 0 : -1; }

AcqDirectParam *AcqHGetCurrentParams(Handle *h)
{
    Arena a = { 0 };
    size_t len;
    char *text = dtext(&h->set, &len);
    AcqDirectParam *p = aalloc(&a, sizeof *p);
    p->Size = (unsigned)len;
    p->Params = memcpy(aalloc(&a, len), text, len);
    free(text);
    return give(&a, p);
}

void AcqHSetParams(Handle *h, AcqDirectParam *p)
{
    Dict d = { 0 };
    if (!dparse(&d, p->Params, p->Size)) {
        fail(h, "The parameters are not in the engine's format.%s", NULL);
        return;
    }
    dclear(&h->set);
    free(h->set.kv);
    h->set = d;
    h->defaults = 1;
    add_pages(h);
}

void AcqHDeleteParams(Handle *h, void *p) { take(p); }

AcqDirectParam *AcqHLoadParams(Handle *h, const char *file)
{
    Arena a = { 0 };
    Dict d = { 0 };
    FILE *f = fopen(file, "rb");
    if (!f) {
        fail(h, "Cannot open the parameter file %s.", file);
        return NULL;
    }
    fseek(f, 0, SEEK_END);
    long len = ftell(f);
    fseek(f, 0, SEEK_SET);
    AcqDirectParam *p = aalloc(&a, sizeof *p);
    p->Params = aalloc(&a, (size_t)len + 1);
    p->Size = (unsigned)fread(p->Params, 1, (size_t)len, f);
    fclose(f);
    int ok = dparse(&d, p->Params, p->Size);
    dclear(&d);
    free(d.kv);
    if (!ok) {
        afree(&a);
        fail(h, "The file %s is not a parameter file.", file);
        return NULL;
    }
    return give(&a, p);
}

int AcqHSaveParams(Handle *h, const char *file, AcqDirectParam *p)
{
    FILE *f = fopen(file, "wb");
    if (!f) {
        fail(h, "Cannot write the parameter file %s.", file);
        return 0;
    }
    size_t written = fwrite(p->Params, 1, p->Size, f);
    fclose(f);
    return written == p->Size;
}

AcqParamStruct4 *AcqHGetCurrentSettings4(Handle *h)
{
    Arena a = { 0 };
    source_table(h, "");
    AcqParamStruct4 *s4 = aalloc(&a, sizeof *s4);
    s4->Params = aalloc(&a, sizeof(AcqParamStruct3));
    get(&h->set, &a, "", &PARAMS3, s4->Params);
    get(&h->set, &a, "", &PARAMS4, s4);
    return give(&a, s4);
}

void AcqHDeleteSettingStruct4(void *p) { take(p); }

void AcqHUpdateSettings4(Handle *h, AcqParamStruct4 *s4)
{
    put(&h->set, "", &PARAMS3, s4->Params);
    put(&h->set, "", &PARAMS4, s4);
}

void AcqHResetSelection(Handle *h)
{
    Dict keep = { 0 };
    const char *kept[] = { "odbc", "user", "password", "trusted", "mode" };
    for (int i = 0; i < 5; i++) dset(&keep, kept[i], setting(h, kept[i]));
    dclear(&h->set);
    dparse(&h->set, DEFAULTS, strlen(DEFAULTS));
    for (int i = 0; i < keep.n; i++) dset(&h->set, keep.kv[i].k, keep.kv[i].v);
    dclear(&keep);
    free(keep.kv);
    h->defaults = 1;
    add_pages(h);
}

AcqSpatialSettings *AcqHGetSpatialOptions(Handle *h)
{
    Arena a = { 0 };
    AcqSpatialSettings *s = aalloc(&a, sizeof *s);
    get(&h->set, &a, "spatial.", &SPATIAL, s);
    return give(&a, s);
}

void AcqHSetSpatialOptions(Handle *h, AcqSpatialSettings *s) { put(&h->set, "spatial.", &SPATIAL, s); }
void AcqHDeleteSpatialOptions(Handle *h, void *p) { take(p); }

void AcqHSetLimitPolygon(Handle *h, int count, AcqXCoordType **points) { }

AcqGeophysParam *AcqHGetGeophysicsOptions(Handle *h)
{
    Arena a = { 0 };
    AcqGeophysParam *g = aalloc(&a, sizeof *g);
    get(&h->set, &a, "", &GEOPHYS, g);
    return give(&a, g);
}

void AcqHSetGeophysicsOptions(Handle *h, AcqGeophysParam *g) { put(&h->set, "", &GEOPHYS, g); }
void AcqHDeleteGeophysicsOptions(Handle *h, void *p) { take(p); }
void AcqHSetUseCachedData(Handle *h, int use) { dset(&h->set, "usecache", use ? "1" : "0"); }
int AcqHGetUseCachedData(Handle *h) { return isetting(h, "usecache"); }

/* The collar's function fields name the columns the engine reads IDs, location and depth from. */
void AcqHSetCollarFields(Handle *h, AcqHStringArray *fields)
{
    if (fields->Count < 6) return;
    char *v = join(fields->Str, fields->Count);
    dset(&h->set, "func.collar", v);
    free(v);
}

void AcqHSetLoadingAssayFieldsWithData(Handle *h, int page, int all, int selected)
{
    isetf(h, "assay.%d.loadall", page, all ? "1" : "0");
    isetf(h, "assay.%d.loadselected", page, selected ? "1" : "0");
}

int AcqHIsLoadingAllAssayFieldsWithData(Handle *h, int page) { return atoi(ssetf(h, "assay.%d.loadall", page, 0)); }
int AcqHIsLoadingSelectedAssayFieldsWithData(Handle *h, int page) { return atoi(ssetf(h, "assay.%d.loadselected", page, 0)); }

void AcqHGetCollarFunctionFields(Handle *h, AcqHStringArray *out) { function_fields(h, "func.collar", out); }
void AcqHGetSurveyFunctionFields(Handle *h, AcqHStringArray *out) { function_fields(h, "func.survey", out); }
void AcqHGetPageAssayFunctionFields(Handle *h, int page, AcqHStringArray *out) { (void)page; function_fields(h, "func.assay", out); }
void AcqHGetGeologyFunctionFields(Handle *h, int page, AcqHStringArray *out) { (void)page; function_fields(h, "func.geology", out); }

void AcqHGetGeophysicsFunctionFields(Handle *h, int stream, int page, AcqHStringArray *geology, AcqHStringArray *equipment)
{
    (void)stream;
    (void)page;
    function_fields(h, "func.geophysics", geology);
    function_fields(h, "func.equipment", equipment);
}

/* The page's items (or, loading all used items, every column) that hold a value in some row. */
void AcqHGetSelectedAssayItems(Handle *h, int page, AcqHStringArray *out)
{
    Arena a = { 0 };
    char key[64];
    int n, used = 0;
    Table *t = source_table(h, ssetf(h, "assay.%d.form", page, 0));
    snprintf(key, sizeof key, "assay.%d.items", page);
    char **items = atoi(ssetf(h, "assay.%d.loadall", page, 0)) ? split(&a, all_columns(h, t), '|', &n) : list(h, &a, key, &n);
    for (int i = 0; i < n; i++) {
        int col = column(t, items[i]), has = 0;
        for (int r = 0; col >= 0 && r < t->nrows && !has; r++) has = *cell(t, r, col) != 0;
        if (has) items[used++] = items[i];
    }
    give_strings(out, items, used);
    afree(&a);
}

void AcqHGetCollarFieldDefinitions(Handle *h, AcqHStringArray *f, AcqHWordArray *l, AcqHWordArray *p, AcqHWordArray *t)
{
    field_definitions(h, setting(h, "collar.form"), f, l, p, t, NULL);
}

void AcqHGetSurveyFieldDefinitions(Handle *h, AcqHStringArray *f, AcqHWordArray *l, AcqHWordArray *p, AcqHWordArray *t)
{
    field_definitions(h, setting(h, "survey.form"), f, l, p, t, NULL);
}

void AcqHGetPageGeologyFieldDefinitions(Handle *h, int page, AcqHStringArray *f, AcqHWordArray *l, AcqHWordArray *p, AcqHWordArray *t)
{
    field_definitions(h, ssetf(h, "geology.%d.form", page, 0), f, l, p, t, NULL);
}

void AcqHGetGeophysicsFieldDefinitions(Handle *h, int stream, int page, AcqHStringArray *f, AcqHWordArray *l,
                                       AcqHWordArray *p, AcqHWordArray *t, AcqHStringArray *u)
{
    field_definitions(h, ssetf(h, "geophysics.%d.pages.%d.form", stream, page), f, l, p, t, u);
}

void AcqHGetPageAssayFieldDefinitions(Handle *h, int page, AcqHStringArray *fields, AcqAssays *out)
{
    Arena a = { 0 };
    Table *t = source_table(h, ssetf(h, "assay.%d.form", page, 0));
    AcqAssayCode *codes = aalloc(&a, ((size_t)fields->Count + 1) * sizeof(AcqAssayCode));
    for (int i = 0; i < fields->Count; i++) {
        AcqAssayCode *code = &codes[i];
        int col = column(t, fields->Str[i]);
        column_type(t, col, &code->DataType, &code->Length, &code->UserPrecision);
        code->Assay = astr(&a, fields->Str[i]);
        code->IsCode = code->DataType == ACQ_C_STRING;
        code->Units = astr(&a, col < 0 ? "" : t->units[col]);
        code->Description = code->Comments = code->AnalysisMethod = code->DigestType = code->DigestDegree = astr(&a, "");
        code->Element = astr(&a, code->IsCode ? "" : fields->Str[i]);
        code->AnalyticalWeight = code->Rank = code->Detection.Minimum = code->Detection.Maximum = MISSING;
        code->Detection.Precision = code->UserPrecision;
    }
    out->Count = (unsigned)fields->Count;
    out->pInfo = give(&a, codes);
}

void AcqHDestroyHWordArray(AcqHWordArray *p) { take(p->Val); p->Val = NULL; p->Count = 0; }
void AcqHDestroyHStrArray(AcqHStringArray *p) { take(p->Str); p->Str = NULL; p->Count = 0; }
void AcqHDestroyAcqAssays(AcqAssays *p) { take(p->pInfo); p->pInfo = NULL; p->Count = 0; }

/* The destination grid is named after its datum and projection. */
static void apply_grid(Handle *h, const char *pre, const char *type, const char *datum, const char *transform, const char *projection)
{
    char key[64], name[256];
    snprintf(name, sizeof name, "%s%s%s", datum ? datum : "", projection && *projection ? " / " : "", projection ? projection : "");
    const char *values[] = { name, type, datum, projection, transform };
    const char *keys[] = { "name", "type", "datum", "projection", "transform" };
    for (int i = 0; i < 5; i++) {
        snprintf(key, sizeof key, "%s.%s", pre, keys[i]);
        dset(&h->set, key, values[i]);
    }
}

void AcqHApplyDestinationCoordinateSystem(Handle *h, const char *type, const char *datum, const char *transform, const char *projection)
{
    dset(&h->set, "spatial.grid", "1");
    apply_grid(h, "spatial.grid", type, datum, transform, projection);
}

void AcqHApplyLimitGeometryCoordinateSystem(Handle *h, const char *type, const char *datum, const char *transform, const char *projection)
{
    apply_grid(h, "geometrygrid", type, datum, transform, projection);
    dset(&h->set, "spatial.geometrygrid", setting(h, "geometrygrid.name"));
}

/* A local grid is a LOCAL_CS; a grid with a datum a PROJCS over that datum. */
char *AcqHGetGridEsriString(Handle *h, const char *grid)
{
    const char *pre = strcmp(setting(h, "geometrygrid.name"), grid ? grid : "") == 0 ? "geometrygrid" : "spatial.grid";
    char key[64];
    snprintf(key, sizeof key, "%s.datum", pre);
    const char *datum = setting(h, key);
    snprintf(key, sizeof key, "%s.projection", pre);
    if (!grid || !*grid) h->gridText[0] = 0;
    else if (!*datum) snprintf(h->gridText, sizeof h->gridText, "LOCAL_CS[\"%s\"]", grid);
    else snprintf(h->gridText, sizeof h->gridText, "PROJCS[\"%s\",GEOGCS[\"%s\",DATUM[\"%s\"]],PROJECTION[\"%s\"]]",
                  grid, datum, datum, setting(h, key));
    return h->gridText;
}

int AcqHGetGridEPSGCode(Handle *h, const char *grid)
{
    (void)h;
    const char *p = grid ? strstr(grid, "EPSG:") : NULL;
    return p ? atoi(p + 5) : 0;
}

void AcqHForceDestinationGridSelection(Handle *h, int force) { }
void AcqHForceEsriDestinationGridSelection(Handle *h, int force) { }
void AcqHCacheData(Handle *h, int cache) { h->cache = cache; }

/* There is no wizard: an interactive selection accepts the current settings once the data
   source opens; a silent engine has no dialog to show. */
int AcqHStartSelection(Handle *h)
{
    if (h->mode % 2 == 1) {
        fail(h, "The selection dialog is not available in a silent mode.%s", NULL);
        return 0;
    }
    return load(h) ? 1 : 0;
}

int AcqHGetDataFromAcquire(Handle *h) { return query(h, -1); }

int AcqHGetModifiedDataFromAcquire(Handle *h, int since)
{
    h->modifiedSince = since;
    return query(h, since);
}

int AcqHGetServerTime(Handle *h)
{
    (void)h;
    return (int)time(NULL);
}

unsigned AcqHGetNumberOfHoles(Handle *h) { return (unsigned)h->nholes; }
AcquireObject *AcqHGetAcquireData(Handle *h, int index) { return hole_data(h, index); }
void AcqHDeleteData(Handle *h, void *p) { take(p); }

/* Holes deleted after the time of the last GetModifiedDataFromAcquire, with their projects. */
void AcqHGetDeletedHoles(Handle *h, AcqHStringArray *holes, AcqHStringArray *projects, int points, int maxCount)
{
    Arena a = { 0 };
    int n = 0, nf;
    char **f = list(h, &a, "func.collar", &nf);
    Table *t = source_table(h, "DELETED");
    char **hl = aalloc(&a, ((t ? t->nrows : 0) + 1) * sizeof(char *)), **pl = aalloc(&a, ((t ? t->nrows : 0) + 1) * sizeof(char *));
    for (int r = 0; t && !points && nf >= 2 && r < t->nrows && (maxCount < 0 || n < maxCount); r++) {
        if (number(cell(t, r, column(t, "DELETED"))) <= h->modifiedSince) continue;
        hl[n] = (char *)cell(t, r, column(t, f[0]));
        pl[n++] = (char *)cell(t, r, column(t, f[1]));
    }
    give_strings(holes, hl, n);
    give_strings(projects, pl, n);
    afree(&a);
}

static void aggregate_fields(Arena *a, AcqAggregateFields *out, int n, const char **names, const int *types, const char **aliases)
{
    out->Count = n;
    out->Names = aalloc(a, (size_t)n * sizeof(char *));
    out->Aliases = aalloc(a, (size_t)n * sizeof(char *));
    out->Types = aalloc(a, (size_t)n * sizeof(int));
    out->Lengths = aalloc(a, (size_t)n * sizeof(int));
    out->Precisions = aalloc(a, (size_t)n * sizeof(int));
    for (int i = 0; i < n; i++) {
        out->Names[i] = astr(a, names[i]);
        out->Aliases[i] = astr(a, aliases[i]);
        out->Types[i] = types[i];
        out->Lengths[i] = types[i] == ACQ_C_STRING ? 255 : 8;
        out->Precisions[i] = types[i] == ACQ_C_DBL ? 2 : -1;
    }
}

/* Groups the selected holes by project: the deepest hole, the total depth, the hole names and
   the last update, with the extent of the collars as the group's box and polygon. */
static AcqAggregateCatalog *aggregates(Handle *h)
{
    if (h->mode < 4) {
        fail(h, "Aggregates are only available in an aggregate mode.%s", NULL);
        return NULL;
    }
    if (!h->nholes && !query(h, -1)) return NULL;
    Arena a = { 0 };
    Collars c;
    if (!collars(h, &a, &c) || c.hole < 0 || c.project < 0 || c.depth < 0) {
        afree(&a);
        fail(h, "The collar section has no hole, project or depth column.%s", NULL);
        return NULL;
    }
    int updated = column(c.t, "UPDATED"), g;
    const char *groupName[] = { c.t->cols[c.project] }, *groupAlias[] = { "PROJECT" };
    const int groupType[] = { ACQ_C_STRING }, types[] = { ACQ_C_DBL, ACQ_C_DBL, ACQ_C_STRING, ACQ_C_DATE };
    const char *names[] = { c.t->cols[c.depth], c.t->cols[c.depth], c.t->cols[c.hole], "UPDATED" };
    const char *aliases[] = { "MAX_DEPTH", "TOTAL_DEPTH", "HOLES", "LAST_UPDATED" };
    const char *functions[] = { "MAX", "SUM", "LIST", "MAX" };
    AcqAggregateCatalog *cat = aalloc(&a, sizeof *cat);
    cat->GridName = astr(&a, setting(h, "spatial.grid.name"));
    aggregate_fields(&a, &cat->GroupFields, 1, groupName, groupType, groupAlias);
    aggregate_fields(&a, &cat->Fields, 4, names, types, aliases);
    cat->FunctionNames = aalloc(&a, 4 * sizeof(char *));
    for (int i = 0; i < 4; i++) cat->FunctionNames[i] = astr(&a, functions[i]);
    cat->Groups = aalloc(&a, ((size_t)h->nholes + 1) * sizeof(void *));
    for (int i = 0; i < h->nholes; i++) {
        int r = h->holes[i];
        const char *project = cell(c.t, r, c.project);
        double p[3] = { number(cell(c.t, r, c.east)), number(cell(c.t, r, c.north)), number(cell(c.t, r, c.rl)) };
        double depth = number(cell(c.t, r, c.depth));
        for (g = 0; g < (int)cat->NumGroups && strcmp(cat->Groups[g]->Key, project) != 0; g++);
        if (g == (int)cat->NumGroups) {
            AcqAggregateGroup *ng = cat->Groups[cat->NumGroups++] = aalloc(&a, sizeof *ng);
            ng->Key = astr(&a, project);
            ng->Minimum = (AcqXCoordType){ p[0], p[1], p[2] };
            ng->Maximum = ng->Minimum;
            ng->Values = aalloc(&a, 4 * sizeof(AcqAggregate));
            ng->Values[0].Number = ng->Values[1].Number = MISSING;
            ng->Values[2].Strings = aalloc(&a, ((size_t)h->nholes + 1) * sizeof(char *));
        }
        AcqAggregateGroup *gr = cat->Groups[g];
        double *lo = &gr->Minimum.X, *hi = &gr->Maximum.X;
        for (int k = 0; k < 3; k++) {
            if (p[k] < lo[k]) lo[k] = p[k];
            if (p[k] > hi[k]) hi[k] = p[k];
        }
        if (depth != MISSING) {
            if (gr->Values[0].Number == MISSING || depth > gr->Values[0].Number) gr->Values[0].Number = depth;
            gr->Values[1].Number = (gr->Values[1].Number == MISSING ? 0 : gr->Values[1].Number) + depth;
        }
        gr->Values[2].Strings[gr->Values[2].NumStrings++] = astr(&a, cell(c.t, r, c.hole));
        int t = (int)number(cell(c.t, r, updated));
        if (t > gr->Values[3].Time) gr->Values[3].Time = t;
    }
    for (unsigned i = 0; i < cat->NumGroups; i++) {
        AcqAggregateGroup *gr = cat->Groups[i];
        AcqAggregatePolygon *poly = aalloc(&a, sizeof *poly);
        poly->NumPoints = 4;
        poly->Points = aalloc(&a, 4 * sizeof(void *));
        for (int k = 0; k < 4; k++) {
            poly->Points[k] = aalloc(&a, sizeof(AcqXCoordType));
            *poly->Points[k] = (AcqXCoordType){ k == 1 || k == 2 ? gr->Maximum.X : gr->Minimum.X,
                                                k >= 2 ? gr->Maximum.Y : gr->Minimum.Y, gr->Minimum.Z };
        }
        gr->NumPolygons = 1;
        gr->Polygons = aalloc(&a, sizeof(void *));
        gr->Polygons[0] = poly;
    }
    return give(&a, cat);
}

AcqAggregateCatalog *AcqHGetCollarAggregateData(Handle *h) { return aggregates(h); }
AcqAggregateCatalog *AcqHGetPointAggregateData(Handle *h) { return aggregates(h); }
void AcqHDeleteAggregateData(Handle *h, void *p) { take(p); }

/* Runs a saved parameter file's selection with caching on, keeping the session's settings. */
int AcqHCacheProfile(Handle *h, const char *profile)
{
    AcqDirectParam *p = AcqHLoadParams(h, profile);
    if (!p) return 0;
    Dict session = h->set;
    memset(&h->set, 0, sizeof h->set);
    dparse(&h->set, p->Params, p->Size);
    take(p);
    int cache = h->cache;
    h->cache = 1;
    int found = query(h, -1);
    h->cache = cache;
    dclear(&h->set);
    free(h->set.kv);
    h->set = session;
    return found;
}

void AcqHDeleteCacheTables(Handle *h) { h->cached = 0; }

/* One cache table per page of the current selection, named after the page's form. */
AcqCacheTables *AcqHGetCacheTablesNames(Handle *h)
{
    if (!h->cached) return NULL;
    Arena a = { 0 };
    char name[256];
    AcqCacheTables *t = aalloc(&a, sizeof *t);
    snprintf(name, sizeof name, "CACHE_%s", setting(h, "collar.form"));
    t->Collar = astr(&a, name);
    snprintf(name, sizeof name, "CACHE_%s", setting(h, "survey.form"));
    t->Survey = astr(&a, name);
    t->NumAssay = (unsigned)isetting(h, "assay");
    t->NumGeology = (unsigned)isetting(h, "geology");
    t->NumGeophysics = (unsigned)isetting(h, "geophysics");
    t->Assay = aalloc(&a, (t->NumAssay + 1) * sizeof(char *));
    t->Geology = aalloc(&a, (t->NumGeology + 1) * sizeof(char *));
    t->Geophysics = aalloc(&a, (t->NumGeophysics + 1) * sizeof(void *));
    for (unsigned i = 0; i < t->NumAssay; i++) {
        snprintf(name, sizeof name, "CACHE_%s", ssetf(h, "assay.%d.form", (int)i, 0));
        t->Assay[i] = astr(&a, name);
    }
    for (unsigned i = 0; i < t->NumGeology; i++) {
        snprintf(name, sizeof name, "CACHE_%s", ssetf(h, "geology.%d.form", (int)i, 0));
        t->Geology[i] = astr(&a, name);
    }
    for (unsigned i = 0; i < t->NumGeophysics; i++) {
        AcqHStringArray *s = t->Geophysics[i] = aalloc(&a, sizeof *s);
        s->Count = atoi(ssetf(h, "geophysics.%d.pages", (int)i, 0));
        s->Str = aalloc(&a, ((size_t)s->Count + 1) * sizeof(char *));
        for (int p = 0; p < s->Count; p++) {
            snprintf(name, sizeof name, "CACHE_%s", ssetf(h, "geophysics.%d.pages.%d.form", (int)i, p));
            s->Str[p] = astr(&a, name);
        }
    }
    return give(&a, t);
}

void AcqHDeleteCacheTablesNames(Handle *h, void *p) { take(p); }

void AcqHGetLastError(Handle *h, char *buffer, int length)
{
    if (length > 0) snprintf(buffer, (size_t)length, "%s", h->error);
}

void AcqHSetErrorFileName(Handle *h, const char *file)
{
    free(h->errorFile);
    h->errorFile = file && *file ? strdup(file) : NULL;
}

void AcqHSetOutputPath(Handle *h, const char *path) { }
