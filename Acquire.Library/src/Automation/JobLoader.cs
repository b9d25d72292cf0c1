namespace Acquire.Library.Automation
{

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Acquire.Library.Database;
    using Acquire.Library.Integration;
    using Acquire.Library.Logging;

    /// <summary>
    /// This application is responsible for loading the jobs from the database
    /// </summary>
    public class JobLoader : IJobLoader, IDisposable
    {
        /// <summary>Field of type IDataStore</summary>
        private IDataStore datastore;

        /// <summary>Field of type DatabaseAccess</summary>
        private DatabaseAccess dataAccessProvider;

        /// <summary>Contins the schedule collection</summary>
        private List<Schedule> schedules;

        /// <summary>Contains the jobs collection</summary>
        private List<Job> jobs;

        /// <summary>Initializes a new instance of the <see cref="JobLoader" /> class.</summary>
        /// <param name="dataStore">The data store.</param>
        /// <param name="dataStoreProvider">The data store provider.</param>
        public JobLoader(IDataStore dataStore, IDatabaseAccess dataStoreProvider = null)
        {
            this.datastore = dataStore;
            // A non-null provider must be a DatabaseAccess, or this cast throws
            // InvalidCastException.
            this.dataAccessProvider = (DatabaseAccess)dataStoreProvider;
            this.schedules = new List<Schedule>();
            this.jobs = new List<Job>();

            // With neither a data store nor a provider, no provider exists and the Load methods
            // cannot run.
            if (this.datastore != null && dataStoreProvider == null)
            {
                this.dataAccessProvider = new DatabaseAccess(this.datastore.ConnectionString);
            }
        }

       /// <summary>Finalizes an instance of the <see cref="JobLoader"/> class.</summary>
       ~JobLoader()
       {
            this.Dispose(false);
       }

        /// <summary>Loads the jobs from the database.</summary>
        /// <returns>The enumeration of jobs</returns>
        public IEnumerable<IJob> Load()
        {
            // Cleared first so a second call returns each job once, with the schedules stored now.
            this.schedules.Clear();
            this.jobs.Clear();
            foreach (var sched in this.dataAccessProvider.LoadSchedules(null))
            {
                try
                {
                    // A schedule whose construction throws is logged and left out, so any job
                    // pointing at it later gets a null Schedule.
                    this.schedules.Add(new Schedule(sched, this.dataAccessProvider));
                }
                catch (Exception ex)
                {
                    Log.General.Error(typeof(JobLoader).CreateLogEntry("LoadingSchedules", "An unhandled error occurred while loading the schedule. The error was:\r\n{0}", null, ex));
                }
            }

            foreach (var job in this.dataAccessProvider.LoadJobs())
            {
                var acquireJob = new Job(job, this.datastore, this.dataAccessProvider);
                // Tasks are looked up by Id, so a job without one keeps an empty task list.
                if (acquireJob.Id != null)
                {
                    foreach (var task in this.dataAccessProvider.LoadTasks((int)acquireJob.Id))
                    {
                        acquireJob.Tasks.Add(new AcquireJobTask(task, this.datastore, this.dataAccessProvider));
                   }
                }

                // Schedule stays null when no loaded schedule has the job's SCHEDULEID.
                acquireJob.Schedule = this.schedules.FirstOrDefault(s => s.Id == DatabaseAccess.GetIntFromObject(job["SCHEDULEID"]));
                this.jobs.Add(acquireJob);
            }


            // The internal list itself is returned, so jobs added later by Load(int) also appear
            // in it.
            return this.jobs;
        }

        /// <summary>Loads a job from the database.</summary>
        /// <param name="jobId">The job id.</param>
        /// <returns>
        /// The Job
        /// </returns>
        public IJob Load(int jobId)
        {
            // Cleared first so the lookup reflects only the schedules currently stored, not those
            // from an earlier call.
            this.schedules.Clear();
            Job cachedJob;

            foreach (var sched in this.dataAccessProvider.LoadSchedules(null))
            {
                try
                {
                    this.schedules.Add(new Schedule(sched, this.dataAccessProvider));
                }
                catch (Exception ex)
                {
                    Log.General.Error(typeof(JobLoader).CreateLogEntry("LoadingSchedules", "An unhandled error occurred while loading the schedule. The error was:\r\n{0}", null, ex));
                }
            }

            var job = this.dataAccessProvider.LoadJob(jobId);
            var acquireJob = new Job(job, this.datastore, this.dataAccessProvider);
            if (acquireJob.Id != null)
            {
                foreach (var task in this.dataAccessProvider.LoadTasks((int)acquireJob.Id))
                {
                    acquireJob.Tasks.Add(new AcquireJobTask(task, this.datastore, this.dataAccessProvider));
                }
            }

            acquireJob.Schedule = this.schedules.FirstOrDefault(s => s.Id == DatabaseAccess.GetIntFromObject(job["SCHEDULEID"]));

            // Two jobs without an Id count as the same cached job; otherwise Ids are compared with
            // Equals.
            cachedJob = this.jobs.FirstOrDefault(x => (x.Id == null && acquireJob.Id == null) || (x.Id != null && x.Id.Equals(acquireJob.Id)));

            // Copy the reloaded values into the cached object
            if (cachedJob == null)
            {
                this.jobs.Add(acquireJob);
            }
            else
            {
                // Copying into the cached instance lets holders of the list returned by Load() see
                // the refreshed values, while the new instance is the one returned.
                cachedJob.Copy(acquireJob);
            }


            return acquireJob;
        }

        /// <summary>Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.</summary>
        public void Dispose()
        {
            this.Dispose(true);

            // The finalizer is suppressed after disposal so cleanup does not run twice.
            GC.SuppressFinalize(this);
        }

        /// <summary>Disposes the specified disposing.</summary>
        /// <param name="disposing">if set to <c>true</c> [disposing].</param>
        private void Dispose(bool disposing)
        {
        }
    }
}
