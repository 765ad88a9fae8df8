/*
 * Copies Email and Password between EditAccountViewModel and AppUser in both directions. Each
 * direction has two forms: one fills an existing object, and the other creates a new object and
 * fills it through the first.
 */
using SyreTor.Models;
using RoomMate.Web.Models;

namespace RoomMate.Web.Mapping
{
    public static class AppUserMappingExtension
    {
        public static AppUser MapToDomain(this EditAccountViewModel viewModel)
        {
            AppUser appUser = new AppUser();
            viewModel.MapToDomain(appUser);
            return appUser;
        }

        public static void MapToDomain(this EditAccountViewModel viewModel, AppUser appUser)
        {
            appUser.Email = viewModel.Email;
            appUser.Password = viewModel.Password;
        }

        public static EditAccountViewModel MapToViewModel(this AppUser appUser)
        {
            EditAccountViewModel viewModel = new EditAccountViewModel();
            appUser.MapToViewModel(viewModel);
            return viewModel;
        }

        public static void MapToViewModel(this AppUser appUser, EditAccountViewModel viewModel)
        {
            viewModel.Email = appUser.Email;
            viewModel.Password = appUser.Password;
        }
    }
}
