namespace RoomMate.Web.Models
{
    // The model of the mail ~/Views/Account/PasswordMail.cshtml that carries a new password.
    public class PasswordMailViewModel
    {
        public string Email { get; set; }
        /// <summary>
        /// The new password itself, as plain text for the mail.
        /// </summary>
        public string Password { get; set; }
    }
}
