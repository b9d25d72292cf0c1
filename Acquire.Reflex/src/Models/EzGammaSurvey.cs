/*
 * Models EzGamma survey data on two levels: EzGammaSurvey holds the header values for one run plus
 * its in/out readings, and each EzGammaInOutReading is a row imported into the EzGammaHeader
 * section. Before the base reflection fill runs, the reading's FillData copies the header values
 * from the EzGammaSurvey found in parents onto its own JsonIgnore properties. As a result, every
 * emitted row carries the run's header alongside its own depth range and status. The caller must
 * place the owning EzGammaSurvey in parents under its exact type before filling each reading.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using Acquire.Library.Database;
using Acquire.Library.Integration;
using Newtonsoft.Json;

namespace Acquire.Reflex.Models
{
	[ImportCompound(ReflexIntegrationSectionTypes.EzGammaHeader)]
	public class EzGammaInOutReading : BaseImportRow
	{
		[JsonIgnore]
		[ImportField(ElementType.String, 0, null, null, true)]
		public string ProjectName { get; set; }

		[JsonIgnore]
		[ImportField(ElementType.String, 0, null, null, true)]
		public string DrillholeName { get; set; }

		/// <summary>
		/// DepthStep, StartDepth, EndDepth and NullValue are non-nullable, so a value absent from
		/// the JSON is imported as 0.
		/// </summary>
		[ImportField(ElementType.Decimal)]
		public double DepthStep { get; set; }

		[ImportField(ElementType.String)]
		public string RunStatus { get; set; }

		[ImportField(ElementType.String)]
		public string Id { get; set; }

		/// <summary>
		/// FillData writes the parent's date here as formatted text, so this column is a String
		/// while the parent's SurveyDate is a DateTime.
		/// </summary>
		[JsonIgnore]
		[ImportField(ElementType.String)]
		public string SurveyDate { get; set; }

		[JsonIgnore]
		[ImportField(ElementType.String)]
		public string Diameter { get; set; }

		[JsonIgnore]
		[ImportField(ElementType.String)]
		public string Casing { get; set; }

		[JsonIgnore]
		[ImportField(ElementType.String)]
		public string LoggingMethod { get; set; }

		[JsonIgnore]
		[ImportField(ElementType.String)]
		public string DeviceId { get; set; }

		[JsonIgnore]
		[ImportField(ElementType.String)]
		public string Notes { get; set; }

		[JsonIgnore]
		[ImportField(ElementType.String)]
		public string ToolOperator { get; set; }

		[JsonIgnore]
		[ImportField(ElementType.String)]
		public string FirmwareVersion { get; set; }

		/// <summary>
		/// Nullable here, but it is copied from a non-nullable double on the parent, so after
		/// FillData it always holds a value.
		/// </summary>
		[JsonIgnore]
		[ImportField(ElementType.Decimal)]
		public double? EncoderResolution { get; set; }

		[JsonIgnore]
		[ImportField(ElementType.Decimal)]
		public double? GammaCalibrationFactor { get; set; }

		[JsonIgnore]
		[ImportField(ElementType.Decimal)]
		public double? IntegrationPeriod { get; set; }

		[JsonIgnore]
		[ImportField(ElementType.Decimal)]
		public double? TimeOffset { get; set; }

		[JsonIgnore]
		[ImportField(ElementType.Decimal)]
		public double? WheelDiameter { get; set; }

		[JsonIgnore]
		[ImportField(ElementType.Decimal)]
		public double? MaxLoggingSpeed { get; set; }

		[JsonIgnore]
		[ImportField(ElementType.Decimal)]
		public double? MaxDepth { get; set; }

		[JsonIgnore]
		[ImportField(ElementType.String)]
		public string RigName { get; set; }

		[JsonIgnore]
		[ImportField(ElementType.Decimal)]
		public double? Latitude { get; set; }

		[JsonIgnore]
		[ImportField(ElementType.Decimal)]
		public double? Longitude { get; set; }

		[JsonIgnore]
		[ImportField(ElementType.String)]
		public string LatitudeSource { get; set; }

		[JsonIgnore]
		[ImportField(ElementType.String)]
		public string LongitudeSource { get; set; }

		[JsonIgnore]
		[ImportField(ElementType.Decimal)]
		public double? FilterThreshold { get; set; }

		[JsonIgnore]
		[ImportField(ElementType.Decimal)]
		public double? GpsAccuracy { get; set; }

		/// <summary>
		/// Marked JsonIgnore, so it is not read from the reading's JSON; FillData sets it to the
		/// parent's total.
		/// </summary>
		[JsonIgnore]
		[ImportField(ElementType.Integer)]
		public int TotalEncoderReading { get; set; }

		[JsonIgnore]
		[ImportField(ElementType.Integer)]
		public int TotalGammaReading { get; set; }

		[JsonIgnore]
		[ImportField(ElementType.Datetime)]
		public DateTime? ToolInitialisedDate { get; set; }

		[JsonIgnore]
		[ImportField(ElementType.Datetime)]
		public DateTime? DataDownloadedDate { get; set; }

		[JsonIgnore]
		[ImportField(ElementType.String)]
		public string Name { get; set; }

		[JsonIgnore]
		[ImportField(ElementType.String)]
		public string Direction { get; set; }

		[ImportField(ElementType.Decimal)]
		public double StartDepth { get; set; }

		[ImportField(ElementType.Decimal)]
		public double EndDepth { get; set; }

		[ImportField(ElementType.Integer)]
		public int NullValue { get; set; }

		/// <summary>
		/// Has no ImportField attribute, so the points are not among this row's columns.
		/// </summary>
		public IEnumerable<EzGammaSurveyPoint> GammaSurveyPoints { get; set; }

		/// <summary>
		/// The copies must happen before base.FillData, because the base reads these properties by
		/// reflection to build the row. The first line throws KeyNotFoundException if parents has
		/// no EzGammaSurvey entry.
		/// </summary>
		public override void FillData(ImportCompoundDefinition compound, Dictionary<Type, object> parents)
		{
			DateTime? surveyDate = ((EzGammaSurvey)parents[typeof(EzGammaSurvey)]).SurveyDate;
			// For example, a survey date of 5 March 2021 14:07:09 becomes "05-Mar-2021 14:07:09".
			// The invariant culture keeps the month abbreviation in English whatever the machine's
			// culture, and a null date stays null.
			SurveyDate = surveyDate.HasValue ? surveyDate.GetValueOrDefault().ToString("dd-MMM-yyyy HH:mm:ss", CultureInfo.InvariantCulture) : null;
			Diameter = ((EzGammaSurvey)parents[typeof(EzGammaSurvey)]).Diameter;
			Casing = ((EzGammaSurvey)parents[typeof(EzGammaSurvey)]).Casing;
			LoggingMethod = ((EzGammaSurvey)parents[typeof(EzGammaSurvey)]).LoggingMethod;
			DeviceId = ((EzGammaSurvey)parents[typeof(EzGammaSurvey)]).DeviceId;
			Notes = ((EzGammaSurvey)parents[typeof(EzGammaSurvey)]).Notes;
			ToolOperator = ((EzGammaSurvey)parents[typeof(EzGammaSurvey)]).ToolOperator;
			FirmwareVersion = ((EzGammaSurvey)parents[typeof(EzGammaSurvey)]).FirmwareVersion;
			EncoderResolution = ((EzGammaSurvey)parents[typeof(EzGammaSurvey)]).EncoderResolution;
			GammaCalibrationFactor = ((EzGammaSurvey)parents[typeof(EzGammaSurvey)]).GammaCalibrationFactor;
			IntegrationPeriod = ((EzGammaSurvey)parents[typeof(EzGammaSurvey)]).IntegrationPeriod;
			TimeOffset = ((EzGammaSurvey)parents[typeof(EzGammaSurvey)]).TimeOffset;
			WheelDiameter = ((EzGammaSurvey)parents[typeof(EzGammaSurvey)]).WheelDiameter;
			MaxLoggingSpeed = ((EzGammaSurvey)parents[typeof(EzGammaSurvey)]).MaxLoggingSpeed;
			MaxDepth = ((EzGammaSurvey)parents[typeof(EzGammaSurvey)]).MaxDepth;
			RigName = ((EzGammaSurvey)parents[typeof(EzGammaSurvey)]).RigName;
			// Latitude and Longitude are nullable on both sides, so a missing position stays null.
			Latitude = ((EzGammaSurvey)parents[typeof(EzGammaSurvey)]).Latitude;
			Longitude = ((EzGammaSurvey)parents[typeof(EzGammaSurvey)]).Longitude;
			LatitudeSource = ((EzGammaSurvey)parents[typeof(EzGammaSurvey)]).LatitudeSource;
			LongitudeSource = ((EzGammaSurvey)parents[typeof(EzGammaSurvey)]).LongitudeSource;
			FilterThreshold = ((EzGammaSurvey)parents[typeof(EzGammaSurvey)]).FilterThreshold;
			GpsAccuracy = ((EzGammaSurvey)parents[typeof(EzGammaSurvey)]).GpsAccuracy;
			TotalEncoderReading = ((EzGammaSurvey)parents[typeof(EzGammaSurvey)]).TotalEncoderReading;
			TotalGammaReading = ((EzGammaSurvey)parents[typeof(EzGammaSurvey)]).TotalGammaReading;
			ToolInitialisedDate = ((EzGammaSurvey)parents[typeof(EzGammaSurvey)]).ToolInitialisedDate;
			DataDownloadedDate = ((EzGammaSurvey)parents[typeof(EzGammaSurvey)]).DataDownloadedDate;
			base.FillData(compound, parents);
		}
	}

	/// <summary>
	/// Not a BaseImportRow and has no import attributes: it is never a row itself, only the source
	/// of the header values copied into each of its readings.
	/// </summary>
	public class EzGammaSurvey
	{
		public DateTime? SurveyDate { get; set; }

		public string Diameter { get; set; }

		public string Casing { get; set; }

		public string LoggingMethod { get; set; }

		public string DeviceId { get; set; }

		public string Notes { get; set; }

		public string ToolOperator { get; set; }

		public string FirmwareVersion { get; set; }

		/// <summary>
		/// These header numbers are non-nullable, so an absent value reaches the readings as 0
		/// rather than null.
		/// </summary>
		public double EncoderResolution { get; set; }

		public double GammaCalibrationFactor { get; set; }

		public double IntegrationPeriod { get; set; }

		public double TimeOffset { get; set; }

		public double WheelDiameter { get; set; }

		public double MaxLoggingSpeed { get; set; }

		public double MaxDepth { get; set; }

		public string RigName { get; set; }

		public double? Latitude { get; set; }

		public double? Longitude { get; set; }

		public string LatitudeSource { get; set; }

		public string LongitudeSource { get; set; }

		public int TotalEncoderReading { get; set; }

		public int TotalGammaReading { get; set; }

		public DateTime? ToolInitialisedDate { get; set; }

		public DateTime? DataDownloadedDate { get; set; }

		public double? FilterThreshold { get; set; }

		public double? GpsAccuracy { get; set; }

		/// <summary>
		/// The readings filled from this header; each one needs this instance supplied in parents
		/// under typeof(EzGammaSurvey).
		/// </summary>
		public IEnumerable<EzGammaInOutReading> EzGammaInOutReadings { get; set; }
	}
}
