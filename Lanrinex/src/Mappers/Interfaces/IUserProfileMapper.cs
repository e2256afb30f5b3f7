/*
 * Maps User models to UserProfileViewModel, either returning a new one or filling one given.
 */
using Lanrinex.Models;
using Lanrinex.ViewModels;

namespace Lanrinex.Mappers.Interfaces
{
    public interface IUserProfileMapper
    {
        UserProfileViewModel MapModelToUserProfileViewModel(User user);

        void MapModelToUserProfileViewModel(User user, UserProfileViewModel userProfileViewModel);
    }
}
