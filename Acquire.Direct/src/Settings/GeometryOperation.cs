/*
 * Copies a geometry filter operation's type, active flag and parameter to and from the native
 * AcqGeometryFilterOperation, converting the operation with GetGeometryOperationType in both
 * directions. The four-argument SetData ignores its indices and connection and calls the
 * one-argument form.
 */
using Acquire.Direct.AcqDirectDefinitions;
using Acquire.Direct.Data;
using Acquire.Direct.Marshaling;

namespace Acquire.Direct.Settings
{
    /// <summary>
    /// One test of a hole against the limiting geometry.
    /// </summary>
    internal class GeometryOperation : IGeometryOperation, IBase, ISelectionBase
    {
        public GeometryOperationType Operation { get; set; }
        public bool Active { get; set; }
        public int Parameter { get; set; }

        public void SetData(IAcqBase data)
        {
            // Any non-null data of another type makes this cast throw InvalidCastException.
            AcqGeometryFilterOperation acqData = (AcqGeometryFilterOperation)data;
            Operation = acqData.Operation.GetGeometryOperationType();
            Active = acqData.Active != 0;
            Parameter = acqData.Parameter;
        }

        public void SetData(int parentIndex, int index, SybeViaConnection connection, IAcqBase data)
        {
            SetData(data);
        }

        public void GetData(IAcqBase data)
        {
            AcqGeometryFilterOperation acqData = (AcqGeometryFilterOperation)data;
            acqData.Operation = Operation.GetGeometryOperationType();
            acqData.Active = Active ? 1 : 0;
            acqData.Parameter = Parameter;
        }
    }
}
