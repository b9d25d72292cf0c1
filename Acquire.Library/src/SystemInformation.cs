/*
 * Gathers facts about the machine and the running process for configuration and diagnostics. These
 * are a suite name read from a config file found by walking up from the executing assembly's
 * folder, default data and license folders, a text dump of environment variables, and whether the
 * current Windows user is an administrator. The user's group names and the .NET versions recorded
 * in the registry are gathered as well. Everything is static: only the suite name is cached,
 * behind a lock, and the other values are recomputed on each access. Failures in the identity,
 * group and registry lookups become fallback results rather than exceptions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using Acquire.Library.Logging;
using Microsoft.Win32;

namespace Acquire.Library
{
    /// <summary>
    /// Information about the system the current application is being run on.
    /// </summary>
    public static class SystemInformation
    {
        /// <summary>
        /// Folder name appended to the common application data folder for both the default data and
        /// license folders.
        /// </summary>
        private const string AcquireFolder = "Contoso";
        private static string suiteName;
        /// <summary>
        /// Set once the search has run, so a null suiteName is cached too and the disk is searched
        /// only once.
        /// </summary>
        private static bool hasGotSuiteName;
        private static readonly object SuiteNameLock = new object();

        /// <summary>
        /// Gets a name to identify the software suite that this component is part of, if any.
        /// </summary>
        /// <remarks>
        /// <para>
        /// Will be <c>null</c> if the current executable is not part of any specific suite.
        /// </para>
        /// <para>
        /// The name of the suite is determined by looking for a text file
        /// named 'Contoso.Suite.config' in the same directory as the current assembly or any
        /// directories above it, and extracting the alphanumeric characters
        /// of its trimmed contents.
        /// </para>
        /// </remarks>
        public static string SuiteName
        {
            get
            {
                // Double-checked locking: the unlocked test avoids the lock on later reads, and
                // the second test inside the lock stops two first readers from both searching.
                if (!hasGotSuiteName)
                {
                    lock (SuiteNameLock)
                    {
                        if (!hasGotSuiteName)
                        {
                            // CodeBase is a file URI, so it is turned into a local path before the
                            // walk up; Path.GetDirectoryName returns null at the root, which ends
                            // the loop.
                            var exeFolder = new Uri(Path.GetDirectoryName(Assembly.GetExecutingAssembly().CodeBase)).LocalPath;
                            for (string folder = exeFolder; folder != null; folder = Path.GetDirectoryName(folder))
                            {
                                var suiteConfigFile = Path.Combine(folder, "Contoso.Suite.config");
                                if (File.Exists(suiteConfigFile))
                                {
                                    try
                                    {
                                        // A blank file, or one that throws an IOException on
                                        // reading, does not stop the search; the next parent
                                        // folder is tried.
                                        var suiteConfigText = File.ReadAllText(suiteConfigFile).Trim();
                                        if (!string.IsNullOrWhiteSpace(suiteConfigText))
                                        {
                                            // Only letters and digits are kept, so "  My Suite-2 "
                                            // becomes "MySuite2".
                                            suiteName = new string(suiteConfigText.Where(char.IsLetterOrDigit).ToArray());

                                            if (string.IsNullOrWhiteSpace(suiteName))
                                            {
                                                // A file holding only symbols yields an empty name,
                                                // reported as null, and the search still stops at
                                                // this folder.
                                                suiteName = null;
                                            }

                                            break;
                                        }
                                    }
                                    catch (IOException)
                                    {
                                        // ignore and keep looking in the parent folders
                                    }
                                }
                            }

                            hasGotSuiteName = true;
                        }
                    }
                }

                return suiteName;
            }
        }

        /// <summary>
        /// Folder to store license files.
        /// Defaults to a folder in the common Application Data folder.
        /// You can set it to somewhere completely different if you like.
        /// </summary>
        public static string LicenseFolder { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), AcquireFolder);

        /// <summary>
        /// Same default as LicenseFolder; the two can be reassigned independently at run time.
        /// </summary>
        public static string DataFolder { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), AcquireFolder);

        /// <summary>
        /// Gets all of the environment variables (machine, process and user) available to the current application.
        /// </summary>
        public static string EnvironmentVariableSummary
        {
            get
            {
                var machineVariables = new StringBuilder();
                var machine = Environment.GetEnvironmentVariables(EnvironmentVariableTarget.Machine);
                foreach (var key in machine.Keys)
                {
                    machineVariables.Append("\t");
                    machineVariables.Append(key + "=" + machine[key] + "\r\n");
                }

                var userVariables = new StringBuilder();
                var user = Environment.GetEnvironmentVariables(EnvironmentVariableTarget.User);
                foreach (var key in user.Keys)
                {
                    userVariables.Append("\t");
                    userVariables.Append(key + "=" + user[key] + "\r\n");
                }

                var processVariables = new StringBuilder();
                var process = Environment.GetEnvironmentVariables(EnvironmentVariableTarget.Process);
                foreach (var key in process.Keys)
                {
                    processVariables.Append("\t");
                    processVariables.Append(key + "=" + process[key] + "\r\n");
                }

                // Each section is wrapped in literal braces, written as {{ and }} in the format
                // string, with one tab-indented KEY=value line per variable ending in CRLF.
                return string.Format(CultureInfo.InvariantCulture, "System Environment Variables\r\n{{\r\n{0}}}\r\nUser Environment Variables\r\n{{\r\n{1}}}\r\nProcess Environment Variables\r\n{{\r\n{2}}}", machineVariables, userVariables, processVariables);
            }
        }

        /// <summary>
        /// Determines whether the current user has local administrator rights.
        /// </summary>
        public static bool IsCurrentUserALocalAdministrator
        {
            get
            {
                WindowsIdentity user = null;
                try
                {
                    // A failure to get the identity is logged and handled like a missing identity,
                    // so the property returns false instead of throwing.
                    user = WindowsIdentity.GetCurrent();
                }
                catch (Exception ex)
                {
                    var entry = LoggingExtensions.CreateLogEntry(typeof(SystemInformation), "IsCurrentUserALocalAdministratorError", "The error was {0}.", null, ex);
                    Log.General.Warn(entry);
                }

                if (user == null)
                {
                    // unable to get the user, so assume the current user isn't an administrator
                    return false;
                }

                var principal = new WindowsPrincipal(user);

                // Tests membership of the built-in Administrators group for the current identity.
                return principal.IsInRole(WindowsBuiltInRole.Administrator);
            }
        }

        private static string UserGroups
        {
            get
            {
                var result = string.Empty;
                try
                {
                    var user = WindowsIdentity.GetCurrent();
                    if (user == null)
                    {
                        result = "Unable to determine which groups the current user belongs to.";
                    }
                    else
                    {
                        var groups = user.Groups;
                        if (groups != null)
                        {
                            // Joins the group names with ", ", leaving no separator after the last
                            // one.
                            for (var index = 0; index < groups.Count; index++)
                            {
                                var reference = groups[index];
                                try
                                {
                                    // Translate gives a readable account name; if it throws, the
                                    // raw SID string is used for that group.
                                    result += reference.Translate(typeof(NTAccount));
                                }
                                catch (Exception)
                                {
                                    result += reference.Value;
                                }

                                if (index != groups.Count - 1)
                                {
                                    result += ", ";
                                }
                            }
                        }
                        else
                        {
                            result = "Unable to determine which groups the current user belongs to.";
                        }
                    }
                }
                catch (Exception ex)
                {
                    var entry = LoggingExtensions.CreateLogEntry(typeof(SystemInformation), "UserGroupError", "A problem occurred while trying to determine the groups the current user belongs to. The error was {0}.", null, ex);
                    Log.General.Warn(entry);
                    // Any other failure is logged and falls back to the same message as the null
                    // cases.
                    result = "Unable to determine which groups the current user belongs to.";
                }

                return result;
            }
        }

        private static string GetInstalledPlatformVersions(string delimiter)
        {
            try
            {
                const string RegistryKey = @"Software\Microsoft\NET Framework Setup\NDP";
                var output = string.Empty;

                // Collects every value named "Version" at any depth under the NDP key.
                var values = SearchRegistry(Registry.LocalMachine, RegistryKey, "Version");

                foreach (string value in values)
                {
                    // Each result starts with the root key name, a backslash and the key path;
                    // removing that length leaves "\<subkeys>\Version=<data>".
                    output += value.Remove(0, Registry.LocalMachine.Name.Length + 1 + RegistryKey.Length);
                    output += delimiter;
                }

                // TrimEnd treats the delimiter as a set of characters and strips any of them from
                // the end, which removes the final delimiter.
                return output.TrimEnd(delimiter.ToCharArray());
            }
            catch (NullReferenceException)
            {
                // SearchRegistry runs lazily inside this try: if a key is missing, OpenSubKey
                // returns null and the next call on it throws NullReferenceException, which is
                // reported as this message.
                return "Failed to get .NET versions.";
            }
        }

        private static IEnumerable<object> SearchRegistry(RegistryKey root, string subkey, string search)
        {
            // Depth-first: a subkey's matching values come before those of its own subkeys. The
            // recursion passes the opened key as the new root, and since its name is the full
            // path, results keep the prefix that the caller strips.
            using (var key = root.OpenSubKey(subkey))
            foreach (var sub in key.GetSubKeyNames())
            {
                using (var subKey = key.OpenSubKey(sub))
                foreach (var value in subKey.GetValueNames())
                {
                    if (value == search)
                    {
                        // root converts to its full key name, such as "HKEY_LOCAL_MACHINE", at the
                        // start of each result.
                        yield return root + @"\" + subkey + @"\" + sub + @"\" + value + "=" + subKey.GetValue(value);
                    }
                }

                foreach (var result in SearchRegistry(key, sub, search))
                {
                    yield return result;
                }
            }
        }
    }
}
