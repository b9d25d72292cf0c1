/*
 * Describes a grouped aggregate result: the fields used for grouping, the aggregate function names
 * and fields, the grid name, and the resulting groups.
 */
using Acquire.Direct.Data;
using Acquire.Direct.Definitions;
using System.Collections.Generic;

namespace Acquire.Direct.AggregateData
{
    public interface IAggregates
    {
        IEnumerable<IField> GroupFields
        {
            get;
        }
        IEnumerable<string> FunctionNames
        {
            get;
        }
        IEnumerable<IField> Fields
        {
            get;
        }
        string GridName
        {
            get;
        }
        IEnumerable<IGroup> Groups
        {
            get;
        }

    }
}
