/*
 * Holds one imported row of corrected XRF survey readings, with no logic of its own. The class is
 * tied to the XrfCorrectedSurvey section through ImportCompound, and every property carries an
 * ImportField attribute whose ElementType matches its C# type: String for string, Date for
 * DateTime, Double for double, Int for int and Decimal for decimal. Fields run from identifying
 * data (project, drillhole, sample, depth, coordinates) through instrument, calibration and timing
 * metadata to a long series of element columns. Those element columns come in pairs, a corrected
 * value followed by its corrected error, both nullable so either can hold null.
 */
using Acquire.Library.Database;
using Acquire.Reflex.Models;
using Newtonsoft.Json;
using System;

namespace Acquire.Reflex.Models
{
    /// <summary>
    /// The attribute binds this type to the XrfCorrectedSurvey member of the section enum; unlike
    /// XrfSurvey, it derives from BaseImportRow rather than SampleBase.
    /// </summary>
    [ImportCompound(ReflexIntegrationSectionTypes.XrfCorrectedSurvey)]
    public class XrfCorrectedSurvey : BaseImportRow
    {
        /// <summary>
        /// JsonIgnore keeps ProjectName out of Newtonsoft JSON output while it still carries an
        /// ImportField; the extra arguments (0, null, null, true) appear only here and on
        /// DrillholeName, so change both together if they must stay consistent.
        /// </summary>
        [JsonIgnore]
        [ImportField(ElementType.String, 0, null, null, true)]
        public string ProjectName { get; set; }

        /// <summary>
        /// Same JSON exclusion and same extra ImportField arguments as ProjectName; XrfSurvey
        /// declares DrillholeName with exactly these two attributes.
        /// </summary>
        [JsonIgnore]
        [ImportField(ElementType.String, 0, null, null, true)]
        public string DrillholeName { get; set; }

        /// <summary>
        /// Id is kept as text and this class does not check it, so empty, null or duplicate ids
        /// pass through unchanged.
        /// </summary>
        [ImportField(ElementType.String)]
        public string Id { get; set; }

        /// <summary>
        /// TestDate is a non-nullable DateTime: if never assigned it stays DateTime.MinValue, so a
        /// missing date cannot be told apart by type, unlike the nullable AppliedDate further down.
        /// </summary>
        [ImportField(ElementType.Date)]
        public DateTime TestDate { get; set; }

        [ImportField(ElementType.String)]
        public string Prospect { get; set; }

        /// <summary>
        /// DepthFrom and DepthTo are non-nullable doubles, so an unassigned depth reads as 0; the
        /// class does not enforce DepthFrom &lt;= DepthTo, so an interval such as 12.5 to 10.0 is
        /// held as given.
        /// </summary>
        [ImportField(ElementType.Double)]
        public double DepthFrom { get; set; }

        [ImportField(ElementType.Double)]
        public double DepthTo { get; set; }

        /// <summary>
        /// Grid is plain text kept next to the coordinates; nothing here converts between grids.
        /// </summary>
        [ImportField(ElementType.String)]
        public string Grid { get; set; }

        /// <summary>
        /// Easting and Northing are nullable, unlike the depths, so a row with no coordinates keeps
        /// null instead of 0, and callers must check HasValue before use.
        /// </summary>
        [ImportField(ElementType.Double)]
        public double? Easting { get; set; }

        [ImportField(ElementType.Double)]
        public double? Northing { get; set; }

        /// <summary>
        /// SamplerName, SampleId, SampleType and Comments are unvalidated strings; each may be
        /// null.
        /// </summary>
        [ImportField(ElementType.String)]
        public string SamplerName { get; set; }

        [ImportField(ElementType.String)]
        public string SampleId { get; set; }

        [ImportField(ElementType.String)]
        public string SampleType { get; set; }

        [ImportField(ElementType.String)]
        public string Comments { get; set; }

        /// <summary>
        /// ReadingNumber is a non-nullable int, so an unassigned number reads as 0, which looks the
        /// same as a real reading numbered 0.
        /// </summary>
        [ImportField(ElementType.Int)]
        public int ReadingNumber { get; set; }

        [ImportField(ElementType.String)]
        public string Mode { get; set; }

        /// <summary>
        /// LodSigma is a non-nullable double; an unassigned value reads as 0.
        /// </summary>
        [ImportField(ElementType.Double)]
        public double LodSigma { get; set; }

        /// <summary>
        /// Instrument details from here to TubeAnode are plain strings with no format checks.
        /// </summary>
        [ImportField(ElementType.String)]
        public string InstrumentSn { get; set; }

        [ImportField(ElementType.String)]
        public string InstrumentModel { get; set; }

        [ImportField(ElementType.String)]
        public string TubeAnode { get; set; }

        /// <summary>
        /// QaqcType and QaqcName are plain text; this class does not link them to any other row
        /// type.
        /// </summary>
        [ImportField(ElementType.String)]
        public string QaqcType { get; set; }

        [ImportField(ElementType.String)]
        public string QaqcName { get; set; }

        /// <summary>
        /// UserFactorName, Packaging and Preparation are free text, each null when never assigned.
        /// </summary>
        [ImportField(ElementType.String)]
        public string UserFactorName { get; set; }

        [ImportField(ElementType.String)]
        public string Packaging { get; set; }

        [ImportField(ElementType.String)]
        public string Preparation { get; set; }

        /// <summary>
        /// CalibrationTable is text while CalibrationTableVersion is a nullable int, so a row can
        /// name a table and leave its version null.
        /// </summary>
        [ImportField(ElementType.String)]
        public string CalibrationTable { get; set; }

        [ImportField(ElementType.Int)]
        public int? CalibrationTableVersion { get; set; }

        [ImportField(ElementType.String)]
        public string AppliedBy { get; set; }

        /// <summary>
        /// AppliedDate is the typed date and AppliedDateString a separate text field; nothing in
        /// this class derives one from the other, so setting AppliedDate leaves AppliedDateString
        /// unchanged and a caller must update both if they are to match.
        /// </summary>
        [ImportField(ElementType.Date)]
        public DateTime? AppliedDate { get; set; }

        [ImportField(ElementType.String)]
        public string AppliedDateString { get; set; }

        /// <summary>
        /// LiveTime1 to LiveTime3 and LiveTimeTotal are four independent imported fields; the total
        /// is not computed from the parts, so parts of 1.5, 2.0 and 2.5 sit beside whatever total
        /// was assigned rather than a derived 6.0.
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
        /// The elapsed times follow the same layout as the live times: three parts and a separately
        /// stored total, all nullable decimals.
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
        /// Element columns start here. Each element has a _ppm_Corrected value followed by a
        /// _ppm_Error_Corrected value, both decimal? and independent, so one can be null while the
        /// other is set; decimal keeps base-10 digits exact, so 0.1 is held as exactly 0.1, unlike
        /// the double depths.
        /// </summary>
        [ImportField(ElementType.Decimal)]
        public decimal? Mg_ppm_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Mg_ppm_Error_Corrected { get; set; }

        /// <summary>
        /// To add an element, add both properties of the pair with ElementType.Decimal and decimal?
        /// types, keeping the value before its error as every existing pair does.
        /// </summary>
        [ImportField(ElementType.Decimal)]
        public decimal? Al_ppm_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Al_ppm_Error_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Si_ppm_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Si_ppm_Error_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? P_ppm_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? P_ppm_Error_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? S_ppm_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? S_ppm_Error_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Cl_ppm_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Cl_ppm_Error_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? K_ppm_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? K_ppm_Error_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Ca_ppm_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Ca_ppm_Error_Corrected { get; set; }

        /// <summary>
        /// The Error_Corrected property sits directly after its value throughout, and both share
        /// the same element prefix before _ppm.
        /// </summary>
        [ImportField(ElementType.Decimal)]
        public decimal? Ti_ppm_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Ti_ppm_Error_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? V_ppm_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? V_ppm_Error_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Cr_ppm_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Cr_ppm_Error_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Mn_ppm_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Mn_ppm_Error_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Fe_ppm_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Fe_ppm_Error_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Co_ppm_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Co_ppm_Error_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Ni_ppm_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Ni_ppm_Error_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Cu_ppm_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Cu_ppm_Error_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Zn_ppm_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Zn_ppm_Error_Corrected { get; set; }

        /// <summary>
        /// Arithmetic on these decimal? values lifts null, so As_ppm_Corrected +
        /// As_ppm_Error_Corrected is null whenever either side is null, and 40.0 + 2.5 gives 42.5
        /// only when both are set.
        /// </summary>
        [ImportField(ElementType.Decimal)]
        public decimal? As_ppm_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? As_ppm_Error_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Se_ppm_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Se_ppm_Error_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Rb_ppm_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Rb_ppm_Error_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Sr_ppm_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Sr_ppm_Error_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Y_ppm_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Y_ppm_Error_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Zr_ppm_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Zr_ppm_Error_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Nb_ppm_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Nb_ppm_Error_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Mo_ppm_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Mo_ppm_Error_Corrected { get; set; }

        /// <summary>
        /// Comparisons on nullable values are false when either side is null, so a check such as
        /// Ag_ppm_Corrected &gt; 0 is false for an unset value rather than throwing.
        /// </summary>
        [ImportField(ElementType.Decimal)]
        public decimal? Ag_ppm_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Ag_ppm_Error_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Cd_ppm_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Cd_ppm_Error_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Sn_ppm_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Sn_ppm_Error_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Sb_ppm_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Sb_ppm_Error_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Ba_ppm_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Ba_ppm_Error_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? La_ppm_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? La_ppm_Error_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Ce_ppm_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Ce_ppm_Error_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Pr_ppm_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Pr_ppm_Error_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Nd_ppm_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Nd_ppm_Error_Corrected { get; set; }

        /// <summary>
        /// GetValueOrDefault() on an unset member such as Ta_ppm_Corrected returns 0, which hides
        /// the difference between no reading and a zero reading.
        /// </summary>
        [ImportField(ElementType.Decimal)]
        public decimal? Ta_ppm_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Ta_ppm_Error_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? W_ppm_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? W_ppm_Error_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Au_ppm_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Au_ppm_Error_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Hg_ppm_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Hg_ppm_Error_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Pb_ppm_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Pb_ppm_Error_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Bi_ppm_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Bi_ppm_Error_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Th_ppm_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Th_ppm_Error_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? U_ppm_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? U_ppm_Error_Corrected { get; set; }

        /// <summary>
        /// Reading .Value on an unset member such as Le_ppm_Corrected throws
        /// InvalidOperationException, so check HasValue first.
        /// </summary>
        [ImportField(ElementType.Decimal)]
        public decimal? Le_ppm_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Le_ppm_Error_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Re_ppm_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Re_ppm_Error_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Ru_ppm_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Ru_ppm_Error_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Rh_ppm_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Rh_ppm_Error_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Pt_ppm_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Pt_ppm_Error_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Pd_ppm_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Pd_ppm_Error_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Ga_ppm_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Ga_ppm_Error_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Ge_ppm_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Ge_ppm_Error_Corrected { get; set; }

        /// <summary>
        /// Equality between two decimal? values is true when both are null, so two rows with unset
        /// Sc_ppm_Corrected compare equal on that field.
        /// </summary>
        [ImportField(ElementType.Decimal)]
        public decimal? Sc_ppm_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Sc_ppm_Error_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Hf_ppm_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Hf_ppm_Error_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Tl_ppm_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Tl_ppm_Error_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Ir_ppm_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Ir_ppm_Error_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? In_ppm_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? In_ppm_Error_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? I_ppm_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? I_ppm_Error_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Br_ppm_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Br_ppm_Error_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Cs_ppm_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Cs_ppm_Error_Corrected { get; set; }

        /// <summary>
        /// Te is the last pair; the class ends without computed members, so every value comes only
        /// from its setter.
        /// </summary>
        [ImportField(ElementType.Decimal)]
        public decimal? Te_ppm_Corrected { get; set; }

        [ImportField(ElementType.Decimal)]
        public decimal? Te_ppm_Error_Corrected { get; set; }
    }
}
