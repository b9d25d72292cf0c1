/*
 * Declares the columns of the DeviAligner survey section. Each ImportField property becomes one
 * field, with the element type given by its attribute, and BaseImportRow.FillData reads these
 * properties from an instance to build one import row. Row values come from JSON deserialization,
 * except for the two JsonIgnore fields.
 */
using System;

using Acquire.Library.Database;
using Newtonsoft.Json;

namespace Acquire.Reflex.Models
{
    [ImportCompound(ReflexIntegrationSectionTypes.DeviAlignerSurveys)] // tells the tool which section the table relates to
    public class DeviAlignerSurveys : BaseImportRow
    {
        [ImportField(ElementType.String)]
        public string Id { get; set; }

        /// <summary>
        /// Newtonsoft.Json skips this property, so it is never read from the JSON; FillData takes
        /// its value from the Project in parents when the attribute's ParentField flag is set.
        /// </summary>
        [JsonIgnore]
        [ImportField(ElementType.String, 0, null, null, true)]
        public string ProjectName { get; set; }

        [JsonIgnore]
        [ImportField(ElementType.String, 0, null, null, true)]
        public string DrillholeName { get; set; }

        /// <summary>
        /// Nullable, so a missing date passes into the row as null rather than as
        /// DateTime.MinValue.
        /// </summary>
        [ImportField(ElementType.Datetime)]
        public DateTime? SurveyDate { get; set; }

        [ImportField(ElementType.String)]
        public string DeviceId { get; set; }

        [ImportField(ElementType.String)]
        public string SurveyType { get; set; }

        [ImportField(ElementType.String)]
        public string Status { get; set; }

        /// <summary>
        /// The Decimal element type carries double values here; because the property is nullable,
        /// an absent reading passes through as null.
        /// </summary>
        [ImportField(ElementType.Decimal)]
        public double? Latitude { get; set; }

        [ImportField(ElementType.Decimal)]
        public double? Longitude { get; set; }

        [ImportField(ElementType.String)]
        public string LatitudeSource { get; set; }

        [ImportField(ElementType.String)]
        public string LongitudeSource { get; set; }

        [ImportField(ElementType.Decimal)]
        public double? TargetDip { get; set; }

        [ImportField(ElementType.String)]
        public string TargetDipSource { get; set; }

        [ImportField(ElementType.Decimal)]
        public double? ActualDip { get; set; }

        [ImportField(ElementType.Decimal)]
        public double? TargetTnAzimuth { get; set; }

        [ImportField(ElementType.String)]
        public string TargetTnAzimuthSource { get; set; }

        [ImportField(ElementType.Decimal)]
        public double? ActualTnAzimuth { get; set; }

        [ImportField(ElementType.Decimal)]
        public double? TargetMineAzimuth { get; set; }

        [ImportField(ElementType.Decimal)]
        public double? ActualMineAzimuth { get; set; }

        [ImportField(ElementType.Decimal)]
        public double? MineGridOffset { get; set; }

        [ImportField(ElementType.Decimal)]
        public double? ActualRoll { get; set; }

        [ImportField(ElementType.String)]
        public string ToolOperator { get; set; }

        [ImportField(ElementType.String)]
        public string RigName { get; set; }

        [ImportField(ElementType.String)]
        public string Notes { get; set; }

        [ImportField(ElementType.String)]
        public string MineGridOffsetSource { get; set; }
    }
}
