/*
 * Represents a scheduled job that runs an ordered list of tasks and records each run in the
 * database. Assigning Schedule wires its queue and start callbacks to Activate and Execute.
 * Activate stamps the start time and opens a Queued JobRun. Execute then loads that active run,
 * runs the tasks, sets the final status and times, and may run the mail finalize task. Both phases
 * hold runLock and finish through Deactivate.
 */
using Acquire.Library.Database;
using Acquire.Library.Logging;
using Acquire.Library.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml.Linq;

namespace Acquire.Library.Automation
{
    public class Job : IJob
    {
        /// <summary>
        /// Sets only the label; the lock, data store, database access and time provider stay null.
        /// </summary>
        internal Job(string name)
        {
            Label = name;
        }

        /// <summary>
        /// Builds a stored job from a row keyed by upper-case column names, where each value must
        /// already have its cast type or be null. Stored times are converted with ToLocalTime, and
        /// mail template ids are loaded only when the row has a job id.
        /// </summary>
        internal Job(Dictionary<string, object> datarow, IDataStore datastore, IDatabaseAccess dataProvider)
        {
            dataStore = datastore;
            dataAccessProvider = dataProvider;
            runLock = new object();

            timeProvider = new DefaultTimeProvider();
            Id = (int?)datarow["JOBID"];
            Label = datarow["LABEL"].ToString();
            Description = (string)datarow["DESCRIPTION"];
            LastStartTime = (DateTime?)datarow["LASTSTARTTIME"];
            LastSuccessfulTime = (DateTime?)datarow["LASTSUCCESSFULTIME"];
            if (LastStartTime.HasValue)
                LastStartTime = LastStartTime.Value.ToLocalTime();
            if (LastSuccessfulTime.HasValue)
                LastSuccessfulTime = LastSuccessfulTime.Value.ToLocalTime();
            SendMail = (bool)datarow["SENDMAIL"];
            string propertiesXml = (string)datarow["JOBPROPERTIES"];
            Properties = JobPropertiesFromXml(propertiesXml);
            if (Id.HasValue)
            {
                foreach (var row in dataProvider.LoadJobMails(Id.Value))
                    MailTemplateIds.Add(DatabaseAccess.GetIntFromObject(row["MAILTEMPLATEID"]));
            }
        }

        /// <summary>
        /// Tasks, MailTemplateIds and Properties are cleared and refilled from src. Schedule goes
        /// through its setter, so src's schedule object is rewired to call this job's Activate and
        /// Execute.
        /// </summary>
        internal void Copy(IJob src)
        {
            Id = src.Id;
            Label = src.Label;
            Description = src.Description;
            LastStartTime = src.LastStartTime;
            LastSuccessfulTime = src.LastSuccessfulTime;
            SendMail = src.SendMail;
            Schedule = src.Schedule;
            Tasks.Clear();
            CollectionUtilities.AddRange(Tasks, src.Tasks);
            MailTemplateIds.Clear();
            CollectionUtilities.AddRange(MailTemplateIds, src.MailTemplateIds);
            Properties.Clear();
            CollectionUtilities.AddRange(Properties, src.Properties);
        }

        public enum Status { Queued, Running, Succeeded, Failed, Cancelled, EmailFailed }

        private ISchedule schedule;
        /// <summary>
        /// Held for the whole of Activate and Execute, so on one Job instance the two phases and
        /// repeated runs never interleave.
        /// </summary>
        private readonly object runLock;
        private readonly IDataStore dataStore;
        private readonly IDatabaseAccess dataAccessProvider;
        private ITimeProvider timeProvider;
        /// <summary>
        /// Raised by Deactivate after every Execute and after a failed Activate, carrying the
        /// database access provider.
        /// </summary>
        public event EventHandler<JobCompletedEventArgs> Completed;

        public int? Id { get; set; }

        public IDataStore DataStore { get { return dataStore; } }

        public IDictionary<string, string> Properties { get; } = new Dictionary<string, string>();

        /// <summary>
        /// The getter lazily creates a default Schedule without wiring its callbacks; only the
        /// setter connects QueueAction to Activate and StartAction to Execute.
        /// </summary>
        public ISchedule Schedule
        {
            get
            {
                if (schedule == null)
                    schedule = new Schedule();
                return schedule;
            }
            set
            {
                schedule = value;
                schedule.QueueAction = Activate;
                schedule.StartAction = Execute;
            }
        }

        public string Label { get; set; }

        public string Description { get; set; }

        public DateTime? LastStartTime { get; set; }

        public DateTime? LastSuccessfulTime { get; set; }

        public ICollection<AcquireJobTask> Tasks { get; } = new List<AcquireJobTask>();

        public bool SendMail { get; set; }

        public ICollection<int> MailTemplateIds { get; } = new List<int>();

        public AcquireJobFinalizeTask FinalizeTask { get; set; } = new AcquireJobFinalizeTask();

        public static bool CheckJobExists(IDatabaseAccess provider, int? jobId)
        {
            if (!jobId.HasValue)
                return false;
            return provider.LoadJob(jobId.Value) != null;
        }

        public static Job Create(string name)
        {
            return new Job(name);
        }

        /// <summary>
        /// Writes one Property element per entry with the key in a Name attribute, e.g. {Mode:
        /// fast} gives &lt;Properties&gt;&lt;Property
        /// Name="Mode"&gt;fast&lt;/Property&gt;&lt;/Properties&gt;, the form JobPropertiesFromXml
        /// reads back.
        /// </summary>
        public string JobPropertiesToXml()
        {
            XElement propsXml = new XElement("Properties");
            foreach (var prop in Properties)
            {
                XElement element = new XElement("Property", prop.Value);
                element.SetAttributeValue("Name", prop.Key);
                propsXml.Add(element);
            }
            return propsXml.ToString();
        }

        /// <summary>
        /// On success the run stays open for Execute; Deactivate is called here only on failure. Id
        /// must have a value, or Id.Value throws and is handled like any other error.
        /// </summary>
        private void Activate(object state)
        {
            lock (runLock)
            {
                JobRun jobRun = null;
                // Any state that isn't a boxed CancellationToken means no cancellation.
                var token = state as CancellationToken? ?? CancellationToken.None;
                token.ThrowIfCancellationRequested();
                try
                {
                    LastStartTime = timeProvider.Now();
                    UpdateJobTime(true, LastStartTime.Value);
                    // Checked again after the database write, so a cancel during the update stops
                    // before a run is created.
                    token.ThrowIfCancellationRequested();
                    jobRun = new JobRun(Id.Value, dataAccessProvider) { Label = Label, TimeStarted = LastStartTime.Value, Status = Status.Queued };
                    jobRun.StartRun();
                }
                catch (Exception ex)
                {
                    // A cancellation marks the run Cancelled without logging; any other error is
                    // logged and marks it Failed. A failure before the JobRun exists still reaches
                    // Deactivate with null.
                    try
                    {
                        if (ex is OperationCanceledException)
                        {
                            if (jobRun != null)
                                jobRun.Status = Status.Cancelled;
                        }
                        else
                        {
                            LogActivationError(ex);
                            if (jobRun != null)
                                jobRun.Status = Status.Failed;
                        }
                    }
                    finally
                    {
                        if (jobRun != null)
                            jobRun.TimeFinished = timeProvider.Now();
                        Deactivate(jobRun);
                    }
                    throw;
                }
            }
        }

        /// <summary>
        /// A missing active run skips the tasks yet still counts as a success. Cancellation is
        /// rethrown after marking the run Cancelled; other errors are only logged. The finally
        /// block always reaches Deactivate, even when the mail step throws.
        /// </summary>
        private void Execute(object state)
        {
            lock (runLock)
            {
                var token = state as CancellationToken? ?? CancellationToken.None;
                JobRun jobRun = new JobRun(Id, dataAccessProvider);
                try
                {
                    jobRun = JobRun.LoadActiveRun(Id, dataAccessProvider);

                    if (dataStore == null)
                        throw new InvalidOperationException("Invalid data store while running a job.");

                    if (jobRun != null)
                    {
                        token.ThrowIfCancellationRequested();
                        jobRun.Status = Status.Running;
                        if (!RunTasks(jobRun, token))
                            throw new InvalidOperationException("Critical error accessing JobRun.");
                    }

                    // One timestamp serves as both the job's success time and the run's finish
                    // time.
                    var finished = timeProvider.Now();
                    // A run that ended Failed or Cancelled records no success time.
                    if (jobRun == null || jobRun.Status == Status.Running)
                    {
                        LastSuccessfulTime = finished;
                        UpdateJobTime(false, finished);
                    }

                    if (jobRun != null)
                    {
                        jobRun.TimeFinished = finished;
                        // A task that failed without StopOnError, or a run cancelled from outside
                        // while its last task finished, keeps that status.
                        if (jobRun.Status == Status.Running)
                            jobRun.Status = Status.Succeeded;
                        jobRun.Save();
                    }
                }
                catch (Exception ex)
                {
                    if (jobRun != null)
                    {
                        jobRun.TimeFinished = timeProvider.Now();
                        // The rethrow still lets the finally block below run the mail step and
                        // Deactivate first.
                        if (ex is OperationCanceledException)
                        {
                            jobRun.Status = Status.Cancelled;
                            throw;
                        }
                        else
                            jobRun.Status = Status.Failed;
                    }

                    LogExecuteError(ex);
                    // umm.. no rethrowing exception, since this app isn't ended and should still be able to finish its job queue
                }
                finally
                {
                    try
                    {
                        // Run finalization Mail job
                        if (SendMail && MailTemplateIds.Count > 0 && jobRun != null)
                        {
                            // The run is saved before the finalize task runs for this job id, on
                            // failed and cancelled runs as well.
                            jobRun.Save();
                            FinalizeTask.Run(dataStore, Id.Value);
                        }
                    }
                    catch (Exception ex)
                    {
                        // The warning is logged and the exception rethrown; thrown during a
                        // propagating cancellation, it replaces that exception.
                        LogFinalizeWarning(ex);
                        throw;
                    }
                    finally
                    {
                        Deactivate(jobRun);
                    }
                }
            }
        }

        /// <summary>
        /// The nested finally blocks make schedule disabling and the Completed event happen even
        /// when jobRun is null or EndRun throws.
        /// </summary>
        private void Deactivate(JobRun jobRun)
        {
            try
            {
                try
                {
                    if (jobRun == null)
                        return;
                    jobRun.EndRun();

                }
                finally
                {
                    // Deactivate follows both a failed Activate and every Execute, so a one-time
                    // schedule is turned off in either case.
                    if (Schedule.Interval.RecurrenceType == RecurrenceType.Once)
                    {
                        // Disable one time only schedule after starting
                        Schedule.IsEnabled = false;
                        EnableSchedule();
                    }
                }
            }
            finally
            {
                Completed?.Invoke(this, new JobCompletedEventArgs { Provider = dataAccessProvider });
            }
        }

        /// <summary>
        /// Hands the schedule, with its current IsEnabled value, to the database; a job without an
        /// id is skipped.
        /// </summary>
        private void EnableSchedule()
        {
            if (Id is int)
                dataAccessProvider.EnableSchedule(Schedule);
        }

        /// <summary>
        /// Runs tasks in ascending OrderNumber, saving each TaskRun as Running before the task
        /// starts and again when it ends. Returns false once the run can't be refreshed; a
        /// cancellation, or a failure with StopOnError, is rethrown after untouched tasks are
        /// recorded NotRun.
        /// </summary>
        private bool RunTasks(JobRun jobRun, CancellationToken token)
        {
            foreach (var task in Tasks.OrderBy(x => x.OrderNumber))
            {
                IList<string> taskWarnings = new List<string>();
                IList<string> taskDetailedLogs = new List<string>(); 
                var taskRun = new TaskRun(task.Id.Value) { Label = task.Label, TimeStarted = timeProvider.Now(), Status = AcquireJobTask.Status.Running, StopOnError = task.StopOnError, SendMail = task.SendMail, RunOrderNumber = task.OrderNumber };
                jobRun.TaskRuns.Add(taskRun);
                jobRun.Save();

                try
                {
                    if (!task.IsEnabled)
                    {
                        taskRun.Status = AcquireJobTask.Status.Disabled;
                        jobRun.Save();
                        // continue still runs the finally block, so a disabled task also gets a
                        // finish time and a save.
                        continue;
                    }

                    token.ThrowIfCancellationRequested();
                    task.Run(dataStore, Id.Value, taskWarnings, taskDetailedLogs, token);

                    // if jobRun is manually cancelled, the task may execute till completion, but this ensures that the global jobRun object returns as cancelled. 
                    if (!jobRun.Refresh())
                        return false;

                    // A status still Running after the refresh is treated as a failure through the
                    // catch below.
                    if (taskRun.Status == AcquireJobTask.Status.Running)
                        throw new InvalidOperationException("acQuire failed to update task status but returned success.");
                }
                catch (Exception ex)
                {
                    // A failed refresh here ends the loop with false instead of recording the
                    // error.
                    if (!jobRun.Refresh())
                        return false;

                    // A failure with StopOnError off leaves the job Failed, but later tasks still
                    // run; Execute keeps the Failed status.
                    if (ex is OperationCanceledException)
                    {
                        jobRun.Status = Job.Status.Cancelled;
                        taskRun.Status = AcquireJobTask.Status.Cancelled;
                    }
                    else
                    {
                        jobRun.Status = Job.Status.Failed;
                        taskRun.Status = AcquireJobTask.Status.Failed;
                        taskRun.SetException(ex);
                    }

                    // This task already has its TaskRun, so LogRemainingTasks marks only tasks
                    // with no run entry yet.
                    if (task.StopOnError || ex is OperationCanceledException)
                    {
                        LogRemainingTasks(jobRun);
                        throw;
                    }
                }
                finally
                {
                    CollectionUtilities.AddRange(taskRun.Warnings, taskWarnings);
                    // Keys are the label, then the label with a counter: three logs from task
                    // Import get Import, Import1 and Import2.
                    int logOrder = 0;
                    foreach (var log in taskDetailedLogs)
                    {
                        taskRun.DetailedTaskLogs.Add(task.Label + (logOrder == 0 ? "" : logOrder.ToString()), log);
                        logOrder++;
                    }
                    taskRun.TimeFinished = timeProvider.Now();
                    jobRun.Save();
                }
            }
            return true;
        }

        /// <summary>
        /// Activate passes true with the start time and Execute false with the success time; Id
        /// must have a value.
        /// </summary>
        private void UpdateJobTime(bool isStart, DateTime time)
        {
            dataAccessProvider.UpdateJobTime(Id.Value, time, isStart);
        }

        /// <summary>
        /// Reads every child of the root as a property whatever its element name, keyed by its Name
        /// attribute with its text as value. Children without Name are skipped, and a repeated Name
        /// throws from Dictionary.Add.
        /// </summary>
        private static IDictionary<string, string> JobPropertiesFromXml(string propertiesXml)
        {
            var propertyElements = XDocument.Parse(propertiesXml).Root?.Elements().ToList();
            if (propertyElements == null)
                return null;

            var props = new Dictionary<string, string>();
            foreach (var element in propertyElements)
            {
                var key = element.Attribute("Name")?.Value;
                var value = element.Value;
                if (key != null)
                    props.Add(key, value);
            }
            return props;
        }

        private void LogExecuteError(Exception ex)
        {
            Logging.Log.General.Error(typeof(Job).CreateLogEntry("Job Execute", ex.Message, null, ex));
        }

        private void LogActivationError(Exception ex)
        {
            Logging.Log.General.Error(typeof(Job).CreateLogEntry("Job Activate", ex.Message, null, ex));
        }

        private void LogFinalizeWarning(string message)
        {
            Logging.Log.General.Warn(typeof(Job).CreateLogEntry("JobFinalizeError", message, null));
        }

        private void LogFinalizeWarning(Exception ex)
        {
            Logging.Log.General.Warn(typeof(Job).CreateLogEntry("JobFinalizeError", ex.Message, null, ex));
        }

        /// <summary>
        /// Matches tasks to TaskRuns by TaskId and skips tasks without an id; the added entries
        /// carry no start or finish time.
        /// </summary>
        private void LogRemainingTasks(JobRun jobRun)
        {
            foreach (var taskToCheck in Tasks.OrderBy(x => x.OrderNumber))
            {
                if (!taskToCheck.Id.HasValue)
                    continue;
                if (jobRun.TaskRuns.FirstOrDefault(o => o.TaskId == taskToCheck.Id) == null)
                {
                    // Add a TaskRun noting this task was never run in this JobRun
                    jobRun.TaskRuns.Add(new TaskRun(taskToCheck.Id.Value) { Label = taskToCheck.Label, Status = AcquireJobTask.Status.NotRun, RunOrderNumber = taskToCheck.OrderNumber, StopOnError = taskToCheck.StopOnError, SendMail = taskToCheck.SendMail });
                }
            }
        }
    }
}
