/*
 * Declares the import row for one EzTrac survey record in the EzTracSurvey section, with every
 * column an ImportField and no methods. Only ProjectName and DrillholeName are identity and parent
 * fields hidden from Json.NET. The rest are plain columns, almost all nullable, covering depth and
 * orientation, raw gravity and magnetic axes, several latitude and longitude sources with entry
 * flags, collar and target coordinates, and status and audit values.
 */
using Acquire.Library.Database;
using Acquire.Library.Integration;
using System;

namespace Acquire.Reflex.Models
{
    [ImportCompound(ReflexIntegrationSectionTypes.EzTracSurvey)]
    public class EzTracSurvey : BaseImportRow
    {
        /// <summary>
        /// The row's identity is the project and drillhole pair, and neither passes through
        /// Json.NET, so both come from the parent context.
        /// </summary>
        [ImportField(ElementType._char, identity:true, parentField: true)]
        [Newtonsoft.Json.JsonIgnore]
        public string ProjectName { get; set; }

        [ImportField(ElementType._char, identity: true, parentField: true)]
        [Newtonsoft.Json.JsonIgnore]
        public string DrillholeName { get; set; }

        [ImportField(ElementType._char)]
        public string Id { get; set; }

        [ImportField(ElementType._char)]
        public string SurveyName { get; set; }

        [ImportField(ElementType._char)]
        public string RecordType { get; set; }

        /// <summary>
        /// Test date and time are held as two text columns, and nothing in this class parses or
        /// checks them.
        /// </summary>
        [ImportField(ElementType._char)]
        public string TestDate { get; set; }

        [ImportField(ElementType._char)]
        public string TestTime { get; set; }

        [ImportField(ElementType._char)]
        public string DeviceId { get; set; }

        [ImportField(ElementType._char)]
        public string Status { get; set; }

        [ImportField(ElementType._char)]
        public string UnitOfMeasure { get; set; }

        /// <summary>
        /// The numeric readings are nullable, so a missing measurement stays null rather than
        /// becoming 0. Apart from the strings, DateCreated further down is the only non-nullable
        /// value.
        /// </summary>
        [ImportField(ElementType._double)]
        public double? MeasuredDepth { get; set; }

        [ImportField(ElementType._double)]
        public double? Dip { get; set; }

        [ImportField(ElementType._double)]
        public double? MagneticDip { get; set; }

        [ImportField(ElementType._double)]
        public double? MagneticAzimuth { get; set; }

        [ImportField(ElementType._double)]
        public double? XCoordinate { get; set; }

        [ImportField(ElementType._double)]
        public double? YCoordinate { get; set; }

        [ImportField(ElementType._double)]
        public double? ZCoordinate { get; set; }

        [ImportField(ElementType._double)]
        public double? Gravity { get; set; }

        [ImportField(ElementType._double)]
        public double? MagneticField { get; set; }

        [ImportField(ElementType._char)]
        public string MagneticDipDeviceQaFlag { get; set; }

        [ImportField(ElementType._double)]
        public double? RollAngle { get; set; }

        [ImportField(ElementType._double)]
        public double? MagToolFace { get; set; }

        /// <summary>
        /// The manual, device and hub longitude and latitude pairs and the plain pair after them
        /// are separate columns; nothing here picks one or checks that they agree.
        /// </summary>
        [ImportField(ElementType._double)]
        public double? DeviceLongitudeManual { get; set; }

        [ImportField(ElementType._double)]
        public double? DeviceLatitudeManual { get; set; }

        [ImportField(ElementType._double)]
        public double? DeviceLongitude { get; set; }

        [ImportField(ElementType._double)]
        public double? DeviceLatitude { get; set; }

        [ImportField(ElementType._double)]
        public double? HubLongitude { get; set; }

        [ImportField(ElementType._double)]
        public double? HubLatitude { get; set; }

        [ImportField(ElementType._double)]
        public double? Longitude { get; set; }

        [ImportField(ElementType._double)]
        public double? Latitude { get; set; }

        /// <summary>
        /// The entry flags are free text, so any value the source sends is held as a string with no
        /// fixed set of choices.
        /// </summary>
        [ImportField(ElementType._char)]
        public string LongitudeEntryFlag { get; set; }

        [ImportField(ElementType._char)]
        public string LatitudeEntryFlag { get; set; }

        [ImportField(ElementType._double)]
        public double? CollarEasting { get; set; }

        [ImportField(ElementType._double)]
        public double? CollarNorthing { get; set; }

        [ImportField(ElementType._double)]
        public double? CollarElevation { get; set; }

        [ImportField(ElementType._char)]
        public string CollarCoordinateEntryFlag { get; set; }

        [ImportField(ElementType._double)]
        public double? TargetXCoordinate { get; set; }

        [ImportField(ElementType._double)]
        public double? TargetYCoordinate { get; set; }

        [ImportField(ElementType._double)]
        public double? TargetZCoordinate { get; set; }

        [ImportField(ElementType._char)]
        public string TargetCoordinateEntryFlag { get; set; }

        [ImportField(ElementType._char)]
        public string Operator { get; set; }

        [ImportField(ElementType._char)]
        public string RigName { get; set; }

        [ImportField(ElementType._char)]
        public string ToolSerialNumber { get; set; }

        [ImportField(ElementType._char)]
        public string SoftwareVersion { get; set; }

        [ImportField(ElementType._char)]
        public string Notes { get; set; }

        /// <summary>
        /// Nullable integer, so a row with no integration status keeps null rather than 0.
        /// </summary>
        [ImportField(ElementType._integer)]
        public int? IntegrationStatus { get; set; }

        /// <summary>
        /// Unlike DateStatusChanged this is not nullable, so if it is never set it holds
        /// DateTime.MinValue.
        /// </summary>
        [ImportField(ElementType._date)]
        public DateTime DateCreated { get; set; }

        [ImportField(ElementType._date)]
        public DateTime? DateStatusChanged { get; set; }

        [ImportField(ElementType._double)]
        public double? MineGridOffset { get; set; }

        [ImportField(ElementType._double)]
        public double? DeclinationOffset { get; set; }

        [ImportField(ElementType._char)]
        public string Direction { get; set; }

        /// <summary>
        /// Raw per-axis gravity and magnetic components, each nullable, so a partial set can be
        /// stored.
        /// </summary>
        [ImportField(ElementType._double)]
        public double? GravityX { get; set; }

        [ImportField(ElementType._double)]
        public double? GravityY { get; set; }

        [ImportField(ElementType._double)]
        public double? GravityZ { get; set; }

        [ImportField(ElementType._double)]
        public double? MagX { get; set; }

        [ImportField(ElementType._double)]
        public double? MagY { get; set; }

        [ImportField(ElementType._double)]
        public double? MagZ { get; set; }

        [ImportField(ElementType._double)]
        public double? Temperature { get; set; }

        [ImportField(ElementType._double)]
        public double? BatteryStatus { get; set; }

        [ImportField(ElementType._double)]
        public double? MineAzimuth { get; set; }

        [ImportField(ElementType._double)]
        public double? TNAzimuth { get; set; }

        [ImportField(ElementType._double)]
        public double? DogLegSeverity { get; set; }

        [ImportField(ElementType._char)]
        public string DeviceQaFlag { get; set; }

        [ImportField(ElementType._char)]
        public string MagReferenceSource { get; set; }

        /// <summary>
        /// MagDipReference and MagTotalReference are nullable reference values kept beside
        /// MagReferenceSource, with no cross-check between them.
        /// </summary>
        [ImportField(ElementType._double)]
        public double? MagDipReference { get; set; }

        /// <summary>
        /// MeasurementDate is text, while DateCreated and DateStatusChanged are date columns, so
        /// only those two are typed as dates.
        /// </summary>
        [ImportField(ElementType._char)]
        public string MeasurementDate { get; set; }

        [ImportField(ElementType._double)]
        public double? MagTotalReference { get; set; }

        /// <summary>
        /// TenantId is an ordinary text column, not part of the row identity.
        /// </summary>
        [ImportField(ElementType._char)]
        public string TenantId { get; set; }
    }
}
