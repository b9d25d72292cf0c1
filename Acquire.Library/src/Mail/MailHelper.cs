/*
 * Sends mail over SMTP with System.Net.Mail. The settings overload and the MailModel overload both
 * turn their input into arguments for one core Send. That core method validates the server name,
 * from address and recipients, configures an SmtpClient and sends a single MailMessage.
 * GetMailServerConfiguration reads six settings and turns blank strings into null. A configuration
 * built from settings therefore passes validation only when the name and from address settings are
 * non-blank.
 */
namespace Acquire.Library.Mail
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Mail;

    using Acquire.Library.Settings;
    using Acquire.Library.Utilities;

    public static class MailHelper
    {
        #region Constants

        /// <summary>
        /// These strings become the messages of the ArgumentNullException thrown during validation;
        /// the parameter name passed is the empty value itself.
        /// </summary>
        private static readonly string EmptyMailServerName = "EmptyMailServerName";

        private static readonly string EmptyToAddress = "EmptyToAddress";

        private static readonly string EmptyFromAddress = "EmptyFromAddress";

        #endregion

        #region Public Methods and Operators

        public static void Send(
            ISettings settings,
            string toAddresses,
            string subject,
            string body,
            string ccAddresses = null,
            string bccAddresses = null,
            IEnumerable<Attachment> attachments = null)
        {
            // Settings are read again on each call, so a missing server name surfaces as the
            // validation exception of the core overload.
            Send(GetMailServerConfiguration(settings), toAddresses, subject, body, ccAddresses, bccAddresses, attachments);
        }

        public static void Send(MailConfigurationModel mailServerConfiguration, MailModel mailModel)
        {
            var attachments = new List<Attachment>();
            // Each attachment's bytes are wrapped in a MemoryStream named by its Name; a null
            // AttachmentData makes the MemoryStream constructor throw.
            foreach (var attachment in mailModel.Attachments)
            {
                attachments.Add(new Attachment(new MemoryStream(attachment.AttachmentData), attachment.Name));
            }

            Send(
                mailServerConfiguration,
                mailModel.ToAddresses,
                mailModel.Subject,
                mailModel.Body,
                mailModel.CCAddresses,
                mailModel.BccAddresses,
                attachments);
        }

        public static void Send(
            MailConfigurationModel mailServerConfiguration,
            string toAddresses,
            string subject,
            string body,
            string ccAddresses = null,
            string bccAddresses = null,
            IEnumerable<Attachment> attachments = null)
        {
            #region Validation

            // Validation throws before any network work; subject, body, CC and BCC are not
            // checked.
            if (string.IsNullOrEmpty(mailServerConfiguration.MailServerName))
            {
                throw new ArgumentNullException(mailServerConfiguration.MailServerName, EmptyMailServerName);
            }

            if (string.IsNullOrEmpty(mailServerConfiguration.MailServerFromAddress))
            {
                throw new ArgumentNullException(mailServerConfiguration.MailServerFromAddress, EmptyFromAddress);
            }

            if (string.IsNullOrEmpty(toAddresses))
            {
                throw new ArgumentNullException(toAddresses, EmptyToAddress);
            }

            #endregion

            // ORs TLS 1.1 and 1.2 into the process-wide setting, adding to the protocols already
            // enabled rather than replacing them, and this affects every later connection in the
            // process.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            using (var smtpClient = new SmtpClient(mailServerConfiguration.MailServerName))
            {
                smtpClient.EnableSsl = mailServerConfiguration.MailServerUseSsl;
                // Without a configured port the SmtpClient keeps its default, port 25.
                if (mailServerConfiguration.MailServerPort != null)
                {
                    smtpClient.Port = mailServerConfiguration.MailServerPort.Value;
                }

                // Credentials are set only when both user name and password are non-blank;
                // otherwise the client sends without explicit credentials.
                if (!string.IsNullOrWhiteSpace(mailServerConfiguration.MailServerUserName)
                    && !string.IsNullOrWhiteSpace(mailServerConfiguration.MailServerPassword))
                {
                    smtpClient.Credentials =
                        new NetworkCredential(
                            mailServerConfiguration.MailServerUserName,
                            mailServerConfiguration.MailServerPassword);
                }

                // Disposing the message also disposes its attachments' streams.
                using var message = new MailMessage(
                    mailServerConfiguration.MailServerFromAddress,
                    toAddresses,
                    subject,
                    body);

                if (!string.IsNullOrEmpty(ccAddresses))
                {
                    message.CC.Add(ccAddresses);
                }

                if (!string.IsNullOrEmpty(bccAddresses))
                {
                    message.Bcc.Add(bccAddresses);
                }

                // A null sequence becomes an empty list, and the sequence is materialised once so
                // it is enumerated only here.
                var files = attachments?.ToList() ?? new List<Attachment>();

                if (files.Any())
                {
                    message.Attachments.AddRange(files);
                }

                // Send failures propagate as exceptions to the caller; MailQueue relies on this to
                // record a failed message.
                smtpClient.Send(message);
            }
        }

        public static MailConfigurationModel GetMailServerConfiguration(ISettings settings)
        {
            // The return values are ignored; whatever each out value holds is normalised below.
            settings.TryGetSetting(SystemConfigSettings.MailServerNameSetting, out string mailServerName);
            settings.TryGetSetting(SystemConfigSettings.MailServerPortSetting, out string mailServerPort);
            settings.TryGetSetting(SystemConfigSettings.MailServerFromAddressSetting, out string mailServerFromAddress);
            settings.TryGetSetting(SystemConfigSettings.MailServerUserNameSetting, out string mailServerUserName);
            settings.TryGetSetting(SystemConfigSettings.MailServerPasswordSetting, out string mailServerPassword);
            settings.TryGetSetting(SystemConfigSettings.MailServerUseSslSetting, out string mailServerUseSsl);

            // A port that fails to parse, such as "" or "abc", becomes null, while "587" becomes
            // 587. UseSsl is true only for strings bool.TryParse reads as true, such as "true" or
            // "True"; "1" gives false.
            var mailServerPortInt = int.TryParse(mailServerPort, out int parsedPort) ? (int?)parsedPort : null;
            var useSsl = bool.TryParse(mailServerUseSsl, out bool parsedSsl) && parsedSsl;

            return new MailConfigurationModel
            {
                MailServerName = string.IsNullOrWhiteSpace(mailServerName) ? null : mailServerName,
                MailServerPort = mailServerPortInt,
                MailServerFromAddress = string.IsNullOrWhiteSpace(mailServerFromAddress)
                    ? null
                    : mailServerFromAddress,
                MailServerUserName = string.IsNullOrWhiteSpace(mailServerUserName) ? null : mailServerUserName,
                MailServerPassword = string.IsNullOrWhiteSpace(mailServerPassword) ? null : mailServerPassword,
                MailServerUseSsl = useSsl,
            };
        }

        #endregion
    }
}
