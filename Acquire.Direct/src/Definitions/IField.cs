/*
 * Describes a field by name, alias, type, length, precision and units; only name and alias can be
 * set.
 */
namespace Acquire.Direct.Definitions
{
    public interface IField
    {
        string Name { get; set; }
        string Alias { get; set; }
        FieldType Type { get; }
        int Length { get; }
        int Precision { get; }
        string Units { get; }
    }
}
