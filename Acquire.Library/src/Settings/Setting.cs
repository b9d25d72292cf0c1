using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using JetBrains.Annotations;

namespace Acquire.Library.Settings
{
	/// <summary>A setting with values that can be stored in an application's settings.</summary>
	/// <remarks>Values are stored using the SerializeAs = String mechanism. Thus, values must either be a string-like value or be convertible using a TypeConverter or by the ToString and static TryParse methods.</remarks>
	[DebuggerDisplay("Setting {Namespace}.{Name}")]
	public class Setting : ISettings
	{
		/// <summary>
		/// Fields are set once in the constructor. No Equals override is declared, so dictionary
		/// keys and Equals comparisons of settings use reference identity.
		/// </summary>
		private readonly string ns;

		private readonly string name;

		private readonly SettingScope setScope;

		private readonly SettingScope getScope;

		/// <summary>
		/// Every tuple after the first, in the order given, as (namespace, name, set scope, get
		/// scope). Lookups try these after the primary name, and Save removes them along with it.
		/// </summary>
		private readonly List<Tuple<string, string, SettingScope, SettingScope>> fallbacks;

		/// <summary>Initializes a new instance of the <see cref="Setting" /> class.</summary>
		/// <param name="name">The name.</param>
		/// <param name="setScope">The set scope.</param>
		/// <param name="getScope">The get scope.</param>
		[PublicAPI]
		public Setting(
			string name,
			SettingScope setScope = SettingScope.User,
			SettingScope getScope = SettingScope.Any)
			: this(Assembly.GetCallingAssembly(), name, setScope, getScope)
		{
		}

		/// <summary>Initializes a new instance of the <see cref="Setting" /> class.</summary>
		/// <param name="assembly">The assembly.</param>
		/// <param name="name">The name.</param>
		public Setting(
			Assembly assembly,
			string name,
			SettingScope setScope = SettingScope.User,
			SettingScope getScope = SettingScope.Any)
			: this(
				assembly == null ? null : assembly.GetName().Name,
				name,
				setScope,
				getScope)
		{
		}

		/// <summary>Initializes a new instance of the <see cref="Setting" /> class.</summary>
		/// <param name="type">The type.</param>
		/// <param name="name">The name.</param>
		[PublicAPI]
		public Setting(
			[NotNull] Type type,
			string name,
			SettingScope setScope = SettingScope.User,
			SettingScope getScope = SettingScope.Any)
			: this(type == null ? null : type.FullName, name, setScope, getScope)
		{
		}

		/// <summary>Initializes a new instance of the <see cref="Setting" /> class.</summary>
		/// <param name="ns">The namespace.</param>
		/// <param name="name">The name.</param>
		/// <param name="setScope">The set scope.</param>
		/// <param name="getScope">The get scope.</param>
		public Setting(
			string ns,
			string name,
			SettingScope setScope = SettingScope.User,
			SettingScope getScope = SettingScope.Any)
			: this(
				new[]
				{
					Tuple.Create(ns, name, setScope, getScope)
				}) { }

		/// <summary>Initializes a new instance of the <see cref="Setting" /> class.</summary>
		/// <param name="infos">The infos.</param>
		[PublicAPI]
		public Setting([NotNull] IEnumerable<Tuple<string, string>> infos)
			: this(
				infos.Select(
					o => Tuple.Create(o.Item1, o.Item2, SettingScope.User, SettingScope.Any))) { }

		/// <summary>Initializes a new instance of the <see cref="Setting" /> class.</summary>
		/// <param name="infos">The infos.</param>
		[PublicAPI]
		public Setting([NotNull] IEnumerable<Tuple<string, string, SettingScope, SettingScope>> infos)
		{
			// The other constructors all end here. Passing a null assembly or type gives a null
			// namespace, which Validate rejects with ArgumentNullException for "ns".
			if (infos == null)
			{
				throw new ArgumentNullException("infos");
			}

			// Materialised once, so a lazy sequence is enumerated only one time.
			var list = infos.ToList();
			// An empty sequence is rejected, so a setting always has a primary name.
			if (list.Count < 1)
			{
				throw new ArgumentException(
					"There must be at least one item passed to the Setting.",
					"infos");
			}
			// The first tuple becomes the setting's own identity and is validated before any field
			// is assigned.
			Validate(list[0].Item1, list[0].Item2);
			ns = list[0].Item1;
			name = list[0].Item2;
			setScope = list[0].Item3;
			getScope = list[0].Item4;
			// After the primary tuple is removed, the list holds only fallbacks. It is exposed
			// through Fallbacks without being copied.
			list.RemoveAt(0);

			foreach (var tuple in list)
			{
				Validate(tuple.Item1, tuple.Item2);
			}

			fallbacks = list;
		}

		/// <summary>Gets the namespace.</summary>
		/// <value>The namespace.</value>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "ns", Justification = "Fine")]
		public string Namespace => ns;

		/// <summary>Gets the name.</summary>
		/// <value>The name.</value>
		[PublicAPI]
		public string Name => name;

		/// <summary>Gets the full name.</summary>
		/// <value>The full name.</value>
		[PublicAPI]
		public string FullName
		{
			get
			{
				// An empty namespace gives just the name: ("", "Port") gives "Port", while
				// ("System", "Port") gives "System.Port".
				if (string.IsNullOrEmpty(Namespace))
				{
					return Name;
				}
				return Namespace + "." + Name;
			}
		}

		/// <summary>Gets the set scope.</summary>
		/// <value>The set scope.</value>
		[PublicAPI]
		public SettingScope SetScope => setScope;

		/// <summary>Gets the get scope.</summary>
		/// <value>The get scope.</value>
		[PublicAPI]
		public SettingScope GetScope => getScope;

		/// <summary>Gets the fallbacks.</summary>
		/// <value>The fallbacks.</value>
		[PublicAPI]
		public IEnumerable<Tuple<string, string, SettingScope, SettingScope>> Fallbacks =>
			fallbacks;

		/// <summary>Gets a value indicating whether this object is read only.</summary>
		/// <value>Not supported by a setting.</value>
		public bool IsReadOnly => throw new NotSupportedException();

		private static void Validate([NotNull] string ns, [NotNull] string name)
		{
			if (ns == null)
			{
				throw new ArgumentNullException("ns");
			}
			if (name == null)
			{
				throw new ArgumentNullException("name");
			}

			// An empty namespace is allowed but a whitespace-only one is not: "" passes and " "
			// throws.
			if (ns != string.Empty && string.IsNullOrWhiteSpace(ns))
			{
				throw new ArgumentException(
					"The setting namespace cannot be null or whitespace.",
					"ns");
			}
			// The name needs at least one non-whitespace character.
			if (string.IsNullOrWhiteSpace(name))
			{
				throw new ArgumentException(
					"The setting name cannot be null or whitespace.",
					"name");
			}
		}

		/// <summary>Not supported by a setting.</summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="setting">The setting.</param>
		/// <param name="value">The value.</param>
		/// <returns>Never returns.</returns>
		[PublicAPI]
		public bool TryGetSetting<T>(Setting setting, out T value)
		{
			// Setting implements ISettings only so it can act as a key. Every store operation, and
			// IsReadOnly, throws NotSupportedException.
			throw new NotSupportedException();
		}

		/// <summary>Not supported by a setting.</summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="setting">The setting.</param>
		/// <param name="value">The value.</param>
		[PublicAPI]
		public void SetSetting<T>(Setting setting, T value)
		{
			throw new NotSupportedException();
		}

		/// <summary>Not supported by a setting.</summary>
		/// <param name="setting">The setting.</param>
		public void ClearSetting(Setting setting)
		{
			throw new NotSupportedException();
		}

		/// <summary>Not supported by a setting.</summary>
		public void Save()
		{
			throw new NotSupportedException();
		}
	}
}
