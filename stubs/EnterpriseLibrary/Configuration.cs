// Stand-in for Enterprise Library's common configuration and container types (Microsoft.Practices.EnterpriseLibrary.Common.Configuration
// and Microsoft.Practices.ServiceLocation): configuration sources held in memory or read from the application configuration file,
// and a container that builds one LogWriter from the loggingConfiguration section of its source.
using System;
using System.Collections.Generic;
using System.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Microsoft.Practices.EnterpriseLibrary.Logging.Configuration;
using Microsoft.Practices.ServiceLocation;

namespace Microsoft.Practices.ServiceLocation
{
    /// <summary>
    /// Hands out the instances a container builds.
    /// </summary>
    public interface IServiceLocator
    {
        TService GetInstance<TService>();
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.Common.Configuration
{
    public delegate void ConfigurationChangedEventHandler(object sender, ConfigurationChangedEventArgs e);

    public class ConfigurationChangedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Names the configuration data type of a custom trace listener.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ConfigurationElementTypeAttribute : Attribute
    {
        public ConfigurationElementTypeAttribute(Type configurationType)
        {
        }
    }

    public interface IConfigurationSource
    {
        ConfigurationSection GetSection(string sectionName);

        void AddSectionChangeHandler(string sectionName, ConfigurationChangedEventHandler handler);
    }

    /// <summary>
    /// Reads sections from the application configuration file, then from the per-user files.
    /// </summary>
    public class SystemConfigurationSource : IConfigurationSource
    {
        public ConfigurationSection GetSection(string sectionName)
        {
            // Under Mono ConfigurationManager does not merge the per-user files, where a section allowing MachineToLocalUser
            // may have been saved, so they are opened here.
            return ConfigurationManager.GetSection(sectionName) as ConfigurationSection
                ?? ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).GetSection(sectionName);
        }

        /// <summary>
        /// This stand-in does not watch the configuration file, so the handler is never called; a changed file is read at
        /// the next start.
        /// </summary>
        public void AddSectionChangeHandler(string sectionName, ConfigurationChangedEventHandler handler)
        {
        }
    }

    /// <summary>
    /// Holds sections in memory.
    /// </summary>
    public class DictionaryConfigurationSource : IConfigurationSource
    {
        private readonly Dictionary<string, ConfigurationSection> sections = new Dictionary<string, ConfigurationSection>();

        public ConfigurationSection GetSection(string sectionName)
        {
            ConfigurationSection section;
            return sections.TryGetValue(sectionName, out section) ? section : null;
        }

        public void Add(string sectionName, ConfigurationSection configurationSection)
        {
            sections[sectionName] = configurationSection;
        }

        /// <summary>
        /// Sections held in memory change only through Add, which replaces them, so there is nothing to watch.
        /// </summary>
        public void AddSectionChangeHandler(string sectionName, ConfigurationChangedEventHandler handler)
        {
        }
    }

    /// <summary>
    /// Collects sections before they are saved.
    /// </summary>
    public class ConfigurationSourceBuilder
    {
        private readonly DictionaryConfigurationSource source = new DictionaryConfigurationSource();

        public void AddSection(string sectionName, ConfigurationSection section)
        {
            source.Add(sectionName, section);
        }

        public T Get<T>(string sectionName) where T : ConfigurationSection
        {
            return (T)source.GetSection(sectionName);
        }
    }

    public static class ConfigurationSourceFactory
    {
        public static IConfigurationSource Create()
        {
            return new SystemConfigurationSource();
        }
    }

    /// <summary>
    /// The container that builds the LogWriter; by default it reads the application configuration file.
    /// </summary>
    public static class EnterpriseLibraryContainer
    {
        private static IServiceLocator current;

        public static IServiceLocator Current
        {
            get
            {
                return current ?? (current = CreateDefaultContainer(ConfigurationSourceFactory.Create()));
            }

            set
            {
                current = value;
            }
        }

        public static IServiceLocator CreateDefaultContainer(IConfigurationSource configurationSource)
        {
            return new LoggingContainer(configurationSource);
        }

        private sealed class LoggingContainer : IServiceLocator
        {
            private readonly IConfigurationSource source;
            private LogWriter writer;

            public LoggingContainer(IConfigurationSource source)
            {
                this.source = source;
            }

            public TService GetInstance<TService>()
            {
                lock (this)
                {
                    if (writer == null)
                    {
                        var settings = source.GetSection("loggingConfiguration") as LoggingSettings;
                        if (settings == null)
                        {
                            throw new InvalidOperationException("The configuration source holds no loggingConfiguration section.");
                        }

                        writer = new LogWriter(settings);
                    }

                    return (TService)(object)writer;
                }
            }
        }
    }
}
