/*
 * Turns Reflex JSON, a list of projects holding drillholes and their survey, reading and sample
 * collections, into filled import rows. AutoConfigure builds import definitions from the
 * ImportCompoundAttribute sections declared on each row model and links them to the configured
 * section ids. LoadCore then walks the projects, keeps the current parent objects in a shared
 * dictionary and hands each row collection to the definition for its section. LoadCore throws
 * unless ImportObjects already holds compound definitions, so configuration has to come first.
 * RequestSectionTypes walks the same tree without loading anything, to report which sections have
 * data.
 */
using Acquire.Library.Database;
using Acquire.Library.Integration;
using Acquire.Reflex.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Acquire.Reflex
{
    public class ReflexJsonImportSource : IntegrationJsonImportSource<ReflexIntegrationSectionTypes>
    {
        public ReflexJsonImportSource(string objectId, Dictionary<int, ReflexIntegrationSectionTypes> sectionTypes) : base(objectId, sectionTypes) { }

        /// <summary>
        /// Each collection is passed to BaseImportRow.SectionTypesPresent with the shared list, and
        /// Distinct returns each section type once even when many drillholes contribute it.
        /// </summary>
        public static IEnumerable<ReflexIntegrationSectionTypes> RequestSectionTypes(string source)
        {
            var result = new List<ReflexIntegrationSectionTypes>();
            var projects = JsonConvert.DeserializeObject<List<Project>>(source);
            foreach (Project project in projects)
            {
                foreach (Drillhole drillhole in project.Drillholes)
                {
                    // Only the readings and their survey points are checked, not the gamma survey
                    // collection itself.
                    foreach (EzGammaSurvey gammaSurvey in drillhole.EzGammaSurveys)
                    {
                        BaseImportRow.SectionTypesPresent(result, gammaSurvey.EzGammaInOutReadings);
                        foreach (EzGammaInOutReading gammaReading in gammaSurvey.EzGammaInOutReadings)
                        {
                            BaseImportRow.SectionTypesPresent(result, gammaReading.GammaSurveyPoints);
                        }
                    }
                    BaseImportRow.SectionTypesPresent(result, drillhole.IqLoggerStructuralReadings);
                    BaseImportRow.SectionTypesPresent(result, drillhole.Tn14Readings);
                    BaseImportRow.SectionTypesPresent(result, drillhole.EzGyroSurveys);
                    BaseImportRow.SectionTypesPresent(result, drillhole.EzTracSurveys);
                    BaseImportRow.SectionTypesPresent(result, drillhole.SprintIqSurveys);
                    BaseImportRow.SectionTypesPresent(result, drillhole.XrfSurveys);
                    BaseImportRow.SectionTypesPresent(result, drillhole.XrfQaqcSurveys);
                    BaseImportRow.SectionTypesPresent(result, drillhole.XrfCorrectedSurveys);
                    BaseImportRow.SectionTypesPresent(result, drillhole.XrfQaqcCorrectedSurveys);
                    BaseImportRow.SectionTypesPresent(result, drillhole.OmniSurveys);
                    BaseImportRow.SectionTypesPresent(result, drillhole.Omnix42Surveys);
                    BaseImportRow.SectionTypesPresent(result, drillhole.DeviGyroSurveys);
                    BaseImportRow.SectionTypesPresent(result, drillhole.DeviAlignerSurveys);
                }
                BaseImportRow.SectionTypesPresent(result, project.QaSamples);
                BaseImportRow.SectionTypesPresent(result, project.SurfaceSamples);
            }

            return result.Distinct();
        }

        /// <summary>
        /// Clearing first lets repeated calls rebuild rather than append. Project, Drillhole and
        /// EzGammaSurvey get no definitions here; LoadCore uses them only as parents.
        /// </summary>
        public override void AutoConfigure()
        {
            ImportObjects.Clear();
            AddImportDefinitions(typeof(EzGammaInOutReading));
            AddImportDefinitions(typeof(EzGammaSurveyPoint));

            AddImportDefinitions(typeof(IqLoggerStructuralReading));
            AddImportDefinitions(typeof(Tn14Reading));

            AddImportDefinitions(typeof(EzGyroSurvey));
            AddImportDefinitions(typeof(EzTracSurvey));

            AddImportDefinitions(typeof(SprintIqSurvey));

            AddImportDefinitions(typeof(XrfSurvey));
            AddImportDefinitions(typeof(XrfCorrectedSurvey));
            AddImportDefinitions(typeof(XrfQaqcSurvey));
            AddImportDefinitions(typeof(XrfQaqcCorrectedSurvey));

            AddImportDefinitions(typeof(SurfaceSample));
            AddImportDefinitions(typeof(QaSample));

            AddImportDefinitions(typeof(OmniSurveys));
            AddImportDefinitions(typeof(Omnix42Surveys));

            AddImportDefinitions(typeof(DeviGyroSurveys));
            AddImportDefinitions(typeof(DeviAlignerSurveys));

        }

        protected override void LoadCore()
        {
            var compoundDefinitions = ImportObjects.OfType<ImportCompoundDefinition>().ToList();
            // Uses compound definitions only; other import objects in ImportObjects are ignored.
            if (compoundDefinitions.Count < 1) throw new InvalidOperationException("Compound definitions must be set.");

            var imports = new Dictionary<ReflexIntegrationSectionTypes, ImportCompoundDefinition>();
            // Maps each configured section type to the definition whose IntegrationSectionId
            // equals that section's key; sections with no such definition get no entry, so
            // FillData skips their rows.
            foreach (var section in SectionTypes)
            {
                var import = compoundDefinitions.FirstOrDefault(o => o.IntegrationSectionId == section.Key);
                if (import != null) imports.Add(section.Value, import);
            }

            // With no configured sections, returns before the source is read.
            if (!SectionTypes.Any()) return;

            // Entries are overwritten, never removed, so within a later drillhole without gamma
            // surveys the EzGammaSurvey entry still holds one from an earlier drillhole, if any.
            var parents = new Dictionary<Type, object>();
            var projects = DeserializeSourceData();

            foreach (Project project in projects)
            {
                parents[typeof(Project)] = project;
                foreach (Drillhole drillhole in project.Drillholes)
                {
                    parents[typeof(Drillhole)] = drillhole;
                    foreach (EzGammaSurvey gammaSurvey in drillhole.EzGammaSurveys)
                    {
                        parents[typeof(EzGammaSurvey)] = gammaSurvey;
                        // Readings are filled with the survey as parent before each reading is set
                        // as the parent for its own survey points.
                        imports.FillData(gammaSurvey.EzGammaInOutReadings, parents);
                        foreach (EzGammaInOutReading gammaReading in gammaSurvey.EzGammaInOutReadings)
                        {
                            parents[typeof(EzGammaInOutReading)] = gammaReading;
                            imports.FillData(gammaReading.GammaSurveyPoints, parents);
                        }
                    }
                    // These collections are filled after the gamma loop, so the parents dictionary
                    // still holds the last gamma survey and reading seen so far.
                    imports.FillData(drillhole.IqLoggerStructuralReadings, parents);
                    imports.FillData(drillhole.Tn14Readings, parents);
                    imports.FillData(drillhole.EzGyroSurveys, parents);
                    imports.FillData(drillhole.EzTracSurveys, parents);
                    imports.FillData(drillhole.SprintIqSurveys, parents);
                    imports.FillData(drillhole.XrfSurveys, parents);
                    imports.FillData(drillhole.XrfQaqcSurveys, parents);
                    imports.FillData(drillhole.XrfCorrectedSurveys, parents);
                    imports.FillData(drillhole.XrfQaqcCorrectedSurveys, parents);
                    imports.FillData(drillhole.OmniSurveys, parents);
                    imports.FillData(drillhole.Omnix42Surveys, parents);
                    imports.FillData(drillhole.DeviGyroSurveys, parents);
                    imports.FillData(drillhole.DeviAlignerSurveys, parents);
                }
                // Samples are filled after all drillholes, with the Drillhole entry left at the
                // last drillhole of this project, or of an earlier one.
                imports.FillData(project.QaSamples, parents);
                imports.FillData(project.SurfaceSamples, parents);
            }
        }

        /// <summary>
        /// Reads the first top-level JSON value from the source stream as the project list; the
        /// readers are disposed along with the stream.
        /// </summary>
        private List<Project> DeserializeSourceData()
        {
            using (var reader = new StreamReader(Source.CreateStream()))
            using (var jsonReader = new JsonTextReader(reader))
            {
                jsonReader.SupportMultipleContent = true;
                var jsonSerializer = new JsonSerializer();

                return jsonSerializer.Deserialize<List<Project>>(jsonReader);
            }

        }

        /// <summary>
        /// Creates one definition per ImportCompoundAttribute declared directly on the model, not
        /// inherited, and gives it the key of the first configured section of that type; if none is
        /// configured, IntegrationSectionId keeps its default and the definition is still added.
        /// </summary>
        private void AddImportDefinitions(Type model)
        {
            foreach (var section in model.SectionTypes(false))
            {
                var import = BaseImportRow.CreateImportObject(ObjectId, model, section);

                var sections = SectionTypes.Where(o => o.Value == section).ToList();
                if (sections.Any()) import.IntegrationSectionId = sections.First().Key;

                ImportObjects.Add(import);
            }
        }
    }
}
