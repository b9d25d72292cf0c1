/*
 * Declares the import row for one gyro survey station in the EzGyroSurvey section, with one
 * property per column tagged with its element type. The class has no logic of its own, so the
 * BaseImportRow machinery places each value from the ImportField attributes. ProjectName and
 * DrillholeName are identity fields flagged as parent fields and hidden from Json.NET.
 */
using Acquire.Library.Database;
using Acquire.Library.Integration;
using System;

namespace Acquire.Reflex.Models
{
    [ImportCompound(ReflexIntegrationSectionTypes.EzGyroSurvey)]
    public class EzGyroSurvey : BaseImportRow
    {
        /// <summary>
        /// Together with DrillholeName this forms the row's identity; JsonIgnore keeps both out of
        /// any Json.NET read or write, so their values come from the parent context.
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
        /// Nullable, so a survey with no date stays null instead of taking DateTime.MinValue.
        /// </summary>
        [ImportField(ElementType._date)]
        public DateTime? SurveyDate { get; set; }

        [ImportField(ElementType._char)]
        public string DeviceId { get; set; }

        [ImportField(ElementType._char)]
        public string Status { get; set; }

        [ImportField(ElementType._char)]
        public string UnitOfMeasure { get; set; }

        /// <summary>
        /// Depth, dip and true-north azimuth are plain doubles, so an absent value cannot be told
        /// apart from 0, unlike the nullable mine-grid azimuth and coordinates that follow.
        /// </summary>
        [ImportField(ElementType._double)]
        public double MeasuredDepth { get; set; }

        [ImportField(ElementType._double)]
        public double Dip { get; set; }

        [ImportField(ElementType._double)]
        public double TrueNorthAzimuth { get; set; }

        [ImportField(ElementType._double)]
        public double? MineGridAzimuth { get; set; }

        [ImportField(ElementType._double)]
        public double? XCoordinate { get; set; }

        [ImportField(ElementType._double)]
        public double? YCoordinate { get; set; }

        [ImportField(ElementType._double)]
        public double? ZCoordinate { get; set; }

        [ImportField(ElementType._char)]
        public string ToolOperator { get; set; }

        [ImportField(ElementType._char)]
        public string RigName { get; set; }

        /// <summary>
        /// The tool-face, temperature, gravity and earth-rate readings are also non-nullable and
        /// hold 0 when never set.
        /// </summary>
        [ImportField(ElementType._double)]
        public double GravityToolFace { get; set; }

        [ImportField(ElementType._double)]
        public double VerticalToolFace { get; set; }

        [ImportField(ElementType._double)]
        public double Temperature { get; set; }

        [ImportField(ElementType._double)]
        public double Gravity1 { get; set; }

        [ImportField(ElementType._double)]
        public double Gravity2 { get; set; }

        [ImportField(ElementType._double)]
        public double EarthRateDelta { get; set; }

        [ImportField(ElementType._double)]
        public double? Latitude { get; set; }

        [ImportField(ElementType._double)]
        public double? Longitude { get; set; }

        [ImportField(ElementType._char)]
        public string LatitudeSource { get; set; }

        [ImportField(ElementType._char)]
        public string LongitudeSource { get; set; }

        [ImportField(ElementType._char)]
        public string ToolSerial { get; set; }

        [ImportField(ElementType._char)]
        public string SoftwareVersion { get; set; }

        [ImportField(ElementType._char)]
        public string Notes { get; set; }

        [ImportField(ElementType._char)]
        public string SurveyMode { get; set; }

        [ImportField(ElementType._char)]
        public string SurveyType { get; set; }
    }
}
