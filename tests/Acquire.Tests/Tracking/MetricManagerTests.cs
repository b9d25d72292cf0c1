/*
 * Checks how the metric manager writes usage and licence records to log files under a temporary
 * data folder, and how each record's hash is recomputed from the previous one. Each test points
 * the static data folder at a fresh directory, records metrics through one or more managers, and
 * restores the static state in a finally block before reading the log files back. Field pulls
 * quoted values from a log line and Md5 rebuilds the expected hashes. SetAppSettings swaps the
 * process-wide configuration system by reflection so that the event service sees its two settings.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Configuration.Internal;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Acquire.Business.Logging.TenDuke;
using Acquire.Library;
using Acquire.Library.Database;
using Acquire.Library.Tracking;
using Xunit;

namespace Acquire.Tests.Tracking
{
    public class MetricManagerTests
    {
        /// <summary>
        /// Usage metrics go to the daily metric log, whose hash chain carries on after the manager is made again; a
        /// licence record goes to the monthly licence log and is refused by the event service stand-in, and recording
        /// goes on afterwards.
        /// </summary>
        [Fact]
        public void MetricLogHashChainLinksAcrossManagersAndLicenceRecordsAreRefused()
        {
            var dataFolder = SystemInformation.DataFolder;
            // A new GUID folder per run means no earlier log file exists, so the first record's
            // chain starts from an empty previous hash.
            var folder = Path.Combine(Path.GetTempPath(), "Acquire.Tests", Guid.NewGuid().ToString("N"));
            var refusals = new List<string>();
            // The handler and the refusals list are shared across both managers, so refusals
            // accumulate over all four records.
            EventHandler<StoreEventsFailedEventArgs> onRefused = (s, e) => refusals.Add(e.Exception.Message);
            var date = new DateTime(2024, 3, 5, 14, 30, 15, 250, DateTimeKind.Utc);
            var database = new DatabaseAccess("Data Source=127.0.0.1;Initial Catalog=Metrics;");
            // Set before any manager is built, so both managers write into the temporary folder's
            // logs directory.
            SystemInformation.DataFolder = folder;
            var configSystem = SetAppSettings(null, "TrackerStoreEndpointUrl", "http://127.0.0.1:9/", "TrackerStoreConfiguration", "test");
            // A static event, so it is removed in finally to keep later tests from adding to this
            // list.
            EventDataApi.StoreEventsFailed += onRefused;
            try
            {
                using (var manager = new MetricManager(null, database, "alice", "L1"))
                {
                    manager.Record(new Metric("Report.Run", MetricType.Information, date, "{\"Rows.NUMERIC\":\"3\"}"));
                }

                // A second manager must pick up the hash of Report.Run from the file rather than
                // start again from empty.
                using (var manager = new MetricManager(null, database, "alice", "L1"))
                {
                    manager.Record(new Metric("Report.Export", MetricType.Information, date, "{}"));
                    manager.Record(new Metric("Licence.Checkout", MetricType.Licensing, date, "{\"License\":\"Field\"}"));
                    manager.Record(new Metric("Report.Close", MetricType.Information, date, "{}"));
                }
            }
            finally
            {
                EventDataApi.StoreEventsFailed -= onRefused;
                SetAppSettings(configSystem);
                SystemInformation.DataFolder = dataFolder;
            }

            var logs = Path.Combine(folder, "logs");
            var lines = File.ReadAllLines(Path.Combine(logs, "acQuire Arena - MetricLog -" + DateTime.Now.ToString("yyyyMMdd") + ".txt"));
            // The licensing record is absent here, so Licence.Checkout is kept out of the daily
            // log and out of its chain.
            Assert.Equal(new[] { "Report.Run", "Report.Export", "Report.Close" }, lines.Select(x => Field(x, "Event")));
            // Field only matches quoted values, so a regex is used; the input key Rows.NUMERIC
            // with string "3" must come out as key Rows with the unquoted number 3.
            Assert.Equal("3", Regex.Match(lines[0], "\"Rows\":(\\d+)").Groups[1].Value);
            var previous = string.Empty;
            foreach (var line in lines)
            {
                // Each expected hash is MD5 of "Event|date|||previous"; with hh the hour 14
                // renders as 02, giving "Report.Run|2024-03-05T02:30:15.250Z|||" for the first
                // line.
                var check = Md5(Field(line, "Event") + "|" + date.ToString("yyyy-MM-ddThh:mm:ss.fffZ", CultureInfo.InvariantCulture) + "|||" + previous);
                Assert.Equal(check, Field(line, "Hash"));
                previous = check;
            }

            var licence = Assert.Single(File.ReadAllLines(Path.Combine(logs, "galsaVex Arena - Licensing MetricLog -" + DateTime.Now.ToString("yyyyMM") + ".txt")));
            Assert.Equal("alice", Field(licence, "User"));
            // The expected input is "alice|Field|05-Mar-2024 14:30:15||" followed by the database
            // id and a trailing bar.
            Assert.Equal(
                Md5("alice|Field|" + date.ToString("dd-MMM-yyyy HH:mm:ss", CultureInfo.InvariantCulture) + "||" + database.DatabaseId + "|"),
                Field(licence, "LicenseHash"));
            Assert.Equal(4, refusals.Count);
            // Index 2 is the third record sent, Licence.Checkout.
            Assert.Contains("'Licence.Checkout' from 'Licensing'", refusals[2]);
        }

        /// <summary>
        /// Once the day's metric log rolls over on size its records go on in the _001 file, and a manager made again
        /// chains its first record to the last one written there.
        /// </summary>
        [Fact]
        public void MetricLogHashChainCarriesOnFromTheFileRolledOnSize()
        {
            var dataFolder = SystemInformation.DataFolder;
            var folder = Path.Combine(Path.GetTempPath(), "Acquire.Tests", Guid.NewGuid().ToString("N"));
            var date = new DateTime(2024, 3, 5, 14, 30, 15, 250, DateTimeKind.Utc);
            // Each payload holds 4000 characters, so 130 records write more than 520,000
            // characters to the day's log.
            var payload = "{\"Text\":\"" + new string('x', 4000) + "\"}";
            SystemInformation.DataFolder = folder;
            try
            {
                // A null database and unset endpoint settings keep this test to the file logs
                // only.
                using (var manager = new MetricManager(null, null, "alice", "L1"))
                {
                    for (var i = 0; i < 130; i++)
                    {
                        manager.Record(new Metric("Report.Run", MetricType.Information, date, payload));
                    }
                }

                using (var manager = new MetricManager(null, null, "alice", "L1"))
                {
                    manager.Record(new Metric("Report.Close", MetricType.Information, date, "{}"));
                }
            }
            finally
            {
                SystemInformation.DataFolder = dataFolder;
            }

            var lines = File.ReadAllLines(Path.Combine(folder, "logs", "acQuire Arena - MetricLog -" + DateTime.Now.ToString("yyyyMMdd") + "_001.txt"));
            // The second-to-last line is the first manager's final record, so the new manager's
            // record must chain from it.
            var previous = Field(lines[lines.Length - 2], "Hash");
            var check = Md5("Report.Close|" + date.ToString("yyyy-MM-ddThh:mm:ss.fffZ", CultureInfo.InvariantCulture) + "|||" + previous);
            Assert.Equal(check, Field(lines.Last(), "Hash"));
        }

        /// <summary>
        /// Returns an empty string when the name is missing or its value is not quoted, because a
        /// failed match's group value is empty.
        /// </summary>
        private static string Field(string line, string name)
        {
            return Regex.Match(line, "\"" + name + "\":\"([^\"]*)\"").Groups[1].Value;
        }

        private static string Md5(string text)
        {
            using (var md5 = MD5.Create())
            {
                // BitConverter gives pairs such as "AB-CD"; removing the dashes leaves 32
                // uppercase hex characters.
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", string.Empty);
            }
        }

        /// <summary>
        /// The event service is only started when both of its app settings are present. A test run has no configuration
        /// file of its own, so the configuration system is wrapped to add them to the app settings; the returned one
        /// is put back afterwards.
        /// </summary>
        private static IInternalConfigSystem SetAppSettings(IInternalConfigSystem restore, params string[] namesAndValues)
        {
            // A copy, so the added settings never alter the collection the current configuration
            // returned.
            var settings = new NameValueCollection(ConfigurationManager.AppSettings);
            // Picks the first non-public static field of ConfigurationManager typed as
            // IInternalConfigSystem; First throws if none exists.
            var field = typeof(ConfigurationManager).GetFields(BindingFlags.Static | BindingFlags.NonPublic)
                .First(x => x.FieldType == typeof(IInternalConfigSystem));
            var current = (IInternalConfigSystem)field.GetValue(null);
            for (var i = 0; i < namesAndValues.Length; i += 2)
            {
                // Names and values alternate, so an odd-length array throws on the last name.
                settings[namesAndValues[i]] = namesAndValues[i + 1];
            }

            // With restore given, the saved system goes back unchanged; otherwise the current one
            // is wrapped, and in both cases the replaced one is returned.
            field.SetValue(null, restore ?? new AppSettingsConfigSystem(current, settings));
            return current;
        }

        private class AppSettingsConfigSystem : IInternalConfigSystem
        {
            private readonly IInternalConfigSystem inner;
            private readonly NameValueCollection appSettings;

            public AppSettingsConfigSystem(IInternalConfigSystem inner, NameValueCollection appSettings)
            {
                this.inner = inner;
                this.appSettings = appSettings;
            }

            public bool SupportsUserConfig => this.inner.SupportsUserConfig;

            /// <summary>
            /// Only the appSettings section is replaced; every other section still comes from the
            /// wrapped system.
            /// </summary>
            public object GetSection(string configKey) => configKey == "appSettings" ? this.appSettings : this.inner.GetSection(configKey);

            public void RefreshConfig(string sectionName) => this.inner.RefreshConfig(sectionName);
        }

        /// <summary>
        /// SessionId and TimeElapsed are never set here, so the manager receives nulls for them.
        /// </summary>
        private class Metric : IMetric
        {
            public Metric(string name, MetricType type, DateTime date, string payload)
            {
                this.Name = name;
                this.MetricType = type;
                this.Date = date;
                this.Payload = payload;
            }

            public string Name { get; set; }

            public DateTime? Date { get; set; }

            public MetricType? MetricType { get; }

            public string SessionId { get; set; }

            public int? TimeElapsed { get; set; }

            public string Payload { get; }
        }
    }
}
