using Acquire.Direct.AcqDirectDefinitions;
using Acquire.Direct.Marshaling;

namespace Acquire.Direct.Data
{
    /// <summary>
    /// A field name with its value as text.
    /// </summary>
    internal class Detail : IDetail
    {
        internal Detail(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }

        public string Value { get; private set; }

        /// <summary>
        /// Pairs the names and values of a native detail list by position.
        /// </summary>
        internal static Detail[] GetDetails(AcqDetails acqData)
        {
            string[] names = MarshalAcquireData.MarshalStringArray(acqData.Count, acqData.Names);
            string[] values = MarshalAcquireData.MarshalStringArray(acqData.Count, acqData.Values);
            Detail[] details = new Detail[names.Length];
            for (int i = 0; i < details.Length; i++)
                details[i] = new Detail(names[i], values[i]);
            return details;
        }
    }
}
