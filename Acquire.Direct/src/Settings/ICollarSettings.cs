/*
 * Collar page settings that add a settable depth field and a collection of coordinate fields.
 */
using Acquire.Direct.Definitions;
using System.Collections.Generic;

namespace Acquire.Direct.Settings
{
    public interface ICollarSettings : IPageSettings
    {
        #region Public Properties

        IField DepthField { get; set; }

        ICollection<IField> CoordinateFields { get; }

        #endregion Public Properties
    }
}
