using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Acquire.Direct.AcqDirectDefinitions;
using Acquire.Direct.Definitions;
using Acquire.Direct.Marshaling;

namespace Acquire.Direct.Settings
{
    /// <summary>
    /// Collar page settings with the collar's function fields: two ID fields, the three
    /// coordinate fields and the depth field.
    /// </summary>
    internal class CollarSettings : PageSettings, ICollarSettings
    {
        private Collection<IField> coordinateFields = new Collection<IField>();

        public IField DepthField { get; set; }

        public ICollection<IField> CoordinateFields { get { return coordinateFields; } }

        /// <summary>
        /// Expects ID, ID, east, north, RL, depth; shorter arrays leave every field unchanged.
        /// </summary>
        internal void SetData(SybeViaConnection connection, IField[] acqData)
        {
            if (acqData.Length < 6)
                return;

            IDFields.Clear();
            IDFields.Add(acqData[0]);
            IDFields.Add(acqData[1]);
            coordinateFields.Clear();
            coordinateFields.Add(acqData[2]);
            coordinateFields.Add(acqData[3]);
            coordinateFields.Add(acqData[4]);
            DepthField = acqData[5];
        }

        /// <summary>
        /// The function fields in the order SetData reads them.
        /// </summary>
        internal AcqHStringArray AcqDirectFieldSettings
        {
            get
            {
                List<IField> functionFields = IDFields.Concat(coordinateFields).ToList();
                if (DepthField != null)
                    functionFields.Add(DepthField);

                AcqHStringArray acqFields = new AcqHStringArray();
                acqFields.Count = functionFields.Count;
                acqFields.Str = MarshalAcquireData.CopyToPointer(functionFields.Select(f => f.Name).ToArray());
                return acqFields;
            }
        }
    }
}
