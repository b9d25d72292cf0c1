/*
 * Carries the SMTP settings that MailHelper sends with; IsConfigured requires a non-blank server
 * name and from address, and a null port leaves the client's default port.
 */
namespace Acquire.Library.Mail
{
    public class MailConfigurationModel
    {
        public string MailServerName { get; set; }

        public int? MailServerPort { get; set; }

        public string MailServerFromAddress { get; set; }

        public string MailServerUserName { get; set; }

        public string MailServerPassword { get; set; }

        public bool MailServerUseSsl { get; set; }

        public bool IsConfigured => !string.IsNullOrWhiteSpace(this.MailServerName) && !string.IsNullOrWhiteSpace(this.MailServerFromAddress);
    }
}
