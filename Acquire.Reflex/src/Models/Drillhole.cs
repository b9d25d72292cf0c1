/*
 * Holds one drillhole's name and its survey collections, one collection per survey kind, and acts
 * as the parent of those rows.
 */
using System.Collections.Generic;

namespace Acquire.Reflex.Models
{
    public class Drillhole : BaseImportRow
    {
        /// <summary>
        /// Has no ImportField attribute, so it produces no column itself; child rows read it
        /// through the parents dictionary in FillData when their DrillholeName is a parent field.
        /// </summary>
        public string DrillholeName { get; set; }

        /// <summary>
        /// Any of these collections may be null, and SectionTypesPresent treats null as empty.
        /// </summary>
        public IEnumerable<EzGammaSurvey> EzGammaSurveys { get; set; }
        public IEnumerable<EzGyroSurvey> EzGyroSurveys { get; set; }
        public IEnumerable<EzTracSurvey> EzTracSurveys { get; set; }
        public IEnumerable<SprintIqSurvey> SprintIqSurveys { get; set; }
        public IEnumerable<Tn14Reading> Tn14Readings { get; set; }
        public IEnumerable<XrfSurvey> XrfSurveys { get; set; }
        public IEnumerable<XrfQaqcSurvey> XrfQaqcSurveys { get; set; }
        public IEnumerable<XrfCorrectedSurvey> XrfCorrectedSurveys { get; set; }
        public IEnumerable<XrfQaqcCorrectedSurvey> XrfQaqcCorrectedSurveys { get; set; }
        public IEnumerable<IqLoggerStructuralReading> IqLoggerStructuralReadings { get; set; }
        public IEnumerable<OmniSurveys> OmniSurveys { get; set; }
        public IEnumerable<Omnix42Surveys> Omnix42Surveys { get; set; }

        public IEnumerable<DeviGyroSurveys> DeviGyroSurveys { get; set; }

        public IEnumerable<DeviAlignerSurveys> DeviAlignerSurveys { get; set; }
    }
}
