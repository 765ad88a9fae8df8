/*
 * Binds the SMTP settings form, covering server, port, sender address, credentials and the
 * custom-server and SSL switches. Each field carries its own validation attributes, and the model
 * adds a fixed caption, the Settings tab and the inherited status and message.
 */
using SyreTor.Localization;
using RoomMate.Web.Validation;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace RoomMate.Web.Models
{
    public class SmtpSettingsViewModel : AbstractUserGuidanceModel, IAdminViewData
    {
        [RequiredLocalized]
        [DisplayName("Smtp Server")]
        public string Server { get; set; }

        [RequiredLocalized]
        [DisplayName("Port")]
        [Range(0, int.MaxValue, ErrorMessage = "Please enter valid integer Number")]
        public string Port { get; set; }

        [RequiredLocalized]
        [Validation.EmailAddress(ErrorMessage = "Invalid Email Address")]
        [DisplayName("Email address of sender")]
        public string SenderAddress{ get; set; }

        [RequiredLocalized]
        [DisplayName("Username")]
        public string UserName { get; set; }

        [RequiredLocalized]
        [DisplayName("Password")]
        public string Password { get; set; }

        [DisplayName("Use Custom SMTP server")]
        public bool UseCustomSmtp { get; set; }

        [DisplayName("Use SSL")]
        public bool UseSsl { get; set; }

        public string Caption
        {
            get { return "SMTP Settings"; }
        }

        public Tab SelectedTab => Tab.Settings;
    }
}
