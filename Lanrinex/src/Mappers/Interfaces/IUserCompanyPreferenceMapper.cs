/*
 * Assembly-internal two-way mapping between UserCompanyPreference models and their view models,
 * with each call returning a new object.
 */
using Lanrinex.Models;
using Lanrinex.ViewModels;

namespace Lanrinex.Mappers.Interfaces
{
    internal interface IUserCompanyPreferenceMapper
    {
        UserCompanyPreferenceViewModel MapModelToViewModel(UserCompanyPreference userCompanyPreference);
        UserCompanyPreference MapViewModelToModel(UserCompanyPreferenceViewModel userCompanyPreferenceViewModel);
    }
}
