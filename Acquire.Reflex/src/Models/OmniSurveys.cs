/*
 * Declares the import row for the OmniSurveys section, and also for the Omnix42Surveys section
 * through Omnix42Surveys, which inherits every field unchanged. Unlike the EzGyro, EzTrac and
 * SprintIq rows, each column here is flagged as an identity field, none is a parent field, and
 * none is hidden from Json.NET, so the project and drillhole names travel on the row itself.
 */
using Acquire.Library.Database;
using Acquire.Library.Integration;
using System;

namespace Acquire.Reflex.Models
{
    [ImportCompound(ReflexIntegrationSectionTypes.OmniSurveys)]
    public class OmniSurveys : BaseImportRow
    {
        /// <summary>
        /// Because every column carries identity: true, a change in any single value, down to Notes
        /// or Temperature, changes the row's set of identity values.
        /// </summary>
        [ImportField(ElementType._char, identity: true)]
        public string Id { get; set; }

        [ImportField(ElementType._char, identity: true)]
        public string Project { get; set; }

        /// <summary>
        /// Project and Drillhole are ordinary columns here rather than parent fields, so their
        /// values arrive with the row data.
        /// </summary>
        [ImportField(ElementType._char, identity: true)]
        public string Drillhole { get; set; }

        [ImportField(ElementType._char, identity: true)]
        public string Status { get; set; }

        [ImportField(ElementType._char, identity: true)]
        public string UnitOfMeasure { get; set; }

        /// <summary>
        /// All numeric and date columns are nullable, so any reading can be absent without
        /// defaulting to 0 or DateTime.MinValue.
        /// </summary>
        [ImportField(ElementType._double, identity: true)]
        public double? MeasuredDepth { get; set; }

        [ImportField(ElementType._double, identity: true)]
        public double? Dip { get; set; }

        [ImportField(ElementType._double, identity: true)]
        public double? TrueNorthAzimuth { get; set; }

        [ImportField(ElementType._double, identity: true)]
        public double? MineGridAzimuth { get; set; }

        [ImportField(ElementType._double, identity: true)]
        public double? X { get; set; }

        [ImportField(ElementType._double, identity: true)]
        public double? Y { get; set; }

        [ImportField(ElementType._double, identity: true)]
        public double? Z { get; set; }

        [ImportField(ElementType._char, identity: true)]
        public string Direction { get; set; }

        [ImportField(ElementType._char, identity: true)]
        public string ToolSerialNumber { get; set; }

        [ImportField(ElementType._char, identity: true)]
        public string Operator { get; set; }

        [ImportField(ElementType._char, identity: true)]
        public string RigName { get; set; }

        [ImportField(ElementType._date, identity: true)]
        public DateTime? SurveyDate { get; set; }

        [ImportField(ElementType._char, identity: true)]
        public string SurveyName { get; set; }

        [ImportField(ElementType._double, identity: true)]
        public double? Speed { get; set; }

        [ImportField(ElementType._double, identity: true)]
        public double? DogLegSeverity { get; set; }

        [ImportField(ElementType._double, identity: true)]
        public double? EarthRateDelta { get; set; }

        [ImportField(ElementType._double, identity: true)]
        public double? GravityToolFace { get; set; }

        [ImportField(ElementType._double, identity: true)]
        public double? VerticalToolFace { get; set; }

        [ImportField(ElementType._double, identity: true)]
        public double? Latitude { get; set; }

        [ImportField(ElementType._double, identity: true)]
        public double? Longitude { get; set; }

        [ImportField(ElementType._char, identity: true)]
        public string Notes { get; set; }

        [ImportField(ElementType._double, identity: true)]
        public double? Temperature { get; set; }
    }
}
