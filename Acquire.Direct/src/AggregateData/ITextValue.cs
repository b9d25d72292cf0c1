/*
 * A text aggregate value holding a sequence of strings, not one string.
 */
using System.Collections.Generic;

namespace Acquire.Direct.AggregateData
{
    public interface ITextValue : IValueBase
    {
        IEnumerable<string> Value
        {
            get;
        }
    }
}
