/*
 * Pulls pending Reflex data from a web API, stores the raw JSON as integration data, confirms
 * receipt with a follow-up POST and records the UTC time of the last successful pull; it also
 * pages its own log entries and hands out JSON import sources. API address, keys, proxy details
 * and a debug switch come from database settings in the "Reflex" context, and the subscription key
 * and proxy password are kept as XML-serialized byte arrays that are decoded before use.
 * SaveLatestData sets the shared debugLogging field from those settings, so debug entries appear
 * only after it has read them, and all log entries share one lazily cached log type id.
 */
using Acquire.Library.Database;
using Acquire.Library.Integration;
using Acquire.Library.Security;
using Acquire.Library.Settings;
using Acquire.Library.Xml;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Web;
using System.Xml;
using System.Xml.Serialization;


namespace Acquire.Reflex
{
    public class ReflexIntegration : ExternalIntegration<ReflexIntegrationType, ReflexIntegrationSectionTypes>
    {
        /// <summary>
        /// Overwritten on every SaveLatestData call from the DebugLogging setting; AddDebugLogEntry
        /// writes nothing while it is false.
        /// </summary>
        private bool debugLogging = false;
        /// <summary>
        /// -1 means not yet looked up; AddLogEntry fills it on first use.
        /// </summary>
        private int logTypeId = -1;

        public override ReflexIntegrationType IntegrationType => new ReflexIntegrationType();

        /// <summary>
        /// Order matters: GET the data, read it fully, store it, POST a confirmation unless
        /// testing, and only then save the last successful date, so a failure at any step leaves
        /// that date unchanged.
        /// </summary>
        public override void SaveLatestData(IDatabaseAccess dataAccessContext, Action<string> progressCallback = null)
        {
            // ORs TLS 1.1 and 1.2 into the process-wide protocol set, keeping whatever was already
            // enabled; it affects every later request in the process.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            // Also assigns the debugLogging field through the out argument before any debug entry
            // is written.
            if (!GetSettings(dataAccessContext, out var apiUrl, out var apiSubscriptionKey,
                out var integrationKey, out debugLogging))
            {
                var missingSettings = "Could not get latest Reflex data because Reflex integration details have not been specified in database.";
                AddLogEntry(dataAccessContext, missingSettings);
                throw new Exception(missingSettings);
            }

            try
            {
                progressCallback?.Invoke("Sending request to the IMDEXHUB-IQ");
                var request = GetReflexRequest(dataAccessContext, apiUrl, integrationKey, apiSubscriptionKey, "GET");
                // Taken before the response is read, in the universal sortable "u" pattern
                // (yyyy-MM-dd HH:mm:ssZ), and saved only at the end of a successful run.
                var lastSuccessDate = DateTime.UtcNow.ToString("u", CultureInfo.InvariantCulture);

                // The response is disposed when the try block ends, releasing its connection.
                using var latestResponse = request.GetResponse();
                var responseStream = latestResponse.GetResponseStream();
                // The exception thrown here is caught by the general catch below, so it is logged
                // a second time and wrapped.
                if (responseStream == null)
                {
                    var noResponse = FormattableString.Invariant($"No response when getting latest Reflex data from API.");
                    AddLogEntry(dataAccessContext, noResponse);
                    throw new Exception(noResponse);
                }

                progressCallback?.Invoke("Reading response from the IMDEXHUB-IQ");
                var streamReader = new StreamReader(responseStream);
                var responseText = streamReader.ReadToEnd();
                // Closing the reader frees the connection, or later requests wait for it.
                streamReader.Close();

                // An exact "[]" means nothing is pending: nothing is stored, no confirmation is
                // sent and the last successful date stays as it was.
                if (responseText != "[]")
                {
                    AddDebugLogEntry(dataAccessContext, "Start: Saving json data to integration tables.");
                    // The stored timestamp is local time, while the last successful date is UTC.
                    AddIntegrationData(dataAccessContext, responseText, DateTime.Now);
                    AddDebugLogEntry(dataAccessContext, "Success: Saving json data finished.");

                    var testing = false;
                    // testing stays false when the setting is missing or not a boolean; only a
                    // parsed true skips the confirmation POST.
                    if (bool.TryParse(ConfigurationManager.AppSettings["ReflexDataLoadingTesting"], out testing))
                    {
                    }

                    if (!testing)
                    {
                        try
                        {
                            progressCallback?.Invoke("Sending confirmation to the IMDEXHUB-IQ");
                            AddDebugLogEntry(dataAccessContext, "Start: Confirm the successful storage of reflex data.");
                            // Sent as a POST with no body; GetReflexRequest sets its content
                            // length to zero.
                            var webRequestConfirm = GetReflexRequest(dataAccessContext, apiUrl, integrationKey, apiSubscriptionKey, "POST");
                            var response = webRequestConfirm.GetResponse();
                            response.Dispose();
                            AddDebugLogEntry(dataAccessContext, "Success: Confirmation successful.");
                        }
                        catch (Exception ex)
                        {
                            AddLogEntry(dataAccessContext, $"Failed to indicate successful data retrieval from Reflex API.\n{ex.Message}");
                            // Rethrown into the outer handlers, which log it again with exception
                            // details.
                            throw;
                        }
                    }

                    // Reached only after the data was stored and, unless testing, confirmed.
                    SetSetting(dataAccessContext, "Reflex", "LastSuccessfulDate", lastSuccessDate);

                    var latest = FormattableString.Invariant($"Received latest Reflex data from API");
                    AddLogEntry(dataAccessContext, latest);
                }
            }
            catch (WebException error)
            {
                var errorContent = string.Empty;

                // The error body is read only when the response stream is a MemoryStream; any
                // other stream leaves errorContent empty.
                var stream = error.Response?.GetResponseStream() as MemoryStream;
                if (stream != null)
                {
                    // Copying the bytes with ToArray makes the read start at the beginning
                    // whatever the original stream's position.
                    using (var ms = new MemoryStream(stream.ToArray()))
                    using (var reader = new StreamReader(ms))
                    {
                        errorContent = reader.ReadToEnd();
                    }
                }

                error.Response?.Dispose();

                var errorMessage = $"A request to reflex has failed with status code {error.Status} and message '{errorContent}'. Exception: '{error.Message}'";
                AddLogEntry(dataAccessContext, errorMessage, XmlExtensions.CreateExceptionXml(error, "Exception").ToString());
                // Wraps it, keeping the WebException as InnerException.
                throw new Exception(errorMessage, error);
            }
            catch (Exception error)
            {
                // Also catches the exception thrown above for a missing response stream and any
                // non-web failure, including ones from storing the data; the inner message is
                // appended straight after this sentence.
                var errorMessage = FormattableString.Invariant($"Failed to get latest Reflex data from API.");
                AddLogEntry(dataAccessContext, errorMessage, XmlExtensions.CreateExceptionXml(error, "Exception").ToString());
                throw new Exception(errorMessage + error.Message, error);
            }
        }

        /// <summary>
        /// Parses the whole JSON string and returns the enum names of the sections that have data,
        /// each once.
        /// </summary>
        public override IEnumerable<string> PresentSectionTypes(string integrationData)
        {
            return ReflexJsonImportSource.RequestSectionTypes(integrationData).Select(o => o.ToString());
        }

        /// <summary>
        /// Pages the integration's own log entries, newest first; take or skip of 0 or less
        /// leaves that step out.
        /// </summary>
        public IEnumerable<LogEntry> GetLogs(IDatabaseAccess dataAccessContext, int take = 50,
            int skip = 0)
        {
            // Log times are stored in UTC.
            var logs = dataAccessContext.LoadLogs(GetLogTypeContext()).Select(row => new LogEntry
            {
                Date = DateTime.SpecifyKind((DateTime)row["LOGDATETIME"], DateTimeKind.Utc),
                Message = (string)row["MESSAGE"],
                Description = (string)row["DESCRIPTION"],
                Details = (string)row["LOGDETAILS"],
            });

            IEnumerable<LogEntry> iqLogs = logs;

            // Skip runs before Take, so skip 50 and take 50 yields the 51st to 100th entries; the
            // query stays lazy until enumerated.
            if (skip > 0)
            {
                iqLogs = iqLogs.Skip(skip);
            }

            if (take > 0)
            {
                iqLogs = iqLogs.Take(take);
            }

            return iqLogs;
        }

        /// <summary>
        /// Each call creates a new source for the given object id and section mapping.
        /// </summary>
        public override IntegrationJsonImportSource<ReflexIntegrationSectionTypes> CreateImportSource(
            string objectId, Dictionary<int, ReflexIntegrationSectionTypes> sectionTypes)
            => new ReflexJsonImportSource(objectId, sectionTypes);

        /// <summary>
        /// If any of the four proxy settings is missing, or the proxy is off, or the address, user
        /// name or stored password is blank, the request keeps its default proxy.
        /// </summary>
        private static void AddProxyDetails(IDatabaseAccess dataAccessContext, WebRequest request)
        {
            if (!GetSetting(dataAccessContext, "Reflex", "UseProxy", out var useProxySetting)
                || !GetSetting(dataAccessContext, "Reflex", "ProxyAddress", out var addressSetting)
                || !GetSetting(dataAccessContext, "Reflex", "ProxyUsername", out var usernameSetting)
                || !GetSetting(dataAccessContext, "Reflex", "ProxyPassword", out var passwordSetting))
            {
                return;
            }

            var encryptedPassword = passwordSetting as string;
            var address = addressSetting as string;
            var username = usernameSetting as string;
            // Only the exact string "1" turns the proxy on.
            var useProxy = useProxySetting != null && (string)useProxySetting == "1";

            if (!useProxy || string.IsNullOrWhiteSpace(address)
                || string.IsNullOrWhiteSpace(username) || string.IsNullOrWhiteSpace(encryptedPassword))
            {
                return;
            }
            var content = default(byte[]);

            // The password setting holds a byte array serialized by XmlSerializer, which is read
            // back here and then decoded into a SecureString.
            using (var stringReader = new StringReader(encryptedPassword))
            using (var reader = XmlReader.Create(stringReader))
            {
                var serializer = new XmlSerializer(typeof(byte[]));
                content = serializer.Deserialize(reader) as byte[];
            }
             var password = FileObfuscation.StringToSecureString(FileObfuscation.SimpleDecode(content));

            // false for BypassOnLocal, so local addresses also go through the proxy.
            var proxy = new WebProxy(address, false);
            proxy.Credentials = new NetworkCredential(username, password);
            request.Proxy = proxy;
        }

        /// <summary>
        /// Fails, with every out argument null and debugLogging false, when any of the three API
        /// settings is missing or either key is empty; the URL itself is not checked for emptiness.
        /// </summary>
        private static bool GetSettings(IDatabaseAccess dataAccessContext, out string apiUrl, out SecureString apiSubscriptionKey,
            out string integrationKey, out bool debugLogging)
        {
            debugLogging = false;
            if (!GetSetting(dataAccessContext, "Reflex", "ApiUrl", out var apiUrlSetting)
                || !GetSetting(dataAccessContext, "Reflex", "ApiSubscriptionKey", out var apiSubscriptionKeySetting)
                || !GetSetting(dataAccessContext, "Reflex", "IntegrationKey", out var integrationKeySetting))
            {
                apiUrl = null;
                apiSubscriptionKey = null;
                integrationKey = null;

                return false;
            }

            // The integration key is passed on as stored, while only the subscription key is
            // deserialized and decoded.
            var encryptedApiKey = integrationKeySetting as string;
            var encryptedApiSubscriptionKey = apiSubscriptionKeySetting as string;

            if (string.IsNullOrEmpty(encryptedApiKey) || string.IsNullOrEmpty(encryptedApiSubscriptionKey))
            {
                apiUrl = null;
                apiSubscriptionKey = null;
                integrationKey = null;

                return false;
            }
            var content = default(byte[]);
            using (var stringReader = new StringReader(encryptedApiSubscriptionKey))
            using (var reader = XmlReader.Create(stringReader))
            {
                var serializer = new XmlSerializer(typeof(byte[]));
                content = serializer.Deserialize(reader) as byte[];
            }
            // The cast throws if the stored URL setting is not a string.
            apiUrl = (string)apiUrlSetting;
            apiSubscriptionKey = FileObfuscation.StringToSecureString(FileObfuscation.SimpleDecode(content));
            integrationKey = encryptedApiKey;

            // Debug logging is on only when a DebugLogging setting exists and equals "1".
            debugLogging = GetSetting(dataAccessContext, "Reflex", "DebugLogging", out var debugLoggingSetting) &&
                           "1".Equals(debugLoggingSetting as string, StringComparison.CurrentCultureIgnoreCase);

            return true;
        }

        /// <summary>
        /// Builds a new DatabaseSettings for every lookup.
        /// </summary>
        private static bool GetSetting(IDatabaseAccess dataAccessContext, string context, string name, out object settingValue)
        {
            var databaseSettings = new DatabaseSettings(dataAccessContext);

            var settingXref = new Setting(context, name);

            return databaseSettings.TryGetSetting(settingXref, out settingValue);
        }

        /// <summary>
        /// Saves immediately after setting the value.
        /// </summary>
        private static void SetSetting(IDatabaseAccess dataAccessContext, string context, string name, object settingValue)
        {
            var databaseSettings = new DatabaseSettings(dataAccessContext);

            var settingXref = new Setting(context, name);

            databaseSettings.SetSetting(settingXref, settingValue);
            databaseSettings.Save();
        }

        private static int GetLogTypeId(IDatabaseAccess dataAccessContext)
        {
            return 2;
        }

        private static string GetLogTypeContext()
        {
            return "Reflex";
        }

        private WebRequest GetReflexRequest(IDatabaseAccess dataAccessContext, string apiUrl, string integrationKey, SecureString apiSubscriptionKey,
            string requestMethod = "GET")
        {
            // Parsing and rewriting the query re-encodes it through HttpUtility before the request
            // is created.
            var uriBuilder = new UriBuilder(apiUrl);
            var query = HttpUtility.ParseQueryString(uriBuilder.Query);
            uriBuilder.Query = query.ToString();
            var request = WebRequest.Create(uriBuilder.ToString());

            // The ReflexRequestTimeout app setting is in seconds, so 300 becomes 300000 ms; when
            // it is missing or not an integer, the default is 270000 ms.
            if (int.TryParse(ConfigurationManager.AppSettings["ReflexRequestTimeout"], out int configRequestTimeout))
            {
                request.Timeout = configRequestTimeout * 1000; //Timeout is configured in seconds, we need to convert to milliseconds
            }
            else
            {
                request.Timeout = 270000; //4 minutes 30 seconds
            }

            request.Method = requestMethod;
            request.ContentType = "application/json; charset=utf-8";
            if (requestMethod == "POST")
            {
                // POST requests carry no body, so the length is set to 0 explicitly.
                request.ContentLength = 0;
            }

            request.Headers.Add("IntegrationKey", integrationKey);
            // The subscription key is turned back into a plain string only for this header.
            request.Headers.Add("Ocp-Apim-Subscription-Key", FileObfuscation.SecureStringToString(apiSubscriptionKey));
            // Proxy settings are read again for every request.
            AddProxyDetails(dataAccessContext, request);

            AddDebugLogEntry(dataAccessContext, $"Making {requestMethod} web request to {request.RequestUri}");

            return request;
        }

        private void AddDebugLogEntry(IDatabaseAccess dataAccessContext, string message, string logDetails = null)
        {
            if (debugLogging)
            {
                AddLogEntry(dataAccessContext, $"Debug: {message}", logDetails);
            }
        }

        private void AddLogEntry(IDatabaseAccess dataAccessContext, string message, string logDetails = null)
        {
            if(logTypeId < 0)
            {
                // Looked up once and reused for later entries by this instance.
                logTypeId = GetLogTypeId(dataAccessContext);
            }
            
            AddLogEntry(dataAccessContext, logTypeId, GetLogTypeContext(), message, logDetails);
        }
    }
}
