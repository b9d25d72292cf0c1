/*
 * Carries the database access provider when a job raises Completed.
 */
using System;

namespace Acquire.Library.Automation
{
    public class JobCompletedEventArgs : EventArgs
    {
        public Database.IDatabaseAccess Provider { get; set; }
    }
}
