/*
 * Holds a grid name and the list of coordinate-set names for it, read from and written to an
 * AcqGridInput. Every entry point checks the type first and does nothing for any other IAcqBase. A
 * wrong argument therefore leaves the object or the target unchanged rather than failing.
 */
using System.Collections.Generic;
using Acquire.Direct.Marshaling;

namespace Acquire.Direct.Settings
{
    internal class GridCoordinateSets : IGridCoordinateSets, Data.IBase, ISelectionBase
    {
        #region Properties

        public string GridName { get; set; }
        /// <summary>
        /// Starts empty, so CoordinateSets can be enumerated before any load.
        /// </summary>
        private string[] coordinateSets = new string[0];
        public IEnumerable<string> CoordinateSets { get { return coordinateSets; } }

        #endregion
        #region Methods

        public void SetData(AcqDirectDefinitions.IAcqBase data)
        {
            if (data is AcqDirectDefinitions.AcqGridInput)
            {
                SetData(data as AcqDirectDefinitions.AcqGridInput);
            }
        }
        internal void SetData(AcqDirectDefinitions.AcqGridInput data)
        {
            GridName = data.GridName;
            coordinateSets = MarshalAcquireData.MarshalStringArray(data.NumCoordinateSets, data.CoordinateSets);
        }

        /// <summary>
        /// Behaves like the single-argument overload; the indexes and the connection are not used.
        /// </summary>
        public void SetData(int parentIndex, int index, SybeViaConnection connection, AcqDirectDefinitions.IAcqBase data)
        {
            if (data is AcqDirectDefinitions.AcqGridInput)
            {
                SetData(data as AcqDirectDefinitions.AcqGridInput);
            }
        }
        public void GetData(AcqDirectDefinitions.IAcqBase data)
        {
            if (data is AcqDirectDefinitions.AcqGridInput)
            {
                AcqDirectDefinitions.AcqGridInput gridInput = data as AcqDirectDefinitions.AcqGridInput;
                gridInput.GridName = GridName;
                // The count is written through the out parameter by the same call that builds the
                // pointer.
                gridInput.CoordinateSets = MarshalAcquireData.CopyToPointer(coordinateSets, out gridInput.NumCoordinateSets);
            }
        }
        #endregion
    }
}
