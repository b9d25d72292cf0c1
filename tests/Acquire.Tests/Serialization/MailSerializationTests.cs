using System;
using System.Threading.Tasks;
using Acquire.Library.Mail;
using Acquire.Library.Serialization;
using Acquire.Library.Xml;
using Xunit;

namespace Acquire.Tests.Serialization
{
    public class MailSerializationTests
    {
        /// <summary>
        /// A mail with an attachment written as JSON (the queue's form) and as XML reads back equal through XmlScope.
        /// </summary>
        [Fact]
        public void MailModelWrittenAsJsonAndAsXmlReadsBackEqual()
        {
            var mail = new MailModel
            {
                ToAddresses = "a@example.com",
                CCAddresses = "c@example.com",
                Subject = "Job \"done\" <ok>",
                Context = "jobid:1",
                Body = "Line 1\nLine 2",
            };
            mail.AttachmentExpressions.Add("report.pdf");
            mail.AttachmentExpressions.Add("log.txt");

            var json = MailModel.SerializeMailModel(mail);
            string xml;
            using (var writer = SerializationFormat.Xml.CreateWriter())
            {
                writer.WriteObject(mail);
                xml = writer.ToString();
            }

            Assert.True(XmlScope.IsJson(json), json);
            Assert.True(XmlScope.IsXml(xml), xml);
            foreach (var text in new[] { json, xml })
            {
                var read = new XmlScopeFactory().CreateScope().Deserialize<MailModel>(text);
                Assert.True(mail.Equals(read), text);
                Assert.Equal(mail.Context, read.Context);
            }

            var attachment = new MailAttachmentModel { Name = "report.pdf" };
            var attachmentJson = MailAttachmentModel.Serialize(attachment);
            Assert.True(attachment.Equals(MailAttachmentModel.Deserialize(attachmentJson)), attachmentJson);
            Assert.True(attachment.Equals(MailAttachmentModel.Deserialize(attachment.ToXml())));
        }

        /// <summary>
        /// A mail with no attachment expressions written as XML reads back equal; the read runs in a task so that a
        /// reader that never returns fails the test instead of hanging the run.
        /// </summary>
        [Fact]
        public async Task MailModelWithNoAttachmentExpressionsReadsBackFromXml()
        {
            var mail = new MailModel { ToAddresses = "a@example.com", Subject = "Done" };
            string xml;
            using (var writer = SerializationFormat.Xml.CreateWriter())
            {
                writer.WriteObject(mail);
                xml = writer.ToString();
            }

            var read = Task.Run(() => new XmlScopeFactory().CreateScope().Deserialize<MailModel>(xml));
            Assert.Same(read, await Task.WhenAny(read, Task.Delay(TimeSpan.FromSeconds(10))));
            Assert.True(mail.Equals(await read), xml);
        }
    }
}
