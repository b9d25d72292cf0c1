using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Acquire.Library.Logging;
using JetBrains.Annotations;

namespace Acquire.Library.Settings
{
	/// <summary>Provides access to a .NET configuration file for settings.</summary>
	public abstract class ConfigSettings : SettingsBase
	{
		/// <summary>
		/// Guards the one-time load of the configuration in Config.
		/// </summary>
		private readonly object configLock = new object();

		/// <summary>
		/// Holds values set since the last Save. RedoSettings replays them onto a freshly loaded
		/// configuration, and Save empties this dictionary whether or not the write succeeds.
		/// </summary>
		private readonly Dictionary<Setting, object> changedSettings =
			new Dictionary<Setting, object>();

		/// <summary>
		/// Holds settings cleared with ClearSetting. TryGetSettingElement reports them as missing,
		/// and Save strips them and their fallback names from the file.
		/// </summary>
		private readonly HashSet<Setting> removedSettings = new HashSet<Setting>();

		private Configuration config;

		private bool hasAttemptedConfig;

		/// <summary>
		/// Set while RedoSettings replays changes, so that a nested call returns at once.
		/// </summary>
		private bool redoingSettings;

		/// <summary>Gets a value indicating whether this object is read only.</summary>
		/// <value>true if this object is read only, false if not.</value>
		public override bool IsReadOnly => Config == null;

		/// <summary>Gets the configuration file path.</summary>
		/// <value>The configuration file path.</value>
		/// <remarks>Null may be returned if the configuration could not be read.</remarks>
		[PublicAPI]
		protected string ConfigFilePath => Config?.FilePath;

		[CanBeNull]
		private Configuration Config
		{
			get
			{
				// Double-checked load. The outer test skips the lock once loading has been tried;
				// the inner test stops a thread that waited on the lock from loading a second
				// time.
				if (!hasAttemptedConfig)
				{
					lock (configLock)
					{
						if (!hasAttemptedConfig)
						{
							var accessedConfig = GetConfiguration();
							// A null configuration is kept as the final answer, so IsReadOnly
							// stays true and GetConfiguration is not called again from here.
							if (accessedConfig == null)
							{
								// Don't try again.
								hasAttemptedConfig = true;
								return null;
							}

							// Ensure the settings file's folder exists, so we can save into it.
							var settingsFilePath = Path.GetDirectoryName(accessedConfig.FilePath);
							if (settingsFilePath != null && !Directory.Exists(settingsFilePath))
							{
								Directory.CreateDirectory(settingsFilePath);
							}

							config = accessedConfig;
							hasAttemptedConfig = true;
						}
					}
				}

				return config;
			}
		}

		/// <summary>Gets the configuration object for this settings type.</summary>
		/// <returns>The configuration.</returns>
		[PublicAPI]
		[CanBeNull]
		protected abstract Configuration GetConfiguration();

		/// <summary>Tries to get the setting for the specified setting.</summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="setting">The setting.</param>
		/// <param name="value">The value.</param>
		/// <returns>True if the setting value could be retrieved.</returns>
		[PublicAPI]
		public override bool TryGetSetting<T>(Setting setting, out T value)
		{
			SettingElement element;
			if (!TryGetSettingElement(setting, out element))
			{
				value = default(T);
				return false;
			}

			// A string-serialised value is parsed with the type converter first. If that fails,
			// the code falls through to XML deserialisation of the value's first child element.
			if (element.SerializeAs == SettingsSerializeAs.String)
			{
				if (TryDeserialiseString(element.Value.ValueXml.InnerText, out value))
				{
					return true;
				}
			}

			var serialiser = new XmlSerializer(typeof(T));
			// Only the first child element is read. A value holding only text, with no element,
			// returns false.
			var valueNode = element.Value.ValueXml.SelectSingleNode("*");
			if (valueNode != null)
			{
				var reader = new XmlNodeReader(valueNode);
				// XmlSerializer throws if the element does not match T, and that exception is not
				// caught here.
				value = (T)serialiser.Deserialize(reader);
				return true;
			}

			value = default(T);
			return false;
		}

		/// <summary>Sets the specified setting's value.</summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="setting">The setting.</param>
		/// <param name="value">The value.</param>
		[PublicAPI]
		public override void SetSetting<T>(Setting setting, T value)
		{
			ClientSettingsSection clientSettingsSection;

			SettingElement settingElement = null;
			// The namespace becomes a section name, so it is XML-encoded; for example "a b"
			// becomes "a_x0020_b".
			var encodedNamespace = XmlConvert.EncodeName(setting.Namespace);
			if (TryGetClientSettingsSection(encodedNamespace, out clientSettingsSection))
			{
				// An existing element is looked up by the primary name only and is then updated in
				// place.
				settingElement = clientSettingsSection.Settings.Get(setting.Name);
			}
			else
			{
				// With no readable configuration, the group and section are built only in memory
				// and nothing is persisted.
				var userSettingsSectionGroup = Config?.GetSectionGroup("userSettings");
				if (userSettingsSectionGroup == null)
				{
					userSettingsSectionGroup = new UserSettingsGroup();
					Config?.SectionGroups.Add("userSettings", userSettingsSectionGroup);
				}
				clientSettingsSection = new ClientSettingsSection();

				// Apparently, this is required to write settings files that the Settings API can read.
				clientSettingsSection.SectionInformation.AllowExeDefinition = ConfigurationAllowExeDefinition.MachineToLocalUser;
				

				if (userSettingsSectionGroup.Sections[encodedNamespace] == null)
				{
					userSettingsSectionGroup.Sections.Add(encodedNamespace, clientSettingsSection);
				}
			}

			// Item1 is the value element and Item2 records whether it holds plain text or
			// serialised XML.
			var tuple = SerialiseValue(value);
			if (settingElement == null)
			{
				settingElement = new SettingElement(setting.Name, tuple.Item2);
				clientSettingsSection.Settings.Add(settingElement);
			}
			else
			{
				settingElement.SerializeAs = tuple.Item2;
			}
			settingElement.Value.ValueXml = tuple.Item1;

			// Recorded so that RedoSettings can replay the value after a reload. Removing the
			// setting from removedSettings also cancels a pending clear of the same setting.
			changedSettings[setting] = value;
			removedSettings.Remove(setting);
		}

		/// <summary>Clears the specified setting from the storage mechanism.</summary>
		/// <param name="setting">The setting.</param>
		public override void ClearSetting(Setting setting)
		{
			// Only marks the setting as cleared; the file is unchanged until Save.
			changedSettings.Remove(setting);
			removedSettings.Add(setting);
		}

		/// <summary>Saves the settings.</summary>
		[PublicAPI]
		public override void Save()
		{
			try
			{
				// Reloads the file and reapplies pending values first, so the save is written over
				// the current file contents.
				RedoSettings();

				foreach (var setting in removedSettings)
				{
					var encodedNamespace = XmlConvert.EncodeName(setting.Namespace);

					ClientSettingsSection clientSettingsSection;

					if (TryGetClientSettingsSection(encodedNamespace, out clientSettingsSection))
					{
						var settingElement = clientSettingsSection.Settings.Get(setting.Name);
						if (settingElement != null)
						{
							clientSettingsSection.Settings.Remove(settingElement);
						}
					}

					// Fallback names are removed as well, so a cleared setting is not read back
					// through an older name.
					foreach (var tuple in setting.Fallbacks)
					{
						if (!TryGetClientSettingsSection(XmlConvert.EncodeName(tuple.Item1), out clientSettingsSection))
						{
							continue;
						}

						var settingElement = clientSettingsSection.Settings.Get(
							XmlConvert.EncodeName(tuple.Item2));
						if (settingElement != null)
						{
							clientSettingsSection.Settings.Remove(settingElement);
						}
					}
				}

				// Saving creates the file when it did not exist. A new file is then reloaded and
				// the pending values replayed, so later lookups run against what was written.
				var wasNew = !File.Exists(Config.FilePath);
				Config.Save(ConfigurationSaveMode.Minimal);
				if (wasNew)
				{
					RedoSettings();
				}
			}
			catch (Exception ex)
			{
				// Save never throws: failures are only logged, and the pending values are still
				// discarded in the finally block.
				LogSaveWarning(ex);
			}
			finally
			{
				changedSettings.Clear();
			}
		}

		private static void LogSaveWarning(Exception ex)
		{
			var entry = typeof(ConfigSettings).CreateLogEntry(
				"SaveError",
				"The changes to configuration could not be saved. The error was: {0}",
				arguments: new object[] { ex.Message });
			Log.General.Warn(entry);
		}

		private static Tuple<XmlNode, SettingsSerializeAs> SerialiseValue(object value)
		{
			// Builds a value element holding either the converter string or the XmlSerializer
			// output. The returned node is that element, which is the document root.
			var doc = new XmlDocument();

			SettingsSerializeAs serializeAs;
			var navigator = doc.CreateNavigator();
			var writer = navigator.AppendChild();
			// The writer wraps the navigator's appender so that output lands inside doc.
			// OmitXmlDeclaration keeps the fragment free of a declaration.
			writer = XmlWriter.Create(
				writer,
				new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true, Encoding = null });
			writer.WriteStartDocument();
			writer.WriteStartElement("value");
			string valueString;
			if (TrySerialiseAsString(value, out valueString))
			{
				serializeAs = SettingsSerializeAs.String;
				writer.WriteString(valueString);
			}
			else
			{
				var serialiser = new XmlSerializer(value.GetType());
				serializeAs = SettingsSerializeAs.Xml;
				serialiser.Serialize(writer, value);
			}

			writer.WriteEndElement();
			writer.WriteEndDocument();
			writer.Flush();
			writer.Close();
			return new Tuple<XmlNode, SettingsSerializeAs>(doc.SelectSingleNode("*"), serializeAs);
		}

		private bool TryGetSettingElement(Setting setting, out SettingElement settingElement)
		{
			// A cleared setting reads as missing even while it is still in the file, until it is
			// set again or saved.
			if (!removedSettings.Contains(setting))
			{
				var nspace = XmlConvert.EncodeName(setting.Namespace);

				var tuples = new[]
								{
									Tuple.Create(nspace, setting.Name, setting.SetScope, setting.GetScope)
								};
				// The primary name is tried first, then the fallbacks in the order given; the
				// first element found wins.
				foreach (var tuple in tuples.Concat(setting.Fallbacks))
				{
					ClientSettingsSection clientSettingsSection;
					if (!TryGetClientSettingsSection(tuple.Item1, out clientSettingsSection))
					{
						continue;
					}

					settingElement = clientSettingsSection.Settings.Get(tuple.Item2);
					if (settingElement != null)
					{
						return true;
					}
				}
			}

			settingElement = null;
			return false;
		}

		private bool TryGetClientSettingsSection(string ns, out ClientSettingsSection clientSettingsSection)
		{
			if (Config == null)
			{
				clientSettingsSection = null;
				return false;
			}

			try
			{
				// This can throw ConfigurationErrorsException, because the XmlSerializerSectionHandler created using the configSections has required: true, even if the configuration is empty.
				// https://bytes.com/topic/c-sharp/answers/692355-clientsettingssection
				try
				{
					clientSettingsSection = Config.GetSection(
												string.Format(
													CultureInfo.InvariantCulture,
													"userSettings/{0}",
													ns)) as ClientSettingsSection;
				}
				catch (ConfigurationErrorsException)
				{
					// Reloads and replays pending values, then retries once. A second failure
					// reaches the outer catch and the section is reported as missing.
					RedoSettings();
					clientSettingsSection = Config.GetSection(
												string.Format(
													CultureInfo.InvariantCulture,
													"userSettings/{0}",
													ns)) as ClientSettingsSection;
				}

				// Also tries the ".Properties.Settings" section name; for ns "System" that is
				// "userSettings/System.Properties.Settings".
				if (clientSettingsSection == null)
				{
					clientSettingsSection =
						Config.GetSection(
							string.Format(
								CultureInfo.InvariantCulture,
								"userSettings/{0}.Properties.Settings",
								ns)) as ClientSettingsSection;
				}
			}
			catch (ConfigurationErrorsException)
			{
				clientSettingsSection = null;
			}

			return clientSettingsSection != null;
		}

		private void RedoSettings()
		{
			// Replaying a setting looks its section up again, which can fail the same way and
			// land here; one replay at a time keeps that from recursing.
			if (redoingSettings)
			{
				return;
			}

			redoingSettings = true;
			try
			{
				// Replaces the loaded configuration directly, without going through the one-time
				// load in Config.
				config = GetConfiguration();
				// A snapshot is taken because SetSetting writes into changedSettings, and changing
				// a dictionary while enumerating it would throw.
				foreach (var kvp in changedSettings.ToArray())
				{
					SetSetting(kvp.Key, kvp.Value);
				}
			}
			catch (ConfigurationErrorsException)
			{
				// File could not be re-loaded anyway, and generally more serious exceptions will already have occurred. Nothing we can do here - suppress and move on to our fallback.
			}
			finally
			{
				redoingSettings = false;
			}
		}
	}
}
