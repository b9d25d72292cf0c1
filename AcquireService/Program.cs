using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Acquire.Library.Automation;
using Acquire.Library.Database;
using Acquire.Library.Logging;
using Acquire.Library.Mail;
using Acquire.Library.Settings;
using Acquire.Reflex;

namespace Acquire.Service
{
    /// <summary>
    /// The automation service: reads the configuration connection from System.config, opens the
    /// configuration database, loads the jobs and cache groups of every data store, then starts
    /// each one when its schedule is due and sends the queued mail.
    /// </summary>
    public static class Program
    {
        private const string ProductName = "Automation Service";

        private static readonly TimeSpan PassInterval = TimeSpan.FromSeconds(5);

        /// <summary>Every schedule that is watched; also the lock for <see cref="Running"/>.</summary>
        private static readonly List<ISchedule> Schedules = new List<ISchedule>();

        /// <summary>Schedules whose job or cache group is running, so a due one is not started twice.</summary>
        private static readonly HashSet<ISchedule> Running = new HashSet<ISchedule>();

        /// <summary>Usage: AcquireService.exe [path to System.config] [--once]</summary>
        /// <remarks>--once runs a single pass, waits for what it started and exits.</remarks>
        public static int Main(string[] args)
        {
            Log.Initialise(ProductName, true);

            var once = args.Contains("--once");
            var systemSettings = new SystemConfigSettings(args.FirstOrDefault(a => !a.StartsWith("--", StringComparison.Ordinal)));
            if (!systemSettings.TryGetSetting(SystemConfigSettings.ConfigurationConnectionSetting, out string connection))
            {
                Console.Error.WriteLine("System.config holds no configuration connection.");
                return 1;
            }

            // DataStores logs a failed load itself and leaves the reason in LastError.
            var configuration = new DatabaseAccess(connection);
            var dataStores = configuration.DataStores.ToList();
            if (!string.IsNullOrEmpty(configuration.LastError))
            {
                Console.Error.WriteLine(configuration.LastError);
                return 2;
            }

            var databases = new List<DatabaseAccess>();
            foreach (var dataStore in dataStores)
            {
                var database = new DatabaseAccess(dataStore.ConnectionString);
                databases.Add(database);
                var loader = new JobLoader(dataStore, database);
                Console.WriteLine("Data store {0}:", dataStore.Name);
                foreach (var job in loader.Load().ToList())
                {
                    Console.WriteLine("  job {0} '{1}': {2} task(s)", job.Id, job.Label, job.Tasks.Count);
                    Watch(loader, job);
                }

                foreach (var group in new CachedCompoundGroupLoader(dataStore, database).Load())
                {
                    Console.WriteLine("  cache group {0} '{1}'", group.Id, group.Label);
                    lock (Schedules)
                    {
                        Schedules.Add(group.Schedule);
                    }
                }
            }

            var cancel = new CancellationTokenSource();
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                cancel.Cancel();
            };
            if (!once)
            {
                new Thread(() =>
                {
                    while (Console.In.ReadLine() != null)
                    {
                    }

                    cancel.Cancel();
                }) { IsBackground = true }.Start();
            }

            // The settings are read once: System.config is loaded on first use and then kept.
            var mailServer = MailHelper.GetMailServerConfiguration(systemSettings);
            var workers = new List<Task>();
            var lastPass = DateTime.Now - PassInterval;
            do
            {
                var now = DateTime.Now;
                workers.AddRange(StartDueSchedules(lastPass, now, cancel.Token));
                lastPass = now;
                if (once)
                {
                    Task.WaitAll(workers.ToArray());
                }

                foreach (var database in databases)
                {
                    new MailQueue().SendAllMail(database, mailServer);
                    FetchReflexData(database);
                }
            }
            while (!once && !cancel.Token.WaitHandle.WaitOne(PassInterval));

            Task.WaitAll(workers.ToArray());
            return 0;
        }

        /// <summary>
        /// Stores the hub's latest data for a data store that holds Reflex settings; the fetch
        /// logs its own outcome, a refusal included, before it throws.
        /// </summary>
        private static void FetchReflexData(DatabaseAccess database)
        {
            if (!new DatabaseSettings(database).GetAllDatabaseSettings().Any(s => s.Context == "Reflex"))
            {
                return;
            }

            try
            {
                new ReflexIntegration().SaveLatestData(database, Console.WriteLine);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Watches the job's schedule; once a run has completed, the loader refreshes this same job
        /// (with a new schedule), whose schedule then takes the old one's place.
        /// </summary>
        private static void Watch(JobLoader loader, IJob job)
        {
            lock (Schedules)
            {
                Schedules.Add(job.Schedule);
            }

            job.Completed += (sender, e) =>
            {
                var finished = job.Schedule;
                lock (Schedules)
                {
                    // Jobs of one loader may complete together, and the loader is not thread-safe.
                    loader.Load(job.Id.Value);
                    Schedules.Remove(finished);
                    Schedules.Add(job.Schedule);
                }
            };
        }

        /// <summary>
        /// Starts, each on its own worker, every schedule whose next start after the last pass has
        /// come and that can be running now.
        /// </summary>
        private static IEnumerable<Task> StartDueSchedules(DateTime lastPass, DateTime now, CancellationToken token)
        {
            var started = new List<Task>();
            lock (Schedules)
            {
                // A job or cache group whose schedule is missing from the database has none.
                foreach (var schedule in Schedules.Where(s => s != null && !Running.Contains(s)))
                {
                    var range = schedule.GetNextStartRangeFrom(lastPass);
                    if (range == null || range.Start > now || !schedule.CanBeRunning(now))
                    {
                        continue;
                    }

                    Running.Add(schedule);
                    started.Add(Task.Run(() => Run(schedule, token)));
                }
            }

            return started;
        }

        private static void Run(ISchedule schedule, CancellationToken token)
        {
            try
            {
                schedule.QueueAction?.Invoke(token);
                schedule.StartAction?.Invoke(token);
            }
            catch (Exception ex)
            {
                Log.General.Error(typeof(Program).CreateLogEntry("ScheduleRun", "The run of schedule '{0}' failed. The error was:\r\n{1}", null, schedule.Name, ex));
            }
            finally
            {
                lock (Schedules)
                {
                    Running.Remove(schedule);
                }
            }
        }
    }
}
