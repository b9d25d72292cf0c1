/*
 * Disposable source that loads all jobs, or one job by id.
 */
using System;
using System.Collections.Generic;

namespace Acquire.Library.Automation
{
    public interface IJobLoader : IDisposable
    {
        IEnumerable<IJob> Load();
        IJob Load(int jobId);
    }
}
