/*
 * Reads and writes the SQL Server tables behind jobs, tasks, schedules, cache groups, mail, logs,
 * settings and integration data. Most public methods clear LastError, catch any exception, log it
 * through Log.DataAccess and keep a message in LastError. The job, task, cache group and
 * integration writes log and rethrow instead. Reads go through LoadValues, which returns each row
 * as a dictionary keyed by bare column name. Most multi-table writes share one connection and
 * transaction with helpers that open their own only when passed null. New keys come back through
 * SELECT SCOPE_IDENTITY().
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

using Acquire.Library.Automation;
using Acquire.Library.Logging;
using Acquire.Library.Mail;
using Acquire.Library.Serialization;
using Acquire.Library.Settings;
using Acquire.Library.Xml;
#pragma warning disable 618

namespace Acquire.Library.Database
{
    /// <summary>
    /// State kept between calls is the connection string, the command timeout, the host name, the
    /// cached data store list and LastError. Every other value is read fresh from the database on
    /// each call, and each public entry point opens its own connection through GetConnection.
    /// </summary>
    public class DatabaseAccess : IDatabaseAccess
    {
        /// <summary>
        /// Seconds applied to CommandTimeout at construction. The constructor replaces it when the
        /// CommandTimeout app setting parses as an integer.
        /// </summary>
        private const int cCommandTimeoutDefault = 120;
        private const int cMaxLog = 4000;
        /// <summary>
        /// Size of the context parameter used when logs are written, loaded by context and deleted.
        /// </summary>
        private const int cMaxLogContext = 100;

        /// <summary>
        /// Backing field for ConnectionString; the setter stores an empty string for null, so reads
        /// of it never return null.
        /// </summary>
        private string connectionString;
        /// <summary>
        /// Cache filled by the first DataStores read that finds rows. RetrieveDataStores swaps in a
        /// new empty list to force the next read to query again.
        /// </summary>
        private List<IDataStore> dataStores;

        /// <summary>
        /// The app setting is read once, here. A missing or non-numeric value keeps 120; any
        /// integer that parses, including zero or a negative one, is taken as it is.
        /// </summary>
        public DatabaseAccess(string connectionstring)
        {
            LastError = string.Empty;
            CommandTimeout = cCommandTimeoutDefault;
            
            if (int.TryParse(ConfigurationManager.AppSettings["CommandTimeout"], out var result))
            {
                CommandTimeout = result;
            }
            
            // Null or empty input becomes an empty string, which still passes through the setter.
            // For an application named Tool, the result is ";APP=Tool" rather than an empty
            // connection string.
            this.ConnectionString = string.IsNullOrEmpty(connectionstring) ? "" : connectionstring;
            dataStores = new List<IDataStore>();
        }
        
        // Connection string; the application name is appended when not already present.
        public string ConnectionString
        {
            // Returns the value as the setter stored it, including any appended application name.
            get
            {
                return connectionString;
            }

            // Appends ";APP=" and the application name, so the server can see which program opened
            // the connection. Example: "Data Source=db;Initial Catalog=x" in a program named
            // Tool.exe becomes "Data Source=db;Initial Catalog=x;APP=Tool".
            set
            {
                // A null value is stored as empty with no application name added, unlike an empty
                // string passed in from the constructor.
                if (value == null)
                {
                    connectionString = string.Empty;
                    return;
                }

                // The null-conditional chain gives null if either the domain or its setup
                // information is missing, and the FriendlyName fallback below then applies.
                var appName = AppDomain.CurrentDomain?.SetupInformation?.ApplicationName;

                // Possibly the setup information is not created. The setup information application name is created and set when loading framework.
                if (appName == null)
                {
                    appName = AppDomain.CurrentDomain?.FriendlyName;
                }

                // The ".exe" check is case-sensitive, so "Tool.exe" becomes "Tool" but "TOOL.EXE"
                // is kept whole.
                if (appName != null && appName.EndsWith(".exe"))
                {
                    appName = appName.Substring(0, appName.Length - ".exe".Length);
                }

                // Only an exact ";APP=" substring counts as already present. Any other spelling,
                // or an APP key at the very start, leads to the name being appended. With no
                // application name found, the value is stored unchanged.
                connectionString = value + (appName != null && !value.Contains(";APP=") ? ";APP=" + appName : string.Empty);
            }
        }

        // The time in seconds to wait for the command to execute. The default is 120 seconds.
        public int CommandTimeout { get; set; }

        public string DatabaseLogPrefix { get; set; }

        // Gets the current host name
        public string HostName { get; private set; }

        // Gets the ID of the database we are connecting to.
        public string DatabaseId
        {
            // Builds an identifier from the data source and initial catalog keys. Positions are
            // found in a lower-cased copy and then cut from the original string. Example: "Data
            // Source=srv;Initial Catalog=Db;APP=Tool" gives "Data Source=srv;Initial Catalog=Db".
            get
            {
                // Get the database identifier from the connection string
                var databaseId = string.Empty;

                // Generate database Id from the connection string
                var allLower = ConnectionString.ToLower();
                var startPos = allLower.IndexOf("data source=", StringComparison.Ordinal);
                // The data source part keeps its trailing semicolon (the +1 below), so the catalog
                // part that follows is separated from it.
                if (startPos >= 0)
                {
                    var endPos = allLower.IndexOf(';', startPos);
                    // A key with no semicolon after it, such as the last key in the string, adds
                    // nothing to the identifier.
                    if (endPos > startPos)
                    {
                        databaseId = ConnectionString.Substring(startPos, endPos - startPos + 1);
                    }
                }

                // The search restarts from the beginning of the string, so the catalog is found
                // whether it comes before or after the data source.
                startPos = allLower.IndexOf("initial catalog=", StringComparison.Ordinal);
                if (startPos >= 0)
                {
                    var endPos = allLower.IndexOf(';', startPos);
                    if (endPos > startPos)
                    {
                        // No +1 here, so the catalog part ends without its semicolon; with neither
                        // key present the result is empty.
                        databaseId += ConnectionString.Substring(startPos, endPos - startPos);
                    }
                }

                return databaseId;
            }
        }

        // The last error, empty if there was no error. Methods that can error will reset this to empty to say that task was OK;
        public string LastError { get; private set; }

        /// <summary>
        /// Gets the dbms version from the server.
        /// </summary>
        public string GetDbmsVersion()
        {
            // Runs sp_server_info for attribute 2 with a fixed 10-second timeout instead of
            // CommandTimeout. The ATTRIBUTE_VALUE column of the first row is the result. With no
            // table or no row, the empty string at the end is returned and LastError stays empty.
            try
            {
                LastError = string.Empty;
                using (var conn = this.GetConnection())
                {
                    using (var cmd = new SqlCommand("sp_server_info", conn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.CommandTimeout = 10;
                        cmd.Parameters.Add("@attribute_id", SqlDbType.Int).Value = 2;
                        using (var dataSet = new DataSet {Locale = CultureInfo.InvariantCulture})
                        {
                            var da = new SqlDataAdapter(cmd);
                            da.Fill(dataSet);
                            if (dataSet.Tables.Count > 0)
                            {
                                var table = dataSet.Tables[0];
                                if (table.Rows.Count > 0)
                                {
                                    return table.Rows[0].Field<string>("ATTRIBUTE_VALUE");
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception message goes into the log entry's description. LastError joins the
                // entry's message and description with a newline.
                var entry = this.CreateLogEntry("GetDbmsVersion", "Could not determine DBMS version.", ex.Message);
                Log.DataAccess.Error(entry);
                LastError = entry.Message + "\n" + entry.Description;
            }

            return string.Empty;
        }

        //Creates an xml document containing database owner and host name information.<br />
        public XmlDocument GetConnectionLogAsXml()
        {
            // Both role checks below open their own connections and each resets LastError, so
            // after this call LastError reflects only the IsAdministrator check.
            var dbOwner = "false";
            var isAdmin = "false";
            // This is the only place HostName is assigned; it stays null until this method has
            // run.
            HostName = Environment.MachineName;
            // bool.ToString gives "True" or "False", and the lower-casing turns it into the "true"
            // or "false" text used in the XML attributes.
            dbOwner = this.IsDbOwner().ToString(CultureInfo.InvariantCulture).ToLowerInvariant();
            if (this.IsAdministrator())
            {
                isAdmin = "true";
            }

            string hasAcq;
            // Only InvalidOperationException from GetAcquirePath is mapped to "false". Any other
            // exception propagates to the caller, because this method has no outer catch.
            try
            {
                var acq = AcquireJobTask.GetAcquirePath();
                hasAcq = (!string.IsNullOrWhiteSpace(acq)).ToString(CultureInfo.InvariantCulture).ToLowerInvariant();
            }
            catch (InvalidOperationException)
            {
                hasAcq = "false";
            }

            var ret = new XmlDocument();
            // The result is one empty element carrying four attributes, for example
            // <DataAccessClient HasAcquire4="true" HostName="PC1" IsDatabaseOwner="false"
            // IsAdministrator="true">. FormattableString.Invariant formats the interpolated values
            // with the invariant culture.
            ret.InnerXml = FormattableString.Invariant(
                $"<DataAccessClient HasAcquire4=\"{hasAcq}\" HostName=\"{HostName}\" IsDatabaseOwner=\"{dbOwner}\" IsAdministrator=\"{isAdmin}\"></DataAccessClient>");
            return ret;
        }

        // Determines if user has DB Owner rights.
        public bool IsDbOwner()
        {
            // The SQL returns a single bit, 1 when the login is in the database's db_owner role or
            // the sysadmin server role. Convert.ToBoolean turns it into the result. On any error
            // the log entry has no exception text, and false is returned.
            try
            {
                LastError = string.Empty;
                using (var conn = this.GetConnection())
                {
                    // this script returns true if the 'db_owner' role or 'sysadmin' server role is a member
                    var cmd = new SqlCommand(
                        "if is_member('db_owner') = 1 " +
                        "or is_srvrolemember('sysadmin') = 1 " +
                        "select cast(1 as bit) " +
                        "else " +
                        "select cast(0 as bit)",
                        conn) {CommandType = CommandType.Text};
                    var retValue = Convert.ToBoolean(cmd.ExecuteScalar(), CultureInfo.InvariantCulture);
                    conn.Close();
                    return retValue;
                }
            }
            catch (Exception)
            {
                var entry = this.CreateLogEntry("IsDbOwner", "Could not determine if connected as DB Owner.");
                Log.DataAccess.Error(entry);
                LastError = entry.Message + "\n" + entry.Description;
            }

            return false;
        }

        // Determines if user has administrator rights.
        public bool IsAdministrator()
        {
            // is_member returns 1, 0 or NULL. A NULL read as int? compares unequal to 1, so it
            // counts as not a member. The result is true when either db_owner or ACQ_ADMIN gives
            // 1; no row, or an error, returns false.
            try
            {
                LastError = string.Empty;
                using (var conn = this.GetConnection())
                {
                    var cmd = new SqlCommand("select is_member('db_owner') as isDbo, is_member('ACQ_ADMIN') as isAdmin", conn);
                    cmd.CommandType = CommandType.Text;
                    using (var dt = new DataTable {Locale = CultureInfo.InvariantCulture})
                    {
                        using (var da = new SqlDataAdapter(cmd))
                        {
                            da.Fill(dt);
                            if (dt.Rows.Count > 0)
                            {
                                // db_owner membership is checked first, and the ACQ_ADMIN column
                                // is read only when that check fails.
                                var isAdmin = dt.Rows[0].Field<int?>("isDbo") == 1;
                                if (!isAdmin)
                                {
                                    isAdmin = dt.Rows[0].Field<int?>("isAdmin") == 1;
                                }

                                return isAdmin;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                var entry = this.CreateLogEntry("IsAdministrator", "Could not determine if connected as an administrator.", ex.Message);
                Log.DataAccess.Error(entry);
                LastError = entry.Message + "\n" + entry.Description;
            }

            return false;
        }

        // Returns the data store(s) stored in the AcqConfiguration database. These are used to query for more information.
        public IEnumerable<IDataStore> DataStores
        {
            // The cache test uses Count, so a load that found no rows or failed leaves the list
            // empty, and the next read queries again. Once any store is loaded, later reads return
            // the same list without touching the database or LastError.
            get
            {
                if (dataStores.Count > 0)
                {
                    return dataStores;
                }

                try
                {
                    LastError = string.Empty;
                    using (var conn = this.GetConnection())
                    {
                        // Each row becomes one DataStore. Its connection string is decrypted, then
                        // Location and Database are pulled from the server= and database= keys of
                        // that string.
                        var sql = "select [DataStoreId], [Name], [Description], [ConnectionDetails] from [AcqIntegration].[DataStore]";
                        var cmd = new SqlCommand(sql, conn) {CommandTimeout = CommandTimeout};
                        using (var reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                var dataStore = new DataStore();
                                dataStore.StoreIdentifier = reader["DataStoreId"].ToString();
                                dataStore.Name = reader["Name"].ToString();
                                dataStore.Description = reader["Description"].ToString();
                                // Decrypt hands back the stored text unchanged when it cannot be
                                // decrypted, so a value that fails to decrypt still fills
                                // ConnectionString.
                                dataStore.ConnectionString = Decrypt(reader["ConnectionDetails"].ToString());

                                // Only the "server=" spelling is looked for, case-insensitively.
                                // Example: "Server=host;Database=Db" has the key at 0 and the
                                // semicolon at 11, so Location is Substring(7, 4), which is
                                // "host".
                                var lowerCase = dataStore.ConnectionString.ToLower();
                                var startPos = lowerCase.IndexOf("server=", StringComparison.Ordinal);
                                if (startPos >= 0)
                                {
                                    var endPos = lowerCase.IndexOf(';', startPos + 7);
                                    // The last key may have no semicolon after it.
                                    endPos = endPos < 0 ? lowerCase.Length : endPos;
                                    dataStore.Location = dataStore.ConnectionString.Substring(startPos + 7, endPos - startPos - 7);
                                }

                                // The 9 skips "database=". Example: "...;Database=Db" at the end
                                // of the string has no semicolon, so endPos becomes the length and
                                // Database is "Db".
                                startPos = lowerCase.IndexOf("database=", StringComparison.Ordinal);
                                {
                                    if (startPos >= 0)
                                    {
                                        var endPos = lowerCase.IndexOf(';', startPos + 9);
                                        endPos = endPos < 0 ? lowerCase.Length : endPos;
                                        dataStore.Database = dataStore.ConnectionString.Substring(startPos + 9, endPos - startPos - 9);
                                    }
                                }

                                // Stores are added as they are read, so an error partway through
                                // leaves the earlier rows in the cache, and later reads return
                                // that shorter list.
                                dataStores.Add(dataStore);
                            }
                            reader.Close();
                        }

                        conn.Close();
                    }
                }
                catch (Exception ex)
                {
                    var entry = this.CreateLogEntry("Data Access Error", "Could not load the data stores from the configuration database: {0}", null, ex);
                    Log.DataAccess.Error(entry);
                    // LastError holds a fixed prefix plus the exception message; the log entry
                    // gets the exception object itself.
                    LastError = "Could not load the data stores from the configuration database: " + ex.Message;
                }

                return dataStores;
            }
        }

        /// <summary>
        /// Replacing the list, rather than clearing it, forces the DataStores getter to query
        /// again. Lists returned by earlier reads keep their old contents.
        /// </summary>
        public IEnumerable<IDataStore> RetrieveDataStores()
        {
            dataStores = new List<IDataStore>();
            return this.DataStores;
        }

        /// <summary>
        /// Returns every row of AcqManagement.Setting in server order, with dictionary keys
        /// Context, Name, Datatype, SingleValue and ComplexValue.
        /// </summary>
        public IEnumerable<Dictionary<string, object>> LoadSettings()
        {
            var names = new List<string> {"[Context]", "[Name]", "[Datatype]", "[SingleValue]", "[ComplexValue]"};
            return this.LoadValues("[AcqManagement].[Setting]", names);
        }

        /// <summary>
        /// Only SYSTEM-profile rows are read. They are ordered by MODULE, PARNAME, then PARSEQ,
        /// which brings the 128-character pieces written by AddAcqSetting and SaveAcqSettings back
        /// in write order.
        /// </summary>
        public IEnumerable<Dictionary<string, object>> LoadAcquireSettings()
        {
            var names = new List<string> {"[PROFILE]", "[MODULE]", "[PARNAME]", "[PARSEQ]", "[PARVALUE]"};
            return this.LoadValues("[dbo].[METADEFAULTS]", names, null, null, "[PROFILE] = 'SYSTEM'", "[MODULE], [PARNAME], [PARSEQ]");
        }

        /// <summary>
        /// Inserts one row with Context limited to 50 characters and Name to 200. The data type
        /// text comes from DatabaseSettings.GetDatatabaseDataType, and SingleValue is stored as
        /// sql_variant. ComplexValue is not written here.
        /// </summary>
        public void Add(DatabaseSettingModel setting)
        {
            try
            {
                LastError = string.Empty;
                using (var conn = this.GetConnection())
                {
                    var sql = "insert into [AcqManagement].[Setting] " +
                              "([Context], [Name], [Datatype], [SingleValue]) values " +
                              "(@ctx, @name, @dtp, @sv)";
                    var cmd = new SqlCommand(sql, conn);
                    cmd.Parameters.Add("@ctx", SqlDbType.NVarChar, 50).Value = setting.Context;
                    cmd.Parameters.Add("@name", SqlDbType.NVarChar, 200).Value = setting.Name;
                    cmd.Parameters.Add("@dtp", SqlDbType.NVarChar).Value = DatabaseSettings.GetDatatabaseDataType(setting);
                    cmd.Parameters.Add("@sv", SqlDbType.Variant).Value = setting.SingleValue;
                    cmd.ExecuteNonQuery();
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                var entry = this.CreateLogEntry("DatabaseAccess", "Error saving setting: {0}", null, ex);
                Log.DataAccess.Error(entry);
                LastError = "Error saving setting: " + ex.Message;
            }
        }

        /// <summary>
        /// Splits the value's text into 128-character pieces numbered by PARSEQ from 0, inside one
        /// transaction. Example: a 300-character value gives rows 0 (chars 0 to 127), 1 (128 to
        /// 255) and 2 (256 to 299). An empty value inserts nothing.
        /// </summary>
        public void AddAcqSetting(DatabaseSettingModel setting)
        {
            try
            {
                LastError = string.Empty;
                using (var conn = this.GetConnection())
                {
                    // On an exception the transaction is never committed, and disposing the
                    // connection at the end of the using block rolls back any pieces already
                    // inserted.
                    var tran = conn.BeginTransaction();
                    // SingleValue's own ToString decides the stored text; a null SingleValue
                    // throws here, and the catch below logs it.
                    var val = setting.SingleValue.ToString();
                    var ps = 0;
                    while (val.Length > 0)
                    {
                        var sql = "insert into [dbo].[METADEFAULTS] " +
                                  "([PROFILE], [MODULE], [PARNAME], [PARSEQ], [PARVALUE]) values " +
                                  "('SYSTEM', @md, @pn, @ps, @pv)";
                        var cmd = new SqlCommand(sql, conn, tran);
                        cmd.Parameters.Add("@md", SqlDbType.VarChar).Value = setting.Context;
                        cmd.Parameters.Add("@pn", SqlDbType.VarChar).Value = setting.Name;
                        cmd.Parameters.Add("@ps", SqlDbType.Int).Value = ps;

                        // A value of exactly 128 characters goes through the else branch and is
                        // written as a single piece.
                        if (val.Length > 128)
                        {
                            cmd.Parameters.Add("@pv", SqlDbType.VarChar).Value = val.Substring(0, 128);
                            val = val.Substring(128);
                        }
                        else
                        {
                            cmd.Parameters.Add("@pv", SqlDbType.VarChar).Value = val;
                            val = string.Empty;
                        }

                        // The parameter already holds the old sequence number, so incrementing
                        // before ExecuteNonQuery does not change the row being written.
                        ps++;
                        cmd.ExecuteNonQuery();
                    }

                    tran.Commit();
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                var entry = this.CreateLogEntry("DatabaseAccess", "Error saving setting: {0}", null, ex);
                Log.DataAccess.Error(entry);
                LastError = "Error saving setting: " + ex.Message;
            }
        }

        /// <summary>
        /// Updates the row matched by Context and Name. Missing dictionary keys throw and are
        /// logged, and a null SingleValue or ComplexValue is written as SQL NULL. When no row
        /// matches, nothing is written and no error is raised.
        /// </summary>
        public void Save(Dictionary<string, object> setting)
        {
            try
            {
                LastError = string.Empty;
                using (var conn = this.GetConnection())
                {
                    var sql = "update [AcqManagement].[Setting] set [SingleValue] = @sv, [ComplexValue] = @cv " +
                              "where [Context] = @ctx and [Name] = @name";
                    var cmd = new SqlCommand(sql, conn);
                    cmd.Parameters.Add("@sv", SqlDbType.Variant).Value = setting["SingleValue"] ?? DBNull.Value;
                    // ComplexValue is sent as the xml type, so the server checks that its text is
                    // well-formed XML.
                    cmd.Parameters.Add("@cv", SqlDbType.Xml).Value = setting["ComplexValue"] == null ? DBNull.Value : setting["ComplexValue"];
                    cmd.Parameters.Add("@ctx", SqlDbType.NVarChar, 50).Value = setting["Context"];
                    cmd.Parameters.Add("@name", SqlDbType.NVarChar, 200).Value = setting["Name"];
                    cmd.ExecuteNonQuery();
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                var entry = this.CreateLogEntry("DatabaseAccess", "Error saving setting: {0}", null, ex);
                Log.DataAccess.Error(entry);
                LastError = "Error saving setting: " + ex.Message;
            }
        }

        /// <summary>
        /// Deletes every SYSTEM row for the MODULE and PARNAME, then writes the value again in
        /// 128-character pieces, all in one transaction. An empty value leaves the setting removed.
        /// Any failure rolls back both the delete and the inserts.
        /// </summary>
        public void SaveAcqSettings(Dictionary<string, object> setting)
        {
            try
            {
                LastError = string.Empty;
                using (var conn = this.GetConnection())
                {
                    var tran = conn.BeginTransaction();
                    var sql = "delete from [dbo].[METADEFAULTS] " +
                              "where [PROFILE] = 'SYSTEM' and [MODULE] = @md and [PARNAME] = @pn";
                    var cmd = new SqlCommand(sql, conn, tran);
                    cmd.Parameters.Add("@md", SqlDbType.VarChar).Value = setting["MODULE"];
                    cmd.Parameters.Add("@pn", SqlDbType.VarChar).Value = setting["PARNAME"];
                    cmd.ExecuteNonQuery();

                    // The value is read from the SingleValue key while module and name come from
                    // upper-case keys, so the dictionary needs all three.
                    var val = setting["SingleValue"].ToString();
                    var ps = 0;
                    while (val.Length > 0)
                    {
                        sql = "insert into [dbo].[METADEFAULTS] " +
                              "([PROFILE], [MODULE], [PARNAME], [PARSEQ], [PARVALUE]) values " +
                              "('SYSTEM', @md, @pn, @ps, @pv)";
                        cmd = new SqlCommand(sql, conn, tran);
                        cmd.Parameters.Add("@md", SqlDbType.VarChar).Value = setting["MODULE"];
                        cmd.Parameters.Add("@pn", SqlDbType.VarChar).Value = setting["PARNAME"];
                        cmd.Parameters.Add("@ps", SqlDbType.Int).Value = ps;

                        if (val.Length > 128)
                        {
                            cmd.Parameters.Add("@pv", SqlDbType.VarChar).Value = val.Substring(0, 128);
                            val = val.Substring(128);
                        }
                        else
                        {
                            cmd.Parameters.Add("@pv", SqlDbType.VarChar).Value = val;
                            val = string.Empty;
                        }

                        ps++;
                        cmd.ExecuteNonQuery();
                    }

                    tran.Commit();
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                var entry = this.CreateLogEntry("DatabaseAccess", "Error saving setting: {0}", null, ex);
                Log.DataAccess.Error(entry);
                LastError = "Error saving setting: " + ex.Message;
            }
        }

        /// <summary>
        /// Joins AUTO_JOBLOG to AUTO_LOG on LOGID for one job and orders by log time, oldest first.
        /// Each row's keys are the last bracketed part of each name, for example
        /// "[dbo].[AUTO_LOG].[MESSAGE]" becomes "MESSAGE".
        /// </summary>
        public List<Dictionary<string, object>> LoadLogs(int jobId, DateTime? from, DateTime? to)
        {
            var names = new List<string>
            {
                "[dbo].[AUTO_JOBLOG].[JOBID]", "[dbo].[AUTO_LOG].[LOGID]", "[dbo].[AUTO_LOG].[LOGDATETIME]",
                "[dbo].[AUTO_LOG].[MESSAGE]", "[dbo].[AUTO_LOG].[CONTEXT]", "[dbo].[AUTO_LOG].[LOGTYPEID]", "[dbo].[AUTO_LOG].[DESCRIPTION]", "[dbo].[AUTO_LOG].[LOGDETAILS]"
            };
            var joinField = new List<string> {"[LOGID]"};

            var filter = string.Empty;
            // jobId is an int, so only digits and a sign can reach the filter text.
            filter = "[dbo].[AUTO_JOBLOG].[JOBID] = " + jobId;

            var frm = from ?? DateTime.MaxValue;
            var dtto = to ?? DateTime.MinValue;
            // ToUniversalTime treats a DateTime of unspecified kind as local time before
            // converting, matching the UTC values the write methods store.
            var utcFrom = frm.ToUniversalTime();
            var utcTo = dtto.ToUniversalTime();
            var bounds = new List<SqlParameter>();
            // Each bound is added only when given and is exclusive: a row logged exactly at 'from'
            // or at 'to' is not returned.
            if (from.HasValue)
            {
                filter += " and [dbo].[AUTO_LOG].[LOGDATETIME] > @from";
                bounds.Add(new SqlParameter("@from", SqlDbType.DateTime) {Value = utcFrom});
            }

            if (to.HasValue)
            {
                filter += " and [dbo].[AUTO_LOG].[LOGDATETIME] < @to";
                bounds.Add(new SqlParameter("@to", SqlDbType.DateTime) {Value = utcTo});
            }

            // The bounds go in as SqlParameters through the params argument of LoadValues, where
            // they are added to the command.
            return this.LoadValues("[dbo].[AUTO_JOBLOG]", names, "[dbo].[AUTO_LOG]", joinField, filter, "[dbo].[AUTO_LOG].[LOGDATETIME]", true, bounds.ToArray());
        }

        /// <summary>
        /// Removes only the AUTO_JOBLOG links for this job whose log has context 'JobRun' and falls
        /// strictly between the bounds; the AUTO_LOG rows themselves stay. LastError is cleared
        /// before the try, so it is cleared even though the SQL text is built outside it.
        /// </summary>
        public void DeleteHistory(int jobId, DateTime? from, DateTime? to)
        {
            LastError = string.Empty;

            var sql = "delete from [dbo].[AUTO_JOBLOG] " +
                      "where [JOBID] = @jid " +
                      "and [LOGID] in (select [LOGID] from [dbo].[AUTO_LOG] where [CONTEXT] = 'JobRun' and [LOGDATETIME] > @fr and [LOGDATETIME] < @to)";
            try
            {
                using (var conn = this.GetConnection())
                {
                    var cmd = new SqlCommand(sql, conn);
                    cmd.Parameters.Add("@jid", SqlDbType.Int).Value = jobId;
                    var param = cmd.Parameters.Add("@fr", SqlDbType.DateTime);
                    // With no bounds, everything from the earliest date a datetime column holds up
                    // to now is matched.
                    param.Value = from?.ToUniversalTime() ?? System.Data.SqlTypes.SqlDateTime.MinValue.Value;
                    // A missing 'to' becomes the current UTC time, so nothing logged after this
                    // call starts is matched.
                    cmd.Parameters.Add("@to", SqlDbType.DateTime).Value = to?.ToUniversalTime() ?? DateTime.UtcNow;
                    cmd.ExecuteNonQuery();
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                var entry = this.CreateLogEntry("DatabaseAccess", "Error saving setting: {0}", null, ex);
                Log.DataAccess.Error(entry);
                LastError = "Error saving setting: " + ex.Message;
            }
        }

        /// <summary>
        /// Save inserts jobs whose id is negative, so such a job has no row and the call returns
        /// before connecting. The rest runs in one transaction: mail links, tasks, job log links,
        /// the job row, then the job's schedule if nothing else uses it.
        /// </summary>
        public void Delete(IJob job)
        {
            if (job.Id < 0)
            {
                return;
            }

            var sql = "delete from [dbo].[AUTO_JOBTASK] where [JOBID] = @jid";
            try
            {
                LastError = string.Empty;
                using (var conn = this.GetConnection())
                {
                    var tran = conn.BeginTransaction();
                    // Emptying these lists first makes UpdateEmails delete the job's and each
                    // task's template links and insert none. The caller's job object keeps the
                    // emptied lists afterwards, even if the transaction later fails.
                    job.MailTemplateIds.Clear();
                    foreach (var task in job.Tasks)
                    {
                        task.MailTemplateIds.Clear();
                    }

                    // UpdateEmails reads job.Id.Value and each task.Id.Value, so every task in the
                    // list needs an id here.
                    UpdateEmails(job, conn, tran);

                    // Tasks and log links are removed before the AUTO_JOB row they belong to.
                    var cmd = new SqlCommand(sql, conn, tran);
                    cmd.Parameters.Add("@jid", SqlDbType.Int).Value = job.Id;
                    cmd.ExecuteNonQuery();

                    cmd = new SqlCommand("delete from [dbo].[AUTO_JOBLOG] " + "where [JOBID] = @jid", conn, tran);
                    cmd.Parameters.Add("@jid", SqlDbType.Int).Value = job.Id;
                    cmd.ExecuteNonQuery();

                    cmd = new SqlCommand("delete from [dbo].[AUTO_JOB] where [JOBID] = @jid", conn, tran);
                    cmd.Parameters.Add("@jid", SqlDbType.Int).Value = job.Id;
                    cmd.ExecuteNonQuery();
                    // Runs after the job row is deleted inside the same transaction, so the
                    // reference count no longer includes this job.
                    DeleteIfNotUsed(job.Schedule, conn, tran);

                    tran.Commit();
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                var entry = this.CreateLogEntry("DatabaseAccess", "Error saving setting: {0}", null, ex);
                Log.DataAccess.Error(entry);
                LastError = "Error saving setting: " + ex.Message;
            }
        }

        /// <summary>
        /// All jobs ordered by JOBID ascending; an error yields an empty list and sets LastError.
        /// </summary>
        public List<Dictionary<string, object>> LoadJobs()
        {
            var names = new List<string>
            {
                "[JOBID]", "[LABEL]", "[DESCRIPTION]", "[SCHEDULEID]", "[LASTSTARTTIME]", "[LASTSUCCESSFULTIME]", "[SENDMAIL]", "[JOBPROPERTIES]"
            };
            return this.LoadValues("[dbo].[AUTO_JOB]", names, null, null, null, "[JOBID]");
        }

        /// <summary>
        /// groupId is an int concatenated into the filter; rows come back in server order.
        /// </summary>
        public List<Dictionary<string, object>> LoadCacheGroupMails(int groupId)
        {
            var names = new List<string> {"[MAILTEMPLATEID]", "[CACHEGROUPID]"};
            return this.LoadValues("[dbo].[AUTO_MAILTEMPLATECACHEGROUP]", names, null, null, "[CACHEGROUPID] = " + groupId);
        }

        /// <summary>
        /// Template links for one job, as MAILTEMPLATEID and JOBID keys.
        /// </summary>
        public List<Dictionary<string, object>> LoadJobMails(int jobId)
        {
            var names = new List<string> {"[MAILTEMPLATEID]", "[JOBID]"};
            return this.LoadValues("[dbo].[AUTO_MAILTEMPLATEJOB]", names, null, null, "[JOBID] = " + jobId);
        }

        /// <summary>
        /// Template links for one task, keyed by JOBTASKID.
        /// </summary>
        public List<Dictionary<string, object>> LoadTaskMails(int taskId)
        {
            var names = new List<string> {"[MAILTEMPLATEID]", "[JOBTASKID]"};
            return this.LoadValues("[dbo].[AUTO_MAILTEMPLATEJOBTASK]", names, null, null, "[JOBTASKID] = " + taskId);
        }

        /// <summary>
        /// Returns the first matching row, or null when no row exists or the load failed; LastError
        /// tells those apart.
        /// </summary>
        public Dictionary<string, object> LoadJob(int id)
        {
            var names = new List<string>
            {
                "[JOBID]", "[LABEL]", "[DESCRIPTION]", "[SCHEDULEID]", "[LASTSTARTTIME]", "[LASTSUCCESSFULTIME]", "[JOBPROPERTIES]", "[SENDMAIL]"
            };

            var job = this.LoadValues("[dbo].[AUTO_JOB]", names, null, null, "[JOBID] = " + id, "[JOBID]");
            return job.Count > 0 ? job[0] : null;
        }

        /// <summary>
        /// Deletes the job's tasks missing from the in-memory list, updates tasks whose id is 0 or
        /// more, and inserts the rest, writing each new identity back into task.Id. Example: ids 5,
        /// 7 and null give "... and [JOBTASKID] not in (5,7)", two updates and one insert. Errors
        /// are logged and rethrown.
        /// </summary>
        public void UpdateTasks(IJob job, SqlConnection conn, SqlTransaction trans)
        {
            try
            {
                LastError = string.Empty;
                var c = conn ?? GetConnection();
                // A connection opened here is closed, and its transaction rolled back, on any exit.
                using var ownConnection = conn == null ? c : null;
                var tr = trans ?? c.BeginTransaction();

                var sql = "Delete from [dbo].[AUTO_JOBTASK] where [JOBID] = @jid";
                // With no tasks, or no task that has an id yet, the not-in clause is left off, so
                // every existing task row of the job is deleted.
                if (job.Tasks.Count > 0)
                {
                    if (job.Tasks.Any(t => t.Id != null && t.Id >= 0))
                    {
                        var nTasks = 0;
                        sql += " and [JOBTASKID] not in (";
                        foreach (var task in job.Tasks)
                        {
                            if (task.Id != null && task.Id >= 0)
                            {
                                if (nTasks > 0)
                                {
                                    sql += ",";
                                }

                                // Task ids are ints, so they are written straight into the SQL
                                // text of the not-in list.
                                sql += task.Id;
                                nTasks++;
                            }
                        }

                        sql += ")";
                    }
                }

                var delete = new SqlCommand(sql, c, tr);
                // job.Id must have a value; Save assigns it before calling here, and a null
                // throws, which the catch logs and rethrows.
                delete.Parameters.Add("@jid", SqlDbType.Int).Value = job.Id.Value;
                delete.ExecuteNonQuery();

                foreach (var task in job.Tasks)
                {
                    sql = string.Empty;
                    if (task.Id != null && task.Id.Value >= 0)
                    {
                        // Updates also set JOBID, which places the task under this job.
                        sql =
                            "Update [dbo].[AUTO_JOBTASK] set [JOBID] = @jid, [LABEL] = @l, [DESCRIPTION] = @d, [ISENABLED] = @ie, [ORDERNUMBER] = @on, [PACKAGEBINARYVALUE] = @pb, [STOPONERROR] = @soe, [SENDMAIL] = @se where [JOBTASKID] = @id";
                    }
                    else
                    {
                        // SELECT SCOPE_IDENTITY() in the same batch returns the identity of this
                        // insert, which ExecuteScalarGetId reads.
                        sql =
                            "insert into [dbo].[AUTO_JOBTASK] ([JOBID], [LABEL], [DESCRIPTION], [ISENABLED], [ORDERNUMBER], [PACKAGEBINARYVALUE], [STOPONERROR], [SENDMAIL]) values (@jid, @l, @d, @ie, @on,@pb, @soe, @se); SELECT SCOPE_IDENTITY();";
                    }

                    var cmd = new SqlCommand(sql, c, tr);
                    cmd.Parameters.Add("@jid", SqlDbType.Int).Value = job.Id.Value;
                    cmd.Parameters.Add("@l", SqlDbType.NVarChar).Value = task.Label;
                    cmd.Parameters.Add("@d", SqlDbType.NVarChar).Value = task.Description;
                    cmd.Parameters.Add("@ie", SqlDbType.Bit).Value = task.IsEnabled;
                    cmd.Parameters.Add("@on", SqlDbType.Int).Value = task.OrderNumber;
                    cmd.Parameters.Add("@pb", SqlDbType.Binary).Value = task.PackageData;
                    cmd.Parameters.Add("@soe", SqlDbType.Bit).Value = task.StopOnError;
                    cmd.Parameters.Add("@se", SqlDbType.Bit).Value = task.SendMail;
                    if (task.Id != null && task.Id.Value >= 0)
                    {
                        cmd.Parameters.Add("@id", SqlDbType.Int).Value = task.Id.Value;
                    }

                    // SCOPE_IDENTITY comes back as a decimal, and GetIntFromObject converts it
                    // through decimal.ToInt32.
                    if (task.Id == null || task.Id < 0)
                    {
                        task.Id = ExecuteScalarGetId(cmd);
                    }
                    else
                    {
                        cmd.ExecuteNonQuery();
                    }
                }

                // Commits and closes only what this method began, leaving a caller's transaction
                // and connection to the caller.
                if (trans == null)
                {
                    tr.Commit();
                }

                if (conn == null)
                {
                    c.Close();
                }
            }
            catch (Exception ex)
            {
                var entry = this.CreateLogEntry("DatabaseAccess", "Error saving job: {0}", null, ex);
                Log.DataAccess.Error(entry);
                LastError = "Error saving job: " + ex.Message;
                throw;
            }
        }

        //     Saves values of a Job.<br />
        public void Save(IJob job)
        {
            try
            {
                LastError = string.Empty;
                using (var conn = this.GetConnection())
                {
                    var trans = conn.BeginTransaction();

                    // The schedule goes first because an insert there assigns schedule.Id, which
                    // is sent as @sid below.
                    Save(job.Schedule, conn, trans);

                    var sql = string.Empty;
                    // Id 0 and up means update, while null or negative means insert. Example
                    // insert with both times null: "insert into [dbo].[AUTO_JOB] ([LABEL],
                    // [DESCRIPTION], [SCHEDULEID], [JOBPROPERTIES], [SENDMAIL]) values
                    // (@l,@d,@sid,@jp,@sm); SELECT SCOPE_IDENTITY();".
                    if (job.Id != null && job.Id.Value >= 0)
                    {
                        sql =
                            "update [dbo].[AUTO_JOB] set [LABEL] = @l, [DESCRIPTION] = @d, [SCHEDULEID] = @sid, [JOBPROPERTIES] = @jp, [SENDMAIL] = @sm";
                        if (job.LastStartTime != null)
                        {
                            sql += ", [LASTSTARTTIME] = @st";
                        }

                        if (job.LastSuccessfulTime != null)
                        {
                            sql += ", [LASTSUCCESSFULTIME] = @ft";
                        }

                        sql += " where [JOBID] = @id";
                    }
                    else
                    {
                        sql = "insert into [dbo].[AUTO_JOB] ([LABEL], [DESCRIPTION], [SCHEDULEID], [JOBPROPERTIES], [SENDMAIL]";
                        if (job.LastStartTime != null)
                        {
                            sql += ", [LASTSTARTTIME]";
                        }

                        if (job.LastSuccessfulTime != null)
                        {
                            sql += ", [LASTSUCCESSFULTIME]";
                        }

                        sql += ") values (@l,@d,@sid,@jp,@sm";
                        if (job.LastStartTime != null)
                        {
                            sql += ",@st";
                        }

                        if (job.LastSuccessfulTime != null)
                        {
                            sql += ",@ft";
                        }

                        sql += "); SELECT SCOPE_IDENTITY();";
                    }

                    var cmd = new SqlCommand(sql, conn, trans);
                    // The id parameter goes with the update branch, taken for ids of 0 and up.
                    if (job.Id != null && job.Id.Value >= 0)
                    {
                        cmd.Parameters.Add("@id", SqlDbType.Int).Value = job.Id.Value;
                    }

                    cmd.Parameters.Add("@l", SqlDbType.NVarChar, 250).Value = job.Label;
                    cmd.Parameters.Add("@d", SqlDbType.NVarChar).Value = job.Description;
                    cmd.Parameters.Add("@sid", SqlDbType.Int).Value = job.Schedule.Id;
                    // JobPropertiesToXml supplies the xml column value; the server checks that it
                    // is well-formed.
                    cmd.Parameters.Add("@jp", SqlDbType.Xml).Value = job.JobPropertiesToXml();
                    cmd.Parameters.Add("@sm", SqlDbType.Bit).Value = job.SendMail;

                    if (job.LastStartTime != null)
                    {
                        // Times are stored in UTC; a local or unspecified-kind value is converted
                        // here.
                        cmd.Parameters.Add("@st", SqlDbType.DateTime).Value = job.LastStartTime.Value.ToUniversalTime();
                    }

                    if (job.LastSuccessfulTime != null)
                    {
                        cmd.Parameters.Add("@ft", SqlDbType.DateTime).Value = job.LastSuccessfulTime.Value.ToUniversalTime();
                    }

                    if (job.Id == null || job.Id < 0)
                    {
                        // The new id is set before UpdateTasks and UpdateEmails, both of which
                        // read job.Id.Value.
                        job.Id = ExecuteScalarGetId(cmd);
                    }
                    else
                    {
                        cmd.ExecuteNonQuery();
                    }

                    // Tasks are saved before mail links because UpdateEmails reads task.Id.Value,
                    // which UpdateTasks assigns for new tasks.
                    UpdateTasks(job, conn, trans);
                    UpdateEmails(job, conn, trans);

                    trans.Commit();
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                var entry = this.CreateLogEntry("DatabaseAccess", "Error saving job: {0}", null, ex);
                Log.DataAccess.Error(entry);
                LastError = "Error saving job: " + ex.Message;
                throw;
            }
        }

        //     Sets the enabled state of a Schedule object.<br />
        public void EnableSchedule(ISchedule schedule)
        {
            // Writes only ISENABLED. LastError is cleared before the negative-id check, so a
            // skipped call also reports no error.
            try
            {
                LastError = string.Empty;
                if (schedule.Id < 0)
                {
                    return;
                }

                using (var conn = this.GetConnection())
                {
                    var sql = "update [dbo].[AUTO_SCHEDULE] set [ISENABLED] = @enbl where [SCHEDULEID] = @id";
                    var cmd = new SqlCommand(sql, conn);
                    cmd.Parameters.Add("@enbl", SqlDbType.Bit).Value = schedule.IsEnabled;
                    cmd.Parameters.Add("@id", SqlDbType.Int).Value = schedule.Id;
                    cmd.ExecuteNonQuery();
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                var entry = this.CreateLogEntry("DatabaseAccess", "Error updating schedule: {0}", null, ex);
                Log.DataAccess.Error(entry);
                LastError = "Error updating schedule: " + ex.Message;
            }
        }

        /// <summary>
        /// Sets LASTSTARTTIME when isStart is true, otherwise LASTSUCCESSFULTIME, stored in UTC. A
        /// negative jobId returns without connecting.
        /// </summary>
        public void UpdateJobTime(int jobId, DateTime updTime, bool isStart)
        {
            try
            {
                LastError = string.Empty;
                if (jobId < 0)
                {
                    return;
                }

                using (var conn = this.GetConnection())
                {
                    // Only one of two fixed column names goes into the SQL text; the time and id
                    // travel as parameters.
                    var timeColumn = isStart ? "LASTSTARTTIME" : "LASTSUCCESSFULTIME";
                    var sql = "update [dbo].[AUTO_JOB] set [" + timeColumn + "] = @tm where [JOBID] = @id";
                    var cmd = new SqlCommand(sql, conn);
                    cmd.Parameters.Add("@tm", SqlDbType.DateTime).Value = updTime.ToUniversalTime();
                    cmd.Parameters.Add("@id", SqlDbType.Int).Value = jobId;
                    cmd.ExecuteNonQuery();
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                var entry = this.CreateLogEntry("DatabaseAccess", "Error updating job time: {0}", null, ex);
                Log.DataAccess.Error(entry);
                LastError = "Error updating job time: " + ex.Message;
            }
        }

        /// <summary>
        /// With no order clause, the row taken for a job with several runs is whichever the server
        /// returns first; null when there is none.
        /// </summary>
        public Dictionary<string, object> LoadJobRun(int jobId)
        {
            var names = new List<string> {"[JOBRUNID]", "[JOBID]", "[STARTDATETIME]", "[JOBRUNDETAILS]"};

            return this.LoadValues("[dbo].[AUTO_JOBRUN]", names, null, null, "[JOBID] = " + jobId).FirstOrDefault();
        }

        /// <summary>
        /// Every run of the job, in server order.
        /// </summary>
        public List<Dictionary<string, object>> LoadAllJobRuns(int jobId)
        {
            var names = new List<string> {"[JOBRUNID]", "[JOBID]", "[STARTDATETIME]", "[JOBRUNDETAILS]"};

            return this.LoadValues("[dbo].[AUTO_JOBRUN]", names, null, null, "[JOBID] = " + jobId);
        }

        /// <summary>
        /// Deletes one run by its id; a negative id returns before connecting.
        /// </summary>
        public void DeleteRun(int runId)
        {
            try
            {
                LastError = string.Empty;
                if (runId < 0)
                {
                    return;
                }

                using (var conn = this.GetConnection())
                {
                    var sql = "delete from [dbo].[AUTO_JOBRUN] where [JOBRUNID] = @id";
                    var cmd = new SqlCommand(sql, conn);
                    cmd.Parameters.Add("@id", SqlDbType.Int).Value = runId;
                    cmd.ExecuteNonQuery();
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                var entry = this.CreateLogEntry("DatabaseAccess", "Error deleting job run: {0}", null, ex);
                Log.DataAccess.Error(entry);
                LastError = "Error deleting job run: " + ex.Message;
            }
        }

        /// <summary>
        /// Deletes every run of the job; a negative id returns before connecting.
        /// </summary>
        public void DeleteAllRuns(int jobId)
        {
            try
            {
                LastError = string.Empty;
                if (jobId < 0)
                {
                    return;
                }

                using (var conn = this.GetConnection())
                {
                    var sql = "delete from [dbo].[AUTO_JOBRUN] where [JOBID] = @id";
                    var cmd = new SqlCommand(sql, conn);
                    cmd.Parameters.Add("@id", SqlDbType.Int).Value = jobId;
                    cmd.ExecuteNonQuery();
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                var entry = this.CreateLogEntry("DatabaseAccess", "Error deleting job runs: {0}", null, ex);
                Log.DataAccess.Error(entry);
                LastError = "Error deleting job runs: " + ex.Message;
            }
        }

        /// <summary>
        /// Writes only the details XML of an existing run, matched on JobRunId; a missing row
        /// changes nothing.
        /// </summary>
        public void UpdateJobRun(JobRun run)
        {
            try
            {
                LastError = string.Empty;
                using (var conn = this.GetConnection())
                {
                    var sql = "Update [dbo].[AUTO_JOBRUN] set [JOBRUNDETAILS] = @dtls where [JOBRUNID] = @id";
                    var cmd = new SqlCommand(sql, conn);
                    cmd.Parameters.Add("@id", SqlDbType.Int).Value = run.JobRunId;
                    cmd.Parameters.Add("@dtls", SqlDbType.Xml).Value = run.RunDetails;
                    cmd.ExecuteNonQuery();
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                var entry = this.CreateLogEntry("DatabaseAccess", "Error updating job run", null, ex);
                Log.DataAccess.Error(entry);
                LastError = entry.Message + "\n" + ex.Message;
            }
        }

        /// <summary>
        /// Inserts a run without reading back its identity, so run.JobRunId is not set here.
        /// TimeStarted must have a value, and null details are stored as an empty string.
        /// </summary>
        public void Save(JobRun run)
        {
            try
            {
                LastError = string.Empty;
                using (var conn = this.GetConnection())
                {
                    var sql = "Insert into [dbo].[AUTO_JOBRUN] ([JOBID], [STARTDATETIME], [JOBRUNDETAILS]) " +
                              "values (@jid, @strd, @dtls)";
                    var cmd = new SqlCommand(sql, conn);
                    cmd.Parameters.Add("@jid", SqlDbType.Int).Value = run.JobId;
                    cmd.Parameters.Add("@strd", SqlDbType.DateTime).Value = run.TimeStarted.Value.ToUniversalTime();
                    cmd.Parameters.Add("@dtls", SqlDbType.Xml).Value = run.RunDetails ?? "";
                    cmd.ExecuteNonQuery();
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                var entry = this.CreateLogEntry("DatabaseAccess", "Error adding job run", null, ex);
                Log.DataAccess.Error(entry);
                LastError = entry.Message + "\n" + ex.Message;
            }
        }

        /// <summary>
        /// Every template row, with keys MAILTEMPLATEID, NAME, MAILDATA and MAILTRIGGEREVENTTYPE.
        /// </summary>
        public List<Dictionary<string, object>> LoadMailTemplates()
        {
            var names = new List<string> {"[MAILTEMPLATEID]", "[NAME]", "[MAILDATA]", "[MAILTRIGGEREVENTTYPE]"};
            return this.LoadValues("[dbo].[AUTO_MAILTEMPLATE]", names);
        }
        
        //     Loads the contents of the mail queue.<br />
        public Dictionary<int, MailModel> LoadMailQueue()
        {
            // Reads every queued mail, then runs one more query per mail for its attachments.
            // Results are keyed by queue id. A load error in either query leaves that part empty
            // and only sets LastError.
            var ret = new Dictionary<int, MailModel>();
            var names = new List<string> {"[MAILQUEUEID]", "[MAILDATA]"};
            var qResult = this.LoadValues("[dbo].[AUTO_MAILQUEUE]", names);
            foreach (var qr in qResult)
            {
                var qid = GetIntFromObject(qr["MAILQUEUEID"]);
                // MAILDATA is cast straight to string, so a non-string column value throws here
                // and is not caught in this method.
                var mail = MailModel.DeserializeMailModel((string)qr["MAILDATA"]);
                var aNames = new List<string> {"[MAILATTACHMENTDATA]", "[MAILATTACHMENTBINARYDATA]"};
                var aResult = this.LoadValues("[dbo].[AUTO_MAILATTACHMENT]", aNames, null, null, "MAILQUEUEID = " + qid);
                foreach (var ar in aResult)
                {
                    var aItem = (string)ar["MAILATTACHMENTDATA"];
                    var aBinary = (byte[])ar["MAILATTACHMENTBINARYDATA"];
                    // Each attachment is deserialized on its own, and one that fails is skipped
                    // while the rest of the mail is kept.
                    try
                    {
                        var attachment = MailAttachmentModel.Deserialize(aItem);
                        attachment.AttachmentData = aBinary;
                        mail.Attachments.Add(attachment);
                    }
                    catch (Exception ex)
                    {
                        // The mail is still sent; the attachment that could not be read is logged.
                        Log.DataAccess.Error(this.CreateLogEntry("DatabaseAccess", "Error loading mail attachment", null, ex));
                    }
                }

                ret.Add(qid, mail);
            }

            return ret;
        }
        
        //     Delete a mail item from the queue by its DB ID.<br />
        public void DeleteFromQueue(int qid)
        {
            // Attachments are deleted before their queue row, on one connection without a
            // transaction. A failure is logged, and LastError gets the entry message plus the
            // exception text.
            try
            {
                LastError = string.Empty;
                using (var conn = this.GetConnection())
                {
                    var sql = "delete from [dbo].[AUTO_MAILATTACHMENT] where [MAILQUEUEID] = @mid";
                    var cmd = new SqlCommand(sql, conn);
                    cmd.Parameters.Add("@mid", SqlDbType.Int).Value = qid;
                    cmd.ExecuteNonQuery();
                    sql = "delete from [dbo].[AUTO_MAILQUEUE] where [MAILQUEUEID] = @mid";
                    cmd = new SqlCommand(sql, conn);
                    cmd.Parameters.Add("@mid", SqlDbType.Int).Value = qid;
                    cmd.ExecuteNonQuery();
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                var entry = this.CreateLogEntry("DatabaseAccess", "Error deleting mail queue", null, ex);
                Log.DataAccess.Error(entry);
                LastError = entry.Message + "\n" + ex.Message;
            }
        }
        
        //     Add a mail item to the queue.<br />
        public void QueueMail(MailModel mail)
        {
            // Serialization runs before the try, so an exception there reaches the caller instead
            // of being logged. The queue row and each attachment row are inserted in one
            // transaction, with the new queue id linking them.
            var mailData = MailModel.SerializeMailModel(mail);
            try
            {
                LastError = string.Empty;
                using (var conn = this.GetConnection())
                {
                    // The mail and its attachments are queued together or not at all.
                    var tran = conn.BeginTransaction();
                    var sql = "Insert into [dbo].[AUTO_MAILQUEUE] ([MAILDATA]) values (@md); SELECT SCOPE_IDENTITY();";
                    var cmd = new SqlCommand(sql, conn, tran);
                    cmd.Parameters.Add("@md", SqlDbType.NVarChar).Value = mailData;
                    var qid = ExecuteScalarGetId(cmd);
                    foreach (var att in mail.Attachments)
                    {
                        sql = "Insert into [dbo].[AUTO_MAILATTACHMENT] " +
                              "([MAILQUEUEID], [MAILATTACHMENTDATA], [MAILATTACHMENTBINARYDATA], [MAILATTACHMENTBINARYTYPE]) " +
                              "values (@id, @dt, @bd, @bt)";
                        cmd = new SqlCommand(sql, conn, tran);
                        cmd.Parameters.Add("@id", SqlDbType.Int).Value = qid;
                        cmd.Parameters.Add("@dt", SqlDbType.NVarChar).Value = MailAttachmentModel.Serialize(att);
                        cmd.Parameters.Add("@bd", SqlDbType.Binary).Value = att.AttachmentData;
                        // Every attachment row gets the same fixed binary type text.
                        cmd.Parameters.Add("@bt", SqlDbType.NVarChar).Value = "binary/octet-stream";
                        cmd.ExecuteNonQuery();
                    }

                    tran.Commit();
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                var entry = this.CreateLogEntry("DatabaseAccess", "Error adding job run", null, ex);
                Log.DataAccess.Error(entry);
                LastError = entry.Message + "\n" + ex.Message;
            }
        }
        
        //     Saves a mail template to the database.<br />
        public void Save(MailTemplateModel mail)
        {
            // A null or negative template id inserts and writes the new identity back into
            // MailTemplateId; otherwise the row with that id is updated. The trigger type is
            // stored as its ToString text, and the mail model is stored as serialized text.
            var mailData = MailModel.SerializeMailModel(mail.MailModel);
            try
            {
                LastError = string.Empty;
                using (var conn = this.GetConnection())
                {
                    if (mail.MailTemplateId == null || mail.MailTemplateId.Value < 0)
                    {
                        var sql = 
                            "Insert into [dbo].[AUTO_MAILTEMPLATE] ([NAME], [MAILDATA], [MAILTRIGGEREVENTTYPE]) " +
                            "values (@nm, @md, @mt); SELECT SCOPE_IDENTITY();";
                        var cmd = new SqlCommand(sql, conn);
                        cmd.Parameters.Add("@nm", SqlDbType.NVarChar).Value = mail.Name;
                        cmd.Parameters.Add("@md", SqlDbType.NVarChar).Value = mailData;
                        cmd.Parameters.Add("@mt", SqlDbType.NVarChar).Value = mail.TriggerEventType.ToString();
                        mail.MailTemplateId = ExecuteScalarGetId(cmd);
                    }
                    else
                    {
                        var sql = "Update [dbo].[AUTO_MAILTEMPLATE] " +
                                  "set [NAME] = @nm, [MAILDATA] = @md, [MAILTRIGGEREVENTTYPE] = @mt " +
                                  "where [MAILTEMPLATEID] = @id";
                        var cmd = new SqlCommand(sql, conn);
                        cmd.Parameters.Add("@nm", SqlDbType.NVarChar).Value = mail.Name;
                        cmd.Parameters.Add("@md", SqlDbType.NVarChar).Value = mailData;
                        cmd.Parameters.Add("@mt", SqlDbType.NVarChar).Value = mail.TriggerEventType.ToString();
                        cmd.Parameters.Add("@id", SqlDbType.Int).Value = mail.MailTemplateId.Value;
                        cmd.ExecuteNonQuery();
                    }

                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                var entry = this.CreateLogEntry("DatabaseAccess", "Error adding job run", null, ex);
                Log.DataAccess.Error(entry);
                LastError = entry.Message + "\n" + ex.Message;
            }
        }
        
        //     Deletes a mail template from the database.<br />
        public void Delete(MailTemplateModel mail)
        {
            // Deletes only the AUTO_MAILTEMPLATE row; link rows in the job, task and cache group
            // template tables are not touched here. A connection is opened even when the id is
            // null or negative and nothing is deleted.
            try
            {
                LastError = string.Empty;
                using (var conn = this.GetConnection())
                {
                    if (mail.MailTemplateId != null && mail.MailTemplateId.Value >= 0)
                    {
                        var sql = "delete from [dbo].[AUTO_MAILTEMPLATE] where [MAILTEMPLATEID] = @id";
                        var cmd = new SqlCommand(sql, conn);
                        cmd.Parameters.Add("@id", SqlDbType.Int).Value = mail.MailTemplateId.Value;
                        cmd.ExecuteNonQuery();
                    }

                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                var entry = this.CreateLogEntry("DatabaseAccess", "Error adding job run", null, ex);
                Log.DataAccess.Error(entry);
                LastError = entry.Message + "\n" + ex.Message;
            }
        }

        //     Deletes a Schedule object.<br />
        public void Delete(ISchedule schedule, SqlConnection conn, SqlTransaction trans)
        {
            // Has no catch and leaves LastError alone, so errors reach the caller. It is used
            // inside DeleteIfNotUsed with the caller's transaction.
            if (schedule.Id < 0)
            {
                return;
            }

            var c = conn ?? GetConnection();
            var sql = "delete from [dbo].[AUTO_SCHEDULE] where SCHEDULEID = @id";
            var cmd = trans != null ? new SqlCommand(sql, c, trans) : new SqlCommand(sql, c);
            cmd.Parameters.Add("@id", SqlDbType.Int).Value = schedule.Id;
            cmd.ExecuteNonQuery();
            if (conn == null)
            {
                c.Close();
            }
        }

        /// <summary>
        /// A negative id drops the filter and returns every cache group ordered by id.
        /// </summary>
        public List<Dictionary<string, object>> LoadCacheGroups(int id)
        {
            var names = new List<string> {"[CACHEGROUPID]", "[LABEL]", "[DESCRIPTION]", "[SCHEDULEID]", "[SENDMAIL]"};
            return this.LoadValues("[AUTO_CACHEGROUP]", names, null, null, id >= 0 ? "[CACHEGROUPID] = " + id : null, "[CACHEGROUPID]");
        }

        /// <summary>
        /// The string id goes through GetIntFromObject, so "12" filters on 12, "abc" on 0 and null
        /// on -1.
        /// </summary>
        public List<Dictionary<string, object>> LoadCacheGroupForms(string groupId)
        {
            var names = new List<string> {"[CACHEGROUPID]", "[CATEGORY]", "[NAME]", "[ENABLED]"};
            return this.LoadValues("[dbo].[AUTO_CACHEGROUPFORM]", names, null, null, "[CACHEGROUPID] = " + GetIntFromObject(groupId), "[CATEGORY]");
        }

        // Deletes all references to a given cache group.<br />
        public void DeleteCacheGroup(ICachedCompoundGroup group)
        {
            // One transaction removes the group's form rows, log links, the group row and its
            // template links, then its schedule if unused. The AUTO_LOG rows the links pointed to
            // are kept.
            try
            {
                LastError = string.Empty;
                using (var conn = this.GetConnection())
                {
                    var trans = conn.BeginTransaction();
                    var sql = "delete from [dbo].[AUTO_CACHEGROUPFORM] where [CACHEGROUPID] = @gid";
                    var cmd = new SqlCommand(sql, conn, trans);
                    cmd.Parameters.Add("@gid", SqlDbType.Int).Value = group.Id;
                    cmd.ExecuteNonQuery();

                    sql = "delete from [dbo].[AUTO_CACHEGROUPLOG] where [CACHEGROUPID] = @gid";
                    cmd = new SqlCommand(sql, conn, trans);
                    cmd.Parameters.Add("@gid", SqlDbType.Int).Value = group.Id;
                    cmd.ExecuteNonQuery();

                    sql = "delete from [dbo].[AUTO_CACHEGROUP] where [CACHEGROUPID] = @gid";
                    cmd = new SqlCommand(sql, conn, trans);
                    cmd.Parameters.Add("@gid", SqlDbType.Int).Value = group.Id;
                    cmd.ExecuteNonQuery();

                    sql = "delete from [dbo].[AUTO_MAILTEMPLATECACHEGROUP] where [CACHEGROUPID] = @gid";
                    cmd = new SqlCommand(sql, conn, trans);
                    cmd.Parameters.Add("@gid", SqlDbType.Int).Value = group.Id;
                    cmd.ExecuteNonQuery();

                    DeleteIfNotUsed(group.Schedule, conn, trans);

                    trans.Commit();
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                var entry = this.CreateLogEntry("DatabaseAccess", "Error deleting mail queue", null, ex);
                Log.DataAccess.Error(entry);
                LastError = entry.Message + "\n" + ex.Message;
            }
        }
        
        //     If the schedule is not used by a job or a cache group, delete it.<br />
        public void DeleteIfNotUsed(ISchedule schedule, SqlConnection conn, SqlTransaction trans)
        {
            // Counts references to the schedule from both AUTO_JOB and AUTO_CACHEGROUP. UNION ALL
            // keeps every row, so the count is the total of both. Within the caller's transaction,
            // rows deleted earlier are no longer counted, and a count of 0 deletes the schedule.
            var c = conn ?? GetConnection();
            var sql = "select count(SCHEDULEID) from (select SCHEDULEID from[dbo].[AUTO_JOB] a where a.SCHEDULEID = @id " +
                      "union all select SCHEDULEID from [AUTO_CACHEGROUP] b where b.SCHEDULEID = @id) c";
            var cmd = new SqlCommand(sql, c, trans);
            cmd.Parameters.Add("@id", SqlDbType.Int).Value = schedule.Id;
            // The count arrives as an int, and GetIntFromObject parses its text, so 0 stays 0.
            if (ExecuteScalarGetId(cmd) == 0)
            {
                Delete(schedule, c, trans);
            }

            if (conn == null)
            {
                c.Close();
            }
        }

        /// <summary>
        /// Writes one AUTO_LOG row and, in the same transaction, one link row. jobId wins over
        /// cacheGroupId when both are given, and with neither only the log row is written. Times
        /// are stored in UTC, with the current time when none is given.
        /// </summary>
        public void AddLog(string context, int logType, string message, string description, string details, DateTime? logTime, int? jobId = null, int? cacheGroupId = null)
        {
            try
            {
                LastError = string.Empty;
                // Example: a 5000-character message becomes its first 3999 characters plus "…",
                // 4000 in all. A null message throws here and is logged.
                if (message.Length > cMaxLog)
                {
                    message = message.Substring(0, cMaxLog - 1) + "…";
                }

                using (var conn = this.GetConnection())
                {
                    var tran = conn.BeginTransaction();
                    var sql =
                        "Insert into [dbo].[AUTO_LOG] ([LOGDATETIME], [MESSAGE], [CONTEXT], [LOGTYPEID], [DESCRIPTION], [LOGDETAILS]) " +
                        "values (@logDate, @message, @contx, @logtype, @description, @details); SELECT SCOPE_IDENTITY(); ";
                    var cmd = new SqlCommand(sql, conn, tran);
                    cmd.Parameters.Add("@logDate", SqlDbType.DateTime).Value = logTime?.ToUniversalTime() ?? DateTime.UtcNow;
                    cmd.Parameters.Add("@message", SqlDbType.NVarChar, cMaxLog).Value = message;
                    cmd.Parameters.Add("@contx", SqlDbType.NVarChar, cMaxLogContext).Value = context;
                    cmd.Parameters.Add("@logtype", SqlDbType.Int).Value = logType;
                    cmd.Parameters.Add("@description", SqlDbType.NVarChar).Value = description;

                    // If details not XML wrap them in xml
                    var name = jobId == null && details != null && details.Length > 0 && !details.StartsWith("<") ? "Error" : null;
                    var xmlDetails = name == null || details == null ? details : EncodeXmlString(name, details);
                    // Null details become an empty string for the xml column.
                    cmd.Parameters.Add("@details", SqlDbType.Xml).Value = xmlDetails ?? string.Empty;
                    var logId = ExecuteScalarGetId(cmd);
                    if (jobId != null)
                    {
                        cmd = new SqlCommand("Insert into [dbo].[AUTO_JOBLOG] ([JOBID], [LOGID]) values (@jid, @lid)", conn, tran);
                        cmd.Parameters.Add("@jid", SqlDbType.Int).Value = jobId;
                        cmd.Parameters.Add("@lid", SqlDbType.Int).Value = logId;
                        cmd.ExecuteNonQuery();
                    }
                    else if (cacheGroupId != null)
                    {
                        cmd = new SqlCommand("Insert into [dbo].[AUTO_CACHEGROUPLOG] ([CACHEGROUPID], [LOGID]) " +
                                             "values (@cgid, @lid)", conn, tran);
                        cmd.Parameters.Add("@cgid", SqlDbType.Int).Value = cacheGroupId;
                        cmd.Parameters.Add("@lid", SqlDbType.Int).Value = logId;
                        cmd.ExecuteNonQuery();
                    }

                    tran.Commit();
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                var entry = this.CreateLogEntry("DatabaseAccess", "Error adding log: {0}", null, ex);
                Log.DataAccess.Error(entry);
                LastError = "Error adding log: \n" + ex.Message;
            }
        }

        /// <summary>
        /// Records the current time with an empty description; the details XML lists the
        /// exceptions, or is null when there are none.
        /// </summary>
        public void AddLog(string context, int logType, string message, IList<Tuple<string, Exception>> exceptions = null, int? jobId = null, int? cacheGroupId = null)
        {
            this.AddLog(context, logType, message, "", CreateLogDetailXml(exceptions), null, jobId, cacheGroupId);
        }

        /// <summary>
        /// The false argument makes LoadValues append " desc" after the whole order text, so the
        /// clause is "order by [LOGDATETIME] desc, [LOGID] desc", newest first. The context travels
        /// as a parameter.
        /// </summary>
        public List<Dictionary<string, object>> LoadLogs(string context)
        {
            var names = new List<string> {"[LOGDATETIME]", "[MESSAGE]", "[DESCRIPTION]", "[LOGDETAILS]"};
            var contextParameter = new SqlParameter("@contx", SqlDbType.NVarChar, cMaxLogContext) {Value = context};
            // The log id orders entries written within the same instant.
            return this.LoadValues("[dbo].[AUTO_LOG]", names, null, null, "[CONTEXT] = @contx", "[LOGDATETIME] desc, [LOGID]", false, contextParameter);
        }

        /// <summary>
        /// The context equal to CachedCompoundGroup.LogTypeName selects the cache group link table;
        /// any other context selects the job link table. Logs before 'to' (exclusive) and, if
        /// given, from 'from' (inclusive) are removed in one transaction.
        /// </summary>
        public void DeleteOldLogs(DateTime? from, DateTime to, string context)
        {
            try
            {
                LastError = string.Empty;
                using (var conn = this.GetConnection())
                {
                    var trans = conn.BeginTransaction();
                    var sql = string.Empty;

                    // delete the cachegroup and join table
                    sql = "delete from " +
                          (context == CachedCompoundGroup.LogTypeName ? "[dbo].[AUTO_CACHEGROUPLOG]" : "[dbo].[AUTO_JOBLOG]") + " where [LOGID] " +
                          "in (select [LOGID] from [dbo].[AUTO_LOG] where [CONTEXT] = @ctx and [LOGDATETIME] < @dt";
                    // Link rows go first because their subquery finds LOGIDs in AUTO_LOG; deleting
                    // the log rows first would leave nothing for it to match.
                    if (from != null)
                    {
                        sql += " and [LOGDATETIME] >= @fr ";
                    }

                    sql += ")";
                    var cmd = new SqlCommand(sql, conn, trans);
                    cmd.Parameters.Add("@ctx", SqlDbType.NVarChar, cMaxLogContext).Value = context;
                    cmd.Parameters.Add("@dt", SqlDbType.DateTime).Value = to.ToUniversalTime();
                    if (from != null)
                    {
                        cmd.Parameters.Add("@fr", SqlDbType.DateTime).Value = from.Value.ToUniversalTime();
                    }

                    cmd.ExecuteNonQuery();

                    // Same bounds and context as the link delete, so each removed link's log row
                    // is removed too.
                    sql = "delete from [dbo].[AUTO_LOG] where [LOGDATETIME] < @dt and [CONTEXT] = @ctx";
                    if (from != null)
                    {
                        sql += " and [LOGDATETIME] >= @fr";
                    }

                    cmd = new SqlCommand(sql, conn, trans);
                    cmd.Parameters.Add("@dt", SqlDbType.DateTime).Value = to.ToUniversalTime();
                    cmd.Parameters.Add("@ctx", SqlDbType.NVarChar, cMaxLogContext).Value = context;
                    if (from != null)
                    {
                        cmd.Parameters.Add("@fr", SqlDbType.DateTime).Value = from.Value.ToUniversalTime();
                    }

                    cmd.ExecuteNonQuery();

                    trans.Commit();
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                var entry = this.CreateLogEntry("DatabaseAccess", "Error deleting log: {0}", null, ex);
                Log.DataAccess.Error(entry);
                LastError = "Error deleting log: \n" + ex.Message;
            }
        }

        /// <summary>
        /// The filter is raw SQL added after "where"; null returns every schedule.
        /// </summary>
        public List<Dictionary<string, object>> LoadSchedules(string filter = null)
        {
            var names = new List<string>
            {
                "[SCHEDULEID]", "[NAME]", "[ISENABLED]", "[FREQUENCYTYPE]", "[FREQUENCYINTERVAL]", "[FREQUENCYRELATIVEINTERVAL]", "[ACTIVESTARTDATE]",
                "[ACTIVEENDDATE]", "[ACTIVESTARTTIME]", "[ACTIVEENDTIME]", "[FREQUENCYSUBDAYTYPE]", "[FREQUENCYSUBDAYINTERVAL]"
            };
            return this.LoadValues("[dbo].[AUTO_SCHEDULE]", names, null, null, filter);
        }

        /// <summary>
        /// All tasks of a job ordered by ORDERNUMBER; the id is written as a quoted literal in the
        /// filter.
        /// </summary>
        public List<Dictionary<string, object>> LoadTasks(int id)
        {
            var names = new List<string>
            {
                "[JOBTASKID]", "[LABEL]", "[DESCRIPTION]", "[JOBID]", "[ISENABLED]", "[ORDERNUMBER]", "[PACKAGEBINARYVALUE]", "[PACKAGEBINARYTYPE]",
                "[STOPONERROR]", "[SENDMAIL]"
            };
            return this.LoadValues("[dbo].[AUTO_JOBTASK]", names, null, null, "[JOBID] = '" + id + "'", "[ORDERNUMBER]");
        }

        /// <summary>
        /// A negative id inserts and writes the new identity back into schedule.Id; otherwise the
        /// row is updated. There is no catch, and LastError is not touched, so errors reach the
        /// caller, who may roll back a shared transaction.
        /// </summary>
        public void Save(ISchedule schedule, SqlConnection conn = null, SqlTransaction trans = null)
        {
            // When no connection is passed, one is opened here and closed on any exit.
            var c = conn ?? GetConnection();
            using var ownConnection = conn == null ? c : null;
            var sql = string.Empty;
            // ToDataRow supplies every column value below, keyed by column name.
            var data = schedule.ToDataRow();

            if (schedule.Id < 0)
            {
                sql =
                    "insert into [dbo].[AUTO_SCHEDULE] ([NAME], [ISENABLED], [FREQUENCYTYPE], [FREQUENCYINTERVAL], [FREQUENCYRELATIVEINTERVAL], [ACTIVESTARTDATE], " +
                    "[ACTIVESTARTTIME], [FREQUENCYSUBDAYTYPE], [FREQUENCYSUBDAYINTERVAL]";
                // Insert leaves out a null end date or end time, so those columns get their table
                // defaults.
                if (data["ACTIVEENDDATE"] != null)
                {
                    sql += ", [ACTIVEENDDATE]";
                }

                if (data["ACTIVEENDTIME"] != null)
                {
                    sql += ", [ACTIVEENDTIME]";
                }

                sql += ") values (@nm, @ie, @ft, @fi, @fr, @asd, @ast, @fst, @fsi";
                if (data["ACTIVEENDDATE"] != null)
                {
                    sql += ", @aed";
                }

                if (data["ACTIVEENDTIME"] != null)
                {
                    sql += ", @aet";
                }

                sql += "); SELECT SCOPE_IDENTITY(); ";
            }
            else
            {
                // The update always sets the end date and end time, writing NULL when the data has
                // none.
                sql = "update [dbo].[AUTO_SCHEDULE] set [NAME] = @nm, [ISENABLED] = @ie, [FREQUENCYTYPE] = @ft, " +
                      "[FREQUENCYINTERVAL] = @fi, [FREQUENCYRELATIVEINTERVAL] = @fr, [ACTIVESTARTDATE] = @asd, [ACTIVESTARTTIME] = @ast, [FREQUENCYSUBDAYTYPE] = @fst, " +
                      "[FREQUENCYSUBDAYINTERVAL] = @fsi, [ACTIVEENDDATE] = @aed, [ACTIVEENDTIME] = @aet " +
                      "where [SCHEDULEID] = @id";
            }

            var cmd = trans != null ? new SqlCommand(sql, c, trans) : new SqlCommand(sql, c);
            cmd.Parameters.Add("@nm", SqlDbType.NVarChar).Value = schedule.Name;
            cmd.Parameters.Add("@ie", SqlDbType.Bit).Value = schedule.IsEnabled;
            cmd.Parameters.Add("@ft", SqlDbType.Int).Value = data["FREQUENCYTYPE"];
            cmd.Parameters.Add("@fi", SqlDbType.Int).Value = data["FREQUENCYINTERVAL"];
            cmd.Parameters.Add("@fr", SqlDbType.Int).Value = data["FREQUENCYRELATIVEINTERVAL"];
            cmd.Parameters.Add("@asd", SqlDbType.Int).Value = data["ACTIVESTARTDATE"];
            // Both end parameters are added on every path, as NULL when missing.
            cmd.Parameters.Add("@aed", SqlDbType.Int).Value = data["ACTIVEENDDATE"] ?? DBNull.Value;
            cmd.Parameters.Add("@ast", SqlDbType.Int).Value = data["ACTIVESTARTTIME"];
            cmd.Parameters.Add("@aet", SqlDbType.Int).Value = data["ACTIVEENDTIME"] ?? DBNull.Value;
            cmd.Parameters.Add("@fst", SqlDbType.Int).Value = data["FREQUENCYSUBDAYTYPE"];
            cmd.Parameters.Add("@fsi", SqlDbType.Int).Value = data["FREQUENCYSUBDAYINTERVAL"];
            if (schedule.Id >= 0)
            {
                cmd.Parameters.Add("@id", SqlDbType.Int).Value = schedule.Id;
                cmd.ExecuteNonQuery();
                return;
            }

            schedule.Id = ExecuteScalarGetId(cmd);
        }

        /// <summary>
        /// The schedule, group row, form rows and template links are saved in one transaction;
        /// errors are logged and rethrown. gid is read once here, before any insert.
        /// </summary>
        public void Save(ICachedCompoundGroup cacheGroup)
        {
            var gid = GetIntFromObject(cacheGroup.Id);
            try
            {
                LastError = string.Empty;
                using (var conn = this.GetConnection())
                {
                    var trans = conn.BeginTransaction();

                    // save the schedule
                    Save(cacheGroup.Schedule, conn, trans);

                    var sql = string.Empty;
                    if (gid >= 0)
                    {
                        // Id 0 and up updates the group; a negative id inserts it and returns the
                        // new identity.
                        sql = "update [AUTO_CACHEGROUP] set [LABEL] = @label, [DESCRIPTION] = @description, [SCHEDULEID] = @scheduleId, [SENDMAIL] = @sm where [CACHEGROUPID] = @id";
                    }
                    else
                    {
                        sql = "insert into [AUTO_CACHEGROUP] ([LABEL], [DESCRIPTION], [SCHEDULEID], [SENDMAIL]) values (@label, @description, @scheduleId, @sm); SELECT SCOPE_IDENTITY();";
                    }

                    var cmd = new SqlCommand(sql, conn, trans);
                    if (gid >= 0)
                    {
                        cmd.Parameters.Add("@id", SqlDbType.Int, 4, "CacheGroupId").Value = gid;
                    }
                    cmd.Parameters.Add("@label", SqlDbType.NVarChar, 250, "LABEL").Value = cacheGroup.Label;
                    cmd.Parameters.Add("@description", SqlDbType.NVarChar, 500, "DESCRIPTION").Value = cacheGroup.Description;
                    cmd.Parameters.Add("@scheduleId", SqlDbType.Int, 4, "SCHEDULEID").Value = cacheGroup.Schedule.Id;
                    cmd.Parameters.Add("@sm", SqlDbType.Bit).Value = cacheGroup.SendMail;

                    // save the cache group.
                    if (gid < 0)
                    {
                        // For a new group gid stays -1, so the form delete below matches no rows,
                        // while the inserts use the new cacheGroup.Id.
                        cacheGroup.Id = ExecuteScalarGetId(cmd);
                    }
                    else
                    {
                        cmd.ExecuteNonQuery();
                    }

                    // Form rows are replaced as a set: all deleted, then one row inserted per
                    // FormDefs entry.
                    sql = "delete from [dbo].[AUTO_CACHEGROUPFORM] where [CACHEGROUPID] = @gid";
                    cmd = new SqlCommand(sql, conn, trans);
                    cmd.Parameters.Add("@gid", SqlDbType.Int).Value = gid;
                    cmd.ExecuteNonQuery();

                    foreach (var formdef in cacheGroup.FormDefs)
                    {
                        sql = "insert into [dbo].[AUTO_CACHEGROUPFORM] " +
                              "([CACHEGROUPID], [CATEGORY], [NAME], [ENABLED]) values " +
                              "(@id, @ct, @nm, @en)";
                        cmd = new SqlCommand(sql, conn, trans);
                        cmd.Parameters.Add("@id", SqlDbType.Int).Value = cacheGroup.Id;
                        cmd.Parameters.Add("@ct", SqlDbType.VarChar, 255).Value = formdef.Category;
                        cmd.Parameters.Add("@nm", SqlDbType.VarChar, 255).Value = formdef.Name;
                        cmd.Parameters.Add("@en", SqlDbType.SmallInt).Value = formdef.Enabled;
                        cmd.ExecuteNonQuery();
                    }

                    // UpdateEmails reads the id from cacheGroup.Id, which already holds the new
                    // identity for an inserted group.
                    UpdateEmails(cacheGroup, conn, trans);

                    trans.Commit();
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                var entry = this.CreateLogEntry("DatabaseAccess", "Error saving the cache group: {0}", null, ex);
                Log.DataAccess.Error(entry);
                LastError = "Error saving the cache group: \n" + ex.Message;
                throw;
            }
        }

        // Gets the latest cache time for a form caching type from the uifdef table.<br />
        private DateTime? GetLastCacheStartTime(IFormDef formdef)
        {
            // Single quotes in the name and category are doubled before being placed in the filter
            // text. Only a DateTime value in the first matching row is returned; no row, NULL or
            // another type gives null.
            var names = new List<string> {"[LASTCACHESTARTTIME]"};
            var filter = "[NAME] = '" + formdef.Name?.Replace("'", "''") + "' and [CATEGORY] = '" + formdef.Category?.Replace("'", "''") + "'";
            var data = this.LoadValues("METAFORMDEFINITION", names, null, null, filter);
            if ((data.Count > 0) && (data[0]["LASTCACHESTARTTIME"] != null) && (data[0]["LASTCACHESTARTTIME"] is DateTime))
            {
                return (DateTime)data[0]["LASTCACHESTARTTIME"];
            }

            return null;
        }

        // Gets the cache group ID from the database given its label.<br />
        public int GetGroupId(string label)
        {
            // Returns -1 when no group has the label or the query fails. With several groups of
            // the same label, the first row the server returns wins.
            var gid = -1;
            var sql = "select [CACHEGROUPID] from [AUTO_CACHEGROUP] where [LABEL] = @label";
            try
            {
                LastError = string.Empty;
                using (var conn = GetConnection())
                {
                    var cmd = new SqlCommand(sql, conn) {CommandTimeout = this.CommandTimeout};
                    cmd.Parameters.Add("@label", SqlDbType.NVarChar, 250, "LABEL").Value = label;
                    using (var reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            gid = GetIntFromObject(reader["CACHEGROUPID"]);
                        }

                        reader.Close();
                    }

                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                var entry = this.CreateLogEntry("DatabaseAccess", "Error getting the cache group: {0}", null, ex);
                Log.DataAccess.Error(entry);
                LastError = "Error getting the cache group: \n" + ex.Message;
            }

            return gid;
        }

        // Adds integration data to the database.<br />
        public void AddIntegrationData(string integrationType, string integrationData, IEnumerable<string> sections, DateTime receivedDate)
        {
            // Inserts one AUTO_INTEGRATION row, then one unprocessed section row per entry in
            // sections, all in one transaction. receivedDate is stored as given, without UTC
            // conversion. Errors are logged and rethrown.
            try
            {
                LastError = string.Empty;
                using (var conn = GetConnection())
                {
                    var tran = conn.BeginTransaction();
                    var sql = string.Empty;
                    sql = "insert into [dbo].[AUTO_INTEGRATION] ([INTEGRATIONDATA], [INTEGRATIONTYPE], [DATERECEIVED]) " +
                          "values (@id, @it, @dr); SELECT SCOPE_IDENTITY();";
                    var cmd = new SqlCommand(sql, conn, tran);
                    cmd.Parameters.Add("@id", SqlDbType.NVarChar).Value = integrationData;
                    cmd.Parameters.Add("@it", SqlDbType.NVarChar).Value = integrationType;
                    cmd.Parameters.Add("@dr", SqlDbType.DateTime).Value = receivedDate;
                    var id = this.ExecuteScalarGetId(cmd);
                    foreach (var sectionType in sections)
                    {
                        sql = "insert into [dbo].[AUTO_INTEGRATIONSECTION] ([INTEGRATIONID], [INTEGRATIONSECTIONTYPE], [ISPROCESSED]) " +
                              "values (@id, @st, 0)";
                        cmd = new SqlCommand(sql, conn, tran);
                        cmd.Parameters.Add("@id", SqlDbType.Int).Value = id;
                        cmd.Parameters.Add("@st", SqlDbType.NVarChar, 100).Value = sectionType;
                        cmd.ExecuteNonQuery();
                    }

                    tran.Commit();
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                var entry = this.CreateLogEntry("DatabaseAccess", "Error saving integration data: {0}", null, ex);
                Log.DataAccess.Error(entry);
                LastError = "Error saving integration data: \n" + ex.Message;
                throw;
            }
        }

        /// <summary>
        /// Gets integration data from the database for sections that have not been processed.
        /// </summary>
        /// <param name="integrationSectionTypes">The integration section type to get</param>
        public List<Dictionary<string, object>> LoadIntegrationData<T>(IEnumerable<T> integrationSectionTypes)
            where T : struct
        {
            // The filter is on section type only; ISPROCESSED comes back in each row. Example:
            // values A and B give "[INTEGRATIONSECTIONTYPE] in ('A','B')". An empty sequence gives
            // "in ()", which the server rejects, so LoadValues logs it and returns an empty list.
            var names = new List<string>
            {
                "[dbo].[AUTO_INTEGRATION].[INTEGRATIONID]", "[INTEGRATIONDATA]", "[INTEGRATIONTYPE]", "[DATERECEIVED]",
                "[INTEGRATIONSECTIONID]", "[INTEGRATIONSECTIONTYPE]", "[ISPROCESSED]"
            };
            var joinFields = new List<string> {"INTEGRATIONID"};
            var typeList = "";
            foreach (var sectionType in integrationSectionTypes)
            {
                if (typeList.Length > 0)
                {
                    typeList += ",";
                }

                typeList += "'" + sectionType.ToString().Replace("'", "''") + "'";
            }

            typeList += ")";
            var filter = "[INTEGRATIONSECTIONTYPE] in (" + typeList;
            return this.LoadValues("[dbo].[AUTO_INTEGRATION]", names, "[dbo].[AUTO_INTEGRATIONSECTION]", joinFields, filter, "[INTEGRATIONID]");
        }

        /// <summary>
        /// Sets a particular section of integration data to procesed.
        /// </summary>
        /// <param name="sectionIds">The identifiers of the data to update.</param>
        public void SetIntegrationSectionsProcessed(IEnumerable<int> sectionIds)
        {
            // Ids are ints written into the SQL text. Example: 3 and 8 give "... in (3,8)". An
            // empty sequence gives "in ()", which fails. Errors are logged and rethrown; LastError
            // is not touched.
            var sql = "update [dbo].[AUTO_INTEGRATIONSECTION] set [ISPROCESSED] = 1 where [INTEGRATIONSECTIONID] in (";
            var first = true;
            foreach (var id in sectionIds)
            {
                if (!first)
                {
                    sql += ",";
                }

                first = false;
                sql += id;
            }

            sql += ")";

            try
            {
                using (var conn = GetConnection())
                {
                    var cmd = new SqlCommand(sql, conn);
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                Log.DataAccess.Error(typeof(DatabaseAccess).CreateLogEntry("DatabaseAccess", "Error updating integration sections: {0}", null, ex));
                throw;
            }
        }

        // Returns an integer from any object, or -1 if not an int.
        public static int GetIntFromObject(object id)
        {
            // null gives -1. A decimal is truncated toward zero by decimal.ToInt32, which throws
            // outside the int range. Anything else is parsed from its text, and TryParse writes 0
            // on failure. Examples: 12.9m gives 12, "42" gives 42, "abc" and 3.5 give 0.
            var ret = -1;
            if (id != null)
            {
                if (id is decimal)
                {
#pragma warning disable MA0012 // Do not raise reserved exception type
                    ret = decimal.ToInt32((decimal)id);
#pragma warning restore MA0012 // Do not raise reserved exception type
                }
                else
                {
                    int.TryParse(id.ToString(), out ret);
                }
            }

            return ret;
        }

        /// <summary>
        /// Opens a SQL connection to the database.
        /// </summary>
        private SqlConnection GetConnection()
        {
            // Each call returns a new, already opened connection; the caller owns it and disposes
            // it.
            var conn = new SqlConnection(this.ConnectionString);
            conn.Open();
            return conn;
        }

        #region TableData

        // Updates the email contacts for a job from the database.<br />
        private void UpdateEmails(IJob job, SqlConnection conn, SqlTransaction trans)
        {
            // Replaces link rows as sets: it deletes the job's template links and inserts one per
            // MailTemplateIds entry, then does the same for each task. job.Id and every task.Id
            // must have values. It runs in the caller's transaction when one is given.
            var c = conn ?? GetConnection();
            var tr = trans ?? c.BeginTransaction();

            // remove any references to the event from the join table
            var sql = "delete from [dbo].[AUTO_MAILTEMPLATEJOB] where [JOBID] = @jid";
            var cmd = new SqlCommand(sql, c, tr);
            cmd.Parameters.Add("@jid", SqlDbType.Int).Value = job.Id.Value;
            cmd.ExecuteNonQuery();

            // we need to iterate the list of all mail items for this event
            foreach (var id in job.MailTemplateIds)
            {
                sql = "insert into [dbo].[AUTO_MAILTEMPLATEJOB] ([MAILTEMPLATEID], [JOBID]) values (@tid, @jid)";
                cmd = new SqlCommand(sql, c, tr);
                cmd.Parameters.Add("@tid", SqlDbType.Int).Value = id;
                cmd.Parameters.Add("@jid", SqlDbType.Int).Value = job.Id.Value;
                cmd.ExecuteNonQuery();
            }

            // Handle Tasks
            foreach (var task in job.Tasks)
            {
                sql = "delete from [dbo].[AUTO_MAILTEMPLATEJOBTASK] where [JOBTASKID] = @tid";
                cmd = new SqlCommand(sql, c, tr);
                cmd.Parameters.Add("@tid", SqlDbType.Int).Value = task.Id.Value;
                cmd.ExecuteNonQuery();
                foreach (var id in task.MailTemplateIds)
                {
                    sql = "insert into [dbo].[AUTO_MAILTEMPLATEJOBTASK] ([MAILTEMPLATEID], [JOBTASKID]) values (@tmid, @tid)";
                    cmd = new SqlCommand(sql, c, tr);
                    cmd.Parameters.Add("@tmid", SqlDbType.Int).Value = id;
                    cmd.Parameters.Add("@tid", SqlDbType.Int).Value = task.Id.Value;
                    cmd.ExecuteNonQuery();
                }
            }

            if (trans == null)
            {
                tr.Commit();
            }

            if (conn == null)
            {
                c.Close();
            }
        }

        // Updates the email contacts for an event from the database.<br />
        private void UpdateEmails(ICachedCompoundGroup group, SqlConnection conn, SqlTransaction trans)
        {
            // A group id below 0 returns before any delete runs, so nothing is written for a group
            // without a saved id.
            var c = conn ?? GetConnection();
            var tr = trans ?? c.BeginTransaction();
            var sql = "delete from [dbo].[AUTO_MAILTEMPLATECACHEGROUP] where [CACHEGROUPID] = @gid";
            var cmd = new SqlCommand(sql, c, tr);
            var gid = GetIntFromObject(group.Id);
            if (gid < 0)
            {
                return;
            }

            cmd.Parameters.Add("@gid", SqlDbType.Int).Value = gid;
            cmd.ExecuteNonQuery();

            // we need to iterate the list of all mail items for this event
            foreach (var id in group.MailTemplateIds)
            {
                sql = "insert into [dbo].[AUTO_MAILTEMPLATECACHEGROUP] ([MAILTEMPLATEID], [CACHEGROUPID]) values (@tid, @gid)";
                cmd = new SqlCommand(sql, c, tr);
                cmd.Parameters.Add("@tid", SqlDbType.Int).Value = id;
                cmd.Parameters.Add("@gid", SqlDbType.Int).Value = gid;
                cmd.ExecuteNonQuery();
            }

            if (trans == null)
            {
                tr.Commit();
            }

            if (conn == null)
            {
                c.Close();
            }
        }

        // Loads a list of values from the database.<br />
        private List<Dictionary<string, object>> LoadValues(string tableName, List<string> names, string joinTableName = null, List<string> joinFields = null, string filter = null, string orderby = null, bool isascending = true, params SqlParameter[] parameters)
        {
            // Builds "select cols from table [inner join j on table.f = j.f and ...] [where
            // filter] [order by o asc|desc]". Filter and order text go in as given. Example:
            // "[dbo].[AUTO_JOB]" with "[JOBID]", "[LABEL]", filter "[JOBID] = 3" gives "select
            // [JOBID], [LABEL] from [dbo].[AUTO_JOB] where [JOBID] = 3 order by [JOBID] asc".
            var retVal = new List<Dictionary<string, object>>();
            try
            {
                LastError = string.Empty;
                var sb = new System.Text.StringBuilder();
                sb.Append("select ");
                var hasColumn = false;
                foreach (var n in names)
                {
                    if (hasColumn)
                    {
                        sb.Append(", ");
                    }

                    hasColumn = true;
                    sb.Append(n);
                }

                sb.Append(" from " + tableName);
                // The join is added only when a table name and at least one join field are both
                // given.
                if (!string.IsNullOrEmpty(joinTableName) && (joinFields != null) && (joinFields.Count > 0))
                {
                    sb.Append(" inner join " + joinTableName + " on ");
                    for (var n = 0; n < joinFields.Count; n++)
                    {
                        var jf = joinFields[n];
                        if (n > 0)
                        {
                            sb.Append(" and ");
                        }

                        sb.Append(tableName + "." + jf + " = " + joinTableName + "." + jf);
                    }
                }

                if (!string.IsNullOrEmpty(filter))
                {
                    sb.Append(" where " + filter);
                }

                if (!string.IsNullOrEmpty(orderby))
                {
                    // The direction is appended after the whole order text, so it applies only to
                    // the last column listed.
                    sb.Append(" order by " + orderby + (isascending ? " asc" : " desc"));
                }

                using (var conn = GetConnection())
                {
                    using (var cmd = new SqlCommand(sb.ToString(), conn))
                    {
                        cmd.CommandTimeout = this.CommandTimeout;
                        cmd.Parameters.AddRange(parameters);
                        using (var reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                var row = new Dictionary<string, object>();
                                foreach (var name in names)
                                {
                                    // Dictionary keys are the last bracketed part:
                                    // "[dbo].[AUTO_LOG].[MESSAGE]" trims to
                                    // "dbo].[AUTO_LOG].[MESSAGE", and the text after the last '['
                                    // is "MESSAGE". That bare name also reads the column from the
                                    // reader.
                                    var n = name;
                                    n = n.TrimStart('[').TrimEnd(']');
                                    var loc = n.LastIndexOf('[');
                                    if (loc >= 0)
                                    {
                                        n = n.Substring(loc + 1);
                                    }

                                    var value = reader[n];
                                    // DBNull becomes null, so callers test values with null
                                    // checks.
                                    if (value.GetType() == typeof(DBNull))
                                    {
                                        value = null;
                                    }

                                    row.Add(n, value);
                                }

                                retVal.Add(row);
                            }

                            reader.Close();
                        }
                    }

                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                var entry = this.CreateLogEntry("Data Access Error", "Could not load the data from the database: {0}", null, ex);
                Log.DataAccess.Error(entry);
                LastError = "Could not load the data from the database: " + ex.Message;
            }

            // On an error the rows read before it are still returned, and LastError is set.
            return retVal;
        }

        // Executes the insert command for DB objects, returns the DB Identity value for the row inserted, or -1 if it failed.
        // If the command fails, LastError should contain the reason.
        private int ExecuteScalarGetId(SqlCommand command)
        {
            // Exceptions from ExecuteScalar are not caught here; they reach the caller's catch. A
            // null result, such as no row, maps to -1.
            return GetIntFromObject(command.ExecuteScalar());
        }
        #endregion

        #region Helpers

        // Creates an xml description of the exceptions  occurred, to save in the database.
        private static string CreateLogDetailXml(IList<Tuple<string, Exception>> exceptions)
        {
            // Null or empty input returns null. Otherwise each pair becomes the element from
            // CreateExceptionXml with an ItemLabel child holding the label, all under one
            // Exceptions root. XDocument.ToString gives the text without an XML declaration.
            if (exceptions == null || exceptions.Count < 1)
            {
                return null;
            }

            var doc = new XDocument();
            var root = new XElement("Exceptions");
            doc.Add(root);

            foreach (var exception in exceptions)
            {
                var item = exception.Item2.CreateExceptionXml("Exception");
                item.Add(new XElement("ItemLabel", exception.Item1));
                root.Add(item);
            }

            return doc.ToString();
        }

        /// <summary>
        /// Uses the library's own XmlWriter with non-indented, fragment-level settings. A non-empty
        /// name opens a collection of that name around the value, and the writer's text is
        /// returned.
        /// </summary>
        private static string EncodeXmlString(string name, string value)
        {
            var xmlSettings = new XmlWriterSettings {Indent = false, ConformanceLevel = System.Xml.ConformanceLevel.Fragment};
            using (var wt = new Acquire.Library.Xml.XmlWriter(xmlSettings, SerializationVersion.Default))
            {
                wt.InlineOnly = true;
                if (!string.IsNullOrEmpty(name))
                {
                    wt.StartCollection(name);
                }

                wt.WriteValue(value);
                if (!string.IsNullOrEmpty(name))
                {
                    wt.EndCollection();
                }

                return wt.ToString();
            }
        }

        // Decrypts the database value.
        private static string Decrypt(string text)
        {
            // Any exception from the cipher is swallowed and the input is returned as stored, so a
            // value that cannot be decrypted passes through unchanged.
            var retVal = text;
            try
            {
                retVal = SystemConfigSettings.StringCipher.Decrypt(text);
            }
            catch (Exception)
            {
                // Do nothing.
            }

            return retVal;
        }
        #endregion
    }
}
