/*
 * Copies the six core fields of an incoming metric into a mutable record, leaving the other
 * settable properties, such as user, licence and datastore details, unset for later assignment.
 */
using System;

namespace Acquire.Library.Tracking
{
    /// <summary>
    /// A wrapper class to house the metric data before it's logged
    /// </summary>
    public class LoggingMetric : IMetric
    {
        /// <summary>
        /// Only these six members are read from src, so a null src throws NullReferenceException.
        /// </summary>
        public LoggingMetric(IMetric src)
        {
            this.Name = src.Name;
            this.Date = src.Date;
            this.MetricType = src.MetricType;
            this.SessionId = src.SessionId;
            this.TimeElapsed = src.TimeElapsed;
            this.Payload = src.Payload;
        }

        public string Name { get; set; }

        public DateTime? Date { get; set; }

        public MetricType? MetricType { get; set; }

        public int? TimeElapsed { get; set; }

        public string Payload { get; set; }

        public string SessionId { get; set; }

        /// <summary>
        /// Like every property from here down, this stays null until assigned after construction.
        /// </summary>
        public string User { get; set; }

        public string UserLicenceId { get; set; }

        public string SecurityDataStore { get; set; }

        public string Datastore { get; set; }

        public string DatastoreName { get; set; }

        public string ServerVersion { get; set; }

        public string PageName { get; set; }

        /// <summary>
        /// Stays false unless set explicitly, since the constructor never assigns it.
        /// </summary>
        public bool IsGalsavex { get; set; }

        public string LockingCode { get; set; }

        public string MetaVersion { get; set; }

        public string SoftwareVersion { get; set; }

        public string LicensingId { get; set; }

        public string ActiveUserLicenseName { get; set; }
    }
}
