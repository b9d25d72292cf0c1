using System;
using System.Data.SqlClient;
using System.Linq;
using Acquire.Library.Automation;
using Acquire.Library.Database;
using Acquire.Library.Mail;
using Xunit;

namespace Acquire.Tests.Database
{
    /// <summary>
    /// The library's own database calls against the SQL Server stand-in.
    /// </summary>
    [Collection(SqlServerCollection.Name)]
    public class DatabaseAccessTests
    {
        private readonly SqlServerFixture database;

        public DatabaseAccessTests(SqlServerFixture database)
        {
            this.database = database;
        }

        /// <summary>SqlClient takes the Data Source/Initial Catalog keywords that DatabaseId reads.</summary>
        private string ConnectionString => new SqlConnectionStringBuilder(database.ConnectionString).ConnectionString;

        [Fact]
        public void DataStoresAndDiagnosticsAnswer()
        {
            // The row stores the fixture's own connection string, so the Location and Database
            // parsed from it below must match the fixture's server and catalog.
            Execute($"INSERT INTO [AcqIntegration].[DataStore] ([DataStoreId], [Name], [Description], [ConnectionDetails]) VALUES (71, 'Store', 'Main', '{database.ConnectionString}')");
            var db = new DatabaseAccess(ConnectionString);

            // StoreIdentifier is the DataStoreId as text, so store 71 is matched as "71".
            var store = db.DataStores.Single(s => s.StoreIdentifier == "71");
            Assert.Equal(database.ConnectionString, store.ConnectionString);
            Assert.Equal("Acquire", store.Database);
            // Location keeps the port after the comma, so only the host part is fixed here.
            Assert.StartsWith("127.0.0.1,", store.Location);

            Assert.NotEqual(string.Empty, db.GetDbmsVersion());
            // Both checks hold only while the fixture logs in as the database owner and a server
            // administrator.
            Assert.True(db.IsDbOwner());
            Assert.True(db.IsAdministrator());
            // LastError stays empty only while no call above has failed.
            Assert.Equal(string.Empty, db.LastError);
            // DatabaseId is built from the server and catalog alone, so no user or password from
            // the connection string shows in it.
            Assert.Equal($"Data Source={store.Location};Initial Catalog=Acquire", db.DatabaseId);

            // The last key of a connection string needs no semicolon after it.
            Execute("INSERT INTO [AcqIntegration].[DataStore] ([DataStoreId], [Name], [Description], [ConnectionDetails]) VALUES (72, 'Bare', '', 'Server=127.0.0.1;Database=Bare')");
            // Store 72 is inserted after DataStores was first read, so it is fetched through
            // RetrieveDataStores.
            var bare = db.RetrieveDataStores().Single(s => s.StoreIdentifier == "72");
            // The Server and Database keys give Location and Database as Data Source and Initial
            // Catalog do, and this Location has no port.
            Assert.Equal(new[] { "127.0.0.1", "Bare" }, new[] { bare.Location, bare.Database });
        }

        [Fact]
        public void JobWithTasksScheduleAndMailIsSavedLoadedAndDeleted()
        {
            var db = new DatabaseAccess(ConnectionString);
            var mail = new MailTemplateModel("Done", MailTriggerEventType.Success, new MailModel { ToAddresses = "a@example.com", Subject = "Done" });
            // The template is saved first because the task and the job refer to its generated id.
            mail.Save(db);
            // LastError is the assertion message, so a failed save shows its reason.
            Assert.True(mail.MailTemplateId > 0, db.LastError);

            var job = Job.Create("Nightly");
            job.Description = "Exports";
            job.SendMail = true;
            job.Properties["Owner"] = "ops";
            job.Schedule = new Schedule { Name = "Every 2 days", StartDate = DateTime.Today, StartTime = new TimeSpan(9, 30, 0), Duration = TimeSpan.FromHours(1) };
            job.Schedule.Interval.RecurrenceType = RecurrenceType.EveryNDays;
            job.Schedule.Interval.Interval = 2;
            job.Tasks.Add(new AcquireJobTask("Export", "First", true, 1, true, false, new byte[] { 1, 2 }, mailTemplateIds: new[] { mail.MailTemplateId.Value }));
            job.Tasks.Add(new AcquireJobTask("Import", "Second", false, 2, false, true, new byte[] { 3 }));
            job.MailTemplateIds.Add(mail.MailTemplateId.Value);
            // Save gives the job its Id, which every load below uses.
            db.Save(job);

            var loader = new JobLoader(null, db);
            loader.Load();
            // A second Load on the same loader must still list the job exactly once.
            Assert.Single(loader.Load(), j => j.Id == job.Id);

            var loaded = new JobLoader(null, db).Load(job.Id.Value);
            Assert.Equal(new object[] { "Nightly", "Exports", true, "ops" }, new object[] { loaded.Label, loaded.Description, loaded.SendMail, loaded.Properties["Owner"] });
            Assert.Equal(new[] { "Export", "Import" }, loaded.Tasks.Select(t => t.Label));
            Assert.Equal(new byte[] { 1, 2 }, loaded.Tasks.First().PackageData);
            // Only the first task has a mail template; the second was built without one.
            Assert.Equal(new[] { mail.MailTemplateId.Value }, loaded.Tasks.First().MailTemplateIds);
            Assert.Equal(new[] { mail.MailTemplateId.Value }, loaded.MailTemplateIds);
            Assert.Equal(RecurrenceType.EveryNDays, loaded.Schedule.Interval.RecurrenceType);
            Assert.Equal(2, loaded.Schedule.Interval.Interval);
            Assert.Equal(TimeSpan.FromHours(1), loaded.Schedule.Duration);
            Assert.Contains(MailTemplateExtensions.GetMailTemplates(db), t => t.MailTemplateId == mail.MailTemplateId && t.MailModel.Subject == "Done");

            loaded.Schedule.IsEnabled = false;
            // EnableSchedule writes only the schedule's flag; a new loader then reads it from the
            // database, not from the objects in memory.
            db.EnableSchedule(loaded.Schedule);
            loaded = new JobLoader(null, db).Load(job.Id.Value);
            Assert.False(loaded.Schedule.IsEnabled);

            loaded.Label = "Weekly";
            // Saving with a task removed must delete that task's row, not only update the rows
            // left.
            loaded.Tasks.Remove(loaded.Tasks.Last());
            db.Save(loaded);
            loaded = new JobLoader(null, db).Load(job.Id.Value);
            Assert.Equal("Weekly", loaded.Label);
            Assert.Equal(new[] { "Export" }, loaded.Tasks.Select(t => t.Label));

            db.Delete(loaded);
            Assert.Equal(string.Empty, db.LastError);
            // Delete must take the job, its tasks and its schedule together; the schedule is
            // looked up by a filter on SCHEDULEID.
            Assert.Null(db.LoadJob(job.Id.Value));
            Assert.Empty(db.LoadTasks(job.Id.Value));
            Assert.Empty(db.LoadSchedules("[SCHEDULEID] = " + loaded.Schedule.Id));
        }

        [Fact]
        public void JobSavedAgainKeepsAllItsTasks()
        {
            var db = new DatabaseAccess(ConnectionString);
            var job = Job.Create("Many tasks");
            job.Description = "";
            job.Schedule.Name = "Many tasks";
            // Many tasks, numbered 1 to 256.
            for (var i = 1; i <= 256; i++)
            {
                job.Tasks.Add(new AcquireJobTask("Task " + i, "", true, i, false, false, new byte[] { 1 }));
            }

            db.Save(job);
            // A second save of the same job must neither duplicate nor drop tasks: the count stays
            // 256, not 512 or 0.
            db.Save(job);
            Assert.Equal(256, db.LoadTasks(job.Id.Value).Count);
        }

        /// <summary>A task with a null Description is refused at save, as SQL Server refuses it, not stored to fail at load.</summary>
        [Fact]
        public void TaskWithoutDescriptionIsRefusedAtSave()
        {
            var db = new DatabaseAccess(ConnectionString);
            var job = Job.Create("Undescribed task");
            job.Description = "";
            job.Schedule.Name = "Once";
            job.Tasks.Add(new AcquireJobTask("Export", null, true, 1, true, false, new byte[] { 1 }));

            // Save records the SqlException in LastError with the prefix "Error saving job: " and
            // then throws it on to the caller.
            var error = Assert.Throws<SqlException>(() => db.Save(job));
            // 8178 is the SQL Server error for a parameter that was not supplied, whose text is
            // checked next.
            Assert.Equal(8178, error.Number);
            Assert.EndsWith("expects the parameter '@d', which was not supplied.", error.Message);
            Assert.Equal("Error saving job: " + error.Message, db.LastError);
        }

        [Fact]
        public void CacheGroupIsSavedAndLoaded()
        {
            var db = new DatabaseAccess(ConnectionString);
            // A Guid in the label keeps it unique in the database the collection shares. The group
            // starts with id -1, and Save must give it a positive one.
            var group = new CachedCompoundGroup(-1, null, db) { Label = "Forms " + Guid.NewGuid(), Description = "Nightly cache", Schedule = new Schedule { Name = "Once" }, SendMail = true };
            group.FormDefs.Add(new FormDef("Drilling", "Collars", true));
            group.FormDefs.Add(new FormDef("Drilling", "Samples", false));
            group.MailTemplateIds.Add(9);
            group.Save();
            Assert.True(group.Id > 0, db.LastError);

            var loaded = new CachedCompoundGroupLoader(null, db).Load(group.Id.Value);
            Assert.Equal(new object[] { group.Label, "Nightly cache", true }, new object[] { loaded.Label, loaded.Description, loaded.SendMail });
            // Each form's Enabled flag comes back, in the order the forms were added.
            Assert.Equal(new[] { "Collars:True", "Samples:False" }, loaded.FormDefs.Select(f => f.Name + ":" + f.Enabled));
            Assert.Equal(group.Schedule.Id, loaded.Schedule.Id);
            Assert.Equal(new[] { 9 }, loaded.MailTemplateIds);
            Assert.Contains(new CachedCompoundGroupLoader(null, db).Load(), g => g.Id == group.Id);
        }

        [Fact]
        public void RunHistoryIsLoggedLoadedAndDeleted()
        {
            var db = new DatabaseAccess(ConnectionString);
            var job = Job.Create("History");
            job.Description = "";
            job.Schedule.Name = "History";
            db.Save(job);

            // The run is saved without a status, and LoadActiveRun must still find it as the job's
            // active run.
            db.Save(new JobRun(job.Id, db) { TimeStarted = DateTime.Now.AddMinutes(-1) });
            var active = JobRun.LoadActiveRun(job.Id, db);
            active.Label = "History";
            active.Status = Job.Status.Running;
            active.TimeStarted = DateTime.Now.AddMinutes(-1);
            active.TaskRuns.Add(new TaskRun(5) { Status = AcquireJobTask.Status.Succeeded });
            active.Save();
            // Reloaded so the status and task run are read back from the database.
            active = JobRun.LoadActiveRun(job.Id, db);
            Assert.Equal(Job.Status.Running, active.Status);
            Assert.Equal(AcquireJobTask.Status.Succeeded, active.TaskRuns.Single().Status);

            Assert.True(active.InsertLog(), db.LastError);
            // A log row for the same job under context "Other" is not a run, so history still
            // holds a single entry.
            db.AddLog("Other", 2, "Other", "", null, null, job.Id);
            var history = JobRun.LoadHistory(job.Id, db);
            Assert.Equal("History", history.Single().Label);
            // A from-time of now leaves out the run that started a minute earlier.
            Assert.Empty(JobRun.LoadHistory(job.Id, db, DateTime.Now));
            // A window of one hour either side takes it in.
            Assert.Single(JobRun.LoadHistory(job.Id, db, DateTime.Now.AddHours(-1), DateTime.Now.AddHours(1)));

            JobRun.DeleteRunHistory(job.Id, db);
            Assert.Equal(string.Empty, db.LastError);
            Assert.Empty(JobRun.LoadHistory(job.Id, db));
            // DeleteRunHistory removes the runs but leaves the "Other" log row.
            Assert.Single(db.LoadLogs(job.Id.Value, null, null));

            // A cutoff one minute ahead, limited to context "Other", removes that remaining row.
            db.DeleteOldLogs(null, DateTime.Now.AddMinutes(1), "Other");
            Assert.Equal(string.Empty, db.LastError);
            Assert.Empty(db.LoadLogs(job.Id.Value, null, null));
        }

        /// <summary>
        /// Runs raw SQL on its own connection, so the setup does not go through the DatabaseAccess
        /// under test.
        /// </summary>
        private void Execute(string sql)
        {
            using (var connection = new SqlConnection(database.ConnectionString))
            using (var command = new SqlCommand(sql, connection))
            {
                connection.Open();
                command.ExecuteNonQuery();
            }
        }
    }

    /// <summary>A database of its own, where a table the code uses is missing.</summary>
    public class DatabaseErrorTests : IClassFixture<SqlServerFixture>
    {
        private readonly SqlServerFixture database;

        public DatabaseErrorTests(SqlServerFixture database)
        {
            this.database = database;
        }

        [Fact]
        public void MissingTableReachesTheCodeAsSqlException()
        {
            // The table is dropped only in this class's own fixture database, not in the one the
            // collection shares.
            using (var connection = new SqlConnection(database.ConnectionString))
            using (var command = new SqlCommand("DROP TABLE [dbo].[AUTO_JOB]", connection))
            {
                connection.Open();
                command.ExecuteNonQuery();
            }

            var db = new DatabaseAccess(database.ConnectionString);
            // LoadJobs returns an empty list and records the error in LastError, while Save below
            // throws.
            Assert.Empty(db.LoadJobs());
            Assert.Contains("AUTO_JOB", db.LastError);
            var job = Job.Create("x");
            job.Description = "";
            job.Schedule.Name = "x";
            Assert.Throws<SqlException>(() => db.Save(job));
            Assert.Contains("AUTO_JOB", db.LastError);
        }
    }
}
