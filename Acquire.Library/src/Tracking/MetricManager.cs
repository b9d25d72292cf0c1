using System;
using System.Collections.Generic;
using System.Reflection;
using Acquire.Library.Database;

namespace Acquire.Library.Tracking
{
    /// <summary>
    /// Managages the collection and routing of galsaVex metric data
    /// </summary>
    public class MetricManager : IDisposable
    {
        // The user that we're logging on behalf of 
        private string userName;
        // The licence id of the user we're logging for
        private string userLicenceId;
        // The source of the database to assist with some of the log data
        IDatabaseAccess dataAccessProvider;
        // The source of the datastore to assist with some of the log data
        IDataStore dataStore;
        //List of any registered listeners
        private SerilogLicenceMetricTracker serilogLicenceTracker;
		private SerilogMetricTracker serilogTracker;
        private TenDukeMetricTracker tendukeTracker;

        /// <summary>
        /// Constructor for the manager
        /// </summary>
        /// <param name="dataAccessProvider"></param>
        /// <param name="user"></param>
        public MetricManager(IDataStore ds, IDatabaseAccess	 dataProvider, string user, string licenceId)
        {
            this.dataStore = ds;
            this.dataAccessProvider = dataProvider;
            this.userName = user;
            this.userLicenceId = licenceId;
            serilogLicenceTracker = new SerilogLicenceMetricTracker();
            serilogTracker = new SerilogMetricTracker();
            tendukeTracker = new TenDukeMetricTracker();
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        ///  Main entry point for metric data collection
        /// </summary>
        public void Record(IMetric metric)
        {
            LoggingMetric logmetric = new LoggingMetric(metric);
            // Both names count as a session load and must match the same pair checked in
            // MetricTracker.GetCommonProperties.
            bool isSessionLoad = metric.Name == "Session.Load" || metric.Name == "Workspace.Open";

            logmetric.User = userName;
            logmetric.UserLicenceId = userLicenceId;

            // If this is a session load, attach the server version 
            if (isSessionLoad)
            {
                logmetric.Datastore = this.dataAccessProvider.DatabaseId;
                logmetric.DatastoreName = this.dataStore?.Name;
                // The version comes from this library's assembly, not from the host executable.
                logmetric.SoftwareVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                logmetric.ServerVersion = this.dataAccessProvider?.GetDbmsVersion();
            }
            else if (metric.MetricType == MetricType.Licensing)
            {
                logmetric.Datastore = this.dataAccessProvider.DatabaseId;
                logmetric.DatastoreName = this.dataStore?.Name;
                // A fresh identifier is generated for every licensing record, so two records never
                // share a LicensingId.
                logmetric.LicensingId = System.Guid.NewGuid().ToString();
            }

            // The comparison is case-insensitive only because the domain is lowercased first.
            logmetric.IsGalsavex = Environment.UserDomainName.ToLower() == "exampledomain";
            if (!logmetric.Date.HasValue)
            {
                // The date is only filled in when the source omitted one, and it is always stored
                // in UTC.
                logmetric.Date = DateTime.Now.ToUniversalTime();
            }
            // Licensing metrics go to the dedicated licence log and everything else goes to the
            // general log, while the telemetry service receives both kinds.
            if (metric.MetricType == MetricType.Licensing)
            {
                this.serilogLicenceTracker.Record(logmetric);
            }
            else
            {
                this.serilogTracker.Record(logmetric);
            }
            this.tendukeTracker.Record(logmetric);
        }

        #region IDispose
        #region Fields
        /// <summary>
        /// Determine whether the <see cref="MetricManager"/> has been disposed.
        /// </summary>
        private bool disposedValue = false;
        #endregion

        // This code added to correctly implement the disposable pattern.
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposedValue)
            {
                if (disposing)
                {
                    // Disposing each Serilog tracker flushes its async sink to the file.
                    this.serilogLicenceTracker.Dispose();
                    this.serilogTracker.Dispose();
                    this.tendukeTracker.Dispose();
                }

                this.disposedValue = true;
            }
        }
        #endregion
    }
}
