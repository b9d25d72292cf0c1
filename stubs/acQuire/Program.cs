// Stand-in for the desktop client (acQuire.exe) that the automation service starts. It does not
// run packages: "/ExecuteTask job,task" marks the task Succeeded in the job's active run,
// "/FinalizeJob job" queues the job's mail templates, and "/CacheGroup id" succeeds. Exit codes
// are the ones AcquireJobTask.ParseExitCode reads.
using System;
using System.Linq;
using Acquire.Library.Automation;
using Acquire.Library.Database;
using Acquire.Library.Mail;

namespace Acquire.ClientStandIn
{
    public static class Program
    {
        private const int ConnectFailed = 2;
        private const int JobNotLoaded = 4;
        private const int TaskNotLoaded = 5;
        private const int MailFailed = 7;

        public static int Main(string[] args)
        {
            var connection = ArgumentAfter(args, "/StoreConnection");
            if (connection == null)
            {
                return ConnectFailed;
            }

            var database = new DatabaseAccess(connection);
            var task = ArgumentAfter(args, "/ExecuteTask");
            if (task != null)
            {
                var ids = task.Split(',').Select(int.Parse).ToArray();
                return ExecuteTask(database, ids[0], ids[1]);
            }

            var job = ArgumentAfter(args, "/FinalizeJob");
            if (job != null)
            {
                return FinalizeJob(database, int.Parse(job));
            }

            return ArgumentAfter(args, "/CacheGroup") != null ? 0 : JobNotLoaded;
        }

        /// <summary>A task without a package cannot be loaded, so it fails as the client would.</summary>
        private static int ExecuteTask(DatabaseAccess database, int jobId, int taskId)
        {
            var run = JobRun.LoadActiveRun(jobId, database);
            if (run == null)
            {
                return JobNotLoaded;
            }

            var task = database.LoadTasks(jobId).FirstOrDefault(row => DatabaseAccess.GetIntFromObject(row["JOBTASKID"]) == taskId);
            var taskRun = run.TaskRuns.FirstOrDefault(t => t.TaskId == taskId);
            if (task == null || taskRun == null || !(task["PACKAGEBINARYVALUE"] is byte[] package) || package.Length == 0)
            {
                return TaskNotLoaded;
            }

            taskRun.Status = AcquireJobTask.Status.Succeeded;
            run.Save();
            return 0;
        }

        private static int FinalizeJob(DatabaseAccess database, int jobId)
        {
            var templateIds = database.LoadJobMails(jobId).Select(row => DatabaseAccess.GetIntFromObject(row["MAILTEMPLATEID"])).ToList();
            var queue = new MailQueue();
            try
            {
                foreach (var template in MailTemplateExtensions.GetMailTemplates(database).Where(t => templateIds.Contains(t.MailTemplateId ?? 0)))
                {
                    // The service reads the job back from the context when the mail cannot be sent.
                    template.MailModel.Context = "jobid:" + jobId;
                    queue.AddMessage(database, template.MailModel);
                }
            }
            catch (Exception)
            {
                return MailFailed;
            }

            return 0;
        }

        private static string ArgumentAfter(string[] args, string name)
        {
            var index = Array.FindIndex(args, a => string.Equals(a, name, StringComparison.OrdinalIgnoreCase));
            return index >= 0 && index + 1 < args.Length ? args[index + 1] : null;
        }
    }
}
