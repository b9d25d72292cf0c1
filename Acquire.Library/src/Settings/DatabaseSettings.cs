/*
 * Keeps application settings in an in-memory dictionary keyed "Context.Name", filled once from the
 * database provider on first use and written back by Save. It reads two row layouts: the plain one
 * with typed SingleValue and ComplexValue columns, and the acquire one whose MODULE/PARNAME rows
 * are joined into one text value. SetSetting and ClearSetting only change the dictionary and
 * record the key in a modified set, and nothing reaches the database until Save. Save adds missing
 * rows and then updates rows whose keys were modified. One lock object guards the dictionary, the
 * modified set and Save. The base class maps between column type names, ElementType values and
 * runtime types.
 */
using System.Collections.Generic;
using Acquire.Library.Database;

namespace Acquire.Library.Settings
{
    using System;
    using System.Globalization;
    using System.Linq;

    public sealed class DatabaseSettings : DatabaseSettingsBase
    {
        private readonly IDatabaseAccess provider;
        /// <summary>
        /// Holds the keys changed since the last complete Save. Save updates only stored rows whose
        /// key is here, and clears the set only when every add and update reported no error.
        /// </summary>
        private readonly HashSet<string> modifiedSettings;
        /// <summary>
        /// Stays null until Cache first runs. Once filled it is never reloaded, so this instance
        /// does not see later changes in the database.
        /// </summary>
        private Dictionary<string, DatabaseSettingModel> cache;
        /// <summary>
        /// Guards cache, modifiedSettings and Save. Monitor locks are re-entrant, so public methods
        /// may read Cache while already holding this lock.
        /// </summary>
        private readonly object lockObject = new object();
        /// <summary>
        /// Chooses the acquire row layout (MODULE, PARNAME, PARVALUE) for both loading and Save.
        /// </summary>
        private bool isAcquireDatabase;

        public DatabaseSettings(IDatabaseAccess provider, bool forceCache = false, bool isAcquire = false)
        {
            this.provider = provider;
            this.isAcquireDatabase = isAcquire;
            this.modifiedSettings = new HashSet<string>();

            // Reading Cache here loads it immediately, which pins the instance to that snapshot; the
            // provider stays for Save.
            if (forceCache)
            {
                _ = this.Cache;
            }
        }

        public override bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        private Dictionary<string, DatabaseSettingModel> Cache
        {
            get
            {
                // The check is done twice: the unlocked test avoids taking the lock once the cache
                // is loaded, and the second test inside the lock stops two waiting threads from
                // both loading.
                if (this.cache == null)
                {
                    lock (this.lockObject)
                    {
                        if (this.cache == null && this.provider != null)
                        {
                            this.cache = new Dictionary<string, DatabaseSettingModel>();
                            if (isAcquireDatabase)
                            {
                                // Acquire rows can split one setting across several rows, and
                                // consecutive rows with the same MODULE and PARNAME are appended
                                // in the order the provider returns them. For example, rows
                                // ("A","P","ab") then ("A","P","cd") give one entry "A.P" with
                                // SingleValue "abcd".
                                var acquireSettings = provider.LoadAcquireSettings();

                                DatabaseSettingModel previousEntry = null;
                                foreach (var item in acquireSettings)
                                {
                                    var moduleValue = (string)item["MODULE"];
                                    var parName = (string)item["PARNAME"];
                                    var parSeq = (int)item["PARSEQ"];
                                    var parValue = item["PARVALUE"];
                                    // Only the entry just before is compared, so the rows of one
                                    // setting must arrive together. If the same key appears again
                                    // later in the list, it reaches Add, which throws
                                    // ArgumentException for the duplicate key.
                                    if (previousEntry != null && previousEntry.Context == moduleValue && previousEntry.Name == parName)
                                    {
                                        // String concatenation treats a null part as empty, so a
                                        // null PARVALUE adds nothing to the joined text.
                                        var concateValue = (string)previousEntry.SingleValue;
                                        previousEntry.SingleValue = concateValue + parValue;
                                    }
                                    else
                                    {
                                        // Acquire values are stored as Text with no complex value,
                                        // whatever the row holds.
                                        var setting = new DatabaseSettingModel
                                        {
                                            Context = moduleValue,
                                            Name = parName,
                                            SingleValue = parValue,
                                            Datatype = ElementType.Text
                                        };
                                        this.cache.Add(string.Format(CultureInfo.InvariantCulture, "{0}.{1}", item["MODULE"], item["PARNAME"]), setting);
                                        previousEntry = setting;
                                    }
                                }
                                // Returns here so the plain layout below is not loaded as well.
                                return this.cache;
                            }
                            var settings = provider.LoadSettings();
                            foreach (var item in settings)
                            {
                                // Datatype comes from the column type name through ParseDataType,
                                // and an unrecognised name gives ElementType.None.
                                var setting = new DatabaseSettingModel
                                {
                                    Context = (string)item["Context"],
                                    Name = (string)item["Name"],
                                    SingleValue = item["SingleValue"],
                                    ComplexValue = item["ComplexValue"],
                                    Datatype = ParseDataType((string)item["Datatype"]),
                                };
                                // Keys take the form "Context.Name", and a second row with the
                                // same pair makes Add throw.
                                this.cache.Add(string.Format(CultureInfo.InvariantCulture, "{0}.{1}", item["Context"], item["Name"]), setting);
                            }
                        }
                    }
                }
                return this.cache;
            }
        }

        /// <summary>
        /// Looks up by setting.FullName, so FullName must produce the same "Context.Name" text that
        /// was used when the cache was filled. XmlObject settings are read from ComplexValue and
        /// others from SingleValue, and TryParseSettingValue converts the raw object. A missing key
        /// gives false and default(T).
        /// </summary>
        public override bool TryGetSetting<T>(Setting setting, out T value)
        {
            lock (this.lockObject)
            {
                if (this.Cache.ContainsKey(setting.FullName))
                {
                    return TryParseSettingValue(
                        this.Cache[setting.FullName].Datatype == ElementType.XmlObject ? this.Cache[setting.FullName].ComplexValue : this.Cache[setting.FullName].SingleValue, out value);
                }
                value = default(T);
                return false;
            }
        }

        /// <summary>
        /// Returns a list copied under the lock, so callers can enumerate it while other threads
        /// change the cache. The models in it are the same objects the cache holds.
        /// </summary>
        public IEnumerable<DatabaseSettingModel> GetAllDatabaseSettings()
        {
            lock (this.lockObject)
            {
                return this.Cache.Values.ToList();
            }
        }

        /// <summary>
        /// Changes only the cache and marks the key modified; Save writes it later. A value is
        /// accepted when CheckValueDataType matches it to the stored datatype, or when an Integer
        /// setting gets a string that parses as an integer, so "42" is stored as the int 42.
        /// Anything else throws ArgumentException and leaves the cache as it was.
        /// </summary>
        public override void SetSetting<T>(Setting setting, T value)
        {
            lock (this.lockObject)
            {

                // An unknown key is added with a datatype inferred from the value; if the value
                // then fails the type check below, the key is taken out again.
                var isNew = !this.Cache.ContainsKey(setting.FullName);
                if (isNew)
                {
                    this.AddSetting(setting, value);
                }

                var settingModel = this.Cache[setting.FullName];
                // Null clears both columns, whatever the datatype. For a key not yet cached,
                // AddSetting has just made an entry whose datatype is None, because
                // GetDatatype(null) gives "unknown".
                if (value == null)
                {
                    if (!this.modifiedSettings.Contains(setting.FullName))
                    {
                        this.modifiedSettings.Add(setting.FullName);
                    }

                    settingModel.SingleValue = null;
                    settingModel.ComplexValue = null;

                    return;
                }

                var valueType = Nullable.GetUnderlyingType(value.GetType()) ?? value.GetType();
                // For Boolean settings only the strings "0" and "1" pass, while Text and XmlObject
                // settings take any string.
                if (CheckValueDataType(settingModel.Datatype, valueType, value))
                {
                    if (!this.modifiedSettings.Contains(setting.FullName))
                    {
                        this.modifiedSettings.Add(setting.FullName);
                    }
                    if (settingModel.Datatype == ElementType.XmlObject)
                    {
                        settingModel.ComplexValue = value;
                    }
                    else
                    {
                        settingModel.SingleValue = value;
                    }

                    return;
                }

                int parsedInt;
                // NumberStyles.Any with the invariant culture accepts forms such as "1,000" or
                // "(5)", which parse to 1000 and -5.
                if (settingModel.Datatype == ElementType.Integer && valueType == typeof(string) && int.TryParse(value.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out parsedInt))
                {
                    if (!this.modifiedSettings.Contains(setting.FullName))
                    {
                        this.modifiedSettings.Add(setting.FullName);
                    }
                    settingModel.SingleValue = parsedInt;

                    return;
                }

                if (isNew)
                {
                    this.cache.Remove(setting.FullName);
                }

                throw new ArgumentException("Invalid type", "value");
            }
        }

        /// <summary>
        /// Clearing goes through the null path of SetSetting. The key stays in the cache, and Save
        /// writes null values instead of removing a row.
        /// </summary>
        public override void ClearSetting(Setting setting)
        {
            this.SetSetting<object>(setting, null);
        }

        /// <summary>
        /// Reloads the stored rows and then works in two passes. The first pass adds every cached
        /// setting that has no matching row, not only modified ones. The second gives each stored
        /// row whose key is in modifiedSettings the cached values and saves it. Save returns at
        /// once after any provider call that leaves LastError non-empty, and the modified set is
        /// then kept, so a later Save updates every row still marked.
        /// </summary>
        public override void Save()
        {
            lock (this.lockObject)
            {
                var databaseProvider = this.provider;
                // The rows are read before any add, so settings added in the first pass are not in
                // this list and are not updated again in the second.
                var orgSettings = isAcquireDatabase ? databaseProvider.LoadAcquireSettings() : databaseProvider.LoadSettings();
                var contextColumn = isAcquireDatabase ? "MODULE" : "Context";
                var nameColumn = isAcquireDatabase ? "PARNAME" : "Name";
                foreach (var item in this.Cache)
                {
                    var newItem = true;
                    foreach (var storedRow in orgSettings)
                    {
                        // Rows are matched by comparing the context and name columns as text with
                        // the model, scanning every row for each cached entry, so n settings
                        // against m rows cost n×m comparisons.
                        if (storedRow[contextColumn].ToString() == item.Value.Context && storedRow[nameColumn].ToString() == item.Value.Name)
                        {
                            newItem = false;
                            break;
                        }
                    }

                    if (newItem)
                    {
                        if (isAcquireDatabase)
                            databaseProvider.AddAcqSetting(item.Value);
                        else
                            databaseProvider.Add(item.Value);

                        if (!string.IsNullOrEmpty(databaseProvider.LastError))
                        {
                            return;

                        }
                        var cacheKey = string.Format(CultureInfo.InvariantCulture, "{0}.{1}", item.Value.Context, item.Value.Name);
                        // An added row already holds the cached values, so its key no longer needs
                        // an update.
                        this.modifiedSettings.Remove(cacheKey);
                    }
                }

                foreach (var item in orgSettings)
                {
                    // Builds the key from the stored row the same way Cache does, so each row
                    // finds its cached entry.
                    var cacheKey = string.Format(CultureInfo.InvariantCulture, "{0}.{1}", item[contextColumn], item[nameColumn]);
                    if (this.modifiedSettings.Contains(cacheKey))
                    {
                        item["SingleValue"] = this.Cache[cacheKey].SingleValue;
                        item["ComplexValue"] = this.Cache[cacheKey].ComplexValue;
                        if (isAcquireDatabase)
                            databaseProvider.SaveAcqSettings(item);
                        else
                            databaseProvider.Save(item);

                        if (!string.IsNullOrEmpty(databaseProvider.LastError))
                        {
                            return;

                        }
                    }
                }

                // Reached only when every add and save left LastError empty.
                this.modifiedSettings.Clear();
            }

        }

        /// <summary>
        /// Gives the column type name for a model's datatype; for example, Double gives "float" and
        /// None gives "unknown".
        /// </summary>
        public static string GetDatatabaseDataType(DatabaseSettingModel setting)
        {
            return ParseDataType(setting.Datatype);
        }

        /// <summary>
        /// Writes to the field directly, so it relies on the caller having already read Cache. The
        /// datatype is inferred from the runtime type: an int gives "int" and then Integer, while
        /// null gives "unknown" and then None.
        /// </summary>
        private void AddSetting<T>(Setting setting, T value)
        {
            var settingModel = new DatabaseSettingModel()
            {
                Context = setting.Namespace,
                Name = setting.Name,
                SingleValue = value,
                ComplexValue = "",
                Datatype = ParseDataType(GetDatatype(value))
            };

            this.cache.Add(String.Format(CultureInfo.InvariantCulture, "{0}.{1}", setting.Namespace, setting.Name), settingModel);

        }
    }

    /// <summary>
    /// Holds the shared conversions between column type names, ElementType values and runtime
    /// values used by the database-backed settings.
    /// </summary>
    public abstract class DatabaseSettingsBase : SettingsBase
    {
        /// <summary>
        /// Decides whether a runtime type may be stored under a datatype. Strings fit both Text and
        /// XmlObject, and the only Boolean form accepted is the string "0" or "1".
        /// </summary>
        protected static bool CheckValueDataType(ElementType elementType, Type type, object value)
        {
            if ((type == typeof(string) && elementType == ElementType.Text)
                || (type == typeof(int) && elementType == ElementType.Integer)
                || (type == typeof(double) && elementType == ElementType.Double)
                || (type == typeof(string) && elementType == ElementType.XmlObject)
                || (type == typeof(DateTime) && elementType == ElementType.Date)
                )
            {
                return true;
            }

            var valueString = value as string;

            if (type == typeof(string) && elementType == ElementType.Boolean)
            {
                if (valueString == "0" || valueString == "1")
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Maps a column type name to an ElementType. The match is exact and case-sensitive, so
        /// "INT" gives None.
        /// </summary>
        protected static ElementType ParseDataType(string dataType)
        {
            switch (dataType)
            {
                case "int":
                    return ElementType.Integer;
                case "nvarchar":
                    return ElementType.Text;
                case "bit":
                    return ElementType.Boolean;
                case "float":
                    return ElementType.Double;
                case "datetime":
                    return ElementType.Date;
                case "xml":
                    return ElementType.XmlObject;
                default:
                    return ElementType.None;
            }
        }

        /// <summary>
        /// Performs the inverse of the mapping above, so each named datatype round-trips, and None
        /// gives "unknown".
        /// </summary>
        protected static string ParseDataType(ElementType dataType)
        {
            switch (dataType)
            {
                case ElementType.Integer:
                    return "int";
                case ElementType.Text:
                    return "nvarchar";
                case ElementType.Boolean:
                    return "bit";
                case ElementType.Double:
                    return "float";
                case ElementType.Date:
                    return "datetime";
                case ElementType.XmlObject:
                    return "xml";
                default:
                    return "unknown";
            }
        }

        /// <summary>
        /// Infers the column type name from a value's runtime type. Float and double both give
        /// "float", and null or any other type gives "unknown".
        /// </summary>
        protected static string GetDatatype(object settingValue)
        {
            if (settingValue is int)
            {
                return "int";
            }
            else if (settingValue is string)
            {
                return "nvarchar";
            }
            else if (settingValue is bool)
            {
                return "bit";
            }
            else if (settingValue is double || settingValue is float)
            {
                return "float";
            }
            else if (settingValue is DateTime)
            {
                return "datetime";
            }
            else
            {
                return "unknown";
            }
        }

        /// <summary>
        /// Converts a raw cached value to T and returns false instead of throwing for cast and
        /// format failures. Other exceptions, such as OverflowException from Convert.ChangeType,
        /// still propagate.
        /// </summary>
        protected static bool TryParseSettingValue<T>(object rawValue, out T parsedValue)
        {
            try
            {
                var typeOfT = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                // Booleans are compared as text, so both the string "1" and the int 1 give true.
                // Any other value falls through to the general conversion below.
                if (typeOfT == typeof(bool))
                {
                    if (rawValue + string.Empty == "1")
                    {
                        parsedValue = (T)(object)true;
                        return true;
                    }
                    if (rawValue + string.Empty == "0")
                    {
                        parsedValue = (T)(object)false;
                        return true;
                    }
                }

                // Strings are offered to TryDeserialiseString first, and only when it returns
                // false do they go on to the checks below.
                if (rawValue is string &&
                    TryDeserialiseString((string)rawValue, out parsedValue))
                {
                    return true;
                }

                // Apart from object, only IConvertible targets or nullables of them can go through
                // Convert.ChangeType, so other types fail here.
                if (typeof(T) != typeof(object) &&
                    !typeof(IConvertible).IsAssignableFrom(typeof(T)) &&
                    !typeof(IConvertible).IsAssignableFrom(Nullable.GetUnderlyingType(typeof(T))))
                {
                    parsedValue = default(T);
                    return false;
                }

                // A Guid is handed back unchanged when T can hold it. Otherwise it is turned into
                // upper-case text so that Convert.ChangeType can convert a string instead.
                if (rawValue is Guid)
                {
                    if (typeof(T).IsAssignableFrom(typeof(Guid)))
                    {
                        parsedValue = (T)rawValue;
                        return true;
                    }
                    else
                    {
                        rawValue = rawValue.ToString().ToUpper();
                    }
                }

                // A null raw value gives default(T) with a true result, so a cleared int? setting
                // reads as null.
                parsedValue = rawValue == null ? default(T) : (T)Convert.ChangeType(rawValue, typeOfT);
                return true;
            }
            catch (Exception ex)
            {
                if (!(ex is InvalidCastException || ex is FormatException))
                {
                    throw;
                }
            }

            parsedValue = default(T);
            return false;
        }
    }
}
