namespace Acquire.Library.Automation
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Threading;

    using Acquire.Library.Database;
    using Acquire.Library.Logging;

    /// <summary>
    /// Acquire Cached compound group class, references a set of forms to cache.
    /// </summary>
    public class CachedCompoundGroup : ICachedCompoundGroup
    {
        /// <summary>
        /// The log type name.
        /// </summary>
        public static string LogTypeName = "Caching";

        /// <summary>
        /// This is initialised but never read or written.
        /// </summary>
        private readonly HashSet<IFormDef> itemsToDelete;

        private int? cachedCompoundGroupId;

        private ISchedule schedule;

        /// <summary>
        /// Gets The mail template ids.
        /// </summary>
        public ICollection<int> MailTemplateIds { get; } = new List<int>();
        /// <summary>
        /// Initializes a new instance of the <see cref="CachedCompoundGroup"/> class.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="datastore">The datastore api instance.</param>
        /// <param name="dataProvider">The data provider.</param>
        public CachedCompoundGroup(int? id, IDataStore datastore = null, IDatabaseAccess dataProvider = null)
        {
            this.cachedCompoundGroupId = id;
            this.DataStore = datastore;
            this.DataAccessProvider = dataProvider;
            this.itemsToDelete = new HashSet<IFormDef>();
            this.FormDefs = new List<IFormDef>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CachedCompoundGroup"/> class.
        /// </summary>
        /// <param name="datarow">The datarow with the initialization parameters.</param>
        /// <param name="datastore">The datastore api instance.</param>
        /// <param name="dataProvider">The data provider.</param>
        internal CachedCompoundGroup(Dictionary<string, object> datarow, IDataStore datastore, IDatabaseAccess dataProvider, List<Schedule> schedules)
            : this(-1, datastore, dataProvider)
        {
            // The -1 from the chained constructor is overwritten here by the row's id. A non-int
            // column value throws on the cast.
            this.Id = (int)datarow["CACHEGROUPID"];
            this.Label = datarow["LABEL"].ToString();
            this.Description = datarow["DESCRIPTION"].ToString();

            // The schedule setter dereferences its value. A SCHEDULEID with no matching schedule
            // therefore makes this line throw.
            this.Schedule = schedules.FirstOrDefault(s => s.Id == DatabaseAccess.GetIntFromObject(datarow["SCHEDULEID"]));

            var sendMailValue = datarow["SENDMAIL"];
            if (sendMailValue != null)
            {
                this.SendMail = (bool)sendMailValue;
            }

            if (this.Id is int)
            {
                foreach (Dictionary<string, object> refMailTable in dataProvider.LoadCacheGroupMails(this.Id.Value))
                {
                    this.MailTemplateIds.Add(DatabaseAccess.GetIntFromObject(refMailTable["MAILTEMPLATEID"]));
                }
            }

            foreach (var formRow in dataProvider.LoadCacheGroupForms(this.Id.ToString()))
            {
                var enabledValue = formRow["ENABLED"];
                // A null ENABLED column counts as enabled. Otherwise the column must hold a short,
                // and any non-zero value means enabled.
                var enabled = enabledValue == null || (short)enabledValue != 0;
                this.FormDefs.Add(new FormDef(formRow["CATEGORY"].ToString(), formRow["NAME"].ToString(), enabled));
            }
        }

        /// <summary>
        /// Gets or sets the Cached Compound Group ID.
        /// </summary>
        public int? Id
        {
            get
            {
                return this.cachedCompoundGroupId;
            }

            set
            {
                this.cachedCompoundGroupId = value;
            }
        }

        /// <summary>
        /// Gets or sets the datastore api instance.
        /// </summary>
        public IDataStore DataStore { get; set; }

        /// <summary>
        /// Gets or sets the data provider.
        /// </summary>
        public IDatabaseAccess DataAccessProvider { get; set; }

        /// <summary>
        /// Gets or sets the Cached Compound Group Label.
        /// </summary>
        public string Label { get; set; }

        /// <summary>
        /// Gets or sets the Cached Compound Group Description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets the list of <see cref="FormDef"/>s
        /// </summary>
        public List<IFormDef> FormDefs { get; private set; }

        /// <summary>
        /// Gets or sets the <see cref="ISchedule"/> instance
        /// </summary>
        public ISchedule Schedule
        {
            get
            {
                return this.schedule;
            }

            set
            {
                this.schedule = value;
                // Assigning a schedule hooks it to run this group's caching. A group whose
                // schedule is missing keeps a null one.
                if (this.schedule != null)
                    this.schedule.StartAction = this.CacheGroupData;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Job should send the completion email.
        /// </summary>
        public bool SendMail { get; set; }

        /// <summary>
        /// Saves the Cached Compound Group to the database
        /// </summary>
        public void Save()
        {
            if (this.DataAccessProvider == null)
            {
                return;
            }

            // Saves only when an id is present, then reloads the id by label. Labels therefore
            // need to be unique for the right id to come back.
            if (this.cachedCompoundGroupId is int)
            {
                this.DataAccessProvider.Save(this);

                this.cachedCompoundGroupId = this.DataAccessProvider.GetGroupId(this.Label);
            }
        }

        /// <summary>
        /// Deletes the Cached Compound Group to the database
        /// </summary>
        public void Delete()
        {
            if (this.DataAccessProvider == null || !(this.Id is int))
            {
                return;
            }

            this.DataAccessProvider.DeleteCacheGroup(this);
        }

        private void EnableSchedule(ISchedule schedule)
        {
            if (this.DataAccessProvider == null)
            {
                return;
            }

            if (this.cachedCompoundGroupId is int)
            {
                this.DataAccessProvider.EnableSchedule(schedule);
            }
        }

        private bool IsEnabled(IDatabaseAccess provider)
        {
            if (this.Schedule != null)
            {
                // The schedule id is concatenated into the filter text. A missing row is treated
                // as enabled.
                var dataRows = provider.LoadSchedules("SCHEDULEID = '" + this.Schedule.Id + "'");

                if (dataRows.Count > 0)
                {
                    return (bool)dataRows[0]["ISENABLED"];
                }
            }

            return true;
        }

        /// <summary>
        /// Run this task in acquire.
        /// </summary>
        /// <returns>The exit code.</returns>
        private int CacheGroup(CancellationToken token)
        {
            var acqueryPath = AcquireJobTask.GetAcquirePath();

            if (!File.Exists(acqueryPath))
            {
                throw new InvalidOperationException(FormattableString.Invariant($"Running acquire for caching form '{this.Label}' failed, could not locate a valid acquire installation."));
            }

            var startInfo = new ProcessStartInfo(acqueryPath)
            {
                CreateNoWindow = true,
                UseShellExecute = false,
                ErrorDialog = false,
                WindowStyle = ProcessWindowStyle.Hidden,
                Arguments = FormattableString.Invariant($"/StoreConnection {AcquireJobTask.QuoteArgument(this.DataStore.ConnectionString)} /CacheGroup {this.Id}")
            };

            using (var proc = Process.Start(startInfo))
            {
                if (proc == null)
                {
                    throw new InvalidOperationException(FormattableString.Invariant($"Running acquire for scheduled task '{this.Label}' failed , could not start acQuire. {startInfo.FileName}"));
                }

                try
                {
                    while (!proc.HasExited)
                    {
                        // Same 500 ms polling and kill-on-cancel scheme as the job task runner.
                        proc.WaitForExit(500);
                        if (token.IsCancellationRequested)
                        {
                            proc.Kill();
                            token.ThrowIfCancellationRequested();
                        }
                    }
                }
                catch (Win32Exception)
                {
                    throw new InvalidOperationException(FormattableString.Invariant($"Running acquire for scheduled task '{this.Label}' failed, could not start acQuire: '{startInfo.FileName}'"));
                }


                return proc.ExitCode;
            }
        }

        private void CacheGroupData(object state)
        {
            // The state object carries the cancellation token. Any other state runs without
            // cancellation.
            var token = state as CancellationToken? ?? CancellationToken.None;

            token.ThrowIfCancellationRequested();

            var exs = new List<Tuple<string, Exception>>();

            if (this.DataAccessProvider == null || this.DataStore == null)
            {
                //// we'll get them when the command runs.
                return;
            }

            Log.General.Info(LoggingExtensions.CreateLogEntry(typeof(CachedCompoundGroup), "CacheDebug1", "Start caching - {0}", null, new object[] { this.Label }), this.DataStore.Location + "." + this.DataStore.Name);
            // A one-off schedule that has been disabled in the database is skipped. Recurring
            // schedules run whatever ISENABLED says.
            if (this.Schedule.Interval.RecurrenceType == RecurrenceType.Once
                 && !this.IsEnabled(this.DataAccessProvider))
            {
                return;
            }

            // Log types used here: 10 start, 11 warning or error, 12 success.
            this.InsertLog(10, FormattableString.Invariant($"Starting caching for the cache group {this.Label}."));

            try
            {
                var exitCode = this.CacheGroup(token);

                IList<string> warnings = new List<string>();
                IList<string> details = new List<string>();

                AcquireJobTask.ParseExitCode(exitCode, this.Id, warnings, details);

                // Only the first warning is logged. Exit-code parsing can add at most one.
                if (warnings.Count > 0)
                {
                    this.InsertLog(11, warnings[0]);
                }

                token.ThrowIfCancellationRequested();

                Log.General.Info(LoggingExtensions.CreateLogEntry(typeof(CachedCompoundGroup), "CacheDebug9", "Caching complete - {0}", null, new object[] { this.Label }), this.DataStore.Location + "." + this.DataStore.Name);

                this.InsertLog(12, "Successfully completed all caching for the cache group " + this.Label + ".");

            }
            catch (Exception ex)
            {
                exs.Add(Tuple.Create("General", ex));
                this.InsertLog(11, "Error caching group: " + this.Label, exs);
            }
            finally
            {
                /*
                 * So the issue is with caching groups that are configured to run just once, the schedule completion is not updated because the caching logic
                 * does not invoke the CompleteAction provided by the Schedule class. To get around this, we need to set IsEnabled field on the schedule to false
                 * in the database if the schedule's type is Once.
                */
                if (this.Schedule.Interval.RecurrenceType == RecurrenceType.Once)
                {
                    this.Schedule.IsEnabled = false;
                    this.EnableSchedule(this.Schedule);
                }
            }
        }

        private void InsertLog(int logType, string message, IList<Tuple<string, Exception>> exceptions = null)
        {
            // Logs are written only for groups with an id. The overload below has no such check.
            if (!(this.Id is int))
            {
                return;
            }

            DataAccessProvider.AddLog(
                LogTypeName,
                logType,
                message,
                exceptions,
                cacheGroupId: this.cachedCompoundGroupId);
        }

        private void InsertLog(int logType, string message, string details) =>
            DataAccessProvider.AddLog(
                context: LogTypeName,
                logType: logType,
                message: message,
                description: string.Empty,
                details: details,
                logTime: null,
                cacheGroupId: this.cachedCompoundGroupId);
    }
}
