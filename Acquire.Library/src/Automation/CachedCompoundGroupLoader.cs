/*
 * Builds cached compound groups from rows read through a DatabaseAccess provider. Each Load call
 * first reloads every schedule row into the schedules field. Any row whose Schedule construction
 * throws is logged and skipped. It then builds groups from the cache group rows, handing each
 * group the data store, the provider and that schedule list. The provider is either passed in or
 * built from the data store's connection string, so Load needs at least one of the two.
 */
namespace Acquire.Library.Automation {
    using Acquire.Library.Database;
    using Acquire.Library.Logging;
    using System;
    using System.Collections.Generic;

    public class CachedCompoundGroupLoader : ICachedCompoundGroupLoader, IDisposable {
        private IDataStore datastore = null;
        private DatabaseAccess dataAccessProvider = null;
        private List<Schedule> schedules = null;
        private List<ICachedCompoundGroup> cachedGroups = null;

        public CachedCompoundGroupLoader(IDataStore dataStore, DatabaseAccess dataStoreProvider = null) {
            this.datastore = dataStore;
            this.dataAccessProvider = dataStoreProvider;

            // A provider passed in is used as is; one is built only when none is given and a data
            // store exists.
            if(this.datastore != null && dataStoreProvider == null) {
                this.dataAccessProvider = new DatabaseAccess(this.datastore.ConnectionString);
            }

            this.schedules = new List<Schedule>();
            this.cachedGroups = new List<ICachedCompoundGroup>();
        }

        ~CachedCompoundGroupLoader() {
            this.Dispose(false);
        }

        public ICachedCompoundGroup Load(int id) {
            List<Dictionary<string, object>> schedulesData = this.dataAccessProvider.LoadSchedules(null);
            // Cleared so the groups get only the schedules stored now.
            this.schedules.Clear();

            foreach(Dictionary<string, object> data in schedulesData) {
                try {
                    this.schedules.Add(new Schedule(data, this.dataAccessProvider));
                }
                catch(Exception ex) {
                    Log.General.Error(typeof(CachedCompoundGroupLoader).CreateLogEntry("LoadingSchedules", "An unhandled error occurred while loading the schedule. The error was:\r\n{0}", null, ex));
                }
            }

            CachedCompoundGroup retVal = null;
            // Any result other than exactly one matching row, whether zero rows or several, makes
            // Load return null.
            List<Dictionary<string, object>> groups = this.dataAccessProvider.LoadCacheGroups(id);

            if(groups.Count == 1) {
                retVal = new CachedCompoundGroup(groups[0], this.datastore, this.dataAccessProvider, this.schedules);
            }

            return retVal;
        }

        public IEnumerable<ICachedCompoundGroup> Load() {
            List<Dictionary<string, object>> schedulesData = this.dataAccessProvider.LoadSchedules(null);
            // A new list is made on each call, so a list returned by an earlier call is not
            // changed by this one.
            this.cachedGroups = new List<ICachedCompoundGroup>();
            this.schedules.Clear();

            foreach(Dictionary<string, object> data in schedulesData) {
                try {
                    this.schedules.Add(new Schedule(data, this.dataAccessProvider));
                }
                catch(Exception ex) {
                    Log.General.Error(typeof(CachedCompoundGroupLoader).CreateLogEntry("LoadingSchedules", "An unhandled error occurred while loading the schedule. The error was:\r\n{0}", null, ex));
                }
            }

            List<Dictionary<string, object>> groups = this.dataAccessProvider.LoadCacheGroups(-1);

            foreach(Dictionary<string, object> group in groups) {
                CachedCompoundGroup grp = new CachedCompoundGroup(group, this.datastore, this.dataAccessProvider, this.schedules);

                this.cachedGroups.Add(grp);
            }

            return this.cachedGroups;
        }

        /// <summary>
        /// Reads the integer as a bit mask, shifting right once per day, with bit 0 for Sunday
        /// since Enum.GetValues returns DayOfWeek in value order Sunday through Saturday; for
        /// example 5 (binary 101) gives Sunday and Tuesday, and bits above the seventh are ignored.
        /// </summary>
        private static IEnumerable<DayOfWeek> ToDaysOfWeek(int daysOfWeekAsInteger) {
            var days = new List<DayOfWeek>();

            foreach(var day in (DayOfWeek[])Enum.GetValues(typeof(DayOfWeek))) {
                if((daysOfWeekAsInteger & 1) == 1) {
                    days.Add(day);
                }
                daysOfWeekAsInteger >>= 1;
            }

            return days;
        }

        public void Dispose() {
            this.Dispose(true);
            // The finalizer only repeats the dispose call, so it is skipped once Dispose has run.
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing) {
        }
    }
}
