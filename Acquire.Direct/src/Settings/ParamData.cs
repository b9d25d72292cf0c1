/*
 * Wraps the raw parameter bytes of an AcqDirectParam in a byte list that callers can edit, and
 * builds a new AcqDirectParam from that list on request.
 */
using System.Collections.Generic;
using Acquire.Direct.AcqDirectDefinitions;
using Acquire.Direct.Marshaling;

namespace Acquire.Direct.Settings
{
    internal class ParamData : IParamData
    {
        #region Fields

        private List<byte> data;

        #endregion

        internal ParamData()
        {
            data = new List<byte>();
        }
        internal ParamData(AcqDirectParam acqdata):this()
        {
            data.AddRange(MarshalAcquireData.MarshalByteArray(acqdata.Size, acqdata.Params));
        }
        #region IParamData

        public ICollection<byte> Data
        {
            get { return data; }
        }

        #endregion

        /// <summary>
        /// Each read snapshots the list's current bytes into a new struct, so later edits to Data
        /// need another read to reach the struct.
        /// </summary>
        internal AcqDirectParam AcqDirectParameters
        {
            get
            {
                AcqDirectParam acqParam = new AcqDirectParam();

                acqParam.Params = MarshalAcquireData.CopyToPointer(data.ToArray(), out acqParam.Size);

                return acqParam;
            }
        }


    }
}
