/*
 * Builds one scenario for the whole class in the OnePass fixture: a fresh database holding a data
 * store row, four jobs and a cache group scheduled for today, two queued mails, and an SMTP
 * process writing what it receives into a folder. It then runs the service's Main once with --once
 * against a System.config pointing at all of these. The tests only inspect what that single pass
 * left: run history, job state, mail files, the mail queue, logs and cache group log rows. Because
 * xUnit builds one OnePass for the class, every test shares that pass and must not change its
 * data.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Acquire.Library.Automation;
using Acquire.Library.Database;
using Acquire.Library.Mail;
using Acquire.Tests.Database;
using Xunit;

namespace Acquire.Tests.Service
{
    /// <summary>
    /// One pass of the service (AcquireService.exe --once) against a data store holding jobs and
    /// a cache group that are due now, with the client and SMTP stand-ins.
    /// </summary>
    public class ServiceTests : IClassFixture<ServiceTests.OnePass>
    {
        private readonly OnePass pass;

        public ServiceTests(OnePass pass)
        {
            this.pass = pass;
        }

        [Fact]
        public void DueJobRunsItsTasksLogsTheRunAndSendsItsMail()
        {
            // The exit code is 0 even though the Broken and Lenient jobs fail, so task failures do
            // not reach it.
            Assert.Equal(0, pass.ExitCode);
            // Only one Nightly run is recorded, so the pass starts a due job once.
            var run = Assert.Single(JobRun.LoadHistory(pass.Nightly, pass.Database));
            Assert.Equal(Job.Status.Succeeded, run.Status);
            Assert.All(run.TaskRuns, t => Assert.Equal(AcquireJobTask.Status.Succeeded, t.Status));
            // SaveJob gives every job exactly two tasks.
            Assert.Equal(2, run.TaskRuns.Count);

            var job = new JobLoader(pass.DataStore, pass.Database).Load(pass.Nightly);
            Assert.NotNull(job.LastStartTime);
            Assert.NotNull(job.LastSuccessfulTime);
            // The test expects the schedule from DueNow to be disabled once the job has run.
            Assert.False(job.Schedule.IsEnabled);
            // No active run remains, so the run is closed as well as recorded.
            Assert.Null(JobRun.LoadActiveRun(pass.Nightly, pass.Database));

            // The SMTP process writes each message it receives as a file in MailFolder; the
            // template mail and the queued report are both expected there, the report with its
            // attachment's name.
            var mail = Directory.GetFiles(pass.MailFolder).Select(File.ReadAllText).ToList();
            Assert.Contains(mail, m => m.Contains("Subject: Nightly done"));
            Assert.Contains(mail, m => m.Contains("Subject: Report") && m.Contains("report.csv"));
            // The queue ends empty although the Stray message cannot be sent.
            Assert.Empty(pass.Database.LoadMailQueue());
            Assert.Contains(pass.Database.LoadLogs("Queued Mail Message"), l => ((string)l["LOGDETAILS"]).Contains("Report"));
        }

        [Fact]
        public void FailingTaskWithStopOnErrorEndsTheRunFailed()
        {
            var run = Assert.Single(JobRun.LoadHistory(pass.Broken, pass.Database));
            Assert.Equal(Job.Status.Failed, run.Status);
            // Statuses are ordered by RunOrderNumber so that index 0 is the task with the empty
            // package.
            var tasks = run.TaskRuns.OrderBy(t => t.RunOrderNumber).Select(t => t.Status).ToList();
            Assert.Equal(AcquireJobTask.Status.Failed, tasks[0]);
            // DoesNotContain rather than a count, because with stop on error the second task is
            // not required to have any particular status.
            Assert.DoesNotContain(AcquireJobTask.Status.Succeeded, tasks);
        }

        /// <summary>A run left active by a stopped service is ended Cancelled before the next run starts.</summary>
        [Fact]
        public void FailingTaskWithoutStopOnErrorEndsTheRunFailedAfterTheRest()
        {
            var runs = JobRun.LoadHistory(pass.Lenient, pass.Database);
            // OrderBy makes the check independent of the order runs are loaded in; the expected
            // array is written in that sorted order, the Cancelled run being the one left active
            // by the fixture.
            Assert.Equal(new[] { Job.Status.Failed, Job.Status.Cancelled }, runs.Select(r => r.Status).OrderBy(s => s).ToArray());
            // Without stop on error the second task still runs and succeeds after the first fails.
            var tasks = runs.Single(r => r.Status == Job.Status.Failed).TaskRuns.OrderBy(t => t.RunOrderNumber).Select(t => t.Status).ToArray();
            Assert.Equal(new[] { AcquireJobTask.Status.Failed, AcquireJobTask.Status.Succeeded }, tasks);
            // A run with any failed task sets no LastSuccessfulTime, even though its second task
            // succeeded.
            Assert.Null(new JobLoader(pass.DataStore, pass.Database).Load(pass.Lenient).LastSuccessfulTime);
        }

        [Fact]
        public void MailThatCannotBeSentIsLoggedAgainstItsJob()
        {
            // Logs are looked up by the Misaddressed job id; its template's ops;geo address is
            // what stops the mail being sent.
            var logs = pass.Database.LoadLogs(pass.Misaddressed, null, null);
            Assert.Contains(logs, l => (string)l["MESSAGE"] == "Mail in queue could not be sent");
        }

        [Fact]
        public void DueCacheGroupRunsAndIsLogged()
        {
            using (var connection = new SqlConnection(pass.ConnectionString))
            using (var count = new SqlCommand("select count(*) from [dbo].[AUTO_CACHEGROUPLOG] where [CACHEGROUPID] = @id", connection))
            {
                connection.Open();
                count.Parameters.AddWithValue("@id", pass.CacheGroup);
                // The pass leaves two AUTO_CACHEGROUPLOG rows for the due group.
                Assert.Equal(2, (int)count.ExecuteScalar());
            }
        }

        /// <summary>Sets up the data store, runs the service once and keeps what it left.</summary>
        public sealed class OnePass : IDisposable
        {
            /// <summary>
            /// Each OnePass owns its own database and disposes it in Dispose.
            /// </summary>
            private readonly SqlServerFixture sqlServer = new SqlServerFixture();
            private readonly Process smtp;

            public OnePass()
            {
                var folder = Path.Combine(Path.GetTempPath(), "Acquire.Tests.Service." + Guid.NewGuid().ToString("N"));
                MailFolder = Path.Combine(folder, "mail");
                var smtpPort = SqlServerFixture.FreePort();
                // Starts the built Smtp.dll under dotnet with the port and mail folder as
                // arguments; the path expects a Debug net10.0 build under stubs/Smtp at the
                // repository root.
                smtp = Process.Start(new ProcessStartInfo("dotnet", $"\"{Path.Combine(SqlServerFixture.FindRoot(), "stubs", "Smtp", "bin", "Debug", "net10.0", "Smtp.dll")}\" {smtpPort} \"{MailFolder}\"")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                });
                // Blocks until the SMTP process prints its first line, so it is listening before
                // the service sends any mail.
                smtp.StandardOutput.ReadLine();

                // This one string becomes the data store's ConnectionDetails, the tests'
                // DatabaseAccess and ConfigurationConnection in System.config, so the service and
                // the tests reach the same database.
                ConnectionString = sqlServer.ConnectionString + ";";
                using (var connection = new SqlConnection(ConnectionString))
                using (var insert = new SqlCommand("insert into [AcqIntegration].[DataStore] ([DataStoreId], [Name], [Description], [ConnectionDetails]) values (1, 'Store', '', @cs)", connection))
                {
                    connection.Open();
                    insert.Parameters.AddWithValue("@cs", ConnectionString);
                    insert.ExecuteNonQuery();
                }

                Database = new DatabaseAccess(ConnectionString);
                // Single throws unless the row inserted above is the only data store.
                DataStore = Database.DataStores.Single();
                var template = new MailTemplateModel("Done", MailTriggerEventType.Success, new MailModel { ToAddresses = "ops@localhost", Subject = "Nightly done", Body = "Ran." });
                template.Save(Database);
                // Nightly's tasks both get one-byte packages and its mail template, so a
                // successful run sends Nightly done.
                Nightly = SaveJob("Nightly", template.MailTemplateId.Value, new byte[] { 1 }, new byte[] { 2 });
                // Broken's first task has an empty package, so it fails, and with stop on error
                // the run ends there.
                Broken = SaveJob("Broken", null, new byte[0], new byte[] { 2 });
                var misaddressed = new MailTemplateModel("Bad", MailTriggerEventType.Success, new MailModel { ToAddresses = "ops;geo", Subject = "Unsent" });
                misaddressed.Save(Database);
                // Misaddressed can run, but its template's address cannot be sent, which is logged
                // against this job.
                Misaddressed = SaveJob("Misaddressed", misaddressed.MailTemplateId.Value, new byte[] { 1 }, new byte[] { 2 });
                // Lenient has no stop on error, so its second task runs after the first fails.
                Lenient = SaveJob("Lenient", null, new byte[0], new byte[] { 2 }, false);
                // A run with a start time and no end is saved as still active; the pass is
                // expected to end it Cancelled before starting Lenient's new run.
                Database.Save(new JobRun(Lenient, Database) { TimeStarted = DateTime.Now.AddHours(-1) });

                var group = new CachedCompoundGroup(-1, DataStore, Database) { Label = "Forms", Description = "", Schedule = DueNow() };
                group.FormDefs.Add(new FormDef("Drillhole", "Collar", true));
                group.Save();
                CacheGroup = group.Id.Value;

                // Mail queued by hand, naming no job, that cannot be sent does not hold up the rest.
                new MailQueue().AddMessage(Database, new MailModel { ToAddresses = "ops;geo", Subject = "Stray", Context = "manual" });
                var report = new MailModel { ToAddresses = "ops@localhost", Subject = "Report", Body = "Attached." };
                report.Attachments.Add(new MailAttachmentModel { Name = "report.csv", AttachmentData = new byte[] { 97, 44, 98 } });
                // The report carries a three-byte attachment and names no job.
                new MailQueue().AddMessage(Database, report);

                var config = Path.Combine(folder, "System.config");
                File.WriteAllText(config, $@"<?xml version=""1.0"" encoding=""utf-8""?>
<configuration>
  <configSections>
    <sectionGroup name=""userSettings"" type=""System.Configuration.UserSettingsGroup, System"">
      <section name=""System"" type=""System.Configuration.ClientSettingsSection, System"" allowExeDefinition=""MachineToLocalUser"" />
    </sectionGroup>
  </configSections>
  <userSettings>
    <System>
      <setting name=""ConfigurationConnection"" serializeAs=""String""><value>{ConnectionString}</value></setting>
      <setting name=""MailServerName"" serializeAs=""String""><value>127.0.0.1</value></setting>
      <setting name=""MailServerPort"" serializeAs=""String""><value>{smtpPort}</value></setting>
      <setting name=""MailServerFromAddress"" serializeAs=""String""><value>automation@localhost</value></setting>
    </System>
  </userSettings>
</configuration>");
                // Main runs in this process, so the constructor returns only after the whole pass
                // ends; the tests read only what the pass left behind.
                ExitCode = Acquire.Service.Program.Main(new[] { config, "--once" });
            }

            public string ConnectionString { get; }

            public DatabaseAccess Database { get; }

            public IDataStore DataStore { get; }

            public string MailFolder { get; }

            public int Nightly { get; }

            public int Broken { get; }

            public int Misaddressed { get; }

            public int Lenient { get; }

            public int CacheGroup { get; }

            public int ExitCode { get; }

            public void Dispose()
            {
                // The SMTP process is killed before the database is disposed.
                smtp.Kill();
                smtp.Dispose();
                sqlServer.Dispose();
            }

            private static Schedule DueNow()
            {
                // StartDate is today at midnight, so the start has already passed when the service
                // runs.
                return new Schedule { Name = "now", StartDate = DateTime.Today, StartTime = TimeSpan.Zero };
            }

            /// <summary>A task with an empty package is one the client cannot load.</summary>
            private int SaveJob(string label, int? template, byte[] first, byte[] second, bool stopOnError = true)
            {
                var job = Job.Create(label);
                job.Description = label;
                job.Schedule = DueNow();
                job.SendMail = template.HasValue;
                if (template.HasValue)
                {
                    job.MailTemplateIds.Add(template.Value);
                }

                job.Tasks.Add(new AcquireJobTask("First", "", true, 1, stopOnError, false, first));
                job.Tasks.Add(new AcquireJobTask("Second", "", true, 2, stopOnError, false, second));
                Database.Save(job);
                return job.Id.Value;
            }
        }
    }
}
