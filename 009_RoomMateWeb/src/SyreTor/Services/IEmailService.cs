using System.Threading.Tasks;

namespace SyreTor.Services
{
    public interface IEmailService
    {
        /// <summary>Sends a mail now; false when it could not be sent (the failure is logged).</summary>
        bool SendEmail(string to, string subject, string body, EmailPriority priority, EmailLogInfo logInfo);

        /// <summary>Sends a mail in the background; the task tells whether it was sent.</summary>
        Task<bool> SendEmailAsync(string to, string subject, string body, EmailPriority priority, EmailLogInfo logInfo);
    }

    /// <summary>
    /// Low and High map to mail priorities. Anything else is sent as Normal.
    /// </summary>
    public enum EmailPriority
    {
        Low,
        Normal,
        High
    }

    /// <summary>What a mail is about; the senders pass it empty, and the sending logs none.</summary>
    public class EmailLogInfo
    {
        /// <summary>
        /// Each read creates a new instance, so callers never share one.
        /// </summary>
        public static EmailLogInfo None => new EmailLogInfo();
    }

    public interface IEmailConfigurationProvider
    {
        EmailConfiguration GetEmailConfiguration();
    }

    /// <summary>The SMTP account mails are sent through.</summary>
    public class EmailConfiguration
    {
        public string SmtpServer { get; set; }

        public int Port { get; set; }

        public string SenderAddress { get; set; }

        public string UserName { get; set; }

        /// <summary>
        /// Used only when UserName is set.
        /// </summary>
        public string Password { get; set; }

        public bool EnableSsl { get; set; }
    }
}
