/*
 * Sends tracked actions as events to EventDataApi, which the constructor sets up from two
 * configuration values. If either value is missing or set-up throws, events are still built but
 * never queued, and the failure text is kept in errorMsg. Store failures that EventDataApi reports
 * later are kept there too.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using Acquire.Business.Logging.TenDuke;

namespace Acquire.Library.Tracking
{
    public class TenDukeTracker : ITracker
    {

        private bool initialised;
        private string errorMsg;

        private const string LicensingEventSourceId = "Licensing";
        private const string TestEventSourceIdSuffix = "Test";

        private readonly string defaultEventSourceId = "acQuire";

        public TenDukeTracker()
        {
            string endpointUrl = ConfigurationManager.AppSettings["TrackerStoreEndpointUrl"];
            string storeConfiguration = ConfigurationManager.AppSettings["TrackerStoreConfiguration"];

            try
            {
                // The handler is attached even when set-up is skipped or fails.
                EventDataApi.StoreEventsFailed += StoreEventFailed;

                if (!string.IsNullOrEmpty(endpointUrl) && !string.IsNullOrEmpty(storeConfiguration))
                {
                    EventDataApi.Initialize(null, null, endpointUrl, storeConfiguration);
                    this.initialised = true;
                }
            }
            catch (Exception e)
            {
                this.errorMsg = e.Message;
            }
        }

        public void Track(string action, IDictionary<string, object> properties = null)
        {
            Track(action, properties, false);
        }

        public void Track(string action, IDictionary<string, object> properties, bool isTesting)
        {
            // The source is "Licensing" when the properties mark a licensing metric and
            // defaultEventSourceId otherwise, with "Test" appended for test events, so a licensing
            // test event gives "LicensingTest".
            string eventSourceId = (IsLicensingEvent(properties) ? LicensingEventSourceId : defaultEventSourceId) + (isTesting ? TestEventSourceIdSuffix : string.Empty);
            Event e = new Event()
            {
                EventSourceId = eventSourceId,
                EventType = action,
                EventObjectType = "user",
                Data = properties
            };

            // An uninitialised tracker drops the event without any error.
            if (initialised)
            {
                EventDataApi.EnqueueEvent(e);
            }
        }

        public void Profile(string actor, IDictionary<string, object> properties)
        {
            // Profiling is not offered, so callers always get NotSupportedException.
            throw new NotSupportedException();
        }

        private static bool IsLicensingEvent(IDictionary<string, object> properties)
        {
            if (properties == null)
            {
                return false;
            }

            bool isLicensing = false;

            if (properties.ContainsKey("MetricType"))
            {
                // The value must be a boxed MetricType; a value of any other type makes the
                // unboxing cast throw InvalidCastException.
                isLicensing = (MetricType)properties["MetricType"] == MetricType.Licensing;
            }

            return isLicensing;
        }

        private void StoreEventFailed(object sender, StoreEventsFailedEventArgs e)
        {
            // Keeps only the latest failure message, or null when the event carries no exception.
            this.errorMsg = e.Exception?.Message;
        }

    }
}
