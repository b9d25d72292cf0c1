/*
 * Parses the sample payload.json through ReflexIntegration without a database, the same way a
 * stored payload is parsed. PresentSectionTypes names the sections found in the JSON, each is
 * given a section id counting from 100, and the import source built from them is configured and
 * loaded from an in-memory stream. The loaded compound objects are then turned into name-to-value
 * rows per section, so the test can check field values and the project and drill hole names
 * carried onto each row.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Acquire.Library.Database;
using Acquire.Library.Integration;
using Acquire.Reflex;
using Xunit;

namespace Acquire.Tests.Reflex
{
    public class ReflexParseTests
    {
        /// <summary>
        /// The hub stand-in's sample payload (two projects, three drill holes, every section type), parsed the way a
        /// stored payload is: its sections as AddIntegrationData lists them, then CreateImportSource, AutoConfigure and Load.
        /// </summary>
        [Fact]
        public void StoredPayloadLoadsEachSectionsRowsWithTheirValuesAndParentNames()
        {
            var json = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "payload.json"));
            var integration = new ReflexIntegration();
            var present = integration.PresentSectionTypes(json).ToList();
            // Both sides are sorted before comparing, so only which section types are present is
            // checked, not their order.
            Assert.Equal(integration.IntegrationType.SectionTypes.OrderBy(x => x), present.OrderBy(x => x));

            // Keyed as INTEGRATIONSECTIONID, which LoadIntegrationData returns with each section.
            var sections = present.Select((name, i) => new { Id = 100 + i, Type = (ReflexIntegrationSectionTypes)Enum.Parse(typeof(ReflexIntegrationSectionTypes), name) })
                .ToDictionary(x => x.Id, x => x.Type);
            // The import source tags each compound with its INTEGRATIONSECTIONID, which is how the
            // compounds are matched back to section types below.
            var source = integration.CreateImportSource("Reflex", sections);
            // Source is set before AutoConfigure and Load, and the JSON goes in as UTF-8 bytes
            // labelled application/json.
            source.Source = new StreamMimeData(new MemoryStream(Encoding.UTF8.GetBytes(json)), "application/json");
            source.AutoConfigure();
            source.Load();

            // Compounds with an id not in the dictionary are dropped; ToDictionary throws if two
            // compounds share a section type.
            var compounds = source.ImportObjects.OfType<ImportCompoundDefinition>().Where(c => sections.ContainsKey(c.IntegrationSectionId))
                .ToDictionary(c => sections[c.IntegrationSectionId]);
            Assert.All(sections.Values, s => Assert.NotEmpty(compounds[s].CompoundObjects));

            // Pairs each compound's fields with an object's values by position into a
            // name-to-value row; Zip stops at the shorter list, so a surplus field or value is
            // silently left out.
            List<Dictionary<string, object>> Rows(ReflexIntegrationSectionTypes section) => compounds[section].CompoundObjects
                .Select(o => o.Compound.Fields.Zip(o.Values, (f, v) => new { f.Name, v.Value }).ToDictionary(x => x.Name, x => x.Value))
                .ToList();

            var gyro = Rows(ReflexIntegrationSectionTypes.EzGyroSurvey);
            // Index 1 is the second gyro row in load order; MeasuredDepth must be the double 60.0
            // for object equality to hold.
            Assert.Equal(new object[] { "Alpha", "A-001", "GY-2", 60.0 }, new[] { gyro[1]["ProjectName"], gyro[1]["DrillholeName"], gyro[1]["Id"], gyro[1]["MeasuredDepth"] });
            var points = Rows(ReflexIntegrationSectionTypes.EzGammaDetails);
            // The gamma section yields exactly two points.
            Assert.Equal(2, points.Count);
            Assert.Equal(new object[] { "Alpha", "A-001", 10.1, 86.9, "Approved" }, new[] { points[1]["ProjectName"], points[1]["DrillholeName"], points[1]["Depth"], points[1]["Gamma"], points[1]["RunStatus"] });
            // Single asserts the corrected-survey section, like the logger and sample sections
            // below, yields exactly one row.
            var corrected = Rows(ReflexIntegrationSectionTypes.XrfQaqcCorrectedSurvey).Single();
            Assert.Equal(new object[] { "Alpha", "A-002", "XQC-1" }, new[] { corrected["ProjectName"], corrected["DrillholeName"], corrected["Id"] });
            var logger = Rows(ReflexIntegrationSectionTypes.IqLoggerReading).Single();
            Assert.Equal(new object[] { "Beta", "B-001", "Joint" }, new[] { logger["ProjectName"], logger["DrillholeName"], logger["StructureType"] });
            Assert.Equal("SOIL-1", Rows(ReflexIntegrationSectionTypes.SurfaceSample).Single()["SampleId"]);
        }
    }
}
