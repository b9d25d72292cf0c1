using System;
using System.Collections.Generic;

namespace Acquire.Library.Database
{
    /// <summary>
    /// A DataStore holds various information about a connection to an acquire database.
    /// </summary>
    public interface IDataStore : IEquatable<IDataStore>
    {
        /// <summary>
        /// Gets the Name.
        /// We do not track renames.
        /// </summary>
        String Name { get; }

        /// <summary>
        /// Gets the Location.
        /// We use the location to uniquely calculate the Store Identifier.
        /// </summary>
        String Location { get; }


        /// <summary>
        /// Gets the StoreIdentifier.
        /// This is a unique GUID assigned when the datastore gets created.
        /// </summary>
        string StoreIdentifier { get; }

        /// <summary>
        /// Gets the description of how this data store should be used.
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Gets database connection string to be used by the native azure dlls.
        /// This contains additional information which is not suitable for saving.
        /// </summary>
        string ConnectionString { get; }

        /// <summary>
        /// Gets details on the database, used by the automation jobs to create groups
        /// using the same connection settings and server.
        /// </summary>
        string Database { get; }

        /// <summary>
        /// Gets details on the database, used by the automation jobs to create groups
        /// using the same connection settings and server.
        /// </summary>
        IEnumerable<KeyValuePair<String, String>> Details { get; }

        /// <summary>
        /// Returns true if both datastores are for the exact same instance of the database
        /// regardless of the credentials used to connect.
        /// </summary>
        /// <param name="other">The datastore to compare.</param>
        /// <returns>True if both datastores are the same database instance.</returns>
        bool IsSameInstance(IDataStore other);

        /// <summary>
        /// Updates the current datastore using the settings of the passed datastore.
        /// </summary>
        /// <param name="ds">The datastore containing the new database details.</param>
        void Update(IDataStore ds);
        
    }
}
