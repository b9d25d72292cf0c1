using System.Collections.Generic;

namespace Acquire.Library.Tracking
{
    /// <summary>
    /// Definition of a general tracker.
    /// </summary>
    public interface ITracker
    {
        /// <summary>
        /// Track an action.
        /// </summary>
        /// <param name="action"></param>
        /// <param name="properties"></param>
        void Track(string action, IDictionary<string, object> properties = null);

        /// <summary>
        /// Profile an actor.
        /// </summary>
        /// <param name="actor"></param>
        /// <param name="properties"></param>
        void Profile(string actor, IDictionary<string, object> properties);
    }
}
