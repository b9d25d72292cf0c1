namespace Acquire.Direct.AggregateData
{
    /// <summary>
    /// One aggregate value; it is an ITextValue, IDateValue or INumericValue, as the field type
    /// says.
    /// </summary>
    public interface IValueBase
    {
    }
}
