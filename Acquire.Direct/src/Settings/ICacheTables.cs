/*
 * Cache table names: one each for collar and survey, a collection for assay and geology, and a
 * collection of collections for geophysics.
 */
using System.Collections.Generic;

namespace Acquire.Direct.Settings
{
    public interface ICacheTables
    {
        #region Public Properties

        string Collar { get; set; }

        string Survey { get; set; }

        ICollection<string> Assay { get; }

        ICollection<string> Geology { get; }

        ICollection<ICollection<string>> Geophysics { get; }

        #endregion Public Properties

    }
}
