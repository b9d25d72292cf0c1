/*
 * Holds one log record: a date, a message, a description and further details.
 */
using System;

namespace Acquire.Library.Integration
{
    public class LogEntry
    {
        public DateTime Date { get; set; }

        public string Message { get; set; }

        public string Description { get; set; }

        public string Details { get; set; }
    }
}
