using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Acquire.Library.Settings;
using JetBrains.Annotations;

namespace Acquire.Library.Settings
{
	/// <summary>
	/// Represents system configuration settings.
	/// </summary>
	public sealed class SystemConfigSettings : ConfigSettings
	{
		/// <summary>Gets or sets the Arena data folder.</summary>
		/// <value>The data folder.</value>
		public static string DataFolder { get; set; } =
			Path.Combine(
				Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
				AcquireFolder);

		/// <summary>
		/// The setting used to store the license server address in config files.
		/// </summary>
		[PublicAPI]
		public static readonly Setting LicenseServerSetting =
			new Setting(
				"System",
				"LicenseServer",
				SettingScope.System,
				SettingScope.System);

		/// <summary>
		/// The setting used to store the Arena intialization status in config files
		/// </summary>
		[PublicAPI]
		public static readonly Setting ArenaInitialized =
			new Setting(
				"System",
				"ArenaInitialized",
				SettingScope.System,
				SettingScope.System);

		/// <summary>
		/// The setting used to store the configuration database connection information in config files.
		/// </summary>
		[PublicAPI]
		public static readonly Setting ConfigurationConnectionSetting = new Setting(
			new[]
			{
				Tuple.Create("System", "ConfigurationConnection", SettingScope.System, SettingScope.Any),
				Tuple.Create("System", "SecurityConnection", SettingScope.System, SettingScope.Any),
			});

		/// <summary>
		/// The setting used to store the configuration database connection type in config files
		/// (eg System.Data.SqlClient)
		/// </summary>
		[PublicAPI]
		public static readonly Setting ConfigurationConnectionTypeSetting = new Setting(new[]
																							{
																								Tuple.Create(
																									"System",
																									"ConfigurationConnectionType",
																									SettingScope.System,
																									SettingScope.Any),
																								Tuple.Create(
																									"System",
																									"SecurityConnectionType",
																									SettingScope.System,
																									SettingScope.Any),
																							});

		/// <summary>
		/// The setting used to store the last time an attempt was made to connect to the central
		/// configuration database
		/// </summary>
		[PublicAPI]
		public static readonly Setting LastCentralConfigConnectionTimeSetting =
			new Setting(
				"System",
				"LastCentralConfigConnectionTime",
				SettingScope.System,
				SettingScope.System);

		/// <summary>The setting name used to store the mail server name in config files.</summary>
		public static readonly Setting MailServerNameSetting =
			new Setting("System", "MailServerName", SettingScope.System);

		/// <summary>The setting name used to store the mail server port in config files.</summary>
		public static readonly Setting MailServerPortSetting =
			new Setting("System", "MailServerPort", SettingScope.System);

		/// <summary>
		/// The setting name used to store the mail server user name in config files.
		/// </summary>
		public static readonly Setting MailServerUserNameSetting =
			new Setting("System", "MailServerUserName", SettingScope.System);

		/// <summary>
		/// The setting name used to store the mail server Password in config files.
		/// </summary>
		public static readonly Setting MailServerPasswordSetting =
			new Setting("System", "MailServerPassword", SettingScope.System);

		/// <summary>
		/// The setting name used to store the email from address in config files.
		/// </summary>
		public static readonly Setting MailServerFromAddressSetting =
			new Setting("System", "MailServerFromAddress", SettingScope.System);

		/// <summary>
		/// The setting name used to store whether the mail server uses SSL in config files.
		/// </summary>
		public static readonly Setting MailServerUseSslSetting =
			new Setting("System", "MailServerUseSsl", SettingScope.System);

		/// <summary>
		/// The setting name used to store the web server URL in config files.
		/// </summary>
		public static readonly Setting WebServerUrlSetting =
			new Setting("System", "WebServerUrl", SettingScope.System);

		/// <summary>
		/// The setting name used to store the file location whitelist configuration in config files.
		/// </summary>
		public static readonly Setting FileLocationWhitelistSetting =
			new Setting("System", "FileLocationWhitelist", SettingScope.System);

		/// <summary>The setting name used to store the maximum number of concurrent reports.</summary>
		public static readonly Setting MaxConcurrentReports =
			new Setting("System", "MaxConcurrentReports", SettingScope.System);

		/// <summary>
		/// With no explicit path, the file is System.config inside DataFolder, which is shared by
		/// all users of the machine.
		/// </summary>
		private const string SystemConfigFilename = "System.config";

		private const string AcquireFolder = "acQuire";

		private string systemConfigFilePath;

		/// <summary>Initializes a new instance of <see cref="SystemConfigSettings"/>.</summary>
		public SystemConfigSettings(string configFilePath)
		{
			// A null or empty path selects the default under DataFolder. DataFolder is read on
			// every GetConfiguration call, so changing it affects later reloads.
			systemConfigFilePath = configFilePath;
		}

		/// <summary>Gets the configuration object for this settings type.</summary>
		/// <returns>The configuration.</returns>
		[PublicAPI]
		[CanBeNull]
		protected override Configuration GetConfiguration() => ConfigurationManager.OpenMappedExeConfiguration(
			new ExeConfigurationFileMap
			{
				ExeConfigFilename = string.IsNullOrEmpty(systemConfigFilePath) ? Path.Combine(DataFolder, SystemConfigFilename) : systemConfigFilePath
			},
			ConfigurationUserLevel.None);

		/// <summary>
		/// Tries to get the setting for the specified setting.
		/// </summary>
		/// <typeparam name="T">The type of the returned value</typeparam>
		/// <param name="setting">The setting.</param>
		/// <param name="value">The value.</param>
		/// <returns>True if the value is set, false otherwise.</returns>
		public override bool TryGetSetting<T>(Setting setting, out T value)
		{
			// Only a string read of this exact static instance is decrypted, because settings
			// compare by reference.
			if (Equals(setting, ConfigurationConnectionSetting) && typeof(T) == typeof(string)
				&& base.TryGetSetting(ConfigurationConnectionSetting, out value))
			{
				// Concatenating with an empty string turns a null value into "".
				var configurationConnectionString = value + string.Empty;
				if (configurationConnectionString.IndexOf(";", StringComparison.OrdinalIgnoreCase) >= 0)
				{
					// A plain connection string contains a semicolon, while an encrypted value never does,
					// so such a value is stored again in encrypted form.
					ClearSetting(setting);
					// Clearing and saving first also removes the SecurityConnection fallback
					// element, so the encrypted value ends up only under ConfigurationConnection.
					// This call still returns the plain value as read.
					Save();
					SetSetting(setting, configurationConnectionString);
					Save();
					// The new connection string should come up on the next time we load up the settings.

					return true;
				}

				// Encrypted values are base64 and contain no ';'. Text that is not base64 makes
				// Decrypt throw FormatException, which is not caught here.
				value = (T) (object) StringCipher.Decrypt(configurationConnectionString);
				return true;
			}

			// A value saved to System.config by SetSetting is read back before the application's
			// own appSettings.
			var result = base.TryGetSetting(setting, out value);

			// appSettings is consulted only for string reads when System.config had no value. The
			// primary name is tried, then each fallback name; namespaces are ignored, and the
			// first non-empty entry wins.
			foreach (var settingName in new[] { setting.Name }.Concat(
				setting.Fallbacks.Select(x => x.Item2)))
			{
				if (!result && typeof(T) == typeof(string) 
					&& !string.IsNullOrEmpty(ConfigurationManager.AppSettings[settingName]))
				{
					value = (T)Convert.ChangeType(ConfigurationManager.AppSettings[settingName], typeof(T), CultureInfo.InvariantCulture);
					result = true;
					break;
				}
			}

			return result;
		}

		/// <summary>Sets the specified setting's default value.</summary>
		/// <typeparam name="T">The type of the setting</typeparam>
		/// <param name="setting">The setting.</param>
		/// <param name="value">The value.</param>
		public override void SetSetting<T>(Setting setting, T value)
		{
			// Only string values of this setting are encrypted; every other setting and type is
			// stored unchanged.
			if (Equals(setting, ConfigurationConnectionSetting) && typeof(T) == typeof(string))
			{
				base.SetSetting(
					ConfigurationConnectionSetting,
					StringCipher.Encrypt(value + string.Empty));
				return;
			}

			base.SetSetting(setting, value);
		}

		/// <summary>
		/// String Cipher, primarily used to encrypt and decrypt values stored in the application's settings.
		/// </summary>
		/// <remarks>This could be put into its own class, but we are limited on the scope of it's usage.</remarks>
		/// <notes>
		/// The 32 byte salt and initialisation vector are prepended to the encrypted values and are extracted
		/// again to do the decryption.
		/// </notes>
		public static class StringCipher
		{
			/// <summary>
			/// The key is derived from this passphrase and a per-value salt. Changing it makes
			/// every previously stored value undecryptable.
			/// </summary>
			private const string DefaultGenerator = "REPLACE_WITH_PASSPHRASE";
			/// <summary>
			/// Used for both the key length (32 bytes) and the Rijndael block size, so the IV must
			/// also be 32 bytes. A 256-bit block is Rijndael, not AES.
			/// </summary>
			private const int Keysize = 256;
			/// <summary>
			/// Part of the stored format: Encrypt and Decrypt must use the same count.
			/// </summary>
			private const int DerivationIterations = 998;

			/// <summary>
			/// Encrypts the specified plain text.
			/// </summary>
			/// <param name="plainText">The plain text.</param>
			/// <returns>The encrypted value.</returns>
			public static string Encrypt(string plainText)
			{
				var passPhrase = DefaultGenerator; 
				var saltFirstHalf = Generate256BitsOfRandomEntropy(); 
				// Provide salt as unique value for every session, so that each and every time the value will be encrypted with different salts, thus safer
				var IV = Generate256BitsOfRandomEntropy(); //Another Random Generation //Providing unique initialization vector and salt for encryption
				var plainTextBytes = Encoding.UTF8.GetBytes(plainText);
				using (var password = new Rfc2898DeriveBytes(passPhrase, saltFirstHalf, DerivationIterations))
				{
					var keyBytes = password.GetBytes(Keysize / 8);
					using (var symmetricKey = new RijndaelManaged())
					{
						symmetricKey.BlockSize = Keysize;
						symmetricKey.Mode = CipherMode.CBC;
						symmetricKey.Padding = PaddingMode.PKCS7;
						using (var encryptor = symmetricKey.CreateEncryptor(keyBytes, IV))
						{
							using (var memoryStream = new MemoryStream())
							{
								using (var cryptoStream = new CryptoStream(
									memoryStream,
									encryptor,
									CryptoStreamMode.Write))
								{
									cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
									// Writes the padded final block before memoryStream is read.
									// Without it the last block would be missing.
									cryptoStream.FlushFinalBlock();
									// The layout is salt (32 bytes), then IV (32 bytes), then
									// ciphertext. A 5-byte plaintext pads to one 32-byte block,
									// giving 96 bytes and 128 base64 characters.
									var cipherTextBytes = saltFirstHalf.Concat(IV)
										.ToArray()
										.Concat(memoryStream.ToArray())
										.ToArray();
									memoryStream.Close();
									cryptoStream.Close();
									return Convert.ToBase64String(cipherTextBytes);
								}
							}
						}
					}
				}
			}

			/// <summary>
			/// Decrypts the specified cipher text.
			/// </summary>
			/// <param name="cipherText">The cipher text.</param>
			/// <returns>The decrypted string.</returns>
			/// <exception cref="FormatException">If the string cannot be decrypted, like if it has not been encrypted, this will be thrown.</exception>
			public static string Decrypt(string cipherText)
			{
				if (cipherText == null)
				{
					return null;
				}
				// Whitespace-only input returns an empty string instead of failing in base64
				// decoding.
				if (string.IsNullOrWhiteSpace(cipherText))
				{
					return string.Empty;
				}

				var passPhrase = DefaultGenerator; //Pass Phrase needs to be same as what is given during encryption
				var cipherTextBytesWithSaltAndIv = Convert.FromBase64String(cipherText);
				var saltFirstHalfBytes = cipherTextBytesWithSaltAndIv.Take(Keysize / 8).ToArray();
				var IVBytes = cipherTextBytesWithSaltAndIv.Skip(Keysize / 8).Take(Keysize / 8).ToArray();
				// Everything after the first 64 bytes is ciphertext.
				var cipherTextBytes = cipherTextBytesWithSaltAndIv.Skip((Keysize / 8) * 2).Take(cipherTextBytesWithSaltAndIv.Length - ((Keysize / 8) * 2)).ToArray();
				using (var password = new Rfc2898DeriveBytes(passPhrase, saltFirstHalfBytes, DerivationIterations))
				{
					var keyBytes = password.GetBytes(Keysize / 8);
					using (var symmetricKey = new RijndaelManaged())
					{
						symmetricKey.BlockSize = Keysize;
						symmetricKey.Mode = CipherMode.CBC;
						symmetricKey.Padding = PaddingMode.PKCS7;
						using (var decryptor = symmetricKey.CreateDecryptor(keyBytes, IVBytes))
						{
							using (var memoryStream = new MemoryStream(cipherTextBytes))
							{
								using (var cryptoStream = new CryptoStream(
									memoryStream,
									decryptor,
									CryptoStreamMode.Read))
								{
									// Padding only adds bytes, so the plaintext never exceeds the
									// ciphertext length. The returned count excludes the padding.
									var plainTextBytes = new byte[cipherTextBytes.Length];
									var decryptedByteCount =
										cryptoStream.Read(
											plainTextBytes,
											0,
											plainTextBytes.Length);
									memoryStream.Close();
									cryptoStream.Close();
									return Encoding.UTF8.GetString(plainTextBytes, 0,
										decryptedByteCount);
								}
							}
						}
					}
				}
			}

			/// <summary>
			/// Generates the256 bits of random entropy.
			/// </summary>
			/// <returns></returns>
			private static byte[] Generate256BitsOfRandomEntropy()
			{
				// 32 bytes is 256 bits, matching the salt and IV lengths that Decrypt slices off.
				var randomBytes = new byte[32];
				using (var rngCsp = new RNGCryptoServiceProvider())
				{
					//Fill the array with cryptographically secure random bytes.
					rngCsp.GetBytes(randomBytes);
				}
				return randomBytes;
			}
		}
	}
}
