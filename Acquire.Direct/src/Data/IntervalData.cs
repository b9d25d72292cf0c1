/*
 * Base for survey, sample and geology rows. Subclasses call SetInterval from their SetData to fill
 * the from and to depths, both end coordinates, and the detail and primary-key pairs from an
 * AcqInterval. LogData prints this shared part, and each subclass overrides it to print its own
 * header first.
 */
using System.Collections.Generic;
using System.IO;
using Acquire.Direct.AcqDirectDefinitions;
using Acquire.Direct.Marshaling;

namespace Acquire.Direct.Data
{
    /// <summary>
    /// The part of a survey, sample or geology row that all of them share.
    /// </summary>
    internal abstract class IntervalData : IIntervalData
    {
        /// <summary>
        /// Empty arrays make Details and PrimaryKeyValues enumerate nothing before SetInterval;
        /// FromCoordinate and ToCoordinate stay null until then.
        /// </summary>
        private Detail[] details = new Detail[0];
        private Detail[] keys = new Detail[0];

        public double? From { get; private set; }

        public double? To { get; private set; }

        public ICoordinate FromCoordinate { get; private set; }

        public ICoordinate ToCoordinate { get; private set; }

        public IEnumerable<IDetail> Details { get { return details; } }

        public IEnumerable<IDetail> PrimaryKeyValues { get { return keys; } }

        protected void SetInterval(AcqInterval acqData)
        {
            From = acqData.From.NumericValue();
            To = acqData.To.NumericValue();
            // Each call makes new Coordinate objects rather than changing the old ones, so
            // references taken earlier keep their values.
            FromCoordinate = new Coordinate(acqData.FromCoordinate);
            ToCoordinate = new Coordinate(acqData.ToCoordinate);
            details = Detail.GetDetails(acqData.Details);
            keys = Detail.GetDetails(acqData.Keys);
        }

        internal virtual void LogData(StreamWriter writer)
        {
            writer.WriteLine("From: " + From + " To: " + To + " From coordinate: " + FromCoordinate + " To coordinate: " + ToCoordinate);
            // Only the details are written; primary key values are left out of the log.
            foreach (Detail detail in details)
                writer.WriteLine(detail.Name + ": " + detail.Value);
        }
    }
}
