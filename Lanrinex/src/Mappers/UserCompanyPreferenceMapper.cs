/*
 * Copies user company preferences (workspace view, push notification flag and theme) one-to-one
 * between the stored model and its view model, in both directions, with no defaults or validation.
 * The model's UserCompany_Id and the view model's UserCompanyId hold the same value.
 */
using Lanrinex.Mappers.Interfaces;
using Lanrinex.Models;
using Lanrinex.ViewModels;

namespace Lanrinex.Mappers
{
    class UserCompanyPreferenceMapper : IUserCompanyPreferenceMapper
    {
        /// <summary>
        /// Creates a new view model on each call, reading every field from the argument, so a null
        /// argument throws.
        /// </summary>
        public UserCompanyPreferenceViewModel MapModelToViewModel(UserCompanyPreference userCompanyPreference)
        {
            return new UserCompanyPreferenceViewModel()
            {
                ID = userCompanyPreference.ID,
                UserCompanyId = userCompanyPreference.UserCompany_Id,
                WorkspaceView = userCompanyPreference.WorkspaceView,
                IsPushNotificationActive = userCompanyPreference.IsPushNotificationActive,
                Theme = userCompanyPreference.Theme
            };
        }

        public UserCompanyPreference MapViewModelToModel(UserCompanyPreferenceViewModel userCompanyPreferenceViewModel)
        {
            return new UserCompanyPreference()
            {
                ID = userCompanyPreferenceViewModel.ID,
                UserCompany_Id = userCompanyPreferenceViewModel.UserCompanyId,
                WorkspaceView = userCompanyPreferenceViewModel.WorkspaceView,
                IsPushNotificationActive = userCompanyPreferenceViewModel.IsPushNotificationActive,
                Theme = userCompanyPreferenceViewModel.Theme
            };
        }
    }
}
