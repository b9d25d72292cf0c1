// Stand-in for the usage and licence event service: no service is contacted and nothing is stored; every event handed to
// EnqueueEvent is refused by raising StoreEventsFailed.
using System;
using System.Collections.Generic;

namespace Acquire.Business.Logging.TenDuke
{
    /// <summary>
    /// One usage or licence event, as the tracker builds it.
    /// </summary>
    public class Event
    {
        public string EventSourceId { get; set; }

        public string EventType { get; set; }

        public string EventObjectType { get; set; }

        public IDictionary<string, object> Data { get; set; }
    }

    public class StoreEventsFailedEventArgs : EventArgs
    {
        public StoreEventsFailedEventArgs(Exception exception)
        {
            this.Exception = exception;
        }

        public Exception Exception { get; }
    }

    public static class EventDataApi
    {
        public static event EventHandler<StoreEventsFailedEventArgs> StoreEventsFailed;

        /// <summary>
        /// Accepts the settings and keeps none of them: there is no service to connect to.
        /// </summary>
        public static void Initialize(object context, object credentials, string endpointUrl, string storeConfiguration)
        {
        }

        /// <summary>
        /// Refuses the event: it is not stored, and StoreEventsFailed is raised at once.
        /// </summary>
        public static void EnqueueEvent(Event e)
        {
            var exception = new InvalidOperationException(
                "The usage and licence service is not available; event '" + e?.EventType + "' from '" + e?.EventSourceId + "' was not stored.");
            StoreEventsFailed?.Invoke(null, new StoreEventsFailedEventArgs(exception));
        }
    }
}
