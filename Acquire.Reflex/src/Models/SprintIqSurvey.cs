/*
 * Declares the import row for one SprintIq survey station in the SprintIqSurvey section, with no
 * logic of its own. The project and drillhole names are identity parent fields kept out of
 * Json.NET, while the remaining columns are text or nullable numbers.
 */
using Acquire.Library.Database;
using Acquire.Library.Integration;

namespace Acquire.Reflex.Models
{
    [ImportCompound(ReflexIntegrationSectionTypes.SprintIqSurvey)]
    public class SprintIqSurvey : BaseImportRow
    {
        /// <summary>
        /// The project and drillhole pair identifies the row and comes from the parent context,
        /// since JsonIgnore keeps both out of Json.NET.
        /// </summary>
        [ImportField(ElementType._char, identity: true, parentField: true)]
        [Newtonsoft.Json.JsonIgnore]
        public string ProjectName { get; set; }

        [ImportField(ElementType._char, identity: true, parentField: true)]
        [Newtonsoft.Json.JsonIgnore]
        public string DrillholeName { get; set; }

        [ImportField(ElementType._char)]
        public string Id { get; set; }

        [ImportField(ElementType._char)]
        public string SurveyName { get; set; }

        /// <summary>
        /// SurveyDate is text here, not a date column, so it is held as received with no date
        /// parsing.
        /// </summary>
        [ImportField(ElementType._char)]
        public string SurveyDate { get; set; }

        [ImportField(ElementType._char)]
        public string Status { get; set; }

        [ImportField(ElementType._char)]
        public string ToolId { get; set; }

        [ImportField(ElementType._char)]
        public string Operator { get; set; }

        [ImportField(ElementType._char)]
        public string RigName { get; set; }

        [ImportField(ElementType._char)]
        public string UnitOfMeasure { get; set; }

        [ImportField(ElementType._double)]
        public double? MeasuredDepth { get; set; }

        [ImportField(ElementType._double)]
        public double? Dip { get; set; }

        [ImportField(ElementType._double)]
        public double? TrueNorthAzimuth { get; set; }

        [ImportField(ElementType._double)]
        public double? XCoordinate { get; set; }

        [ImportField(ElementType._double)]
        public double? YCoordinate { get; set; }

        [ImportField(ElementType._double)]
        public double? ZCoordinate { get; set; }

        /// <summary>
        /// Nullable, so a missing integration status stays null instead of 0.
        /// </summary>
        [ImportField(ElementType._integer)]
        public int? IntegrationStatus { get; set; }

        [ImportField(ElementType._char)]
        public string Direction { get; set; }
    }
}
