using Acquire.Library.AcquireLink;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace Acquire.Library.Tracking
{
    /// <summary>
    /// An galsaVex metric tracker that can handle outbound writing of a metric to an external source
    /// </summary>
    public abstract class MetricTracker : IMetricTracker, IDisposable
    {
        /// <summary>
        /// A list of any licence servers that are recognised as an Galsavex product licence server
        /// </summary>
        private static readonly List<string> knownLicenceServerCodes = new List<string>
        {
            "8-2DC21",          // LicenceProd (Original Development Server)
            "*16QZYFCWDA5V8H5", // LicenceProd1
            "*1ZQZPDTMSL4B9J7", // LicenceProd2
            "*1XQPGZX7E6QPKJD"
        };

        /// <summary>
        /// That machine locking code for the machine that this app is running on
        /// </summary>
        private static string machineLockingCode = string.Empty;

        /// <summary>
        /// The code of the licence service machine that is connected to
        /// </summary>
        private static string licenceServerLockingCode = string.Empty;

        /// <summary>
        /// Cached MD5 hasher
        /// </summary>
        private MD5 md5 = null;

        /// <summary>
        /// For IDispose
        /// </summary>
        private bool disposedValue = false;

        /// <summary>
        /// The machine locking code of the machine that this app is running on
        /// </summary>
        protected static string MachineLockingCode => machineLockingCode;

        /// <summary>
        /// Gets the licence server locking code for the connected licence server.
        /// </summary>
        protected static string LicenceServerLockingCode => licenceServerLockingCode;

        /// <summary>
        /// Gets whether the licence server we're connected to is a known Galsavex product licence server
        /// </summary>
        protected static bool IsKnownLicenceServer => knownLicenceServerCodes.Exists(c => c == LicenceServerLockingCode);

        /// <summary>
        /// Gets the MD5 hasher to be used for hasing strings
        /// </summary>
        protected MD5 Md5 => this.md5 ?? (this.md5 = MD5.Create());

        /// <summary>
        /// Each subclass sends the metric to its own destination.
        /// </summary>
        public abstract void Record(IMetric metric);

        /// <summary>
        /// Initialises a new instance of <see cref="MetricTracker"/>.
        /// </summary>
        public MetricTracker()
        {
            // The locking code is static, so it is resolved once per process and then shared by
            // all trackers.
            if (string.IsNullOrEmpty(machineLockingCode))
            {
                try
                {
                    // The name and serial number read here are never used; only the native locking
                    // code call sets the field.
                    ManagementObject managementObject = new ManagementObject("Win32_OperatingSystem=@");
                    string machineName = (string)managementObject["CSName"];
                    string machineSerial = (string)managementObject["SerialNumber"];

                    machineLockingCode = Marshal.PtrToStringAnsi(AcquireNativeMethods.GetLocalMachineLockingCode());
                }
                catch (Exception)
                {
                    // Doesn't matter, we'll leave the machine locking code as empty string
                }
            }
        }

        /// <summary>
        /// Disposes this instance, releasing managed and unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Disposes this instance, releasing managed resources if <paramref name="disposing"/> is true
        /// </summary>
        /// <param name="disposing">Whether to release managed resources</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposedValue)
            {
                if (disposing && this.md5 != null)
                {
                    this.md5.Dispose();
                }
                this.disposedValue = true;
            }
        }

        /// <summary>
        /// Assigns the fields of <paramref name="properties"/> based on the <paramref name="payload"/> text
        /// </summary>
        /// <param name="properties">The Dictionary in which field values will be stored</param>
        /// <param name="payload">The payload text from which field values will be extracted</param>
        protected void GetPayloadProperties(Dictionary<string, object> properties, string payload)
        {
            // This is a minimal scanner for flat JSON-like "key":value text. It does no escape
            // handling and does not support nested objects.
            int pos = payload.IndexOf("\"");
            while (pos >= 0)
            {
                // The search starts at pos + 2, so a key must contain at least one character; a
                // pair of adjacent quotes is skipped.
                int endPos = payload.IndexOf("\"", pos + 2);
                if (endPos <= pos)
                {
                    break;
                }

                string key = payload.Substring(pos + 1, endPos - pos - 1);
                string val = string.Empty;

                int colonPos = payload.IndexOf(':', endPos + 1);
                if (colonPos <= endPos)
                {
                    break;
                }
                endPos = colonPos;

                // Attempt to read the value that follows the key name
                if (colonPos + 2 < payload.Length)
                {
                    // The value must start immediately after the colon, because a space before a
                    // quote sends the parser into the unquoted branch.
                    if (payload[colonPos + 1] == '\"')
                    {
                        // Search for the value end-quote
                        int valueQuotePos = colonPos + 2;
                        int quotePos = payload.IndexOf("\"", valueQuotePos);
                        if (quotePos >= valueQuotePos)
                        {
                            val = payload.Substring(valueQuotePos, quotePos - valueQuotePos);
                            endPos = quotePos + 1;
                        }
                    }
                    else
                    {
                        // Search for a comma or closing bracket that will terminate the value
                        int comma = payload.IndexOf(',', colonPos + 1);
                        // A closing brace is used only when no comma remains anywhere later in the
                        // text. For example, {"a":1} yields a = "1".
                        if (comma < 0)
                        {
                            comma = payload.IndexOf('}', colonPos + 1);
                        }

                        if (comma > colonPos + 1)
                        {
                            val = payload.Substring(colonPos + 1, comma - colonPos - 1);
                            endPos = comma + 1;
                        }
                    }
                }

                // Empty values are dropped, and a repeated key overwrites the earlier value.
                if (val != string.Empty)
                {
                    // A key like "Count.NUMERIC":"5" is stored as Count = 5 (an int); if the value
                    // is not a valid integer, the key is omitted entirely.
                    if (key.EndsWith(".NUMERIC"))
                    {
                        key = key.Substring(0, key.Length - ".NUMERIC".Length);
                        if (int.TryParse(val, out int number))
                        {
                            properties[key] = number;
                        }
                    }
                    else
                    {
                        properties[key] = val;
                    }
                }

                // Search for next key from end of this key/value pair
                pos = payload.IndexOf("\"", endPos);
            }
        }

        /// <summary>
        /// Assigns fields from the specified <paramref name="logmetric"/> that are common to all metrics
        /// </summary>
        /// <param name="properties">The properties to be assigned</param>
        /// <param name="logmetric">The metric from which field values are taken</param>
        protected void GetCommonProperties(Dictionary<string, object> properties, LoggingMetric logmetric)
        {
            // Special properties for known licence servers, to indicate that metrics received in these servers
            // are definitely coming from real customers:
            if (IsKnownLicenceServer)
            {
                logmetric.IsGalsavex = true;
            }

            if (logmetric.Name == "Session.Load" || logmetric.Name == "Workspace.Open")
            {
                properties["IsTesting"] = logmetric.IsGalsavex;
                properties["LockingCode"] = MachineLockingCode;
                properties["LicenceServerLockingCode"] = LicenceServerLockingCode;
                if (logmetric.ActiveUserLicenseName != null)
                {
                    properties["ActiveUserLicenseName"] = logmetric.ActiveUserLicenseName;
                }
            }
            else if (logmetric.MetricType == MetricType.Licensing)
            {
                properties["LicenceServerLockingCode"] = LicenceServerLockingCode;
                if (logmetric.LicensingId != null)
                {
                    properties["LicensingId"] = logmetric.LicensingId;
                }
            }

            // Common fields
            if (logmetric.SessionId != null)
            {
                properties["ConnectionID"] = logmetric.SessionId;
            }

            if (logmetric.MetaVersion != null)
            {
                properties["GarveVextemVersion"] = logmetric.MetaVersion;
            }

            if (logmetric.SoftwareVersion != null)
            {
                properties["SoftwareVersion"] = logmetric.SoftwareVersion;
            }

            if (logmetric.ServerVersion != null)
            {
                properties["DBMSVersion"] = logmetric.ServerVersion;
            }

            if (logmetric.Date != null)
            {
                // The date is written in a fixed invariant format with a trailing Z, which assumes
                // it is already in UTC.
                properties["Date"] = logmetric.Date?.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture);
            }

            if (logmetric.MetricType != null)
            {
                properties["MetricType"] = logmetric.MetricType;
            }

            if (logmetric.User != null) // hash their username for privacy
            {
                // Non-licensing user names are sent as a 32-character uppercase hex MD5 digest.
                // Licensing records keep the plain name so that the integrity check can be
                // reproduced.
                properties["User"] = (logmetric.MetricType == MetricType.Licensing) ? logmetric.User : BitConverter.ToString(Md5.ComputeHash(Encoding.UTF8.GetBytes(logmetric.User))).Replace("-", string.Empty);
            }

            if (logmetric.UserLicenceId != null)
            {
                properties["UserLicenceId"] = logmetric.UserLicenceId;
            }

            if (logmetric.Datastore != null)
            {
                properties["Datastore"] = logmetric.Datastore;
            }

            if (logmetric.DatastoreName != null)
            {
                properties["DatastoreName"] = logmetric.DatastoreName;
            }

            if (logmetric.SecurityDataStore != null)
            {
                properties["SecurityDataStore"] = logmetric.SecurityDataStore;
            }

            if (logmetric.TimeElapsed.HasValue)
            {
                properties["TimeElapsed"] = logmetric.TimeElapsed;
            }

            // Payload fields are parsed last, so they can overwrite any of the common fields set
            // above. The payload must not be null.
            GetPayloadProperties(properties, logmetric.Payload);

            // This must run after the payload is parsed, because the hash reads the "License"
            // field taken from the payload.
            if (logmetric.MetricType == MetricType.Licensing)
            {
                properties["LicenseHash"] = CreateLicensingCheck(properties, logmetric);
            }
        }

        /// <summary>
        /// Creates a 32-character hex string that can be used to check the integrity of licensing metrics
        /// </summary>
        /// <param name="properties">Fields that have been parsed from the metric payload</param>
        /// <param name="metric">The metric that has logged the licence</param>
        /// <returns>A 32-character hex string with probably no collisions, that can be used to quickly determine whether
        /// the metric has been correctly generated by the complicated logic within galsaVex code, as opposed to someone
        /// manually entering the logging requests with carefully rehashed values in order to try and spoof us</returns>
        protected string CreateLicensingCheck(Dictionary<string, object> properties, LoggingMetric metric)
        {
            string license = string.Empty;
            if (properties.ContainsKey("License"))
            {
                // The cast throws if "License" came through as a .NUMERIC integer.
                license = (string)properties["License"];
            }

            // The field order, the separators and the date format are all part of the check.
            // Changing any of them changes every hash, and a null field contributes an empty
            // string.
            string plainText =
                metric.User + "|" +
                license + "|" +
                metric.Date?.ToString("dd-MMM-yyyy HH:mm:ss", CultureInfo.InvariantCulture) + "|" +
                metric.MetaVersion + "|" +
                metric.Datastore + "|" +
                LicenceServerLockingCode;
            return BitConverter.ToString(Md5.ComputeHash(Encoding.UTF8.GetBytes(plainText))).Replace("-", string.Empty);
        }
    }
}
