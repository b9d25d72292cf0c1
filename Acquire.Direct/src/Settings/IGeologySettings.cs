/*
 * Geology page settings: a name, an optional primary code with its use flag, an interval-combining
 * flag and a read-only priority field.
 */
using Acquire.Direct.Definitions;

namespace Acquire.Direct.Settings
{
    public interface IGeologySettings : IIntervalSettings
    {
        #region Public Properties

        string Name { get; set; }

        bool UsePrimaryCode { get; set; }

        string PrimaryCode { get; set; }

        bool CombineIntervals { get; set; }

        IField PriorityField { get; }

        #endregion Public Properties
    }
}
