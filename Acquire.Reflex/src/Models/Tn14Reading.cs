/*
 * Models one imported survey reading, registered through ImportCompound under the Tn14Reading
 * section type with ParentField.Id. ProjectName and DrillholeName carry extra ImportField
 * arguments and are hidden from JSON. The remaining properties hold a survey date, device, status,
 * position with its sources, and target and actual dip and azimuth values, plus roll, operator,
 * rig and notes.
 */
using System;

using Acquire.Library.Database;

using Newtonsoft.Json;

namespace Acquire.Reflex.Models
{
	[ImportCompound(ReflexIntegrationSectionTypes.Tn14Reading, ImportCompoundAttribute.ParentField.Id)]
	public class Tn14Reading : BaseImportRow
	{
		/// <summary>
		/// ProjectName and DrillholeName pass 0 where SampleBase's ProjectName passes -2.
		/// JsonIgnore keeps both out of serialized output and out of deserialization.
		/// </summary>
		[ImportField(ElementType.String, 0, null, null, true)]
		[JsonIgnore]
		public string ProjectName { get; set; }

		[ImportField(ElementType.String, 0, null, null, true)]
		[JsonIgnore]
		public string DrillholeName { get; set; }

		[ImportField(ElementType.String)]
		public string Id { get; set; }

		/// <summary>
		/// Nullable, unlike SampleBase's TestDate, so a reading without a survey date stays null
		/// rather than DateTime.MinValue.
		/// </summary>
		[ImportField(ElementType.DateTime)]
		public DateTime? SurveyDate { get; set; }

		[ImportField(ElementType.String)]
		public string DeviceId { get; set; }

		[ImportField(ElementType.String)]
		public string SurveyType { get; set; }

		[ImportField(ElementType.String)]
		public string Status { get; set; }

		[ImportField(ElementType.Decimal)]
		public double? Latitude { get; set; }

		[ImportField(ElementType.Decimal)]
		public double? Longitude { get; set; }

		[ImportField(ElementType.String)]
		public string LatitudeSource { get; set; }

		[ImportField(ElementType.String)]
		public string LongitudeSource { get; set; }

		/// <summary>
		/// Each target angle has a matching ...Source string, while the actual values have none.
		/// </summary>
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

		[ImportField(ElementType.String)]
		public string TargetMineAzimuthSource { get; set; }

		[ImportField(ElementType.Decimal)]
		public double? ActualMineAzimuth { get; set; }

		/// <summary>
		/// The only non-nullable numeric property here, so a reading without an offset holds 0.0
		/// rather than null.
		/// </summary>
		[ImportField(ElementType.Decimal)]
		public double MineGridOffset { get; set; }

		[ImportField(ElementType.Decimal)]
		public double? ActualRoll { get; set; }

		[ImportField(ElementType.String)]
		public string ToolOperator { get; set; }

		[ImportField(ElementType.String)]
		public string RigName { get; set; }

		[ImportField(ElementType.String)]
		public string Notes { get; set; } 
	}
}
