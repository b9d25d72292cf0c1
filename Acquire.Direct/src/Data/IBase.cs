/*
 * Internal contract for data objects filled from an IAcqBase through SetData.
 */
using Acquire.Direct.AcqDirectDefinitions;

namespace Acquire.Direct.Data
{
    internal interface IBase
    {
        #region Methods

        void SetData(IAcqBase data);

        #endregion Methods
    }
}
