/*
 * Maps Company models to CompanyViewModel for the company list and back again, and maps a user
 * into an assignment lookup entry. The forward mapping reads the current company from
 * LanrinexHelper and colour resources from the running Application to mark active, expired and
 * current companies.
 */
using Lanrinex.Models;
using Lanrinex.Support;
using Lanrinex.ViewModels;
using Lanrinex.ViewModels.Lookups;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Lanrinex.Mappers
{
    internal class CompanyMapper : Interfaces.ICompanyMapper
    {
        public CompanyViewModel MapModelToViewModel(Company company)
        {
            // The name colour is chosen in order: an expired company gets TextInactiveColor, else
            // the current company gets AccentColor, else TextColor. All three keys must exist in
            // Application.Current.Resources, and the colour is stored as a hex string.
            Color nameColor = company.Status == CompanyStatus.Expired ? (Color)Application.Current.Resources["TextInactiveColor"] : LanrinexHelper.GetCurrentCompany().ID == company.ID ? (Color)Application.Current.Resources["AccentColor"] : (Color)Application.Current.Resources["TextColor"];
            // Expired companies get a fixed background colour and all others Transparent. Only
            // Active companies can be opened, so a status that is neither Active nor Expired is
            // neither openable nor marked expired. IsCurrent uses the same ID comparison as the
            // colour choice.
            return new CompanyViewModel
            {
                ID = company.ID,
                Guid = company.Guid,
                Name = company.Name,
                LastActivity = company.LastActivity,
                LogoUrl = company.LogoUrl,
                IsExpired = company.Status == CompanyStatus.Expired,
                BackgroundColor = company.Status == CompanyStatus.Expired ? "#F1F1F1" : "Transparent",
                CanOpen = company.Status == CompanyStatus.Active,
                IsCurrent = LanrinexHelper.GetCurrentCompany().ID == company.ID,
                NameColor = nameColor.ToHex(),
                UserCompanyId = company.UserCompanyId,
                DateFormat = company.DateFormat,
                TimeFormat = company.TimeFormat,
                TimeTrackingType = company.TimeTrackingType,
                TimeSpanFormat = company.TimeSpanFormat,
                DisplayLogo = !string.IsNullOrEmpty(company.LogoUrl),
                DisplayEmptyLogo = string.IsNullOrEmpty(company.LogoUrl),
                IsTimeEntryServiceRequired = company.IsTimeEntryServiceRequired,
                AttachmentStorageInformation = company.AttachmentStorageInformation,
                SubscriptionInformation = company.SubscriptionInformation
            };
        }

        /// <summary>
        /// Status is not copied back, so the model keeps its default status; display-only fields
        /// such as colours and flags are dropped.
        /// </summary>
        public Company MapViewModelToModel(CompanyViewModel companyViewModel)
        {
            return new Company
            {
                ID = companyViewModel.ID,
                Guid = companyViewModel.Guid,
                Name = companyViewModel.Name,
                TimeSpanFormat = companyViewModel.TimeSpanFormat,
                TimeTrackingType = companyViewModel.TimeTrackingType,
                DateFormat = companyViewModel.DateFormat,
                TimeFormat = companyViewModel.TimeFormat,
                UserCompanyId = companyViewModel.UserCompanyId,
                IsTimeEntryServiceRequired = companyViewModel.IsTimeEntryServiceRequired,
                AttachmentStorageInformation = companyViewModel.AttachmentStorageInformation,
                SubscriptionInformation = companyViewModel.SubscriptionInformation,
                LogoUrl = companyViewModel.LogoUrl,
                LastActivity = companyViewModel.LastActivity
            };
        }

        /// <summary>
        /// The member view model gets only display fields and the avatar or letter choice; its ID
        /// and Email stay unset.
        /// </summary>
        public LookupProjectAssignMemberViewModel MapUserModelToLookupProjectAssignMember(User user)
        {
            return new LookupProjectAssignMemberViewModel
            {
                IsAssigned = user.IsAssigned,
                Member = new UserProfileViewModel
                {
                    AvatarUrl = user.AvatarUrl,
                    FirstLetter = user.FirstLetter,
                    Fullname = user.Fullname,
                    DisplayColor = user.DisplayColor,
                    ShowLetter = string.IsNullOrEmpty(user.AvatarUrl),
                    ShowAvatar = !string.IsNullOrEmpty(user.AvatarUrl)
                }
            };
        }
    }
}
