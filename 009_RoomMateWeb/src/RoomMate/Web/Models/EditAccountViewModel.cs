namespace RoomMate.Web.Models
{
    // Account/Edit: an empty password keeps the present one.
    public class EditAccountViewModel : AccountViewModel, IAdminViewData
    {
        /// <summary>
        /// Carries no required attribute, so an empty password passes validation.
        /// </summary>
        public override string Password { get; set; }

        public override string RepeatPassword { get; set; }

        public Tab SelectedTab => Tab.Settings;
    }
}
