/*
 * Subclass of the Enterprise Library logging settings that can be stored in user-level
 * configuration files, plus a copier that turns a plain library instance into this type.
 * Log.SaveConfiguration builds settings through a ConfigurationSourceBuilder, passes them to
 * FromSettings, and writes the copy into the per-user configuration under SectionName.
 */
using System.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Logging.Configuration;

namespace Acquire.Library.Logging
{
    public class LoggingSettings : Microsoft.Practices.EnterpriseLibrary.Logging.Configuration.LoggingSettings
    {
        #region Member Variables
        /// <summary>
        /// Log uses this name to read the section, register for change notifications and replace
        /// the saved section.
        /// </summary>
        internal const string SectionName = "loggingConfiguration";
        #endregion

        #region Static Methods
        internal static LoggingSettings FromSettings(Microsoft.Practices.EnterpriseLibrary.Logging.Configuration.LoggingSettings entLibSettings)
        {
            // The name, tracing flag and default category go through the constructor so that it
            // also applies the section permissions below.
            var settings = new LoggingSettings(entLibSettings.Name, entLibSettings.TracingEnabled, entLibSettings.DefaultCategory);
            foreach (FormatterData item in entLibSettings.Formatters)
            {
                // Items are added by reference, not cloned, so the copy and the source share the
                // same element objects.
                settings.Formatters.Add(item);
            }

            settings.LockItem = entLibSettings.LockItem;

            foreach (LogFilterData item in entLibSettings.LogFilters)
            {
                settings.LogFilters.Add(item);
            }

            settings.LogWarningWhenNoCategoriesMatch = entLibSettings.LogWarningWhenNoCategoriesMatch;
            settings.RevertImpersonation = entLibSettings.RevertImpersonation;

            // Special trace sources are copied one property at a time into the copy's own
            // special-sources element.
            settings.SpecialTraceSources.AllEventsTraceSource = entLibSettings.SpecialTraceSources.AllEventsTraceSource;
            settings.SpecialTraceSources.ErrorsTraceSource = entLibSettings.SpecialTraceSources.ErrorsTraceSource;
            settings.SpecialTraceSources.LockItem = entLibSettings.SpecialTraceSources.LockItem;
            settings.SpecialTraceSources.NotProcessedTraceSource = entLibSettings.SpecialTraceSources.NotProcessedTraceSource;

            foreach (TraceListenerData item in entLibSettings.TraceListeners)
            {
                settings.TraceListeners.Add(item);
            }

            foreach (TraceSourceData item in entLibSettings.TraceSources)
            {
                settings.TraceSources.Add(item);
            }
            
            return settings;
        }
        #endregion
        #region Constructors
        internal LoggingSettings()
        {
            // MachineToLocalUser lets the section be saved in the per-user roaming and local file
            // that Log opens. Each of the three constructors sets the same two permissions.
            SectionInformation.AllowDefinition = ConfigurationAllowDefinition.Everywhere;
            SectionInformation.AllowExeDefinition = ConfigurationAllowExeDefinition.MachineToLocalUser;
        }

        internal LoggingSettings(string name)
            : base(name)
        {
            SectionInformation.AllowDefinition = ConfigurationAllowDefinition.Everywhere;
            SectionInformation.AllowExeDefinition = ConfigurationAllowExeDefinition.MachineToLocalUser;
        }

        internal LoggingSettings(string name, bool tracingEnabled, string defaultCategory)
            : base(name, tracingEnabled, defaultCategory)
        {
            SectionInformation.AllowDefinition = ConfigurationAllowDefinition.Everywhere;
            SectionInformation.AllowExeDefinition = ConfigurationAllowExeDefinition.MachineToLocalUser;
        }
        #endregion
    }
}
