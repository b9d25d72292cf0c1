/*
 * Copies one native collar record into a read-only object. The constructor builds the hole ID from
 * hole ID and project, converts the location and depth, and pairs the detail and primary-key names
 * with their values. LogData writes a readable dump of the collar to a stream.
 */
using System.Collections.Generic;
using System.IO;
using Acquire.Direct.AcqDirectDefinitions;
using Acquire.Direct.Marshaling;

namespace Acquire.Direct.Data
{
    /// <summary>
    /// The collar of a hole: its ID, location, depth and the selected collar fields.
    /// </summary>
    internal class CollarData : ICollarData
    {
        private readonly Detail[] details;
        private readonly Detail[] keys;

        internal CollarData(AcqCollarData acqData)
        {
            // HoleID becomes the name and Project the project code of the ID.
            ID = new ObjectID(acqData.HoleID, acqData.Project);
            Location = new Coordinate(acqData.Location);
            Depth = acqData.Depth.NumericValue();
            // Details and primary key values come from two separate native lists, each paired by
            // position on its own.
            details = Detail.GetDetails(acqData.Details);
            keys = Detail.GetDetails(acqData.Keys);
        }

        public IObjectID ID { get; private set; }

        public ICoordinate Location { get; private set; }

        public double? Depth { get; private set; }

        public IEnumerable<IDetail> Details { get { return details; } }

        public IEnumerable<IDetail> PrimaryKeyValues { get { return keys; } }

        internal void LogData(StreamWriter writer)
        {
            writer.WriteLine("\nCollar: " + ID.Name + " Project: " + ID.ProjectCode + " Location: " + Location + " Depth: " + Depth);
            // Only the details are written; the primary key values are not logged.
            foreach (Detail detail in details)
                writer.WriteLine(detail.Name + ": " + detail.Value);
        }
    }
}
