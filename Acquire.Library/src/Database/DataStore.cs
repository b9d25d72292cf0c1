namespace Acquire.Library.Database
{
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Linq;
    using Microsoft.Win32;

    /// <summary>
    /// An acQuire datastore.
    /// </summary>
    public class DataStore : IDataStore, IEquatable<IDataStore>
    {
        /// <summary>
        /// Holds the extended key/value properties exposed through Details. Update clears and
        /// refills this list, so it is the only owner of those pairs.
        /// </summary>
        private List<KeyValuePair<string, string>> details;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataStore"/> class.
        /// </summary>
        public DataStore()
        {
            this.details = new List<KeyValuePair<string, string>>();
        }

        /// <summary>
        /// Gets or sets the name of this datastore.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the location of this datastore.
        /// </summary>
        public string Location { get; set; }

        /// <summary>
        /// Gets or sets the unique identifier of this datastore.
        /// </summary>
        public string StoreIdentifier { get; set; }

        /// <summary>
        /// Gets or sets the description of this datastore.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the connection string used to connect sql connections.
        /// </summary>
        public string ConnectionString { get; set; }

        /// <summary>
        /// Gets or sets the database used by this datastore.
        /// </summary>
        public string Database { get; set; }

        /// <summary>
        /// Gets key to value properties defining extended properties of this datastore.
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> Details
        {
            // Returns the live list rather than a copy, so the enumeration changes if Update runs
            // during iteration.
            get
            {
                return this.details;
            }
        }

        /// <inheritdoc />
        bool IEquatable<IDataStore>.Equals(IDataStore other)
        {
            // Two datastores count as equal only when their StoreIdentifier strings match. Name,
            // connection string and the other fields play no part. A null other throws here.
            return this.StoreIdentifier == other.StoreIdentifier;
        }

        /// <summary>
        /// Determines whether the other datastore is this same instance.
        /// </summary>
        /// <returns></returns>
        public bool IsSameInstance(IDataStore other)
        {
            // This calls the public object.Equals overload, not the explicit IEquatable
            // implementation above. It therefore compares references, so a separate instance with
            // the same StoreIdentifier returns false.
            return this.Equals(other);
        }

        /// <summary>
        /// Partial mutable copy of datastore parameters.
        /// </summary>
        /// <param name="ds">The datastore to copy values from.</param>
        public void Update(IDataStore ds)
        {
            // StoreIdentifier is deliberately not copied, so the identity that Equals relies on
            // stays fixed across updates.
            this.Name = ds.Name;
            this.Location = ds.Location;
            this.Description = ds.Description;
            this.ConnectionString = ds.ConnectionString;
            this.Database = ds.Database;

            // Details are replaced rather than merged, so keys missing from ds disappear from this
            // store.
            this.details.Clear();
            foreach (var keyValuePair in ds.Details)
            {
                this.details.Add(keyValuePair);
            }
        }

        /// <summary>
        /// Create a stream of <see cref="IDataStore"/> instances matching a specified type from
        /// registry setting keys in a particular hive.
        /// </summary>
        /// <param name="registryKey">The registry key to look into. We work out where the appropriate
        /// software and user key and adds each into datastore instances..</param>
        /// <param name="dataStoreType"></param>
        /// <param name="is64"></param>
        /// <returns>A stream of <see cref="IDataStore"/> instances.</returns>
        public static IEnumerable<IDataStore> CreateOdbcDataStores(RegistryKey registryKey, string dataStoreType, bool is64)
        {
            // Any failure partway through returns the stores found so far instead of throwing.
            // Callers can get a partial or empty list.
            var stores = new List<IDataStore>();
            try
            {
                // Returns null when the hive has no ODBC.INI key, which is what the type test
                // below guards against. Each key opened here is closed when its block ends.
                using var odbcKey = registryKey.OpenSubKey(@"Software\ODBC\ODBC.INI");

                // .net 4.5 or native don't exist in the wow64 hive and so return null
                if (odbcKey is RegistryKey)
                {
                    using var sources = odbcKey.OpenSubKey("ODBC Data Sources");

                    if (sources is RegistryKey)
                    {
                        // Each value under "ODBC Data Sources" names a DSN. Its settings live in a
                        // sibling subkey of ODBC.INI with the same name, so a listed DSN with no
                        // subkey is skipped.
                        foreach (var valueName in sources.GetValueNames())
                        {
                            using var dsnKey = odbcKey.OpenSubKey(valueName);
                            if (dsnKey == null)
                            {
                                continue;
                            }

                            // Returns null for DSNs that lack Server or Database, or that fail to
                            // read, so non-SQL sources are filtered out here.
                            var dataStore = DataStore.CreateOdbcDataStore(valueName, dsnKey, dataStoreType, is64);
                            if (dataStore != null)
                            {
                                stores.Add(dataStore);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                /* this could be useful, so in the case this is an issue just put a breakpoint here while developing. */
                var message = ex.Message;
            }

            return stores;
        }

        /// <summary>
        /// Create a <see cref="IDataStore"/> instance from a odbc registry key.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="registryKey">The datastore parameters.</param>
        /// <param name="dataStoreType"></param>
        /// <param name="is64"></param>
        /// <returns>A new <see cref="IDataStore"/> instance.</returns>
        private static IDataStore CreateOdbcDataStore(string name, RegistryKey registryKey, string dataStoreType, bool is64)
        {
            // A DSN qualifies only if it has both Server and Database values. Anything else yields
            // null.
            var valueNames = registryKey.GetValueNames().ToList();

            if (valueNames.Contains("Database")
                &&
                valueNames.Contains("Server"))
            {
                try
                {
                    var server = registryKey.GetValue("Server").ToString();
                    var database = registryKey.GetValue("Database").ToString();
                    var integratedSecurity = false;
                    if (valueNames.Contains("Trusted_Connection"))
                    {
                        // Only a case-insensitive "Yes" turns on Windows authentication. Any other
                        // value, or no value at all, leaves SQL authentication.
                        integratedSecurity = registryKey.GetValue("Trusted_Connection").ToString()
                            .Equals("Yes", StringComparison.OrdinalIgnoreCase);
                    }

                    // MARS is always enabled on the built connection string. No user name or
                    // password is copied from the registry.
                    var sqlConnectionStringBuilder = new SqlConnectionStringBuilder
                    {
                        DataSource = server,
                        InitialCatalog = database,
                        IntegratedSecurity = integratedSecurity,
                        MultipleActiveResultSets = true
                    };

                    var description = (string)registryKey.GetValue("Description");

                    // The identifier is built as [x86_][domain_user_]name. For example, a 32-bit
                    // user DSN "Geo" on a 64-bit OS for CORP\jsmith gives "x86_CORP_jsmith_Geo".
                    // This keeps the same DSN name in different hives and users distinct.
                    var storeIdentifier = string.Empty;

                    // Marks entries read from the 32-bit view on a 64-bit OS, so they don't
                    // collide with a 64-bit DSN of the same name.
                    if (!is64 && Environment.Is64BitOperatingSystem)
                    {
                        storeIdentifier += "x86_";
                    }

                    // Any type other than exactly "System" is treated as per-user and prefixed
                    // with domain and user. The domain part is omitted when it is empty.
                    if (dataStoreType != "System")
                    {
                        var userDomain = Environment.UserDomainName;
                        if (!string.IsNullOrEmpty(userDomain))
                        {
                            storeIdentifier += userDomain + "_";
                        }

                        storeIdentifier += Environment.UserName + "_";
                    }

                    storeIdentifier += name;

                    return new DataStore
                    {
                        Name = name,
                        Description = description,
                        ConnectionString = sqlConnectionStringBuilder.ConnectionString,
                        Location = server,
                        Database = database,
                        StoreIdentifier = storeIdentifier
                    };
                }
                catch (Exception ex)
                {
                    // A bad value, such as a null Server whose ToString throws, makes this DSN
                    // yield null instead of aborting the whole scan.
                    var message = ex.Message;
                    //// This could well be expected, so not logging.
                }
            }        

            return null;
        }
    }
}
