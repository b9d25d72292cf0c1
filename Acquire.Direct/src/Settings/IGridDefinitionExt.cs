/*
 * Extends a grid definition with a text definition, a datum transform and an EPSG code.
 */
namespace Acquire.Direct.Settings
{
    public interface IGridDefinitionExt : IGridDefinition
    {
        string EsriDefinition { get; set; }
        string DatumTransform { get; set; }

        int EPSGCode { get; set; }
    }
}
