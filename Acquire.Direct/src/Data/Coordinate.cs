/*
 * Holds one point and moves it between managed code and the native AcqXCoordType. SetData reads X,
 * Y and Z into East, North and RL through NumericValue, and GetData writes them back through
 * AcqNumericValue. The overload of SetData that takes a connection ignores its index and
 * connection arguments and calls the plain one.
 */
using Acquire.Direct.AcqDirectDefinitions;
using Acquire.Direct.Marshaling;
using Acquire.Direct.Settings;

namespace Acquire.Direct.Data
{
    /// <summary>
    /// A point as East, North and RL; an axis the engine left missing is null.
    /// </summary>
    internal class Coordinate : ICoordinate, IBase, ISelectionBase
    {
        public Coordinate()
        {
        }

        public Coordinate(double? east, double? north, double? rl)
        {
            East = east;
            North = north;
            RL = rl;
        }

        /// <summary>
        /// Copies the three axis values of any ICoordinate into a new, independent Coordinate.
        /// </summary>
        public Coordinate(ICoordinate source)
            : this(source.East, source.North, source.RL)
        {
        }

        internal Coordinate(AcqXCoordType acqData)
        {
            SetData(acqData);
        }

        public double? East { get; private set; }

        public double? North { get; private set; }

        public double? RL { get; private set; }

        public void SetData(IAcqBase data)
        {
            // The cast throws InvalidCastException if data is not an AcqXCoordType.
            AcqXCoordType acqData = (AcqXCoordType)data;
            East = acqData.X.NumericValue();
            North = acqData.Y.NumericValue();
            RL = acqData.Z.NumericValue();
        }

        /// <summary>
        /// Only data is used; parentIndex, index and connection have no effect on the point.
        /// </summary>
        public void SetData(int parentIndex, int index, SybeViaConnection connection, IAcqBase data)
        {
            SetData(data);
        }

        /// <summary>
        /// Writes the point into an AcqXCoordType; null axes become the missing value.
        /// </summary>
        public void GetData(IAcqBase data)
        {
            AcqXCoordType acqData = (AcqXCoordType)data;
            acqData.X = East.AcqNumericValue();
            acqData.Y = North.AcqNumericValue();
            acqData.Z = RL.AcqNumericValue();
        }

        public override string ToString()
        {
            // Null axes print as empty text, so a point with East 10, North null and RL 5 prints
            // as "10, , 5".
            return East + ", " + North + ", " + RL;
        }
    }
}
