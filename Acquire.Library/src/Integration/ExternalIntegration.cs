using System;
using System.Collections.Generic;
using Acquire.Library.Database;

namespace Acquire.Library.Integration
{
    /// <summary>
    /// Base of an integration with an outside system: fetches its data into the integration tables, and parses stored data into import sections.
    /// </summary>
    /// <typeparam name="TIntegrationType">Describes the kind of integration and its section types.</typeparam>
    /// <typeparam name="TIntegrationSectionTypes">The enum of the integration's section types.</typeparam>
    public abstract class ExternalIntegration<TIntegrationType, TIntegrationSectionTypes>
        where TIntegrationType : IIntegrationType
        where TIntegrationSectionTypes : struct, IConvertible, IComparable, IFormattable
    {
        /// <summary>
        /// Gets the kind of this integration; its label is stored as the integration type of the data.
        /// </summary>
        public abstract TIntegrationType IntegrationType { get; }

        /// <summary>
        /// Fetches the outside system's new data and stores it with <see cref="AddIntegrationData"/>.
        /// </summary>
        public abstract void SaveLatestData(IDatabaseAccess dataAccessContext, Action<string> progressCallback = null);

        /// <summary>
        /// Gets the names of the section types that hold data in the given integration data.
        /// </summary>
        public abstract IEnumerable<string> PresentSectionTypes(string integrationData);

        /// <summary>
        /// Creates the import source that parses stored data of the given sections (keyed by integration section ID).
        /// </summary>
        public abstract IntegrationJsonImportSource<TIntegrationSectionTypes> CreateImportSource(string objectId, Dictionary<int, TIntegrationSectionTypes> sectionTypes);

        /// <summary>
        /// Stores the data with one unprocessed section per section type it holds.
        /// </summary>
        protected void AddIntegrationData(IDatabaseAccess dataAccessContext, string integrationData, DateTime receivedDate)
        {
            dataAccessContext.AddIntegrationData(IntegrationType.Label, integrationData, PresentSectionTypes(integrationData), receivedDate);
        }

        /// <summary>
        /// Writes an entry to the automation log.
        /// </summary>
        protected void AddLogEntry(IDatabaseAccess dataAccessContext, int logType, string context, string message, string details)
        {
            // An empty description, as a null parameter value is not sent to the server at all.
            dataAccessContext.AddLog(context, logType, message, string.Empty, details);
        }
    }
}
