/*
 * Kinds of geometry selection test held by IGeometryOperation.Operation; Unknown has value zero,
 * so an unset operation reads as Unknown.
 */
namespace Acquire.Direct.Settings
{
    public enum GeometryOperationType
    {
        Unknown,
        StartInside,
        StartOutside,
        EndInside,
        EndOutside,
        PercentInside,
        PercentOutside,
        IntersectEqual,
        IntersectLessOrEqual,
        IntersectMoreOrEqual,
        IntersectNotEqual,
        AnyInside,
        AnyOutside
    }
}
