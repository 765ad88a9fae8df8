/*
 * Chooses SMTP settings for outgoing mail. Only a single-tenant installation whose stored settings
 * enable a custom server gets that server. Every other case, including every multi-tenant run,
 * gets the fixed built-in configuration.
 */
using Tallerel;
using Tallerel.Cryptography;
using RoomMate.Web.Data;
using RoomMate.Web.Tenancy;
using SyreTor;
using SyreTor.Models;
using SyreTor.Services;
using System;

namespace RoomMate.Web.Services
{
    public class EmailConfigurationProvider : IEmailConfigurationProvider
    {
        private readonly IDataRepository _dataRepository;

        public EmailConfigurationProvider(IDataRepository dataRepository)
        {
            _dataRepository = dataRepository;
        }

        public EmailConfiguration GetEmailConfiguration()
        {
            var tenant = Tenant.GetCurrentTenant();
            if (!Constants.IsMultiTenant)
            {
                // Each setting is read raw from the repository for the current tenant, once per
                // call.
                if (_dataRepository.GetRawConfigurationValue<bool>(tenant, x => x.SmtpUseCustomServer))
                {
                    return new EmailConfiguration
                    {
                        SmtpServer = _dataRepository.GetRawConfigurationValue<string>(tenant, x => x.SmtpServer),
                        Port = (int)Convert.ToInt32(_dataRepository.GetRawConfigurationValue<string>(tenant, x => x.SmtpPort)),
                        SenderAddress = _dataRepository.GetRawConfigurationValue<string>(tenant, x => x.SmtpSenderAddress),
                        UserName = _dataRepository.GetRawConfigurationValue<string>(tenant, x => x.SmtpUserName),
                        Password = TallerelEncryption.Decrypt(_dataRepository.GetRawConfigurationValue<string>(tenant, x => x.SmtpPassword)),
                        EnableSsl = _dataRepository.GetRawConfigurationValue<bool>(tenant, x => x.SmtpUseSsl)
                    };
                }
            }
            // The built-in configuration does not set EnableSsl.
            return new EmailConfiguration
            {
                SmtpServer = "smtp.mailgun.org",
                Port = 587,
                SenderAddress = "notification@notification.example",
                UserName = "postmaster@notification.example",
                Password = "<SMTP_PASSWORD>"
            };
        }
    }
}
