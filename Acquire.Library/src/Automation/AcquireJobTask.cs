namespace Acquire.Library.Automation
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Text;
    using System.Threading;

    using Acquire.Library.Database;
    using Acquire.Library.Utilities;

    using Microsoft.Win32;

    /// <summary>
    /// Acquire Job task class.
    /// </summary>
    public class AcquireJobTask
    {
        /// <summary>
        /// These are set only by the datarow constructor. They remain null when the task is built
        /// from plain values.
        /// </summary>
        private readonly IDataStore dataStore;
        private readonly IDatabaseAccess dataAccessProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="AcquireJobTask" /> class.
        /// </summary>
        /// <param name="label"></param>
        /// <param name="description"></param>
        /// <param name="isEnabled"></param>
        /// <param name="orderNumber"></param>
        /// <param name="stopOnError"></param>
        /// <param name="sendMail"></param>
        /// <param name="packageData">The data binary.</param>
        /// <param name="id">The id if the task (optional).</param>
        /// <param name="mailTemplateIds"></param>
        public AcquireJobTask(string label, string description, bool isEnabled, int orderNumber, bool stopOnError, bool sendMail, byte[] packageData = null, int? id = null, IEnumerable<int> mailTemplateIds = null)
        {
            this.Label = label;
            this.Description = description;
            this.IsEnabled = isEnabled;
            this.OrderNumber = orderNumber;
            this.StopOnError = stopOnError;
            this.SendMail = sendMail;
            this.PackageData = packageData;
            this.Id = id;

            if (mailTemplateIds != null)
            {
                // Template ids are added to the existing collection, which the property
                // initializer has already created.
                CollectionUtilities.AddRange(this.MailTemplateIds, mailTemplateIds);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AcquireJobTask" /> class.
        /// </summary>
        public AcquireJobTask(Dictionary<string, object> datarow, IDataStore dstore, IDatabaseAccess dProvider)
        {
            // Column names must match the job task row exactly. A missing key, or a DBNull in a
            // bool or byte[] column, throws here.
            this.Id = DatabaseAccess.GetIntFromObject(datarow["JOBTASKID"]);
            this.Label = datarow["LABEL"].ToString();
            this.Description = datarow["DESCRIPTION"].ToString();
            this.IsEnabled = (bool)datarow["ISENABLED"];
            this.OrderNumber = DatabaseAccess.GetIntFromObject(datarow["ORDERNUMBER"]);
            this.PackageData = (byte[])datarow["PACKAGEBINARYVALUE"];
            this.StopOnError = (bool)datarow["STOPONERROR"];
            this.SendMail = (bool)datarow["SENDMAIL"];
            this.dataStore = dstore;
            this.dataAccessProvider = dProvider;

            // Mail templates are loaded only when the row supplied an id, using the data provider
            // passed in.
            if (this.Id.HasValue)
            {
                foreach (Dictionary<string, object> refMailTable in dataAccessProvider.LoadTaskMails(this.Id.Value))
                {
                    this.MailTemplateIds.Add(DatabaseAccess.GetIntFromObject(refMailTable["MAILTEMPLATEID"]));
                }
            }
        }

        /// <summary>
        /// Acquire JobTask status
        /// </summary>
        public enum Status
        {
            /// <summary>
            /// The running status
            /// </summary>
            Running,
            
            /// <summary>
            /// The succeeded status
            /// </summary>
            Succeeded,

            /// <summary>
            /// The failed status
            /// </summary>
            Failed,
            
            /// <summary>
            /// The cancelled status
            /// </summary>
            Cancelled,

            /// <summary>
            /// The Disabled status
            /// </summary>
            Disabled,

            /// <summary>
            /// The NotRun status
            /// </summary>
            NotRun
        }

        /// <summary>
        /// Gets or sets the task id.
        /// </summary>
        public int? Id { get; internal set; }

        /// <summary>
        /// Gets or sets the task label.
        /// </summary>
        public string Label { get; set; }

        /// <summary>
        /// Gets or sets the task description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether enabled.
        /// </summary>
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Gets or sets the task order 
        /// </summary>
        public int OrderNumber { get; set; }

        /// <summary>
        /// Gets or sets the job .aqpkg binary data.
        /// </summary>
        public byte[] PackageData { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the task should stop from of an error .
        /// </summary>
        public bool StopOnError { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the task should send the completion email.
        /// </summary>
        public bool SendMail { get; set; }

        /// <summary>
        /// Gets The mail template ids.
        /// </summary>
        public ICollection<int> MailTemplateIds { get; } = new List<int>();

        /// <summary>
        /// Run this task in acquire.
        /// </summary>
        /// <returns></returns>
        public virtual int Run(IDataStore store, int jobId, IList<string> warningsBuffer, IList<string> detailsBuffer, CancellationToken token)
        {
            // An empty path from GetAcquirePath fails File.Exists, so it reports a missing
            // installation.
            var acqueryPath = GetAcquirePath();

            if (!File.Exists(acqueryPath))
            {
                throw new InvalidOperationException(FormattableString.Invariant($"Running acquire for scheduled task '{this.Label}' failed, could not locate a valid acquire installation."));
            }

            var startInfo = new ProcessStartInfo(acqueryPath)
            {
                CreateNoWindow = true,
                UseShellExecute = false,
                ErrorDialog = false,
                WindowStyle = ProcessWindowStyle.Hidden,
                Arguments = FormattableString.Invariant($"/StoreConnection {QuoteArgument(store.ConnectionString)} /ExecuteTask {jobId},{this.Id}")
            };

            using (var proc = Process.Start(startInfo))
            {
                if (proc == null)
                {
                    throw new InvalidOperationException(FormattableString.Invariant($"Running acquire for scheduled task '{this.Label}' failed , could not start acQuire. {startInfo.FileName}"));
                }

                try
                {
                    // Polls every 500 ms rather than blocking, so cancellation is noticed within
                    // about half a second. The client is killed before the cancellation exception
                    // is raised.
                    while (!proc.HasExited)
                    {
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

                // May add warnings, or throw for a failure code, before the code is returned.
                // Callers only see the return value on success or warning-only results.
                ParseExitCode(proc.ExitCode, Id, warningsBuffer, detailsBuffer);

                return proc.ExitCode;
            }
        }

        /// <summary>
        /// Helper to return the Acquire installation path.
        /// </summary>
        /// <returns></returns>
        public static string GetAcquirePath()
        {
            // Search order: next to this assembly, then the package file-association command, then
            // the installer's InstallLocation. The first existing file wins.
            var subPath = @"bin\acQuire.exe";

            var acqueryPath = @"acQuire.exe";

            string executablePath = null;

            var acqueryPathAbsolute = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, acqueryPath);
            if (File.Exists(acqueryPathAbsolute))
            {
                executablePath = acqueryPathAbsolute;
            }

            if (executablePath == null)
            {
                const string AcquireRegistryPath = @"acQuire.Package.File\shell\open\command";
                // The 32-bit registry view is forced, so the lookup finds the client's keys from a
                // 64-bit host as well.
                using (var hkcr = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Registry32))
                {
                    using (var regKeyAcquireInstall = hkcr.OpenSubKey(AcquireRegistryPath, false))
                    {
                        var path = (string)regKeyAcquireInstall?.GetValue(string.Empty);
                        if (path != null && path.IndexOf(subPath, StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            // Cuts the open command just after the last "bin\acQuire.exe",
                            // dropping the arguments and the quote that usually opens the path.
                            path = path.Substring(0, subPath.Length + path.LastIndexOf(subPath, StringComparison.OrdinalIgnoreCase)).TrimStart('"');

                            if (File.Exists(path))
                            {
                                executablePath = path;
                            }
                        }
                    }
                }
            }

            if (executablePath == null)
            {
                const string AcquireRegistryPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{A512A680-66E8-406D-BACC-606CC9A3F562}";
                using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                {
                    using (var regKeyAcquireInstall = hklm.OpenSubKey(AcquireRegistryPath, false))
                    {
                        var installHome = (string)regKeyAcquireInstall?.GetValue("InstallLocation");

                        if (installHome != null)
                        {
                            installHome = Path.Combine(installHome, subPath);

                            if (File.Exists(installHome))
                            {
                                executablePath = installHome;
                            }
                        }
                    }
                }
            }

            // Returns an empty string, never null, when nothing is found. Callers detect this
            // through File.Exists.
            return executablePath ?? String.Empty;
        }

        /// <summary>
        /// Helper to parse an exit code returne from the command line client and throw
        /// an appropriate exception on failures.
        /// </summary>
        /// <param name="exitCode">The exit code.</param>
        /// <param name="taskId">The taskId.</param>
        /// <param name="warningsBuffer"> </param>
        /// <param name="detailsBuffer"> </param>
        public static void ParseExitCode(int exitCode, int? taskId, IList<string> warningsBuffer, IList<string> detailsBuffer)
        {
            // -1 means the client did not start up, so it always throws without splitting.
            if (exitCode == -1)
            {
                //// Failed to initialise acQuire.
                throw new InvalidOperationException(GetAcquireExitCodeDescription(exitCode, taskId, detailsBuffer));
            }

            // A non-zero code packs a warning code in the high 16 bits and an error code in the
            // low 16 bits. For example, 0x00070000 is warning 7 with no error, while 0x00070006
            // also throws for error 6. The value 255 splits to warning 0 and error 255.
            if (exitCode != 0)
            {
                //// Could not determine whether or not the task was successful.
                //// Exit code for checking tasks are made up of two shorts concatenated to make up an integer.

                var warningCode = (short)((exitCode & unchecked((int)0xFFFF0000)) >> 16);

                var errorCode = (short)(exitCode & 0xFFFF);

                // A high-half warning is recorded but does not stop the run. A low-half error
                // throws after the warning has been buffered.
                if (warningCode != 0)
                {
                    warningsBuffer.Add(GetAcquireExitCodeDescription(warningCode, taskId, detailsBuffer));
                }

                if (errorCode != 0)
                {
                    throw new InvalidOperationException(
                        GetAcquireExitCodeDescription(errorCode, taskId, detailsBuffer));
                }
            }
        }

        /// <summary>
        /// Quotes a value as a single command line argument.
        /// </summary>
        /// <param name="value">The value to quote.</param>
        /// <returns>The quoted argument.</returns>
        internal static string QuoteArgument(string value)
        {
            // Follows the Windows argv convention. Backslashes are doubled only before a quote or
            // the closing quote, and each embedded quote is escaped. For example, a\"b becomes
            // "a\\\"b", and a trailing c:\ becomes "c:\\".
            var builder = new StringBuilder("\"");
            var backslashes = 0;
            foreach (var character in value ?? string.Empty)
            {
                if (character == '\\')
                {
                    backslashes++;
                    continue;
                }

                builder.Append('\\', character == '"' ? (backslashes * 2) + 1 : backslashes);
                backslashes = 0;
                builder.Append(character);
            }

            // Doubles trailing backslashes so the closing quote is not read as escaped.
            builder.Append('\\', backslashes * 2);
            builder.Append('"');
            return builder.ToString();
        }
        
        private static string GetAcquireExitCodeDescription(int code, int? taskId, IList<string> detailsBuffer)
        {
            var result = FormattableString.Invariant($"acQuire exited with code {code}: ");
            switch (code)
            {
                case 0:
                    result += "Success.";
                    break;
                case -1:
                    result += "Failed to initialise acQuire4.";
                    break;
                case 1:
                    result += "Failed to locate ODBC matching supplied connection details.";
                    break;
                case 2:
                    result += "Failed to connect to the database.";
                    break;
                case 3:
                    result += "Failed to obtain licence required to run the task.";
                    break;
                case 4:
                    result += "Failed to load the specified job.";
                    break;
                case 5:
                    result += "Failed to load the specified task.";
                    break;
                case 6:
                    result += "Task error.";
                    break;
                case 7:
                    result += "Failed to send mail.";
                    break;
                case 8:
                    result += "Failed to add a task log.";
                    break;
                case 9:
                    result += "The caching failed.";
                    break;
                case 10:
                    result += "Failed to load the caching group.";
                    break;
                case 11:
                    result += "Failed to load the form definition.";
                    break;
                case 255:
                    result += "acQuire suffered an unhandled exception.";
                    break;
                default:
                    result += "Unknown exit code.";
                    break;
            }

            // For any failure the client may leave error text in
            // %TEMP%\AcquireAutomationError.<taskId>, or .-1 when there is no id. The file is read
            // into detailsBuffer and then deleted so a later run doesn't pick it up.
            if (code != 0)
            {
                try
                {
                    var errorFilePath = Path.GetTempPath() +
                             @"AcquireAutomationError." +

                                      (taskId.HasValue ? taskId.Value.ToString() : "-1");

                    var file = File.OpenText(errorFilePath);

                    var fileContents = file.ReadToEnd();

                    file.Close();

                    if (!string.IsNullOrEmpty(fileContents))
                    {
                        detailsBuffer.Add(fileContents);
                    }

                    File.Delete(errorFilePath);
                }
                catch (Exception)
                {
                    // may be unable to access or whatever.
                }

            }

            return result;
        }
    }
}
