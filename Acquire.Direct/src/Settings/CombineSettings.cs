/*
 * Mirrors the combine options between a managed object and two native structures,
 * AcqCombineOptions and its AcqCombineOptionsExt companion. SetData copies both structures in,
 * GetData writes the same fields back, and LogData prints them. Native flags are ints: any
 * non-zero value reads as true, and true is written back as 1. The page list is one private
 * collection reached through a getter only, so callers edit that collection rather than replace
 * it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using Acquire.Direct.AcqDirectDefinitions;
using Acquire.Direct.Marshaling;

namespace Acquire.Direct.Settings
{
    /// <summary>
    /// Options to combine geology and assay pages, held in two native structures.
    /// </summary>
    internal class CombineSettings : ICombineSettings
    {
        private Collection<string> pagesToCombine = new Collection<string>();

        public CombineSettings()
        {
            // Starts empty, not null, so a fresh object logs and writes back an empty page name.
            ControllingPage = string.Empty;
        }

        public bool IsEnabled { get; set; }
        public ICollection<string> PagesToCombine { get { return pagesToCombine; } }
        public bool UseCommonIntervalsMethod { get; set; }
        public string ControllingPage { get; set; }
        public bool FillGaps { get; set; }
        public bool CombineAllGeologyCodesToAssayIntervals { get; set; }
        public bool AddSurveyCodesToAssayIntervals { get; set; }
        public bool PreserveZeroLength { get; set; }

        internal void SetData(AcqCombineOptions acqData, AcqCombineOptionsExt acqDataExt)
        {
            IsEnabled = acqData.IsEnabled != 0;
            // Cleared first, so a repeated SetData replaces the pages rather than appending to
            // them.
            pagesToCombine.Clear();
            // The page names are read from the native array together with the count the structure
            // carries.
            foreach (string page in MarshalAcquireData.MarshalStringArray(acqData.NumPagesToCombine, acqData.PagesToCombine))
                pagesToCombine.Add(page);
            UseCommonIntervalsMethod = acqData.UseCommonIntervalsMethod != 0;
            ControllingPage = acqData.ControllingPage;
            FillGaps = acqData.FillGaps != 0;
            // The last three flags come from the extension structure, not from the base one.
            CombineAllGeologyCodesToAssayIntervals = acqDataExt.CombineAllGeologyCodesToAssayIntervals != 0;
            AddSurveyCodesToAssayIntervals = acqDataExt.AddSurveyCodesToAssayIntervals != 0;
            PreserveZeroLength = acqDataExt.PreserveZeroLength != 0;
        }

        internal void GetData(AcqCombineOptions acqData, AcqCombineOptionsExt acqDataExt)
        {
            acqData.IsEnabled = IsEnabled ? 1 : 0;
            // A copy of the list goes to CopyToPointer, and the count is taken from the same
            // collection, so the pointer and NumPagesToCombine agree: three pages give
            // NumPagesToCombine 3.
            acqData.PagesToCombine = MarshalAcquireData.CopyToPointer(new List<string>(pagesToCombine));
            acqData.NumPagesToCombine = (uint)pagesToCombine.Count;
            acqData.UseCommonIntervalsMethod = UseCommonIntervalsMethod ? 1 : 0;
            acqData.ControllingPage = ControllingPage;
            acqData.FillGaps = FillGaps ? 1 : 0;
            acqDataExt.CombineAllGeologyCodesToAssayIntervals = CombineAllGeologyCodesToAssayIntervals ? 1 : 0;
            acqDataExt.AddSurveyCodesToAssayIntervals = AddSurveyCodesToAssayIntervals ? 1 : 0;
            acqDataExt.PreserveZeroLength = PreserveZeroLength ? 1 : 0;
        }

        internal void LogData(StreamWriter writer)
        {
            writer.WriteLine("\nCombine options");
            // Pages are joined with ", ", so an empty list prints nothing after "Pages: ".
            writer.WriteLine("IsEnabled: " + IsEnabled + " Pages: " + string.Join(", ", pagesToCombine));
            writer.WriteLine("UseCommonIntervalsMethod: " + UseCommonIntervalsMethod + " ControllingPage: " + ControllingPage + " FillGaps: " + FillGaps);
            writer.WriteLine("CombineAllGeologyCodesToAssayIntervals: " + CombineAllGeologyCodesToAssayIntervals);
            writer.WriteLine("AddSurveyCodesToAssayIntervals: " + AddSurveyCodesToAssayIntervals + " PreserveZeroLength: " + PreserveZeroLength);
        }
    }
}
