/*
 * A named geophysics stream made of a sequence of geophysics page settings.
 */
using System.Collections.Generic;

namespace Acquire.Direct.Settings
{
    public interface IGeophysicsStreamSettings
    {
        #region Public Properties

        string Name { get; set; }

        IEnumerable<IGeophysicsSettings> Pages { get; }

        #endregion Public Properties 
    }
}
