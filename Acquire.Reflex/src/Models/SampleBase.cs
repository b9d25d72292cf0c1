/*
 * Models one imported per-sample row. It holds project and sample identity, a test date and depth
 * interval, optional grid coordinates, instrument and QAQC descriptors, timing values, and a fixed
 * set of element concentrations, each paired with an error value. Every public property carries an
 * ImportField attribute whose ElementType matches the property's value kind: String for string,
 * DateTime, Double, Int, or Decimal for decimal?. The class derives from BaseImportRow. Unlike
 * Tn14Reading and XrfQaqcCorrectedSurvey, it has no ImportCompound attribute, so it registers no
 * section type of its own. Newtonsoft.Json handles every property here except ProjectName.
 */
using System;

using Acquire.Library;
using Acquire.Library.Database;

using Newtonsoft.Json;

namespace Acquire.Reflex.Models
{
	/// <summary>
	/// Non-nullable value properties (TestDate, DepthFrom, DepthTo, ReadingNumber, LodSigma) can
	/// never hold null. A row that never sets them keeps DateTime.MinValue, 0.0 or 0, and that
	/// looks the same as a real zero. The nullable properties stay null instead, so only they can
	/// tell "absent" apart from "zero".
	/// </summary>
	public class SampleBase : BaseImportRow
	{
		/// <summary>
		/// This is the only property in the class with extra ImportField arguments (-2, two nulls,
		/// true) and the only one marked JsonIgnore. Newtonsoft.Json leaves it out of serialized
		/// output and does not fill it when JSON is deserialized into this type.
		/// </summary>
		[ImportField(ElementType.String, -2, null, null, true)]
		[JsonIgnore]
		public string ProjectName { get; set; }

		/// <summary>
		/// Id and SampleId further down are separate string properties. Nothing in this class keeps
		/// them equal or derives one from the other.
		/// </summary>
		[ImportField(ElementType.String)]
		public string Id { get; set; }

		/// <summary>
		/// Because this is a plain DateTime, a row with no test date reads back as
		/// DateTime.MinValue rather than null. A date filter should treat that value as "unset".
		/// </summary>
		[ImportField(ElementType.DateTime)]
		public DateTime TestDate { get; set; }

		[ImportField(ElementType.String)]
		public string Prospect { get; set; }

		/// <summary>
		/// Nothing here requires DepthFrom to be at or below DepthTo. An interval imported as 12.5
		/// to 10.0 is stored exactly as given.
		/// </summary>
		[ImportField(ElementType.Double)]
		public double DepthFrom { get; set; }

		[ImportField(ElementType.Double)]
		public double DepthTo { get; set; }

		[ImportField(ElementType.String)]
		public string Grid { get; set; }

		/// <summary>
		/// Easting and Northing are nullable, unlike the depth pair, so a row without coordinates
		/// keeps null rather than 0.0. Grid is a plain string, and nothing here ties its value to
		/// whether these two are set.
		/// </summary>
		[ImportField(ElementType.Double)]
		public double? Easting { get; set; }

		[ImportField(ElementType.Double)]
		public double? Northing { get; set; }

		[ImportField(ElementType.String)]
		public string SamplerName { get; set; }

		/// <summary>
		/// SampleId, SampleType and Comments are free strings with no format or length check in
		/// this class.
		/// </summary>
		[ImportField(ElementType.String)]
		public string SampleId { get; set; }

		[ImportField(ElementType.String)]
		public string SampleType { get; set; }

		[ImportField(ElementType.String)]
		public string Comments { get; set; }

		/// <summary>
		/// A plain int with ElementType.Int, so a missing reading number reads back as 0, just like
		/// a real reading numbered 0.
		/// </summary>
		[ImportField(ElementType.Int)]
		public int ReadingNumber { get; set; }

		[ImportField(ElementType.String)]
		public string Mode { get; set; }

		/// <summary>
		/// Non-nullable like the depths, so a row without this value holds 0.0.
		/// </summary>
		[ImportField(ElementType.Double)]
		public double LodSigma { get; set; }

		[ImportField(ElementType.String)]
		public string InstrumentSn { get; set; }

		[ImportField(ElementType.String)]
		public string InstrumentModel { get; set; }

		[ImportField(ElementType.String)]
		public string TubeAnode { get; set; }

		/// <summary>
		/// QaqcType and QaqcName are unconstrained strings. No enum or lookup here limits which
		/// values they may take.
		/// </summary>
		[ImportField(ElementType.String)]
		public string QaqcType { get; set; }

		[ImportField(ElementType.String)]
		public string QaqcName { get; set; }

		[ImportField(ElementType.String)]
		public string UserFactorName { get; set; }

		[ImportField(ElementType.String)]
		public string Packaging { get; set; }

		[ImportField(ElementType.String)]
		public string Preparation { get; set; }

		/// <summary>
		/// From here to the end of the class, every numeric property is decimal? with
		/// ElementType.Decimal. A blank source value can therefore stay null and remain distinct
		/// from a measured 0.
		/// </summary>
		[ImportField(ElementType.Decimal)]
		public decimal? AmbientPressure { get; set; }

		/// <summary>
		/// The three elapsed parts and ElapsedTimeTotal are independent stored values; the total is
		/// not computed here. If the parts import as 10, 20 and 30 and the total as 61, all four
		/// are kept as read.
		/// </summary>
		[ImportField(ElementType.Decimal)]
		public decimal? ElapsedTime1 { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? ElapsedTime2 { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? ElapsedTime3 { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? ElapsedTimeTotal { get; set; }

		/// <summary>
		/// The live-time parts and LiveTimeTotal follow the same rule as the elapsed times: each is
		/// stored as imported, and no sum is checked or derived.
		/// </summary>
		[ImportField(ElementType.Decimal)]
		public decimal? LiveTime1 { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? LiveTime2 { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? LiveTime3 { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? LiveTimeTotal { get; set; }

		/// <summary>
		/// Element data comes in pairs: each X_ppm property is followed by X_ppm_Error, both
		/// decimal?. The two are set independently, so a value may be present with a null error or
		/// the reverse.
		/// </summary>
		[ImportField(ElementType.Decimal)]
		public decimal? Mg_ppm { get; set; }

		/// <summary>
		/// This error value sits beside Mg_ppm only by naming and order. No code here links the two
		/// or checks that the error is non-negative.
		/// </summary>
		[ImportField(ElementType.Decimal)]
		public decimal? Mg_ppm_Error { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Al_ppm { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Al_ppm_Error { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Si_ppm { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Si_ppm_Error { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? P_ppm { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? P_ppm_Error { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? S_ppm { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? S_ppm_Error { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Cl_ppm { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Cl_ppm_Error { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? K_ppm { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? K_ppm_Error { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Ca_ppm { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Ca_ppm_Error { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Ti_ppm { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Ti_ppm_Error { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? V_ppm { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? V_ppm_Error { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Cr_ppm { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Cr_ppm_Error { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Mn_ppm { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Mn_ppm_Error { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Fe_ppm { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Fe_ppm_Error { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Co_ppm { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Co_ppm_Error { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Ni_ppm { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Ni_ppm_Error { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Cu_ppm { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Cu_ppm_Error { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Zn_ppm { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Zn_ppm_Error { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? As_ppm { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? As_ppm_Error { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Se_ppm { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Se_ppm_Error { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Rb_ppm { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Rb_ppm_Error { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Sr_ppm { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Sr_ppm_Error { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Y_ppm { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Y_ppm_Error { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Zr_ppm { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Zr_ppm_Error { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Nb_ppm { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Nb_ppm_Error { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Mo_ppm { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Mo_ppm_Error { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Ag_ppm { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Ag_ppm_Error { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Cd_ppm { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Cd_ppm_Error { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Sn_ppm { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Sn_ppm_Error { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Sb_ppm { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Sb_ppm_Error { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Ba_ppm { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Ba_ppm_Error { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? La_ppm { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? La_ppm_Error { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Ce_ppm { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Ce_ppm_Error { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Pr_ppm { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Pr_ppm_Error { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Nd_ppm { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Nd_ppm_Error { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Ta_ppm { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Ta_ppm_Error { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? W_ppm { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? W_ppm_Error { get; set; }

		/// <summary>
		/// The element set is fixed by these declarations alone; the class holds no list or lookup
		/// of elements. Adding one means declaring a new X_ppm and X_ppm_Error pair with the same
		/// ElementType.Decimal attribute.
		/// </summary>
		[ImportField(ElementType.Decimal)]
		public decimal? Au_ppm { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Au_ppm_Error { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Hg_ppm { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Hg_ppm_Error { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Pb_ppm { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Pb_ppm_Error { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Bi_ppm { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Bi_ppm_Error { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Th_ppm { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Th_ppm_Error { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? U_ppm { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? U_ppm_Error { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Le_ppm { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Le_ppm_Error { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Re_ppm { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Re_ppm_Error { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Ru_ppm { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Ru_ppm_Error { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Rh_ppm { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Rh_ppm_Error { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Pt_ppm { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Pt_ppm_Error { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Pd_ppm { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Pd_ppm_Error { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Ga_ppm { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Ga_ppm_Error { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Ge_ppm { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Ge_ppm_Error { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Sc_ppm { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Sc_ppm_Error { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Hf_ppm { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Hf_ppm_Error { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Tl_ppm { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Tl_ppm_Error { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Ir_ppm { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Ir_ppm_Error { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? In_ppm { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? In_ppm_Error { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? I_ppm { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? I_ppm_Error { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Br_ppm { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Br_ppm_Error { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Cs_ppm { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Cs_ppm_Error { get; set; }

		/// <summary>
		/// Te_ppm and Te_ppm_Error close the element list. As with every pair above, a row that has
		/// no Te value leaves both properties null.
		/// </summary>
		[ImportField(ElementType.Decimal)]
		public decimal? Te_ppm { get; set; }

		[ImportField(ElementType.Decimal)]
		public decimal? Te_ppm_Error { get; set; }
	}
}
