/*
 * Records the outcome of one import run: errors, skipped, added and modified items, a processed
 * count against a total, and whether the run was committed. The constructor starts every list
 * empty, and the internal setters let code in this assembly advance the counts and commit flag
 * while outside callers only read them. A write-only Json.NET converter attached by attribute
 * writes a fixed set of properties and leaves out the owning import definition.
 */
using System;
using System.Collections.Generic;
using Acquire.Library.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Acquire.Library.Integration
{
    /// <summary>
    /// Represents the status of an import run.
    /// </summary>
    [JsonObject]
    [JsonConverter(typeof(ImportStatusConverter))]
    public class ImportStatus
    {
        /// <summary>
        /// When no total is passed, TotalCount is stored and serialised as -1.
        /// </summary>
        internal ImportStatus(ImportDefinition importDefinition, int totalCount = -1)
        {
            Import = importDefinition;
            TotalCount = totalCount;
            Errors = new List<ImportError>();
            Skipped = new List<object>();
            Added = new List<object>();
            Modified = new List<object>();
        }

        /// <summary>
        /// Gets the <see cref="ImportDefinition"/> that is or was running.
        /// </summary>
        [JsonIgnore]
        public ImportDefinition Import { get; }

        /// <summary>
        /// The lists are created once in the constructor and have no setter, so callers add to them
        /// rather than replace them.
        /// </summary>
        public IList<ImportError> Errors { get; }

        public IList<object> Skipped { get; }

        public IList<object> Added { get; }

        public IList<object> Modified { get; }

        public bool HasBeenCommitted { get; internal set; }

        public int ProcessedCount { get; internal set; }

        public int TotalCount { get; }

        private class ImportStatusConverter : JsonConverter
        {
            /// <summary>
            /// With CanRead false, Json.NET never calls ReadJson, so an ImportStatus can be written
            /// to JSON but not read back from it.
            /// </summary>
            public override bool CanRead => false;

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                var status = (ImportStatus)value;

                writer.WriteStartObject();

                writer.WritePropertyName("Errors");
                // JToken.FromObject without a serializer argument uses default settings, not those
                // of the outer serializer passed to WriteJson.
                JToken.FromObject(status.Errors).WriteTo(writer);

                writer.WritePropertyName("Added");
                JToken.FromObject(status.Added).WriteTo(writer);

                writer.WritePropertyName("Modified");
                JToken.FromObject(status.Modified).WriteTo(writer);

                writer.WritePropertyName("Skipped");
                JToken.FromObject(status.Skipped).WriteTo(writer);

                writer.WritePropertyName("HasBeenCommitted");
                writer.WriteValue(status.HasBeenCommitted);

                writer.WritePropertyName("ProcessedCount");
                writer.WriteValue(status.ProcessedCount);

                writer.WritePropertyName("TotalCount");
                writer.WriteValue(status.TotalCount);


                // CompoundObjects is always written as an empty object, so the output ends with
                // "CompoundObjects":{}.
                var moduleObj = new JObject();
                writer.WritePropertyName("CompoundObjects");
                moduleObj.WriteTo(writer);

                writer.WriteEndObject();
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
                => throw new NotSupportedException();

            public override bool CanConvert(Type objectType) => true;
        }
    }
}
