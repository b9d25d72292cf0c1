/*
 * Exercises two settings stores: SystemConfigSettings on a System.config of its own written from
 * PlainConfig, and DatabaseSettings on the database shared through SqlServerCollection. Each test
 * sets values, calls Save, and then builds a new settings object to read them back, so the checks
 * see what was persisted and not an in-memory copy. WithConfigFile gives each file test its own
 * temporary folder and deletes it afterwards. The database tests use setting names of their own,
 * so they do not read each other's values.
 */
using System;
using System.IO;
using Acquire.Library.Database;
using Acquire.Library.Settings;
using Acquire.Tests.Database;
using Xunit;

namespace Acquire.Tests.Settings
{
    /// <summary>Settings in System.config and in the database, set, saved, read back and cleared.</summary>
    [Collection(SqlServerCollection.Name)]
    public class SettingsTests
    {
        /// <summary>
        /// A minimal config holding only a plain-text ConfigurationConnection under
        /// userSettings/System; one test swaps its serializeAs value to make the section fail to
        /// read.
        /// </summary>
        private const string PlainConfig =
            "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><configSections>" +
            "<sectionGroup name=\"userSettings\" type=\"System.Configuration.UserSettingsGroup, System, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089\">" +
            "<section name=\"System\" type=\"System.Configuration.ClientSettingsSection, System, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089\" allowExeDefinition=\"MachineToLocalUser\" />" +
            "</sectionGroup></configSections><userSettings><System>" +
            "<setting name=\"ConfigurationConnection\" serializeAs=\"String\"><value>Data Source=db;Initial Catalog=Config</value></setting>" +
            "</System></userSettings></configuration>";

        private readonly SqlServerFixture database;

        public SettingsTests(SqlServerFixture database)
        {
            this.database = database;
        }

        /// <summary>A connection string written in plain text is read as it is and stored again encrypted.</summary>
        [Fact]
        public void SystemConfigSettingsAreSetSavedReadAndCleared()
        {
            WithConfigFile(path =>
            {
                var settings = new SystemConfigSettings(path);
                Assert.True(settings.TryGetSetting(SystemConfigSettings.ConfigurationConnectionSetting, out string connection));
                Assert.Equal("Data Source=db;Initial Catalog=Config", connection);
                // By this point the file no longer holds the plain text, although no Save has been
                // called.
                Assert.DoesNotContain("Initial Catalog", File.ReadAllText(path));

                settings.SetSetting(SystemConfigSettings.MailServerNameSetting, "127.0.0.1");
                settings.SetSetting(SystemConfigSettings.MailServerPortSetting, 2525);
                settings.Save();
                // A fresh object rereads the file, so the reads below see what Save wrote, and the
                // connection string still comes back as the original text.
                settings = new SystemConfigSettings(path);
                Assert.True(settings.TryGetSetting(SystemConfigSettings.ConfigurationConnectionSetting, out connection));
                Assert.Equal("Data Source=db;Initial Catalog=Config", connection);
                // The port was set as an int and reads back as one.
                Assert.True(settings.TryGetSetting(SystemConfigSettings.MailServerPortSetting, out int port));
                Assert.Equal(2525, port);

                settings.ClearSetting(SystemConfigSettings.MailServerNameSetting);
                settings.Save();
                // After Save and a reload, a cleared file setting is not found at all.
                Assert.False(new SystemConfigSettings(path).TryGetSetting(SystemConfigSettings.MailServerNameSetting, out string _));
            });
        }

        /// <summary>Save replays a change once, without recursing, when the file's section no longer reads.</summary>
        [Fact]
        public void SaveSurvivesASectionThatNoLongerReads()
        {
            WithConfigFile(path =>
            {
                var settings = new SystemConfigSettings(path);
                var pending = new Setting("System", "Pending");
                settings.SetSetting(pending, "set");
                // The file is rewritten behind the object's back after the change, so Save meets a
                // section that no longer reads.
                File.WriteAllText(path, PlainConfig.Replace("serializeAs=\"String\"", "serializeAs=\"Unknown\""));
                // The pending value is still served from memory after the file changed.
                Assert.True(settings.TryGetSetting(pending, out string value));
                Assert.Equal("set", value);
                settings.Save();
            });
        }

        [Fact]
        public void DatabaseSettingsAreSetSavedReadAndCleared()
        {
            var db = new DatabaseAccess(database.ConnectionString);
            var text = new Setting("Tests", "Text");
            var number = new Setting("Tests", "Number");
            var settings = new DatabaseSettings(db);
            settings.SetSetting(text, "a");
            settings.SetSetting(number, 5);
            settings.Save();
            // Save is checked through db.LastError, which must be empty afterwards.
            Assert.Equal(string.Empty, db.LastError);

            settings = new DatabaseSettings(db);
            Assert.True(settings.TryGetSetting(number, out int five));
            Assert.Equal(5, five);
            // The text 7 is accepted for a setting that held a number and later reads back as the
            // int 7.
            settings.SetSetting(number, "7");
            settings.ClearSetting(text);
            // The double is refused at SetSetting, before Save, and the accepted 7 is what is
            // stored.
            Assert.Throws<ArgumentException>(() => settings.SetSetting(number, 1.5));
            settings.Save();
            Assert.Equal(string.Empty, db.LastError);

            settings = new DatabaseSettings(db);
            Assert.True(settings.TryGetSetting(number, out int seven));
            Assert.Equal(7, seven);
            Assert.True(settings.TryGetSetting(text, out string cleared));
            // A cleared database setting is still found, with a null value, unlike a cleared file
            // setting.
            Assert.Null(cleared);
        }

        /// <summary>A value of a type the table does not take leaves nothing behind for Save.</summary>
        [Fact]
        public void RefusedNewSettingIsNotSaved()
        {
            var db = new DatabaseAccess(database.ConnectionString);
            var flag = new Setting("Tests", "Flag");
            var settings = new DatabaseSettings(db);
            // A bool is refused for a new setting.
            Assert.Throws<ArgumentException>(() => settings.SetSetting(flag, true));
            settings.Save();
            Assert.Equal(string.Empty, db.LastError);
            // After Save the refused setting does not exist in the database.
            Assert.False(new DatabaseSettings(db).TryGetSetting(flag, out string _));
        }

        [Fact]
        public void SettingsLoadedAtOnceAreSaved()
        {
            var db = new DatabaseAccess(database.ConnectionString);
            var pinned = new Setting("Tests", "Pinned");
            // forceCache makes the settings load at once; a setting added afterwards must still be
            // written by Save.
            var settings = new DatabaseSettings(db, forceCache: true);
            settings.SetSetting(pinned, "kept");
            settings.Save();
            Assert.True(new DatabaseSettings(db).TryGetSetting(pinned, out string kept));
            Assert.Equal("kept", kept);
        }

        /// <summary>Runs a test on a System.config of its own, holding <see cref="PlainConfig"/>.</summary>
        private static void WithConfigFile(Action<string> test)
        {
            // A unique folder per call keeps file tests from sharing a config.
            var folder = Path.Combine(Path.GetTempPath(), "Acquire.Tests." + Guid.NewGuid().ToString("N"));
            var path = Path.Combine(folder, "System.config");
            Directory.CreateDirectory(folder);
            try
            {
                File.WriteAllText(path, PlainConfig);
                test(path);
            }
            finally
            {
                // The folder and all it holds are deleted even when the test throws.
                Directory.Delete(folder, true);
            }
        }
    }
}
