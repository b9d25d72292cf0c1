using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Globalization;

using Acquire.Library.Logging;
using Acquire.Library.Database;

#pragma warning disable 1591

namespace Acquire.Library.Automation
{
    /// <summary>
    /// An instance either holds an active run (JobRunId set, LogId null) or a run read back from
    /// history (LogId set). Save, StartRun and EndRun act only on the first kind.
    /// </summary>
    public class JobRun
    {
        #region Private fields

        private const string JobRunLogType = "Scheduled Job Run";
        private static readonly string ParseJobXmlError = "ParseJobXmlError";

        private IDatabaseAccess dataProvider;
        private readonly string logPrefix = "JobRun";
        #endregion

        /// <summary>
        /// JobId is fixed at construction and must not be null, because ToXml and the database
        /// calls need it.
        /// </summary>
        public JobRun(int? jobId, IDatabaseAccess provider)
        {
            if (jobId == null)
            {
                throw new ArgumentNullException(nameof(jobId));
            }
            JobId = jobId;
            dataProvider = provider;
        }

        #region Static methods.

        /// <summary>
        /// Deletes the JobRun history stored in the database for the specified <paramref name="jobId"/>.
        /// </summary>
        /// <param name="jobId">ID of the Job whose JobRun history to delete.</param>
        /// <param name="provider">An instance of a class implementing <see cref="IDatabaseAccess"/> where
        /// all database connections will be made.</param>
        /// <param name="from">Optional. Specifies a lower bound for the deletion range.</param>
        /// <param name="to">Optional. Specifies a higher bound for the deletion range.</param>
        public static void DeleteRunHistory(int? jobId, IDatabaseAccess provider, DateTime? from = null, DateTime? to = null)
        {
            // A null job ID deletes nothing. From and to bound the range only when given.
            if (jobId == null)
            {
                return;
            }

            provider.DeleteHistory(jobId.Value, from, to);
        }

        /// <summary>
        /// Retrieves a list containing all the JobRun information stored in the database for the specified <paramref name="jobId"/>.
        /// JobRun data that couldn't be read will be ignored.
        /// </summary>
        /// <param name="jobId">ID of the Job whose JobRun instances to retrieve.</param>
        /// <param name="provider">An instance of a class implementing <see cref="IDatabaseAccess"/> where
        /// all database connections will be made.</param>
        /// <param name="from">Optional. Specifies a lower bound for the search range.</param>
        /// <param name="to">Optional. Specifies a higher bound for the search range.</param>
        /// <returns>List of JobRun instances.</returns>
        public static IList<JobRun> LoadHistory(int? jobId, IDatabaseAccess provider, DateTime? from = null, DateTime? to = null)
        {
            var list = new List<JobRun>();
            // A null job ID yields an empty list rather than an error.
            if (jobId == null)
            {
                return list;
            }

            foreach (var logEntry in provider.LoadLogs(jobId.Value, from, to))
            {
                // Stays 0 in the warning when parsing fails before LOGID is read.
                var id = 0;
                try
                {
                    var jobXml = XDocument.Parse((string)logEntry["LOGDETAILS"]);
                    var jobRun = JobRun.FromXml(jobXml.Root, provider);
                    id = DatabaseAccess.GetIntFromObject(logEntry["LOGID"]);
                    jobRun.LogId = id;
                    list.Add(jobRun);
                }
                catch (Exception ex)
                {
                    // A bad entry is logged and skipped, so one corrupt row does not stop the rest
                    // of the history from loading.
                    Log.DataAccess.Warn(typeof(JobRun).CreateLogEntry("LogLoadError", "The JobRun log ID {0} could not be retrieved. {1}", null, id, ex.Message),
                        provider?.DatabaseLogPrefix);
                }
            }

            return list;
        }

        /// <summary>
        /// Loading a JobRun from the historic log is not supported; this always returns null.
        /// </summary>
        /// <param name="logId">ID of the log entry to load a JobRun from.</param>
        /// <param name="provider">An instance of a class implementing <see cref="IDatabaseAccess"/> where
        /// all database connections will be made.</param>
        /// <returns>Always null.</returns>
        public static JobRun LoadHistoricalRun(long? logId, IDatabaseAccess provider)
        {
            return null;
        }
        #endregion

        /// <summary>
        /// Retrieves the job step data for the specified Job to locate a deserialized JobRun from the database if one exists.
        /// </summary>
        /// <param name="jobId">ID of the Job whose JobRun to load.</param>
        /// <param name="provider">An instance of a class implementing <see cref="IDatabaseAccess"/> where
        /// all database connections will be made.</param>
        /// <returns>JobRun deserialized from the database, or null.</returns>
        public static JobRun LoadActiveRun(int? jobId, IDatabaseAccess provider)
        {
            if (jobId == null)
            {
                Log.DataAccess.Warn(typeof(JobRun).CreateLogEntry("JobRunLoadError", "The active JobRun for job ID {0} could not be retrieved. {1}",
                    null, "null", "Invalid job ID."), provider?.DatabaseLogPrefix);
                return null;
            }
            if (!Job.CheckJobExists(provider, jobId))
            {
                Log.DataAccess.Warn(typeof(JobRun).CreateLogEntry("JobRunLoadError", "The active JobRun for job ID {0} could not be retrieved. {1}",
                    null, jobId.Value, "The job does not exist."), provider?.DatabaseLogPrefix);
                return null;
            }

            JobRun run = null;
            try
            {
                var jobRunRow = provider.LoadJobRun(jobId.Value);
                // No stored row is not treated as an error and returns null without a warning.
                if (jobRunRow != null)
                {
                    run = FromDataRow(jobRunRow, provider);
                    if (run == null)
                    {
                        Log.DataAccess.Warn(typeof(JobRun).CreateLogEntry("JobRunLoadError", "The active JobRun for job ID {0} could not be retrieved.",
                            null, jobId.Value), provider?.DatabaseLogPrefix);
                        return null;
                    }
                    // The JobId comes from the XML rather than the row's JOBID, so a row whose
                    // details name another job is rejected.
                    if (jobId.Value != run.JobId)
                    {
                        Log.DataAccess.Warn(typeof(JobRun).CreateLogEntry("JobRunLoadError", "The active JobRun for job ID {0} could not be retrieved. {1}",
                            null, jobId.Value, "Mismatch between recorded and actual job ID."), provider?.DatabaseLogPrefix);
                        return null;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.DataAccess.Warn(typeof(JobRun).CreateLogEntry("JobRunLoadError", "The active JobRun for job ID {0} could not be retrieved. {1}",
                    null, jobId.Value, ex.Message), provider?.DatabaseLogPrefix);
                return null;
            }

            return run;
        }

        /// <summary>
        /// Reloads the status of the JobRun and it's child TaskRuns from the database. Internal fields are refreshed based on
        /// what's found in the database.
        /// </summary>
        /// <returns>True if the reload succeeded, false otherwise.</returns>
        public bool Refresh()
        {
            JobRun loadedJobRun;
            // Reloads through LoadActiveRun only when JobRunId is set. A run with only a LogId
            // goes through LoadHistoricalRun, which returns null, so Refresh returns false for it.
            if (JobRunId != null)
            {
                loadedJobRun = LoadActiveRun(JobId, dataProvider);
            }
            else if (LogId != null)
            {
                loadedJobRun = JobRun.LoadHistoricalRun(LogId, dataProvider);
            }
            else
            {
                return false;
            }

            if (loadedJobRun == null)
            {
                return false;
            }

            Label = loadedJobRun.Label;
            Status = loadedJobRun.Status;
            SendMail = loadedJobRun.SendMail;
            TimeStarted = loadedJobRun.TimeStarted;
            TimeFinished = loadedJobRun.TimeFinished;

            // The task set must match the database exactly in both directions. A task missing on
            // either side throws instead of returning false, so callers see the disagreement.
            foreach (var reloadedTask in loadedJobRun.TaskRuns)
            {
                // SingleOrDefault throws if two TaskRuns share a TaskId.
                var dupe = TaskRuns.SingleOrDefault(o => o.TaskId == reloadedTask.TaskId);
                if (dupe == null)
                {
                    // Trying to load a new task from the DB into the currently instantiated JobRun? Not allowed.
                    const string msg = "A new TaskRun has been added to the database from another instance of this JobRun. This is not supported.";
                    Log.DataAccess.Warn(new LogEntry(msg), logPrefix);
                    throw new Exception(msg);
                }
                dupe.Refresh(reloadedTask);
            }
            foreach (var task in TaskRuns)
            {
                if (loadedJobRun.TaskRuns.SingleOrDefault(o => o.TaskId == task.TaskId) == null)
                {
                    const string msg = "A TaskRun in this JobRun instance does not exist in the database. Deleting TaskRuns from other JobRun instances is not supported.";
                    Log.DataAccess.Warn(new LogEntry(msg), logPrefix);
                    throw new Exception(msg);
                }
            }

            return true;
        }

        /// <summary>
        /// Writes log entry about the job being run, with <see cref="ToXml"/> serialized as an Xml log file.
        /// </summary>
        /// <returns>True if there was no database error, false otherwise.</returns>
        public bool InsertLog()
        {
            string logText = $"Scheduled job {Label} executed.";

            dataProvider.AddLog(JobRunLogName, 22, logText, "", ToXml(), TimeStarted, JobId);

            // Success is judged by the provider's LastError, not by an exception. Exceptions from
            // AddLog or ToXml still propagate to the caller.
            return string.IsNullOrEmpty(dataProvider.LastError);
        }

        public void Save()
        {
            // Does nothing for historical runs or runs never stored as active rows.
            if (this.JobRunId == null || this.JobId == null || this.LogId != null)
            {
                return;
            }
            try
            {
                RunDetails = this.ToXml();
                dataProvider.UpdateJobRun(this);
            }
            catch (Exception e)
            {
                // The same failure goes to both the general and data-access logs, and is not
                // rethrown.
                Log.General.Warn(typeof(JobRun).CreateLogEntry("AdmJobRunSaveError",
                    "The AdmJobRun entry for job ID {0} could not be saved. {1}",
                    null, JobId.Value, e.Message), logPrefix);

                Log.DataAccess.Error(typeof(JobRun).CreateLogEntry("AdmJobRunSaveError", 
                    "The AdmJobRun entry for job ID {0} could not be saved. {1}",
                    null, JobId.Value, e.Message), logPrefix);
            }
        }

        internal void StartRun()
        {
            // Save to DB.
            // If the process was aborted, this info will be written to db and also to log file.
            try
            {
                if (!Job.CheckJobExists(dataProvider, JobId))
                {
                    return;
                }
                // A run that already has a JobRunId, or that came from history, is never started
                // again.
                if (this.JobRunId != null || this.JobId == null || this.LogId != null)
                {
                    return;
                }

                // This run hasn't been saved to DB, see if there already is one because the app died or something
                var allRuns = dataProvider.LoadAllJobRuns(JobId.Value);
                foreach (var run in allRuns)
                {
                    // FromDataRow returns null for unreadable rows. Those are left in place and
                    // not cleaned up here.
                    var abortedRun = FromDataRow(run, dataProvider);
                    if (abortedRun != null)
                    {
                        abortedRun.Status = Job.Status.Cancelled;
                        foreach (var taskRun in abortedRun.TaskRuns)
                        {
                            if (taskRun.Status == AcquireJobTask.Status.Running)
                            {
                                taskRun.Status = AcquireJobTask.Status.Cancelled;
                                taskRun.Warnings.Add("Job did not finish. Job was aborted during task execution.");
                            }
                        }
                        // Saved first, since EndRun reloads the run from the database before
                        // logging it.
                        abortedRun.Save();
                        abortedRun.EndRun();
                    }
                }

                // RunDetails must hold the current XML before Save, since it is the serialized
                // state that is persisted.
                this.RunDetails = this.ToXml();
                dataProvider.Save(this);
                // The new row's id makes this instance the active run that Save and EndRun act on.
                this.JobRunId = LoadActiveRun(JobId, dataProvider)?.JobRunId;
                this.Refresh();
            }
            catch (Exception e)
            {
                Log.General.Warn(typeof(JobRun).CreateLogEntry("AdmJobRunSaveError",
                    "The AdmJobRun entry for job ID {0} could not be saved. {1}",
                    null, JobId.Value, e.Message), logPrefix);

                Log.DataAccess.Error(typeof(JobRun).CreateLogEntry("AdmJobRunSaveError",
                    "The AdmJobRun entry for job ID {0} could not be saved. {1}",
                    null, JobId.Value, e.Message), logPrefix);
            }
        }

        internal void EndRun()
        {
            // Write log, delete from AdmJobRun
            try
            {
                if (!Job.CheckJobExists(dataProvider, JobId))
                {
                    return;
                }
                if (this.JobRunId == null || this.JobId == null || this.LogId != null)
                {
                    return;
                }

                // Reload first so the log records what other instances wrote to the database, not
                // only this instance's copy. Refresh may throw when the task sets differ, and then
                // nothing is logged or deleted.
                this.Refresh();

                string logText = $"Scheduled job {Label} executed.";

                // The log entry is written before the row is deleted. If AddLog throws, the row
                // remains and a later StartRun finds it and ends it as cancelled.
                dataProvider.AddLog(JobRunLogName, 22, logText, "", ToXml(), TimeStarted, JobId);

                dataProvider.DeleteRun(this.JobRunId.Value);
            }
            catch(Exception e)
            {
                Log.General.Warn(typeof(JobRun).CreateLogEntry("AdmJobRunSaveError",
                    "The AdmJobRun entry for job ID {0} could not be deleted. {1}",
                    null, JobId.Value, e.Message), logPrefix);

                Log.DataAccess.Error(typeof(JobRun).CreateLogEntry("AdmJobRunSaveError",
                    "The AdmJobRun entry for job ID {0} could not be deleted. {1}",
                    null, JobId.Value, e.Message), logPrefix);
            }
        }

        /// <summary>
        /// Extracts an run from a data row retrieved from the database.
        /// </summary>
        /// <param name="runDataRow">A data row that has the columns JOBRUNDETAILS, JOBID and JOBRUNID.</param>
        /// <param name="provider">An instance of a class implementing <see cref="IDatabaseAccess"/> where
        /// all database connections will be made.</param>
        /// <returns>A JobRun instance reconstructed from the data row or null if the data could not be parsed properly.</returns>
        private static JobRun FromDataRow(IDictionary<string, object> runDataRow, IDatabaseAccess provider)
        {
            JobRun jr = null;
            try
            {
                string runDetails = (string)runDataRow["JOBRUNDETAILS"];
                // An empty JOBRUNDETAILS gives a document with no root. That yields a bare JobRun
                // built from JOBID alone, with no label, status or tasks.
                var runDetailsXml = string.IsNullOrEmpty(runDetails) ? new XDocument() : XDocument.Parse(runDetails);
                int jobId = DatabaseAccess.GetIntFromObject(runDataRow["JOBID"]);
                if (runDetailsXml.Root != null)
                {
                    jr = JobRun.FromXml(runDetailsXml.Root, provider);
                }
                else
                {
                    jr = new JobRun(jobId, provider);
                }
                // Only runs built from a database row get a JobRunId, which marks them as active.
                jr.JobRunId = DatabaseAccess.GetIntFromObject(runDataRow["JOBRUNID"]);
            }
            catch (Exception ex)
            {
                // Any failure, including a missing column or malformed XML, is swallowed here and
                // returns null.
                Log.General.Warn(typeof(JobRun).CreateLogEntry("JobRunLoadError",
                    "The AdmJobRun entry could not be loaded. {0}",
                    null, ex.Message), "");
            }
            return jr;
        }

        /// <summary>
        /// Deserializes the XML corresponding to a JobRun.
        /// </summary>
        /// <param name="element">The xml root element where this JobRun's xml is located.</param>
        /// <param name="provider">An instance of a class implementing <see cref="IDatabaseAccess"/> where
        /// all database connections will be made.</param>
        /// <returns>The deserialized JobRun.</returns>
        private static JobRun FromXml(XElement element, IDatabaseAccess provider)
        {
            var xmlElements = element.Elements().ToList();

            var jobIdStr = element.Attribute("JobId")?.Value;
            if (!int.TryParse(jobIdStr, out int jobId))
            {
                throw new Exception(ParseJobXmlError + ": Invalid JobId attribute.");
            }

            var run = new JobRun(jobId, provider);

            // Label, Status and SendMail are required. First throws when an element is missing,
            // and bool.Parse throws on text other than true/false. Callers catch this and skip the
            // run.
            run.Label = xmlElements.First(o => o.Name == "Label").Value;

            var status = xmlElements.First(o => o.Name == "Status").Value;
            if (!Enum.TryParse(status, out Job.Status stat))
            {
                throw new Exception(ParseJobXmlError + ": Invalid job Status element.");
            }
            run.Status = stat;
            run.SendMail = bool.Parse(xmlElements.First(o => o.Name == "SendMail").Value);

            string startedString = xmlElements.FirstOrDefault(o => o.Name == "Started")?.Value;
            if (startedString != null)
            {
                // "s" strings carry no zone, so the parsed value is treated as UTC by ToLocalTime
                // and converted back. For example, 14:30 local at UTC+2 is written as 12:30:00 and
                // read back as 14:30.
                run.TimeStarted = DateTime.Parse(startedString, CultureInfo.InvariantCulture).ToLocalTime();
            }
            string finishedString = xmlElements.FirstOrDefault(o => o.Name == "Finished")?.Value;
            if (finishedString != null)
            {
                run.TimeFinished = DateTime.Parse(finishedString, CultureInfo.InvariantCulture).ToLocalTime();
            }
            run.Exception = xmlElements.FirstOrDefault(o => o.Name == "Exception")?.Value;

            // When several TaskRun elements share a TaskId, only the first is kept. This keeps
            // TaskId unique within TaskRuns, which the SingleOrDefault calls in Refresh rely on.
            foreach (var taskRunElement in xmlElements.Where(o => o.Name == "TaskRun"))
            {
                var taskRun = TaskRun.FromXml(taskRunElement);
                var dupe = run.TaskRuns.FirstOrDefault(t => t.TaskId == taskRun.TaskId);
                if (dupe == null)
                {
                    run.TaskRuns.Add(taskRun);
                }
            }

            return run;
        }

        /// <summary>
        /// Serializes this JobRun into Xml.
        /// </summary>
        /// <returns>Xml serialized version of this JobRun.</returns>
        private string ToXml()
        {
            // FromXml requires the JobId attribute, so serializing without one would produce XML
            // that cannot be read back.
            if (this.JobId == null)
            {
                throw new InvalidOperationException("Can't serialize JobRun without a Job ID.");
            }

            var jobRun = new XElement("JobRun");
            jobRun.Add(new XAttribute("JobId", JobId.Value));
            jobRun.Add(new XElement("Label", Label));
            jobRun.Add(new XElement("Status", Status.ToString()));
            jobRun.Add(new XElement("SendMail", SendMail));
            // Exception is omitted when null, and FromXml then reads it back as null.
            if (Exception != null)
            {
                jobRun.Add(new XElement("Exception", Exception));
            }

            if (TimeStarted != null)
            {
                // Stored as UTC in the sortable "s" format so the text reads the same whatever the
                // culture or zone of the reader. FromXml undoes this with ToLocalTime.
                var timeInZ = TimeStarted.Value.ToUniversalTime();
                jobRun.Add(new XElement("Started", timeInZ.ToString("s", CultureInfo.InvariantCulture)));
            }
            if (TimeFinished != null)
            {
                var timeInZ = TimeFinished.Value.ToUniversalTime();
                jobRun.Add(new XElement("Finished", timeInZ.ToString("s", CultureInfo.InvariantCulture)));
            }

            foreach (var task in TaskRuns)
            {
                jobRun.Add(task.ToXml());
            }

            return jobRun.ToString();
        }

        public int? JobRunId { get; private set; }

        public long? LogId { get; private set; }

        public int? JobId { get; }

        public string Label { get; set; }

        public Job.Status Status { get; set; }

        public string Exception { get; set; }

        public string RunDetails { get; set; }

        public bool SendMail { get; set; }

        public DateTime? TimeStarted { get; set; }

        public DateTime? TimeFinished { get; set; }

        public IList<TaskRun> TaskRuns { get; } = new List<TaskRun>();

        public static string JobRunLogName => "JobRun";
    }
}
