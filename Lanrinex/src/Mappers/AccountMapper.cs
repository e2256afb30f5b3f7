/*
 * Turns a User profile into the CurrentUserViewModel for the signed-in account, copying its
 * identity and display fields and choosing between avatar image and first letter from AvatarUrl.
 */
using Lanrinex.Models;
using Lanrinex.Services.Interfaces;
using Lanrinex.ViewModels;

namespace Lanrinex.Mappers
{
    internal class AccountMapper : Interfaces.IAccountMapper
    {
        public CurrentUserViewModel MapModelToViewModel(User userProfile)
        {
            // ShowAvatar and ShowLetter are always opposites: a null or empty AvatarUrl selects
            // the letter instead of the image.
            return new CurrentUserViewModel
            {
                ID = userProfile.ID,
                Fullname = userProfile.Fullname,
                Email = userProfile.Email,
                FirstLetter = userProfile.FirstLetter,
                AvatarUrl = userProfile.AvatarUrl,
                DisplayColor = userProfile.DisplayColor,
                ShowAvatar = !string.IsNullOrEmpty(userProfile.AvatarUrl),
                ShowLetter = string.IsNullOrEmpty(userProfile.AvatarUrl),
            };
        }
    }
}
