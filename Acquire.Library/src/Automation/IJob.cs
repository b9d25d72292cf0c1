/*
 * Contract for an automated job: its id, target data store, schedule, label, free-form properties,
 * tasks and mail template ids, last start and last successful times, and a mail flag. It raises
 * Completed with JobCompletedEventArgs and can render its properties as XML.
 */
using Acquire.Library.Database;
using Acquire.Library.Tracking;
using System;
using System.Collections.Generic;

namespace Acquire.Library.Automation
{
    public interface IJob
    {
        event EventHandler<JobCompletedEventArgs> Completed;

        int? Id { get; set; }
        IDataStore DataStore { get; }
        ISchedule Schedule { get; }

        string Label { get; set; }
        string Description { get; set; }
        IDictionary<string, string> Properties { get; }

        ICollection<AcquireJobTask> Tasks { get; }
        ICollection<int> MailTemplateIds { get; }

        DateTime? LastStartTime { get; set; }
        DateTime? LastSuccessfulTime { get; set; }

        bool SendMail { get; set; }

        string JobPropertiesToXml();
    }
}
