/*
 * Declares the columns of the DeviGyro survey section: one import field per annotated property,
 * each declared in the compound definition with its attribute's element type. Each instance is one
 * gyro survey row. BaseImportRow.FillData reads these properties in Sequence order to fill the
 * row, while ProjectName and DrillholeName are ignored by JSON and are left to be filled from the
 * parent project and drillhole.
 */
using System;
using Acquire.Library.Database;
using Acquire.Library.Integration;
using Newtonsoft.Json;

namespace Acquire.Reflex.Models
{
    [ImportCompound(ReflexIntegrationSectionTypes.DeviGyroSurveys)]
    public class DeviGyroSurveys : BaseImportRow
    {
        [ImportField(ElementType.String)]
        public string Id { get; set; }

        /// <summary>
        /// Never read from JSON, so it stays null unless FillData substitutes the Project's
        /// ProjectName through the parent lookup.
        /// </summary>
        [JsonIgnore]
        [ImportField(ElementType.String, 0, null, null, true)]
        public string ProjectName { get; set; }

        [JsonIgnore]
        [ImportField(ElementType.String, 0, null, null, true)]
        public string DrillholeName { get; set; }

        [ImportField(ElementType.String)]
        public string Status { get; set; }

        [ImportField(ElementType.String)]
        public string UnitOfMeasure { get; set; }

        /// <summary>
        /// MeasuredDepth, Dip and the azimuths are nullable doubles declared as Decimal, so a
        /// station that lacks a value still produces its column, holding null.
        /// </summary>
        [ImportField(ElementType.Decimal)]
        public double? MeasuredDepth { get; set; }

        [ImportField(ElementType.Decimal)]
        public double? Dip { get; set; }

        [ImportField(ElementType.Decimal)]
        public double? TrueNorthAzimuth { get; set; }

        [ImportField(ElementType.Decimal)]
        public double? MineGridAzimuth { get; set; }

        [ImportField(ElementType.Decimal)]
        public double? X { get; set; }

        [ImportField(ElementType.Decimal)]
        public double? Y { get; set; }

        [ImportField(ElementType.Decimal)]
        public double? Z { get; set; }

        [ImportField(ElementType.String)]
        public string Direction { get; set; }

        [ImportField(ElementType.String)]
        public string ToolSerialNumber { get; set; }

        [ImportField(ElementType.String)]
        public string Operator { get; set; }

        [ImportField(ElementType.String)]
        public string SurveyName { get; set; }

        /// <summary>
        /// A nullable date declared as Datetime; a null passes on as is, because SetValue returns
        /// values unchanged.
        /// </summary>
        [ImportField(ElementType.Datetime)]
        public DateTime? SurveyDate { get; set; }

        [ImportField(ElementType.String)]
        public string RigName { get; set; }

        [ImportField(ElementType.Decimal)]
        public double? Speed { get; set; }

        [ImportField(ElementType.Decimal)]
        public double? DogLegSeverity { get; set; }

        [ImportField(ElementType.Decimal)]
        public double? EarthRateDelta { get; set; }

        [ImportField(ElementType.Decimal)]
        public double? GravityToolFace { get; set; }

        [ImportField(ElementType.Decimal)]
        public double? VerticalToolFace { get; set; }

        [ImportField(ElementType.Decimal)]
        public double? Latitude { get; set; }

        [ImportField(ElementType.Decimal)]
        public double? Longitude { get; set; }

        [ImportField(ElementType.String)]
        public string Notes { get; set; }

        [ImportField(ElementType.Decimal)]
        public double? Temperature { get; set; }

        [ImportField(ElementType.String)]
        public string MeasurementMode { get; set; }
    }
}
