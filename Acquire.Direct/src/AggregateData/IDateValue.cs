/*
 * A date aggregate value whose Value is null when no date is set.
 */
using System;

namespace Acquire.Direct.AggregateData
{
    public interface IDateValue : IValueBase
    {
        DateTime? Value
        {
            get;
        }
    }
}
