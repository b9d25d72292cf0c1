/*
 * A polygon given as a sequence of coordinate points.
 */
using Acquire.Direct.Data;
using System.Collections.Generic;

namespace Acquire.Direct.AggregateData
{
    public interface IPolygon
    {
        IEnumerable<ICoordinate> Points
        {
            get;
        }
    }
}
