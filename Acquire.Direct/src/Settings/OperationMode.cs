/*
 * Operation modes for drillholes or point samples, each plain or aggregate; Drillholes is the zero
 * default.
 */
namespace Acquire.Direct.Settings
{
    public enum OperationMode
    {
        Drillholes,
        PointSamples,
        DrillholesAggregate,
        PointSamplesAggregate
    }
}
