namespace Acquire.Library.Automation
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;

    using Acquire.Library.Database;

    using Microsoft.Win32;

    /// <summary>
    /// Class necessary because Executing a txn causes the all subsequent 
    /// SQL execution to only be allowed within a transaction
    /// which prevent us from updating the job status afterwards.
    /// </summary>
    public class AcquireJobFinalizeTask
    {
        /// <summary>
        /// Call after a successful transaction to finalize the job status
        /// </summary>
        /// <param name="store">The <see cref="IDataStore"/>.</param>
        /// <param name="jobId">The job for which to log the task status change</param>
        /// <returns></returns>
        public virtual int Run(IDataStore store, int jobId)
        {
            // This is the same lookup the task runner uses. An empty result fails File.Exists and
            // produces the error below.
            var acqueryPath = AcquireJobTask.GetAcquirePath();

            if (!File.Exists(acqueryPath))
            {
                throw new InvalidOperationException(FormattableString.Invariant($"Running acQuire post-Job finalization failed, could not locate a valid acquire installation."));
            }

            // The client runs hidden with no shell, so no dialog can block an unattended run.
            var startInfo = new ProcessStartInfo(acqueryPath)
            {
                CreateNoWindow = true,
                UseShellExecute = false,
                ErrorDialog = false,
                WindowStyle = ProcessWindowStyle.Hidden,
                Arguments = FormattableString.Invariant($"/StoreConnection {AcquireJobTask.QuoteArgument(store.ConnectionString)} /FinalizeJob {jobId}")
            };

            // Process.Start raises Win32Exception when the executable cannot be launched. That is
            // rethrown with the same message as a null process.
            try
            {

                using (var proc = Process.Start(startInfo))
                {
                    if (proc == null)
                    {
                        throw new InvalidOperationException(FormattableString.Invariant($"Running acQuire post-Job finalization failed, could not start acQuire: '{startInfo.FileName}'"));
                    }

                    // Waits with no timeout and no cancellation, so a hung client blocks this call
                    // indefinitely. The raw exit code is returned without being parsed.
                    proc.WaitForExit();
                    return proc.ExitCode;
                }
            }
            catch (Win32Exception)
            {
                throw new InvalidOperationException(FormattableString.Invariant($"Running acQuire post-Job finalization failed, could not start acQuire: '{startInfo.FileName}'"));
            }


        }
    }
}
