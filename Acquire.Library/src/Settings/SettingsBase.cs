using System;
using System.ComponentModel;
using JetBrains.Annotations;

namespace Acquire.Library.Settings
{
	/// <summary>
	/// Acts as a base for stores of <see cref="T:Acquire.Library.Settings.Setting" /> values.
	/// </summary>
	public abstract class SettingsBase : ISettings
	{
		/// <summary>Gets a value indicating whether this object is read only.</summary>
		/// <value>true if this object is read only, false if not.</value>
		public abstract bool IsReadOnly { get; }

		/// <summary>Tries to get the setting for the specified setting.</summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="setting">The setting.</param>
		/// <param name="value">The value.</param>
		/// <returns>True if the setting value could be retrieved.</returns>
		[PublicAPI]
		public abstract bool TryGetSetting<T>(Setting setting, out T value);

		/// <summary>Sets the specified setting's value.</summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="setting">The setting.</param>
		/// <param name="value">The value.</param>
		[PublicAPI]
		public abstract void SetSetting<T>(Setting setting, T value);

		/// <summary>
		/// Clears the specified setting from the storage mechanism (for settings not strongly
		/// typed)
		/// </summary>
		/// <param name="setting">The setting.</param>
		[PublicAPI]
		public abstract void ClearSetting(Setting setting);

		/// <summary>Saves the settings.</summary>
		[PublicAPI]
		public abstract void Save();

		/// <summary>
		/// Tries to serialise the value as a string using a type converter.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="valueAsString">The value as string.</param>
		/// <returns>Whether the value could be serialised as a string.</returns>
		protected static bool TrySerialiseAsString([CanBeNull] object value, out string valueAsString)
		{
			// Null is treated as object. Object's default TypeConverter cannot convert from a
			// string, so a null value returns false here.
			var type = value == null ? typeof(object) : value.GetType();
			if (type == typeof(string))
			{
				valueAsString = (string)value;
				return true;
			}

			var converter = TypeDescriptor.GetConverter(type);
			// Both directions are required, so that any value written as a string can be read back
			// by TryDeserialiseString.
			if (converter != null && converter.CanConvertTo(typeof(string))
				&& converter.CanConvertFrom(typeof(string)))
			{
				// Invariant culture keeps stored values independent of the machine locale; for
				// example 1.5 is stored as "1.5", never "1,5".
				valueAsString = converter.ConvertToInvariantString(value);
				return true;
			}

			valueAsString = null;
			return false;
		}

		/// <summary>Tries to deserialise a string to the specified type T.</summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="valueAsString">The value as string.</param>
		/// <param name="value">The value.</param>
		/// <returns>True if the string could be serialised.</returns>
		protected static bool TryDeserialiseString<T>(string valueAsString, out T value)
		{
			// Strings pass through unchanged, including null.
			if (typeof(T) == typeof(string))
			{
				value = (T)(object)valueAsString;
				return true;
			}

			var converter = TypeDescriptor.GetConverter(typeof(T));
			if (converter != null && converter.CanConvertFrom(typeof(string)))
			{
				try
				{
					// Converter failures are swallowed so that the Version fallback below still
					// gets a chance.
					value = (T)converter.ConvertFromInvariantString(valueAsString);
					return true;
				}
				catch
				{
					// Just try another method.
				}
			}

			// If parsing fails, version is null, so value becomes null and false is returned.
			if (typeof(T) == typeof(Version))
			{
				Version version;
				var success = Version.TryParse(valueAsString, out version);
				value = (T)(object)version;
				return success;
			}

			value = default(T);
			return false;
		}
	}
}
