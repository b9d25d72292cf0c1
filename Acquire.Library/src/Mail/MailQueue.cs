/*
 * Stores outgoing mail in the database and later sends it in one pass. AddMessage rejects a
 * MailModel with any attachment lacking data and otherwise queues it. SendAllMail loads the queue
 * and sends each entry through MailHelper, logging a success document for each sent message. On a
 * failure it writes a general log entry, plus a database log entry when the message's Context
 * carries a job or cache id. Every loaded entry is removed from the queue whether or not it was
 * sent, so failed mail is not retried.
 */
namespace Acquire.Library.Mail
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;

    using Acquire.Library.Database;
    using Acquire.Library.Logging;
    using Acquire.Library.Xml;

    public class MailQueue : IMailQueue
    {
        private const string QueuedMailLogType = "Queued Mail Message";

        public bool AddMessage(IDatabaseAccess context, MailModel mailModel)
        {
            // check attachments for null data
            if (mailModel.Attachments.Any(o => o.AttachmentData == null))
            {
                var logEntry = typeof(MailQueue).CreateLogEntry(
                    "QueuedMailNotAdded",
                    "Could not add mail message to queue. A mail attachment does not contain any data.");
                Log.General.Error(logEntry);
                // The error is logged before throwing, so the rejection is recorded even if the
                // caller catches the exception.
                throw new ArgumentException("Could not add mail message to queue. A mail attachment does not contain any data.");
            }

            // Nothing is stored for a rejected message; the method either returns true or throws.
            context.QueueMail(mailModel);

            return true;
        }

        public bool SendAllMail(IDatabaseAccess context, MailConfigurationModel mailConfigurationModel)
        {
            typeof(MailQueue).CreateLogEntry(
                "QueuedMailLogNotAdded",
                "Mail in queue could not be sent. This may be due to insufficient permissions.");

            typeof(MailQueue).CreateLogEntry(
                "QueuedMailMessageNotSent",
                "Mail in queue could not be sent. Please see log for more details.");

            var mailQueue = context.LoadMailQueue();
            // An empty queue counts as success.
            if (mailQueue.Count == 0)
            {
                return true;
            }

            var allSentSuccessfully = true;
            // The key identifies the queue row for deletion and the value is the MailModel to
            // send.
            foreach (var mailModel in mailQueue)
            {
                try
                {
                    MailHelper.Send(mailConfigurationModel, mailModel.Value);
                    // Because logging sits inside the try, an exception while writing the success
                    // log is handled like a send failure.
                    LogMessage(context, mailModel, 0, true);
                }
                catch (Exception ex)
                {
                    var sendFailedError = typeof(MailQueue).CreateLogEntry(
                        "QueuedMailMessageNotSent",
                        "Mail in queue could not be sent. Please see log for more details.",
                        ex.Message);
                    Log.General.Error(sendFailedError);

                    // Only messages whose Context names a job or cache group get a database log
                    // entry; without one the failure goes only to the general log.
                    if (mailModel.Value.Context != null)
                    {
                        int? jobId = null;
                        int? cacheId = null;

                        // Extract JobId
                        var jobInd = mailModel.Value.Context.IndexOf("jobid:");

                        if (jobInd >= 0)
                        {
                            // The text after "jobid:" (6 characters) up to the first comma is
                            // parsed, so a Context of "jobid:42,step:3" gives "42" and jobId 42.
                            // The match is case-sensitive, and a non-numeric value leaves jobId
                            // null.
                            var jobIdString = mailModel.Value.Context.Substring(jobInd + 6);
                            jobInd = jobIdString.IndexOf(',');
                            // A comma right after the prefix is not cut off, so "jobid:,x" tries
                            // to parse ",x" and gives null.
                            if (jobInd > 0)
                            {
                                jobIdString = jobIdString.Substring(0, jobInd);
                            }

                            jobId = int.TryParse(jobIdString, out var parsedJobId) ? parsedJobId : (int?)null;
                        }
                        else
                        {
                            // Extract CacheGroupId
                            var cacheInd = mailModel.Value.Context.IndexOf("cacheid:");
                            if (cacheInd >= 0)
                            {
                                // Cache ids are looked for only when no "jobid:" is present;
                                // "cacheid:" is 8 characters, so "cacheid:7,a" gives 7.
                                var cacheIdString = mailModel.Value.Context.Substring(cacheInd + 8);
                                cacheInd = cacheIdString.IndexOf(',');
                                if (cacheInd > 0)
                                {
                                    cacheIdString = cacheIdString.Substring(0, cacheInd);
                                }

                                cacheId = int.TryParse(cacheIdString, out var parsedCacheId) ? parsedCacheId : (int?)null;
                            }
                        }

                        // If neither id parsed, the failure is recorded only in the general log.
                        if (jobId != null || cacheId != null)
                        {
                            var xml = this.ToXml(jobId, cacheId, ex);
                            context.AddLog("Mail", 30, "Mail in queue could not be sent", string.Empty, xml, null, jobId, cacheId);
                        }
                    }

                    // One failure makes the method return false but does not stop the remaining
                    // messages.
                    allSentSuccessfully = false;
                }
                finally
                {
                    // Deletion runs after success and failure alike; if it throws, the exception
                    // leaves the loop and later entries stay queued.
                    context.DeleteFromQueue(mailModel.Key);
                }
            }

            return allSentSuccessfully;
        }

        /// <summary>
        /// Logs a MailQueueMessage document with the success flag, optional error, the mail XML
        /// and each attachment's XML nested under it.
        /// </summary>
        private static void LogMessage(
            IDatabaseAccess context,
            KeyValuePair<int, MailModel> mailModel,
            int logTypeId,
            bool wasSuccessful,
            XElement errorElement = null)
        {
            // set the log data first
            var xDocument = new XDocument();
            var xContainingElement = new XElement("MailQueueMessage");
            xDocument.Add(xContainingElement);

            var xSuccess = new XElement("Success", wasSuccessful);
            xContainingElement.Add(xSuccess);

            if (errorElement != null)
            {
                xContainingElement.Add(errorElement);
            }

            // The mail's XML is parsed and its root moved under the container; attachments are
            // then nested inside that mail element, found by ElementName, and skipped if it is
            // absent.
            var xMailQueueDocument = XDocument.Parse(mailModel.Value.ToXml(false, true));
            xContainingElement.Add(xMailQueueDocument.Root);

            // add the attachment list to the container
            var xAttachmentBaseElement = xContainingElement.Element(mailModel.Value.ElementName);
            foreach (var attachment in mailModel.Value.Attachments)
            {
                var xAttachmentDocument = XDocument.Parse(attachment.ToXml(false, true));
                xAttachmentBaseElement?.Add(xAttachmentDocument.Root);
            }

            // The message text is fixed to "Mail in queue was sent" whatever wasSuccessful holds;
            // the only caller here passes true.
            context.AddLog(QueuedMailLogType, logTypeId, "Mail in queue was sent", string.Empty, xDocument.ToString(), null);
        }

        private string ToXml(int? jobId, int? cacheGroupId, Exception ex)
        {
            // SendAllMail calls this only after an id has parsed.
            if (jobId == null && cacheGroupId == null)
            {
                throw new InvalidOperationException("Can't serialize without ID.");
            }

            // A job id takes precedence: jobId 42 gives <JobRun JobId="42">, and cacheGroupId 7
            // alone gives <DataCaching CacheGroupId="7">.
            var elementName = jobId != null ? "JobRun" : "DataCaching";
            var idAttributeName = jobId != null ? "JobId" : "CacheGroupId";
            var id = jobId ?? cacheGroupId;

            // set the log data first
            var xContainingElement = new XElement(elementName);
            xContainingElement.Add(new XAttribute(idAttributeName, id));
            xContainingElement.Add(new XElement("Label", "Email Error"));
            xContainingElement.Add(new XElement("Status", "EmailFailed"));
            xContainingElement.Add(new XElement("SendMail", "true"));
            xContainingElement.Add(ex.CreateExceptionXml());
            return xContainingElement.ToString();
        }
    }
}
