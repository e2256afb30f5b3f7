/*
 * Copies a user's profile fields into a profile view model for display and decides whether an
 * avatar image or a first-letter badge is shown. The single-argument form creates the view model
 * and delegates to the overload that fills it.
 */
using Lanrinex.Mappers.Interfaces;
using Lanrinex.Models;
using Lanrinex.ViewModels;

namespace Lanrinex.Mappers
{
    public class UserProfileMapper : IUserProfileMapper
    {
        public UserProfileViewModel MapModelToUserProfileViewModel(User user)
        {
            UserProfileViewModel userProfileViewModel = new UserProfileViewModel();
            MapModelToUserProfileViewModel(user, userProfileViewModel);
            return userProfileViewModel;
        }

        public void MapModelToUserProfileViewModel(User user, UserProfileViewModel userProfileViewModel)
        {
            userProfileViewModel.ID = user.ID;
            userProfileViewModel.AvatarUrl = user.AvatarUrl;
            userProfileViewModel.DisplayColor = user.DisplayColor;
            userProfileViewModel.Email = user.Email;
            userProfileViewModel.IsAssigned = user.IsAssigned;
            userProfileViewModel.Fullname = user.Fullname;
            userProfileViewModel.FirstLetter = user.FirstLetter;
            // Exactly one of ShowAvatar and ShowLetter is true: the avatar when its URL is neither
            // null nor empty, the letter otherwise.
            userProfileViewModel.ShowAvatar = !string.IsNullOrEmpty(user.AvatarUrl);
            userProfileViewModel.ShowLetter = string.IsNullOrEmpty(user.AvatarUrl);
        }
    }
}
