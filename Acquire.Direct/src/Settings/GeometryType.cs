/*
 * Kinds of geometry a file can hold; Surface, not Unknown, is the zero default.
 */
namespace Acquire.Direct.Settings
{
    public enum GeometryType
    {
        Surface,
        Solid,
        Polygon,
        Unknown
    }
}
