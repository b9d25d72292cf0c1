/*
 * Holds the sample records of one assay page as a sequence.
 */
using System.Collections.Generic;

namespace Acquire.Direct.Data
{
    public interface IAssayArray
    {
        #region Public Properties
        IEnumerable<ISampleData> Samples { get; }
        #endregion Public Properties

    }
}
