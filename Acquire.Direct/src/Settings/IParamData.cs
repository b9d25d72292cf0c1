using System.Collections.Generic;

namespace Acquire.Direct.Settings
{
    /// <summary>
    /// Parameters data
    /// </summary>
    public interface IParamData
    {
        #region Public Properties

        /// <summary>
        /// Parameters data as collection of bytes. Can be saved to file for further use.
        /// </summary>
        ICollection<byte> Data { get; }

        #endregion Public Properties
    }
}
