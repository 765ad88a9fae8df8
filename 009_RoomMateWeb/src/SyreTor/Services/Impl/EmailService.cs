/*
 * Sends mail over SMTP. Each send first fetches the account settings from the configuration
 * provider, then builds a message and a client from them, sends, and logs the outcome. Failures in
 * either step are logged and returned as false instead of thrown. The async variant reads the
 * settings on the calling thread and runs only the build-and-send on the thread pool.
 */
using System;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Threading.Tasks;
using Tallerel;

namespace SyreTor.Services.Impl
{
    /// <summary>Sends mails over SMTP with the account that <see cref="IEmailConfigurationProvider"/> gives.</summary>
    public class EmailService : IEmailService
    {
        private readonly IEmailConfigurationProvider _configurationProvider;

        public EmailService(IEmailConfigurationProvider configurationProvider)
        {
            _configurationProvider = configurationProvider;
        }

        public bool SendEmail(string to, string subject, string body, EmailPriority priority, EmailLogInfo logInfo)
        {
            // The && skips sending when no configuration could be read.
            return TryGetConfiguration(to, out var configuration) && Send(configuration, to, subject, body, priority);
        }

        public Task<bool> SendEmailAsync(string to, string subject, string body, EmailPriority priority, EmailLogInfo logInfo)
        {
            // the configuration is read here, in the request (it depends on the current tenant); the sending runs apart from it
            if (!TryGetConfiguration(to, out var configuration))
                return Task.FromResult(false);

            // The task completes with Send's result, so a send error comes back as false rather
            // than as a faulted task.
            return Task.Run(() => Send(configuration, to, subject, body, priority));
        }

        private bool TryGetConfiguration(string to, out EmailConfiguration configuration)
        {
            try
            {
                configuration = _configurationProvider.GetEmailConfiguration();
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(EmailLogEvents.SendFailed, "No SMTP configuration to send a mail to " + to, ex);
                configuration = null;
                return false;
            }
        }

        private static bool Send(EmailConfiguration configuration, string to, string subject, string body, EmailPriority priority)
        {
            try
            {
                // Both the message and the client are disposed once the block ends, whether
                // sending succeeds or throws.
                using (var message = CreateMessage(configuration, to, subject, body, priority))
                using (var client = CreateClient(configuration))
                {
                    client.Send(message);
                }

                Log.Info(EmailLogEvents.Sent, "Mail sent to " + to + ": " + subject);
                return true;
            }
            catch (Exception ex)
            {
                // Errors from building the message, such as an invalid sender or recipient
                // address, are also caught and logged here.
                Log.Error(EmailLogEvents.SendFailed, "Could not send a mail to " + to + " through " + configuration.SmtpServer + ":" + configuration.Port, ex);
                return false;
            }
        }

        internal static MailMessage CreateMessage(EmailConfiguration configuration, string to, string subject, string body, EmailPriority priority)
        {
            // A null subject or body becomes empty. The body is sent as HTML only when its first
            // non-blank character is '<'.
            var message = new MailMessage
            {
                From = new MailAddress(configuration.SenderAddress),
                Subject = subject ?? string.Empty,
                Body = body ?? string.Empty,
                IsBodyHtml = LooksLikeHtml(body),
                BodyEncoding = Encoding.UTF8,
                SubjectEncoding = Encoding.UTF8,
                Priority = ToMailPriority(priority)
            };
            // Recipients can be listed with commas or semicolons. For example, " a , b;" gives the
            // two addresses a and b: empty pieces are dropped and spaces are trimmed.
            foreach (var address in (to ?? string.Empty).Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
                message.To.Add(address.Trim());
            return message;
        }

        private static SmtpClient CreateClient(EmailConfiguration configuration)
        {
            var client = new SmtpClient(configuration.SmtpServer, configuration.Port)
            {
                EnableSsl = configuration.EnableSsl,
                DeliveryMethod = SmtpDeliveryMethod.Network
            };
            // Credentials are set only when a user name is configured. Otherwise the client sends
            // without any.
            if (!string.IsNullOrEmpty(configuration.UserName))
                client.Credentials = new NetworkCredential(configuration.UserName, configuration.Password);
            return client;
        }

        private static MailPriority ToMailPriority(EmailPriority priority)
        {
            // Any value other than Low and High, including an undefined one, maps to Normal.
            switch (priority)
            {
                case EmailPriority.Low:
                    return MailPriority.Low;
                case EmailPriority.High:
                    return MailPriority.High;
                default:
                    return MailPriority.Normal;
            }
        }

        private static bool LooksLikeHtml(string body) => body != null && body.TrimStart().StartsWith("<", StringComparison.Ordinal);
    }

    /// <summary>
    /// Log event types for mail under the EML prefix. Each property access creates a new instance
    /// carrying its code.
    /// </summary>
    public class EmailLogEvents : LogEventType
    {
        public override string Prefix => "EML";

        protected EmailLogEvents(string code) : base(code) { }

        public static EmailLogEvents Sent => new EmailLogEvents("0");

        public static EmailLogEvents SendFailed => new EmailLogEvents("1");
    }
}
