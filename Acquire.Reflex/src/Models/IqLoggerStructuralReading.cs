using System;
using Acquire.Library.Database;
using Newtonsoft.Json;

namespace Acquire.Reflex.Models
{
    /// <summary>
    /// A logger reading of type structural.
    /// </summary>
    [ImportCompound(ReflexIntegrationSectionTypes.IqLoggerReading)]
    public class IqLoggerStructuralReading : BaseImportRow
    {
        #region Ignored Properties

        /// <summary>
        /// Gets or sets the Name of the project.
        /// </summary>
        [ImportField(ElementType.STRING, parentField: true)]
        [JsonIgnore]
        public string ProjectName { get; set; }

        /// <summary>
        /// Gets or sets the Name of the drillhole.
        /// </summary>
        [ImportField(ElementType.STRING, parentField: true)]
        [JsonIgnore]
        public string DrillholeName { get; set; }

        /// <summary>
        /// Gets or sets the primary key of this row in the database.
        /// </summary>
        [ImportField(ElementType.STRING, isKeyField: false)]
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the id of the project.
        /// </summary>
        [ImportField(ElementType.STRING, isKeyField: false)]
        [JsonIgnore]
        public Guid? ProjectId { get; set; }

        /// <summary>
        /// Gets or sets the id of the drillhole.
        /// </summary>
        [ImportField(ElementType.STRING, isKeyField: false)]
        [JsonIgnore]
        public Guid? DrillholeId { get; set; }
        #endregion

        #region Read From JSON Properties
        /// <summary>
        /// Gets or sets the type of IQ Logger reading.
        /// </summary>
        [ImportField(ElementType.INT, isKeyField: false)]
        public int? Type { get; set; }

        /// <summary>
        /// Gets or sets the unique Guid of the reading.
        /// </summary>
        [ImportField(ElementType.STRING, isKeyField: false)]
        public Guid LoggerRecordId { get; set; }

        /// <summary>
        /// Gets or sets the row number of the reading.
        /// </summary>
        [ImportField(ElementType.INT, isKeyField: false)]
        public int RowNumber { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the reading is assigned to a depth.
        /// </summary>
        [ImportField(ElementType.BOOLEAN, isKeyField: false)]
        public bool Assigned { get; set; }

        /// <summary>
        /// Gets or sets the date and time the test was done.
        /// </summary>
        [ImportField(ElementType.DATETIME, isKeyField: false)]
        public DateTime? ReadingDate { get; set; }

        /// <summary>
        /// Gets or sets the date the test was done.
        /// </summary>
        [ImportField(ElementType.STRING, isKeyField: false)]
        public string TestDate { get; set; }

        /// <summary>
        /// Gets or sets the time the test was done;
        /// </summary>
        [ImportField(ElementType.STRING, isKeyField: false)]
        public string TestTime { get; set; }

        /// <summary>
        /// Gets or sets the date the reading was created.
        /// </summary>
        [ImportField(ElementType.DATETIME, isKeyField: false)]
        public DateTime DateCreated { get; set; }

        /// <summary>
        /// Gets or sets the type of structure.
        /// </summary>
        [ImportField(ElementType.STRING, isKeyField: false)]
        public string StructureType { get; set; }

        /// <summary>
        /// Gets or sets the name of the structure.
        /// </summary>
        [ImportField(ElementType.STRING, isKeyField: false)]
        public string StructureName { get; set; }

        /// <summary>
        /// Gets or sets the description of the structure.
        /// </summary>
        [ImportField(ElementType.STRING, isKeyField: false)]
        public string StructureDescription { get; set; }

        /// <summary>
        /// Gets or sets the structure code.
        /// </summary>
        [ImportField(ElementType.STRING, isKeyField: false)]
        public string StructureCode { get; set; }

        /// <summary>
        /// Gets or sets the status of the reading, 1 indicates success.
        /// </summary>
        [ImportField(ElementType.INT, isKeyField: false)]
        public int? Status { get; set; }

        /// <summary>
        /// Gets or sets the depth of the reading.
        /// </summary>
        [ImportField(ElementType.DOUBLE, isKeyField: false)]
        public double Depth { get; set; }

        /// <summary>
        /// Gets or sets the X component of the position vector.
        /// </summary>
        [ImportField(ElementType.DOUBLE, isKeyField: false)]
        public double? XCoordinate { get; set; }

        /// <summary>
        /// Gets or sets the Y component of the position vector.
        /// </summary>
        [ImportField(ElementType.DOUBLE, isKeyField: false)]
        public double? YCoordinate { get; set; }

        /// <summary>
        /// Gets or sets the Z component of the position vector.
        /// </summary>
        [ImportField(ElementType.DOUBLE, isKeyField: false)]
        public double? ZCoordinate { get; set; }

        /// <summary>
        /// Gets or sets the rotation of drill collar to mine grid in degrees.
        /// </summary>
        [ImportField(ElementType.DOUBLE, isKeyField: false)]
        public double? MineGridOffset { get; set; }

        /// <summary>
        /// Gets or sets the X componet of the mine grid position vector.
        /// </summary>
        [ImportField(ElementType.DOUBLE, isKeyField: false)]
        public double? XCoordinateMineGrid { get; set; }

        /// <summary>
        /// Gets or sets the Y componet of the mine grid position vector.
        /// </summary>
        [ImportField(ElementType.DOUBLE, isKeyField: false)]
        public double? YCoordinateMineGrid { get; set; }

        /// <summary>
        /// Gets or sets the Z componet of the mine grid position vector.
        /// </summary>
        [ImportField(ElementType.DOUBLE, isKeyField: false)]
        public double? ZCoordinateMineGrid { get; set; }

        /// <summary>
        /// Gets or sets the rotation to magnetic north in degrees.
        /// </summary>
        [ImportField(ElementType.DOUBLE, isKeyField: false)]
        public double? DeclinationOffset { get; set; }

        /// <summary>
        /// Gets or sets the X component of the magnetic north position vector.
        /// </summary>
        [ImportField(ElementType.DOUBLE, isKeyField: false)]
        public double? XCoordinateMagnetic { get; set; }

        /// <summary>
        /// Gets or sets the Y component of the magnetic north position vector.
        /// </summary>
        [ImportField(ElementType.DOUBLE, isKeyField: false)]
        public double? YCoordinateMagnetic { get; set; }

        /// <summary>
        /// Gets or sets the Z component of the magnetic north position vector.
        /// </summary>
        [ImportField(ElementType.DOUBLE, isKeyField: false)]
        public double? ZCoordinateMagnetic { get; set; }

        /// <summary>
        /// Gets or sets the unit of measure of the reading.
        /// </summary>
        [ImportField(ElementType.INT, isKeyField: false)]
        public int? UnitOfMeasure { get; set; }

        /// <summary>
        /// Gets or sets the alpha angle in degrees.
        /// </summary>
        [ImportField(ElementType.DOUBLE, isKeyField: false)]
        public double? AlphaAngle { get; set; }

        /// <summary>
        /// Gets or sets the beta angle in degrees.
        /// </summary>
        [ImportField(ElementType.DOUBLE, isKeyField: false)]
        public double? BetaAngle { get; set; }

        /// <summary>
        /// Gets or sets the gamma angle in degrees.
        /// </summary>
        [ImportField(ElementType.DOUBLE, isKeyField: false)]
        public double? GammaAngle { get; set; }

        /// <summary>
        /// Gets or sets the angle of the plane from horizontal in degrees (right hand rule).
        /// </summary>
        [ImportField(ElementType.DOUBLE, isKeyField: false)]
        public double? Dip { get; set; }

        /// <summary>
        /// Gets or sets the rotation of the plane around the vertical axis in degrees (right hand rule).
        /// </summary>
        [ImportField(ElementType.DOUBLE, isKeyField: false)]
        public double? DipDirection { get; set; }

        /// <summary>
        /// Gets or sets the planes id.
        /// </summary>
        [ImportField(ElementType.INT, isKeyField: false)]
        public int? PlaneId { get; set; }

        /// <summary>
        /// Gets or sets the direction of the movement of cursor along the plane.
        /// </summary>
        [ImportField(ElementType.INT, isKeyField: false)]
        public int? MovementDirection { get; set; }

        /// <summary>
        /// Gets or sets the holes path.
        /// </summary>
        [ImportField(ElementType.INT, isKeyField: false)]
        public int? HolePath { get; set; }

        /// <summary>
        /// Gets or sets the QA flag.
        /// </summary>
        [ImportField(ElementType.STRING, isKeyField: false)]
        public string QaFlag { get; set; }

        /// <summary>
        /// Gets or sets the IQ Logger dataset name.
        /// </summary>
        [ImportField(ElementType.STRING, isKeyField: false)]
        public string LoggerName { get; set; }

        /// <summary>
        /// Gets or sets the first user interface text field.
        /// </summary>
        [ImportField(ElementType.STRING, isKeyField: false)]
        public string MetaDataList1 { get; set; }

        /// <summary>
        /// Gets or sets the second user interface text field.
        /// </summary>
        [ImportField(ElementType.STRING, isKeyField: false)]
        public string MetaDataList2 { get; set; }

        /// <summary>
        /// Gets or sets the third user interface text field.
        /// </summary>
        [ImportField(ElementType.STRING, isKeyField: false)]
        public string Notes { get; set; }

        /// <summary>
        /// Gets or sets the IQ Logger serial number.
        /// </summary>
        [ImportField(ElementType.STRING, isKeyField: false)]
        public string ToolSerialNumber { get; set; }

        /// <summary>
        /// Gets or sets the IQ Logger firmware version number.
        /// </summary>
        [ImportField(ElementType.STRING, isKeyField: false)]
        public string FirmwareVersion { get; set; }

        /// <summary>
        /// Gets or sets the Iq Logger software version number.
        /// </summary>
        [ImportField(ElementType.STRING, isKeyField: false)]
        public string SoftwareVersion { get; set; }

        /// <summary>
        /// Gets or sets the canvas x point.
        /// </summary>
        [ImportField(ElementType.DOUBLE, isKeyField: false)]
        public double? CanvasPointX { get; set; }

        /// <summary>
        /// Gets or sets the canvas y point.
        /// </summary>
        [ImportField(ElementType.DOUBLE, isKeyField: false)]
        public double? CanvasPointY { get; set; }

        /// <summary>
        /// Gets or sets the core alignment.
        /// </summary>
        [ImportField(ElementType.INT, isKeyField: false)]
        public int? CoreAlignment { get; set; }

        /// <summary>
        /// Gets or sets the planned dip.
        /// </summary>
        [ImportField(ElementType.DOUBLE, isKeyField: false)]
        public double? PlannedDip { get; set; }

        /// <summary>
        /// Gets or sets the planned azimuth.
        /// </summary>
        [ImportField(ElementType.DOUBLE, isKeyField: false)]
        public double? Azimuth { get; set; }

        /// <summary>
        /// Gets or sets the core diameter.
        /// </summary>
        [ImportField(ElementType.DOUBLE, isKeyField: false)]
        public double? CoreDiameter { get; set; }

        /// <summary>
        /// Gets or sets the X component of the quaternion.
        /// </summary>
        [ImportField(ElementType.DOUBLE, isKeyField: false)]
        public double? QuaternionX { get; set; }

        /// <summary>
        /// Gets or sets the Y component of the quaternion.
        /// </summary>
        [ImportField(ElementType.DOUBLE, isKeyField: false)]
        public double? QuaternionY { get; set; }

        /// <summary>
        /// Gets or sets the Z component of the quaternion.
        /// </summary>
        [ImportField(ElementType.DOUBLE, isKeyField: false)]
        public double? QuaternionZ { get; set; }

        /// <summary>
        /// Gets or sets the W component of the quaternion.
        /// </summary>
        [ImportField(ElementType.DOUBLE, isKeyField: false)]
        public double? QuaternionW { get; set; }

        /// <summary>
        /// Gets or sets the X component of the initial quaternion.
        /// </summary>
        [ImportField(ElementType.DOUBLE, isKeyField: false)]
        public double? InitialQuaternionX { get; set; }

        /// <summary>
        /// Gets or sets the Y component of the initial quaternion.
        /// </summary>
        [ImportField(ElementType.DOUBLE, isKeyField: false)]
        public double? InitialQuaternionY { get; set; }

        /// <summary>
        /// Gets or sets the Z component of the initial quaternion.
        /// </summary>
        [ImportField(ElementType.DOUBLE, isKeyField: false)]
        public double? InitialQuaternionZ { get; set; }

        /// <summary>
        /// Gets or sets the W component of the initial quaternion.
        /// </summary>
        [ImportField(ElementType.DOUBLE, isKeyField: false)]
        public double? InitialQuaternionW { get; set; }

        /// <summary>
        /// Gets or sets the normal trend.
        /// </summary>
        [ImportField(ElementType.DOUBLE, isKeyField: false)]
        public double? NormalTrend { get; set; }

        /// <summary>
        /// Gets or sets the normal dip.
        /// </summary>
        [ImportField(ElementType.DOUBLE, isKeyField: false)]
        public double? NormalDip { get; set; }

        /// <summary>
        /// Gets or sets the date of last data change.
        /// </summary>
        [ImportField(ElementType.DATETIME, isKeyField: false)]
        public DateTime? DateDataChanged { get; set; }

        /// <summary>
        /// Gets or sets the integration status. It is nullable, so null means no status was set, as
        /// distinct from any number such as 0. Unlike ProjectName, DrillholeName, ProjectId and
        /// DrillholeId, it carries no JsonIgnore, so Newtonsoft.Json reads it from and writes it to
        /// the JSON with the other reading fields. Left unset, it is written out as null.
        /// </summary>
        [ImportField(ElementType.INT, isKeyField: false)]
        public int? IntegrationStatus { get; set; }
        #endregion
    }
}
