/*
 * Collects the strings of a native string array into a list. SetData appends, so repeated calls
 * accumulate entries. Input that is not an AcqHStringArray is ignored, and GetData writes nothing
 * back.
 */
using System.Collections.Generic;
using Acquire.Direct.Data;
using Acquire.Direct.Marshaling;
using Acquire.Direct.AcqDirectDefinitions;

namespace Acquire.Direct.Settings
{
    internal class StringDef : IBase
    {
        private List<string> strings = new List<string>();

        public List<string> Str { get { return this.strings; } }

        public void SetData(IAcqBase data)
        {
            if(data is AcqHStringArray)
            {
                AcqHStringArray array = data as AcqHStringArray;
                string[] acqStrings = MarshalAcquireData.MarshalStringArray((uint)array.Count, array.Str);
                Str.AddRange(acqStrings);
            }
        }

        /// <summary>
        /// The index and connection arguments are unused; this overload only forwards the data.
        /// </summary>
        public void SetData(int parentIndex, int index, SybeViaConnection connection, IAcqBase data)
        {
            SetData(data);
        }

        public void GetData(IAcqBase data)
        {
        }
    }
}
