/*
 * Preferences are read by a user-company id as the model type and saved from a view model, and the
 * save answers only with a bool.
 */
using System.Threading.Tasks;
using Lanrinex.Models;
using Lanrinex.Support;
using Lanrinex.ViewModels;

namespace Lanrinex.Services.Interfaces
{
    public interface IUserCompanyPreferenceService
    {
        Task<LanrinexResponse<UserCompanyPreference>> GetByUserCompany(int id);

        Task<LanrinexResponse<bool>> Save(UserCompanyPreferenceViewModel userCompanyPreferenceViewModel);
    }
}
