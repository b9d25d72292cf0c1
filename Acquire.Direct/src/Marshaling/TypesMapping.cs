/*
 * Converts values in both directions between their native interop form and their managed form:
 * epoch-second integers and DateTime, native enum codes and managed enums, geometry type strings,
 * and a sentinel double and nullable double. Each method is a stateless lookup or arithmetic step
 * with no shared fields, so calls can come in any order and from any thread. The settings classes
 * use these helpers in their SetData and GetData methods, reading with one direction and writing
 * with the other. Most pairs round-trip their named values, but every switch has a default that
 * folds unknown input into a fixed fallback.
 */
using System;
using Acquire.Direct.AcqDirectDefinitions;
using Acquire.Direct.Definitions;
using Acquire.Direct.Settings;

namespace Acquire.Direct.Marshaling
{
    /// <summary>
    /// Conversions between native interop values and the managed enums, times and missing values.
    /// </summary>
    internal static class TypesMapping
    {
        /// <summary>
        /// Native time is a count of whole seconds since 1970-01-01 (a 10,000,000-tick multiplier,
        /// where one tick is 100 ns). For example, 86400 gives 1970-01-02. The result has
        /// DateTimeKind.Unspecified.
        /// </summary>
        internal static DateTime GetTimeFromAcqDirectTime(int acqTime)
        {
            // Negative input gives dates before 1970. For example, -86400 gives 1969-12-31
            // 00:00:00.
            DateTime initialTime = new DateTime(1970, 1, 1, 0, 0, 0);
            // TicksPerSecond is a long, so the multiply is done in long and large second counts do
            // not overflow int arithmetic.
            return initialTime.AddTicks(acqTime * TimeSpan.TicksPerSecond);
        }

        /// <summary>
        /// Truncates to whole seconds, so 1.9 s past a second boundary gives that boundary. Dates
        /// before 1970 give negative values, and dates after 2038-01-19 overflow int. The DateTime
        /// Kind is ignored.
        /// </summary>
        internal static int GetAcqDirectTime(DateTime dateTime)
        {
            // The epoch is built with DateTimeKind.Unspecified, but only its Ticks are used below,
            // so its Kind has no effect on the result.
            DateTime initialTime = new DateTime(1970, 1, 1, 0, 0, 0);
            // Integer division truncates toward zero, not downward. For example, 1970-01-01
            // 00:01:30.9 is 909,000,000 ticks, which divided by 10,000,000 gives 90. For 0.5 s
            // before the epoch, -5,000,000 / 10,000,000 gives 0 rather than -1.
            return (int)((dateTime.Ticks - initialTime.Ticks) /  TimeSpan.TicksPerSecond);
        }

        /// <summary>
        /// This is an extension on the native enum, and the overload at the next method reverses
        /// it. Each of the six named native values maps to a distinct managed value and back to
        /// itself, so named values survive a native-to-managed-to-native trip.
        /// </summary>
        internal static DesurveyMethod GetDesurveyMethod(this AcqDesurveyMethod acqMethod)
        {
            switch (acqMethod)
            {
                case AcqDesurveyMethod.DESURVBACKCALC:
                    return DesurveyMethod.BackCalculation;
                case AcqDesurveyMethod.DESURVFITSPLINE:
                    return DesurveyMethod.FitSpline;
                case AcqDesurveyMethod.DESURVMINCURV:
                    return DesurveyMethod.MinimumCurvature;
                case AcqDesurveyMethod.DESURVSEMITANGENT:
                    return DesurveyMethod.SemiTangent;
                case AcqDesurveyMethod.DESURVSPLITSEG:
                    return DesurveyMethod.SplitSegments;
                case AcqDesurveyMethod.NODESURVEYING:
                    return DesurveyMethod.None;
                // Unrecognised native methods fall back to SemiTangent rather than None.
                default:
                    return DesurveyMethod.SemiTangent;
            }
        }

        /// <summary>
        /// This overload is chosen by the receiver type, so a DesurveyMethod gives
        /// AcqDesurveyMethod. It is the direction used when settings are written back to native
        /// structures.
        /// </summary>
        internal static AcqDesurveyMethod GetDesurveyMethod(this DesurveyMethod method)
        {
            switch (method)
            {
                case DesurveyMethod.None:
                    return AcqDesurveyMethod.NODESURVEYING;
                case DesurveyMethod.BackCalculation:
                    return AcqDesurveyMethod.DESURVBACKCALC;
                case DesurveyMethod.FitSpline:
                    return AcqDesurveyMethod.DESURVFITSPLINE;
                case DesurveyMethod.MinimumCurvature:
                    return AcqDesurveyMethod.DESURVMINCURV;
                case DesurveyMethod.SemiTangent:
                    return AcqDesurveyMethod.DESURVSEMITANGENT;
                case DesurveyMethod.SplitSegments:
                    return AcqDesurveyMethod.DESURVSPLITSEG;
                // The reverse mapping uses the same SemiTangent fallback.
                default:
                    return AcqDesurveyMethod.DESURVSEMITANGENT;
            }
        }

        /// <summary>
        /// Any code outside the listed AcqType values maps to FieldType.NotDefined.
        /// </summary>
        internal static FieldType GetFieldType(int acqType)
        {
            // Casting an int to an enum never throws, even for undefined codes. Any int, including
            // negative values, reaches the switch and is handled there.
            AcqType type = (AcqType)acqType;
            // There are fourteen recognised codes, and each maps to one FieldType.
            // FieldType.NotDefined is only ever produced by the default branch.
            switch(type)
            {
                case AcqType.ACQ_C_BOOL:
                    return FieldType.Bool;
                case AcqType.ACQ_C_BYTE:
                    return FieldType.Byte;
                case AcqType.ACQ_C_BYTEARR:
                    return FieldType.ByteArray;
                case AcqType.ACQ_C_DATE:
                    return FieldType.Date;
                case AcqType.ACQ_C_DBL:
                    return FieldType.Double;
                case AcqType.ACQ_C_DECIMAL:
                    return FieldType.Decimal;
                case AcqType.ACQ_C_FLOAT:
                    return FieldType.Float;
                case AcqType.ACQ_C_INT:
                    return FieldType.Integer;
                case AcqType.ACQ_C_LONG:
                    return FieldType.Long;
                case AcqType.ACQ_C_LONGBIN:
                    return FieldType.LongBinary;
                case AcqType.ACQ_C_STRING:
                    return FieldType.String;
                case AcqType.ACQ_C_TIME:
                    return FieldType.Time;
                case AcqType.ACQ_C_WSTRING:
                    return FieldType.WideString;
                case AcqType.ACQ_C_XML:
                    return FieldType.Xml;
                default:
                    return FieldType.NotDefined;
            }
        }

        /// <summary>
        /// This is a plain static method, not an extension like its neighbours, so it is called as
        /// TypesMapping.GetMode(value). Eight native modes fold into four managed modes.
        /// </summary>
        internal static OperationMode GetMode(AcqOperationMode acqMode)
        {
            switch (acqMode)
            {
                // The silent and non-silent native modes map to the same managed mode. Converting
                // back therefore cannot recover the silent variant.
                case AcqOperationMode.SELECT_DRILLHOLES:
                case AcqOperationMode.SELECT_DRILLHOLES_SILENT:
                    return OperationMode.Drillholes;
                case AcqOperationMode.SELECT_POINTSAMPLES:
                case AcqOperationMode.SELECT_POINTSAMPLES_SILENT:
                    return OperationMode.PointSamples;
                case AcqOperationMode.SELECT_DRILLHOLES_AGGREGATE:
                case AcqOperationMode.SELECT_DRILLHOLES_AGGREGATE_SILENT:
                    return OperationMode.DrillholesAggregate;
                case AcqOperationMode.SELECT_POINTSAMPLES_AGGREGATE:
                case AcqOperationMode.SELECT_POINTSAMPLES_AGGREGATE_SILENT:
                    return OperationMode.PointSamplesAggregate;
                // Unknown native modes are treated as Drillholes.
                default:
                    // The fallback matches the first case group, so an unknown mode cannot be told
                    // apart from SELECT_DRILLHOLES after conversion.
                    return OperationMode.Drillholes;
            }
        }

        /// <summary>
        /// This reads one native double into a nullable. AcqNumericValue is its inverse: null goes
        /// out as the sentinel and comes back as null. A genuine number that happens to equal the
        /// sentinel also comes back as null.
        /// </summary>
        internal static double? NumericValue(this double acqValue)
        {
            // An exact equality comparison with the sentinel. Any other value, including NaN, is
            // returned as a number.
            if (acqValue == AcqInterfaceNativeMethods.AcqDirectMissingValue)
                return null;
            // The value is returned unchanged, so no rounding or range check is applied.
            return acqValue;
        }

        /// <summary>
        /// This is the writing direction, used by GetData methods to fill native doubles from
        /// nullable managed properties.
        /// </summary>
        internal static double AcqNumericValue(this double? value)
        {
            if (value == null)
                return AcqInterfaceNativeMethods.AcqDirectMissingValue;
            // The null case returned above, so this cast always has a value to unwrap and cannot
            // throw.
            return (double)value;
        }

        /// <summary>
        /// The match is case sensitive, so "Polygon" gives Unknown. A null string also gives
        /// Unknown and does not throw.
        /// </summary>
        internal static GeometryType GetGeometryType(this string acqType)
        {
            // A switch on a string compares ordinally, so surrounding spaces also prevent a match.
            // For example, " polygon" gives Unknown.
            switch (acqType)
            {
                case "polygon":
                    return GeometryType.Polygon;
                case "surface":
                    return GeometryType.Surface;
                case "solid":
                    return GeometryType.Solid;
                // This branch catches everything else, including "none", the empty string and
                // null.
                default:
                    return GeometryType.Unknown;

            }
        }

        /// <summary>
        /// This is the reverse of the string overload. Each of the three named types writes its
        /// lowercase name, which the string overload reads back to the same GeometryType.
        /// </summary>
        internal static string GetGeometryType(this GeometryType geomType)
        {
            switch (geomType)
            {
                case GeometryType.Polygon:
                    return "polygon";
                case GeometryType.Solid:
                    return "solid";
                case GeometryType.Surface:
                    return "surface";
                default:
                    // Unknown and any undefined enum value written as an int both become "none".
                    // Reading "none" back through the string overload gives Unknown.
                    return "none";
            }
        }

        /// <summary>
        /// This maps thirteen named native operation types one to one onto managed values with
        /// matching names. The overload below reverses each of them exactly.
        /// </summary>
        internal static GeometryOperationType GetGeometryOperationType(this AcqGeomOperType acqType)
        {
            switch (acqType)
            {
                case AcqGeomOperType.GeomUnknown:
                    return GeometryOperationType.Unknown;
                case AcqGeomOperType.GeomStartInside:
                    return GeometryOperationType.StartInside;
                case AcqGeomOperType.GeomStartOutside:
                    return GeometryOperationType.StartOutside;
                case AcqGeomOperType.GeomEndInside:
                    return GeometryOperationType.EndInside;
                case AcqGeomOperType.GeomEndOutside:
                    return GeometryOperationType.EndOutside;
                case AcqGeomOperType.GeomPercentInside:
                    return GeometryOperationType.PercentInside;
                case AcqGeomOperType.GeomPercentOutside:
                    return GeometryOperationType.PercentOutside;
                case AcqGeomOperType.GeomIntersectEqual:
                    return GeometryOperationType.IntersectEqual;
                case AcqGeomOperType.GeomIntersectLessOrEqual:
                    return GeometryOperationType.IntersectLessOrEqual;
                case AcqGeomOperType.GeomIntersectMoreOrEqual:
                    return GeometryOperationType.IntersectMoreOrEqual;
                case AcqGeomOperType.GeomIntersectNotEqual:
                    return GeometryOperationType.IntersectNotEqual;
                case AcqGeomOperType.GeomAnyInside:
                    return GeometryOperationType.AnyInside;
                case AcqGeomOperType.GeomAnyOutside:
                    return GeometryOperationType.AnyOutside;
                // Unmapped native operation types become Unknown. The reverse mapping below sends
                // Unknown to GeomUnknown, so these values do not round-trip.
                default:
                    return GeometryOperationType.Unknown;
            }
        }

        /// <summary>
        /// Each of the thirteen named managed values returns its native counterpart, so managed
        /// values round-trip through native and back.
        /// </summary>
        internal static AcqGeomOperType GetGeometryOperationType(this GeometryOperationType geomType)
        {
            switch (geomType)
            {
                case GeometryOperationType.Unknown:
                    return AcqGeomOperType.GeomUnknown;
                case GeometryOperationType.StartInside:
                    return AcqGeomOperType.GeomStartInside;
                case GeometryOperationType.StartOutside:
                    return AcqGeomOperType.GeomStartOutside;
                case GeometryOperationType.EndInside:
                    return AcqGeomOperType.GeomEndInside;
                case GeometryOperationType.EndOutside:
                    return AcqGeomOperType.GeomEndOutside;
                case GeometryOperationType.PercentInside:
                    return AcqGeomOperType.GeomPercentInside;
                case GeometryOperationType.PercentOutside:
                    return AcqGeomOperType.GeomPercentOutside;
                case GeometryOperationType.IntersectEqual:
                    return AcqGeomOperType.GeomIntersectEqual;
                case GeometryOperationType.IntersectLessOrEqual:
                    return AcqGeomOperType.GeomIntersectLessOrEqual;
                case GeometryOperationType.IntersectMoreOrEqual:
                    return AcqGeomOperType.GeomIntersectMoreOrEqual;
                case GeometryOperationType.IntersectNotEqual:
                    return AcqGeomOperType.GeomIntersectNotEqual;
                case GeometryOperationType.AnyInside:
                    return AcqGeomOperType.GeomAnyInside;
                case GeometryOperationType.AnyOutside:
                    return AcqGeomOperType.GeomAnyOutside;
                default:
                    // Only an undefined managed value, such as an out-of-range int cast to the
                    // enum, reaches this branch. It is sent as GeomUnknown, the same as Unknown.
                    return AcqGeomOperType.GeomUnknown;
            }
        }
    }
}
