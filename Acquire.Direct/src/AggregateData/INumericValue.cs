/*
 * A numeric aggregate value held as a nullable double.
 */
namespace Acquire.Direct.AggregateData
{
    public interface INumericValue : IValueBase
    {
        double? Value
        {
            get;
        }
    }
}
