// Stand-in for Enterprise Library's logging configuration (Microsoft.Practices.EnterpriseLibrary.Logging.Configuration): the
// loggingConfiguration section read from and written to XML, keeping its listeners, formatters, filters and trace sources.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Xml;

namespace Microsoft.Practices.EnterpriseLibrary.Logging.Configuration
{
    /// <summary>
    /// One <c>add</c> element of the section: every attribute it carries, its name and type among them.
    /// </summary>
    public class NameTypeConfigurationElement
    {
        public NameTypeConfigurationElement()
        {
            Attributes = new NameValueCollection();
        }

        public NameValueCollection Attributes { get; private set; }

        public string Name
        {
            get { return Attributes["name"]; }
            set { Attributes["name"] = value; }
        }

        public string Type
        {
            get { return Attributes["type"]; }
            set { Attributes["type"] = value; }
        }
    }

    public class FormatterData : NameTypeConfigurationElement
    {
    }

    public class LogFilterData : NameTypeConfigurationElement
    {
    }

    public class TraceListenerData : NameTypeConfigurationElement
    {
    }

    public class CustomTraceListenerData : TraceListenerData
    {
    }

    /// <summary>
    /// A category or special source: its switch level (<c>switchValue</c>) and the names of its listeners.
    /// </summary>
    public class TraceSourceData : NameTypeConfigurationElement
    {
        public TraceSourceData()
        {
            TraceListeners = new Collection<string>();
        }

        public Collection<string> TraceListeners { get; private set; }

        public SourceLevels DefaultLevel
        {
            get
            {
                var level = Attributes["switchValue"];
                return string.IsNullOrEmpty(level) ? SourceLevels.All : (SourceLevels)System.Enum.Parse(typeof(SourceLevels), level, true);
            }
        }
    }

    public class SpecialTraceSourcesData : ConfigurationElement
    {
        public TraceSourceData AllEventsTraceSource { get; set; }

        public TraceSourceData NotProcessedTraceSource { get; set; }

        public TraceSourceData ErrorsTraceSource { get; set; }
    }

    /// <summary>
    /// The loggingConfiguration section.
    /// </summary>
    public class LoggingSettings : ConfigurationSection
    {
        public LoggingSettings()
            : this(string.Empty)
        {
        }

        public LoggingSettings(string name)
            : this(name, true, string.Empty)
        {
        }

        public LoggingSettings(string name, bool tracingEnabled, string defaultCategory)
        {
            Name = name;
            TracingEnabled = tracingEnabled;
            DefaultCategory = defaultCategory;
            LogWarningWhenNoCategoriesMatch = true;
            RevertImpersonation = true;
            Formatters = new Collection<FormatterData>();
            LogFilters = new Collection<LogFilterData>();
            TraceListeners = new Collection<TraceListenerData>();
            TraceSources = new Collection<TraceSourceData>();
            SpecialTraceSources = new SpecialTraceSourcesData();
        }

        public string Name { get; set; }

        public bool TracingEnabled { get; set; }

        public string DefaultCategory { get; set; }

        public bool LogWarningWhenNoCategoriesMatch { get; set; }

        public bool RevertImpersonation { get; set; }

        public Collection<FormatterData> Formatters { get; private set; }

        public Collection<LogFilterData> LogFilters { get; private set; }

        public Collection<TraceListenerData> TraceListeners { get; private set; }

        public Collection<TraceSourceData> TraceSources { get; private set; }

        public SpecialTraceSourcesData SpecialTraceSources { get; private set; }

        /// <summary>
        /// Reads the section from the reader's current element, or from the first loggingConfiguration element inside it
        /// when the reader stands on a whole configuration file.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            reader.MoveToContent();
            if (reader.LocalName != "loggingConfiguration" && !reader.ReadToDescendant("loggingConfiguration"))
            {
                throw new ConfigurationErrorsException("The XML holds no loggingConfiguration element.");
            }

            var section = (XmlElement)new XmlDocument().ReadNode(reader);
            Name = section.GetAttribute("name");
            TracingEnabled = section.GetAttribute("tracingEnabled") != "false";
            DefaultCategory = section.GetAttribute("defaultCategory");
            LogWarningWhenNoCategoriesMatch = section.GetAttribute("logWarningsWhenNoCategoriesMatch") != "false";
            RevertImpersonation = section.GetAttribute("revertImpersonation") != "false";
            ReadElements(section, "listeners", TraceListeners);
            ReadElements(section, "formatters", Formatters);
            ReadElements(section, "logFilters", LogFilters);
            ReadElements(section, "categorySources", TraceSources);
            // Of the special sources only errors is read, so allEvents and notProcessed stay null
            // in this stub, unlike Enterprise Library, which reads all three from specialSources.
            SpecialTraceSources.ErrorsTraceSource = ReadSource(section.SelectSingleNode("specialSources/errors"));
        }

        protected override void DeserializeSection(XmlReader reader)
        {
            ReadXml(reader);
        }

        protected override string SerializeSection(ConfigurationElement parentElement, string name, ConfigurationSaveMode saveMode)
        {
            var text = new StringWriter(CultureInfo.InvariantCulture);
            using (var writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true, Indent = true }))
            {
                writer.WriteStartElement(name);
                writer.WriteAttributeString("name", Name ?? string.Empty);
                writer.WriteAttributeString("tracingEnabled", TracingEnabled ? "true" : "false");
                writer.WriteAttributeString("defaultCategory", DefaultCategory ?? string.Empty);
                writer.WriteAttributeString("logWarningsWhenNoCategoriesMatch", LogWarningWhenNoCategoriesMatch ? "true" : "false");
                writer.WriteAttributeString("revertImpersonation", RevertImpersonation ? "true" : "false");
                WriteElements(writer, "listeners", TraceListeners);
                WriteElements(writer, "formatters", Formatters);
                WriteElements(writer, "logFilters", LogFilters);
                WriteElements(writer, "categorySources", TraceSources);
                writer.WriteStartElement("specialSources");
                // Only the errors source is written back, so allEvents and notProcessed sources in
                // a loaded file are dropped on save here, while Enterprise Library writes all
                // three.
                WriteElement(writer, "errors", SpecialTraceSources.ErrorsTraceSource);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }

            return text.ToString();
        }

        private static void ReadElements<T>(XmlElement section, string name, Collection<T> elements) where T : NameTypeConfigurationElement, new()
        {
            foreach (XmlElement element in section.SelectNodes(name + "/add"))
            {
                elements.Add(ReadElement<T>(element));
            }
        }

        private static TraceSourceData ReadSource(XmlNode element)
        {
            return element == null ? null : ReadElement<TraceSourceData>((XmlElement)element);
        }

        private static T ReadElement<T>(XmlElement element) where T : NameTypeConfigurationElement, new()
        {
            var data = new T();
            foreach (XmlAttribute attribute in element.Attributes)
            {
                data.Attributes[attribute.Name] = attribute.Value;
            }

            var source = data as TraceSourceData;
            if (source != null)
            {
                foreach (XmlElement listener in element.SelectNodes("listeners/add"))
                {
                    source.TraceListeners.Add(listener.GetAttribute("name"));
                }
            }

            return data;
        }

        private static void WriteElements<T>(XmlWriter writer, string name, Collection<T> elements) where T : NameTypeConfigurationElement
        {
            writer.WriteStartElement(name);
            foreach (var element in elements)
            {
                WriteElement(writer, "add", element);
            }

            writer.WriteEndElement();
        }

        private static void WriteElement(XmlWriter writer, string name, NameTypeConfigurationElement element)
        {
            if (element == null)
            {
                return;
            }

            writer.WriteStartElement(name);
            foreach (string key in element.Attributes)
            {
                writer.WriteAttributeString(key, element.Attributes[key]);
            }

            var source = element as TraceSourceData;
            if (source != null)
            {
                writer.WriteStartElement("listeners");
                foreach (var listener in source.TraceListeners)
                {
                    writer.WriteStartElement("add");
                    writer.WriteAttributeString("name", listener);
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }
    }
}
