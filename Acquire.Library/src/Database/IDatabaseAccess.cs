/*
 * Persistence contract the automation code uses against one database. It covers settings, data
 * stores, schedules, jobs with their tasks and runs, mail templates and the mail queue, cached
 * compound groups, integration data and logs. Most loaders return rows as name-to-value
 * dictionaries and leave conversion to callers. The connection string, command timeout and log
 * prefix can be changed after construction.
 */
using Acquire.Library.Automation;
using Acquire.Library.Mail;
using Acquire.Library.Settings;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace Acquire.Library.Database
{
    public interface IDatabaseAccess
    {
        string ConnectionString { get; set; }
        int CommandTimeout { get; set; }
        string DatabaseLogPrefix { get; set; }
        string DatabaseId { get; }

        string LastError { get; }

        string GetDbmsVersion();
        IEnumerable<Dictionary<string, dynamic>> LoadSettings();
        IEnumerable<Dictionary<string, dynamic>> LoadAcquireSettings();
        void Add(DatabaseSettingModel setting);
        void AddAcqSetting(DatabaseSettingModel setting);
        void Save(Dictionary<string, dynamic> setting);
        void SaveAcqSettings(Dictionary<string, dynamic> setting);

        IEnumerable<IDataStore> DataStores { get; }
        IEnumerable<IDataStore> RetrieveDataStores();

        List<Dictionary<string, object>> LoadSchedules(string filter = null);
        List<Dictionary<string, object>> LoadTasks(int id);
        List<Dictionary<string, dynamic>> LoadLogs(int jobId, DateTime? from, DateTime? to);
        void DeleteHistory(int jobId, DateTime? from, DateTime? to);
        void Delete(IJob job);

        List<Dictionary<string, object>> LoadJobs();
        Dictionary<string, object> LoadJob(int id);
        List<Dictionary<string,object>> LoadCacheGroupMails(int groupId);
        List<Dictionary<string, object>> LoadJobMails(int jobId);
        List<Dictionary<string, object>> LoadTaskMails(int taskId);

        /// <summary>
        /// Save is overloaded for jobs, job runs, schedules, mail templates and cached compound
        /// groups; settings go through the dictionary overload and its Acquire counterpart.
        /// </summary>
        void Save(IJob job);

        void Save(JobRun run);
        Dictionary<string, dynamic> LoadJobRun(int jobId);
        List<Dictionary<string, dynamic>> LoadAllJobRuns(int jobId);
        void DeleteRun(int runId);


        void DeleteAllRuns(int jobId);
        void UpdateJobRun(JobRun run);
        void UpdateJobTime(int jobId, DateTime updTime, bool isStart);

        void EnableSchedule(ISchedule schedule);

        /// <summary>
        /// The optional connection and transaction let a caller run this save inside its own
        /// SqlTransaction; both default to null.
        /// </summary>
        void Save(ISchedule schedule, SqlConnection conn = null, SqlTransaction trans = null);
        
        List<Dictionary<string, object>> LoadMailTemplates();
        Dictionary<int, MailModel> LoadMailQueue();
        void DeleteFromQueue(int qid);

        void Save(MailTemplateModel mail);
        void Delete(MailTemplateModel mail);
        void QueueMail(MailModel mail);

        List<Dictionary<string, object>> LoadCacheGroupForms(string groupId);
        void Save(ICachedCompoundGroup cacheGroup);
        void DeleteCacheGroup(ICachedCompoundGroup group);


        int GetGroupId(string label);


        void AddIntegrationData(string integrationType,string integrationData, IEnumerable<string> sections, DateTime receivedDate);
        /// <summary>
        /// The struct constraint means section types are passed as value types, such as enum
        /// members.
        /// </summary>
        List<Dictionary<string, object>> LoadIntegrationData<T>(IEnumerable<T> integrationSectionTypes) where T : struct;
        void SetIntegrationSectionsProcessed(IEnumerable<int> sectionIds);


        /// <summary>
        /// One overload takes preformatted description and details text plus an optional log time,
        /// while the other takes labelled exceptions. Both can tie the entry to a job or to a
        /// cached compound group.
        /// </summary>
        void AddLog(String context, int logType, String message, String description, String details, DateTime? logTime = null, int? jobId = null, int? cacheGroupId = null);
        void AddLog(String context, int logType, String message, IList<Tuple<String, Exception>> exceptions = null, int? jobId = null, int? cacheGroupId = null);
        /// <summary>
        /// The log entries written under the context, newest first.
        /// </summary>
        List<Dictionary<string, object>> LoadLogs(String context);
        /// <summary>
        /// The start bound is optional, while the end bound is always required.
        /// </summary>
        void DeleteOldLogs(DateTime? from, DateTime to, String context);
    }
}
