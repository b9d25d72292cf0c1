/*
 * Records the outcome of one task within a job run and converts it to and from a TaskRun XML
 * element. ToXml writes TaskId as an attribute, followed by Label, an optional RunOrderNumber,
 * Status, StopOnError and SendMail. It then writes optional UTC Started and Finished times, the
 * stored exception element, Warning elements, and DetailedTaskLog elements keyed by a
 * DetailedLogId attribute. FromXml reads the same shape back and converts the times to local.
 * Refresh copies another run's state into this instance in place, so existing references see the
 * update.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Acquire.Library.Utilities;
using Acquire.Library.Xml;

namespace Acquire.Library.Automation
{
    public class TaskRun
    {
        /// <summary>
        /// Prefix of the parse error messages that FromXml throws.
        /// </summary>
        private static readonly string ParseTaskXmlError = "ParseTaskXmlError";

        /// <summary>
        /// Held as XML so it can be added to ToXml output as is. FromXml finds it again only if the
        /// element is named Exception, which is the name SetException(Exception) gives it.
        /// </summary>
        private XElement exception;


        public IList<string> Warnings { get; } = new List<string>();
        public IDictionary<string, string> DetailedTaskLogs { get; } = new Dictionary<string, string>();

        public TaskRun(int taskId)
        {
            TaskId = taskId;
        }


        public int TaskId { get; }
        public string Label { get; set; }
        public int? RunOrderNumber { get; set; }
        public AcquireJobTask.Status Status { get; set; }
        public bool StopOnError { get; set; }
        public bool SendMail { get; set; }
        public DateTime? TimeStarted { get; set; }
        public DateTime? TimeFinished { get; set; }

        public void SetException(Exception ex)
        {
            this.exception = ex.CreateExceptionXml("Exception");
        }

        public void SetException(string exceptionXml)
        {
            // Throws on malformed XML. The document root becomes the stored element, whatever its
            // name.
            var xDoc = XDocument.Parse(exceptionXml);
            this.exception = xDoc.Root;
        }

        public XElement GetException()
        {
            if (this.exception != null)
            {
                // Returns a deep copy, so callers cannot change the stored element.
                return new XElement(this.exception);
            }

            return null;
        }


        /// <summary>
        /// Copies everything from rhs except TaskId. The exception element is shared by reference,
        /// while Warnings and DetailedTaskLogs are cleared and refilled, so this instance keeps its
        /// own collection objects.
        /// </summary>
        public void Refresh(TaskRun rhs)
        {
            Label = rhs.Label;
            RunOrderNumber = rhs.RunOrderNumber;
            Status = rhs.Status;
            StopOnError = rhs.StopOnError;
            SendMail = rhs.SendMail;
            TimeStarted = rhs.TimeStarted;
            TimeFinished = rhs.TimeFinished;
            exception = rhs.exception;

            Warnings.Clear();
            Warnings.AddRange(rhs.Warnings);

            DetailedTaskLogs.Clear();
            foreach (var kvp in rhs.DetailedTaskLogs)
            {
                DetailedTaskLogs.Add(kvp.Key, kvp.Value);
            }
        }


        internal static TaskRun FromXml(XElement taskElement)
        {
            // Materialised once, so each lookup below scans the same list of direct children;
            // nested descendants are never searched.
            var elements = taskElement.Elements().ToList();

            // TaskId is a required attribute.
            if (!int.TryParse(taskElement.Attribute("TaskId").Value, out int taskId))
            {
                throw new Exception($"{ParseTaskXmlError}: TaskId invalid or missing.");
            }

            var taskRun = new TaskRun(taskId);

            // Label is required element.
            taskRun.Label = elements.First(o => o.Name == "Label").Value;

            // RunOrderNumber is an optional element.
            var runOrderNumber = elements.FirstOrDefault(o => o.Name == "RunOrderNumber")?.Value;

            // An absent element leaves RunOrderNumber null, but present text that is not an
            // integer, such as "first", throws.
            if (runOrderNumber != null)
            {
                if (!int.TryParse(runOrderNumber, out int number))
                {
                    throw new Exception($"{ParseTaskXmlError}: RunOrderNumber invalid or missing.");
                }
                taskRun.RunOrderNumber = number;
            }

            // Status is a required element.
            if (!Enum.TryParse(elements.First(o => o.Name == "Status").Value, out AcquireJobTask.Status status))
            {
                // Enum.TryParse is case-sensitive here and also accepts numeric text such as "7".
                throw new Exception($"{ParseTaskXmlError}: Invalid task Status element.");
            }
            taskRun.Status = status;

            // Both elements are required. First throws InvalidOperationException when either is
            // absent, and bool.Parse throws FormatException unless the text is true or false in
            // any letter case.
            taskRun.StopOnError = bool.Parse(elements.First(o => o.Name == "StopOnError").Value);
            taskRun.SendMail = bool.Parse(elements.First(o => o.Name == "SendMail").Value);

            var started = elements.FirstOrDefault(o => o.Name == "Started")?.Value;
            if (started != null)
            {
                // ToXml writes times as UTC with no zone marker. Parsing that text gives an
                // Unspecified kind, which ToLocalTime treats as UTC, so the local time comes back.
                taskRun.TimeStarted = DateTime.Parse(started, CultureInfo.InvariantCulture).ToLocalTime();
            }

            var finished = elements.FirstOrDefault(o => o.Name == "Finished")?.Value;
            if (finished != null)
            {
                taskRun.TimeFinished = DateTime.Parse(finished, CultureInfo.InvariantCulture).ToLocalTime();
            }

            // The element stays attached to the parsed tree; if it still has a parent when ToXml
            // adds it, LINQ to XML adds a copy instead.
            taskRun.exception = elements.FirstOrDefault(o => o.Name == "Exception");

            foreach (var o in elements.Where(o => o.Name == "Warning"))
            {
                taskRun.Warnings.Add(o.Value);
            }

            foreach (var o in elements.Where(o => o.Name == "DetailedTaskLog"))
            {
                // Entries without a DetailedLogId attribute are skipped, and a repeated id makes
                // Add throw ArgumentException.
                var taskLogId = o.Attribute("DetailedLogId")?.Value;
                if (taskLogId != null)
                {
                    var log = o.Value;
                    taskRun.DetailedTaskLogs.Add(taskLogId, log);
                }
            }


            return taskRun;
        }

        /// <summary>
        /// Builds the shape FromXml expects. Optional parts are left out rather than written empty,
        /// and FromXml reads their absence back as null.
        /// </summary>
        internal XElement ToXml()
        {
            var root = new XElement("TaskRun");

            root.Add(new XAttribute("TaskId", TaskId));

            root.Add(new XElement("Label", Label));
            if (RunOrderNumber.HasValue)
            {
                root.Add(new XElement("RunOrderNumber", RunOrderNumber.Value));
            }
            root.Add(new XElement("Status", Status.ToString()));
            root.Add(new XElement("StopOnError", StopOnError));
            root.Add(new XElement("SendMail", SendMail));
            if (TimeStarted.HasValue)
            {
                // The "s" pattern keeps whole seconds only, so a round trip through ToXml and
                // FromXml drops fractions of a second.
                root.Add(new XElement("Started", TimeStarted.Value.ToUniversalTime().ToString("s", CultureInfo.InvariantCulture)));
            }
            if (TimeFinished.HasValue)
            {
                root.Add(new XElement("Finished", TimeFinished.Value.ToUniversalTime().ToString("s", CultureInfo.InvariantCulture)));
            }

            if (exception != null)
            {
                root.Add(exception);
            }

            foreach (var warning in Warnings)
            {
                var value = new XElement("Warning", warning);
                root.Add(value);
            }

            foreach (var detail in DetailedTaskLogs)
            {
                var value = new XElement("DetailedTaskLog", detail.Value);
                // The dictionary key goes into the attribute and the log text into the element
                // body, matching what FromXml reads.
                value.Add(new XAttribute("DetailedLogId", detail.Key));
                root.Add(value);
            }

            return root;
        }
    }
}
