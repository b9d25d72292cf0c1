/*
 * Internal contract for selection settings that exchange values with an IAcqBase; SetData also
 * takes parent and item indexes and a connection.
 */
using Acquire.Direct.AcqDirectDefinitions;

namespace Acquire.Direct.Settings
{
    internal interface ISelectionBase
    {
        #region Overridden Methods

        void SetData(int parentIndex, int index, SybeViaConnection connection, IAcqBase data);

        void GetData(IAcqBase data);

        #endregion Overridden Methods

    }
}
