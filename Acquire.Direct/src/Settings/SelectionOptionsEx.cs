/*
 * Extends the selection options with a cached-data switch, and with a logger that adds every assay
 * page after the base output.
 */
using System.Collections.Generic;
using Acquire.Direct.AcqDirectDefinitions;
using Acquire.Direct.Marshaling;
using System.IO;

namespace Acquire.Direct.Settings
{
    /// <summary>
    /// Interface defining output Selection Options
    /// </summary>
    internal class SelectionOptionsEx : SelectionOptions, ISelectionOptionsEx
    {
        #region Fields

        private bool useCachedData;

        #endregion

        #region Constructors
        internal SelectionOptionsEx() { }
        /// <summary>
        /// The base constructor does all the loading; UseCachedData is not read from any struct and
        /// starts false.
        /// </summary>
        internal SelectionOptionsEx(SybeViaConnection connection, AcqParamStruct4 acqSettings, AcqParamStruct3 acqParams, AcqGeophysParam acqGeophysicsOptions)
            : base(connection, acqSettings, acqParams, acqGeophysicsOptions)
        { }

        #endregion

        #region ISelectionOptions

        /// <summary>
        /// Re-exposes the base class's assay pages under the IAssaySettings element type.
        /// </summary>
        public new IEnumerable<IAssaySettings> AssaySettings { get { return base.AssaySettings; } }

        public bool UseCachedData
        {
            get { return useCachedData; }
            set { useCachedData = value; }
        }

        #endregion
        public void LogData(StreamWriter writer)
        {
            base.LogData(writer);

            writer.WriteLine("\nAssay settings");
            // Each page is cast to AssaySettings, so every entry must be that class.
            foreach (AssaySettings page in AssaySettings)
                page.LogData(writer);
         }
    }
}
