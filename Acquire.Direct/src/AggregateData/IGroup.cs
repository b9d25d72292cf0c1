/*
 * Describes one aggregate group: its string key, an extent given as minimum and maximum
 * coordinates, its outline polygons and its aggregate values.
 */
using Acquire.Direct.Data;
using System.Collections.Generic;

namespace Acquire.Direct.AggregateData
{
    public interface IGroup
    {
        string Key
        {
            get;
        }
        ICoordinate Minimum
        {
            get;
        }
        ICoordinate Maximum
        {
            get;
        }
        IEnumerable<IPolygon> Polygons
        {
            get;
        }
        IEnumerable<IValueBase> AggregateValues
        {
            get;
        }
    }
}
