/*
 * Internal contract for definitions filled from an IAcqBase, with an extra untyped parameter.
 */
using Acquire.Direct.AcqDirectDefinitions;

namespace Acquire.Direct.Definitions
{
    internal interface IDefinitionBase
    {
        #region Methods

        void SetData(IAcqBase data, object param);

        #endregion Methods
    }
}
