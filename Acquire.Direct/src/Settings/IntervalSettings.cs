using System.Collections.ObjectModel;

namespace Acquire.Direct.Settings
{
    /// <summary>
    /// Interface defining settings for a page in an output stream
    /// </summary>
    internal class IntervalSettings : PageSettings, IIntervalSettings
    {
        #region Fields

        /// <summary>
        /// Holds interval fields in addition to the page fields from PageSettings.
        /// </summary>
        private Collection<Definitions.IField> intervalFields;

        #endregion

        public IntervalSettings()
        {
            intervalFields = new Collection<Definitions.IField>();
        }

        public System.Collections.Generic.ICollection<Definitions.IField> IntervalFields
        {
            get { return intervalFields; }
        }
    }
}
