using System;

namespace Acquire.Library.Integration
{
    /// <summary>
    /// Describes common options for an instance of running <see cref="ImportDefinition"/> that remain the same.
    /// </summary>
    public struct ImportRunOptions
    {
        /// <summary>
        /// Nullable fields let a default struct mean "not set", so each getter can supply its own
        /// default.
        /// </summary>
        private int? maxRecords;
        private int? maxErrors;
        private bool? alwaysLoad;

        /// <summary>
        /// Gets or sets the maximum amount of records (all records from <see cref="ImportDefinition.Source"/>) to run on.
        /// </summary>
        public int MaxRecords
        {
            // With no value set there is no record limit, because the getter returns int.MaxValue.
            get => maxRecords ?? int.MaxValue;
            set => maxRecords = value;
        }

        /// <summary>
        /// Gets or sets the maximum amount of errors (from <see cref="ImportObject"/> validation and other import mapping issues) to tolerate before halting the import run.
        /// </summary>
        public int MaxErrors
        {
            // With no value set there is no error limit, because the getter returns int.MaxValue.
            get => maxErrors ?? int.MaxValue;
            set => maxErrors = value;
        }

        /// <summary>
        /// Gets or sets whether all (only matching) records should be loaded from the <see cref="ImportDefinition.Source"/> before running the import.
        /// </summary>
        public bool AlwaysLoad
        {
            // Loading is on by default when the flag has never been set.
            get => alwaysLoad ?? true;
            set => alwaysLoad = value;
        }

        /// <summary>
        /// Gets or sets a callback that is invoked to give details of the progress with running the import.
        /// </summary>
        public Action<ImportStatus> ProgressCallback { get; set; }
    }
}
