namespace Acquire.Direct.AcqDirectDefinitions
{
    /// <summary>
    /// Selection modes of the native engine; each mode has an interactive and a silent form.
    /// </summary>
    internal enum AcqOperationMode
    {
        SELECT_DRILLHOLES,
        SELECT_DRILLHOLES_SILENT,
        SELECT_POINTSAMPLES,
        SELECT_POINTSAMPLES_SILENT,
        SELECT_DRILLHOLES_AGGREGATE,
        SELECT_DRILLHOLES_AGGREGATE_SILENT,
        SELECT_POINTSAMPLES_AGGREGATE,
        SELECT_POINTSAMPLES_AGGREGATE_SILENT
    }

    /// <summary>
    /// Native desurvey methods, in the order of <see cref="Settings.DesurveyMethod"/>.
    /// </summary>
    internal enum AcqDesurveyMethod
    {
        NODESURVEYING,
        DESURVFITSPLINE,
        DESURVBACKCALC,
        DESURVSEMITANGENT,
        DESURVSPLITSEG,
        DESURVMINCURV
    }

    /// <summary>
    /// Native geometry filter operations, in the order of <see cref="Settings.GeometryOperationType"/>.
    /// </summary>
    internal enum AcqGeomOperType
    {
        GeomUnknown,
        GeomStartInside,
        GeomStartOutside,
        GeomEndInside,
        GeomEndOutside,
        GeomPercentInside,
        GeomPercentOutside,
        GeomIntersectEqual,
        GeomIntersectLessOrEqual,
        GeomIntersectMoreOrEqual,
        GeomIntersectNotEqual,
        GeomAnyInside,
        GeomAnyOutside
    }

    /// <summary>
    /// Native field type codes; 0 is left unused so a zeroed entry reads as not defined.
    /// </summary>
    internal enum AcqType
    {
        ACQ_C_STRING = 1,
        ACQ_C_BYTE,
        ACQ_C_INT,
        ACQ_C_FLOAT,
        ACQ_C_DBL,
        ACQ_C_BOOL,
        ACQ_C_LONG,
        ACQ_C_TIME,
        ACQ_C_BYTEARR,
        ACQ_C_LONGBIN,
        ACQ_C_DATE,
        ACQ_C_DECIMAL,
        ACQ_C_WSTRING,
        ACQ_C_XML
    }
}
