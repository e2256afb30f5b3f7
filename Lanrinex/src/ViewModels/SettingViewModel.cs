/*
 * Backs a settings page. It shows the current company and a push-notification switch, and turns
 * its menu options into navigation, an external link or logout. Both the switch and the menu
 * option feed ExecuteToggle, which first saves the preference through the service. It then
 * re-registers the device for notifications, and only after both succeed does it update the
 * preferences cached in LanrinexHelper. The constructor seeds the switch and company from that
 * same cached state.
 */
using Lanrinex.Mappers;
using Lanrinex.Resources;
using Lanrinex.Services;
using Lanrinex.Services.Interfaces;
using Lanrinex.Support;
using Lanrinex.Support.EventToCommand;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Lanrinex.ViewModels
{
    public class SettingViewModel : BaseViewModel
    {
        private readonly IUserCompanyPreferenceService _userCompanyPreferenceService;
        private readonly INavigationService _navigationService;
        private INotificationRegistrationService _notificationRegistrationService;
        private IAccountService _accountService;
        private CompanyViewModel _currentCompany;
        private bool _isPushNotificationActive;

        public CompanyViewModel CurrentCompany
        {
            get => _currentCompany;
            set
            {
                SetProperty(ref _currentCompany, value);
            }
        }

        public bool IsPushNotificationActive
        {
            get => _isPushNotificationActive;
            set
            {
                SetProperty(ref _isPushNotificationActive, value);
            }
        }

        public SettingViewModel(IUserCompanyPreferenceService userCompanyPreferenceService, INavigationService navigationService, INotificationRegistrationService notificationRegistrationService, IAccountService accountService)
        {
            _userCompanyPreferenceService = userCompanyPreferenceService;
            _navigationService = navigationService;
            _notificationRegistrationService = notificationRegistrationService;
            _accountService = accountService;

            PageTitle = AppStrings.Menu_Settings;
            // The switch starts from the cached preference, not from a service call.
            IsPushNotificationActive = LanrinexHelper.GetCurrentUserCompanyPreferences().IsPushNotificationActive;

            GoToPushNotificationOptionCommand = new RelayCommand(ExecutePushNotificationOption, CanExecuteSelectOption);
            GoToSwitchCompanyOptionCommand = new RelayCommand(ExecuteSwitchCompanyOption, CanExecuteSelectOption);
            GoToPrivacyPolicyOptionCommand = new RelayCommand(ExecutePrivacyPolicyOption, CanExecuteSelectOption);
            GoToAboutOptionCommand = new RelayCommand(ExecuteAboutOption, CanExecuteSelectOption);
            GoToLogoutOptionCommand = new RelayCommand(ExecuteLogoutOption, CanExecuteSelectOption);

            ToggleSwitchedCommand = new Command<SettingViewModel>(ExecuteToggleSwitched);

            var company = LanrinexHelper.GetCurrentCompany();
            var companyMapper = new CompanyMapper();
            CurrentCompany = companyMapper.MapModelToViewModel(company);
        }

        /// <summary>
        /// A command cannot await, so the save-and-register work is started and left to finish in
        /// the background.
        /// </summary>
        private void ExecuteToggleSwitched(SettingViewModel obj)
        {
            //When ToggledSwitched
            TaskUtilities.FireAndForgetSafeAsync(ExecuteToggle(obj));
        }

        /// <summary>
        /// Copies the switch's current value into the cached preference object before saving it.
        /// </summary>
        private async Task ExecuteToggle(SettingViewModel settingViewModel)
        {
            var serviceProvider  = App.GetContainer();
            var userCompanyPreference = LanrinexHelper.GetCurrentUserCompanyPreferences();
            userCompanyPreference.IsPushNotificationActive = IsPushNotificationActive;

            var saveResponse = await _userCompanyPreferenceService.Save(new UserCompanyPreferenceMapper().MapModelToViewModel(userCompanyPreference));
            if (saveResponse.IsSuccess)
            {
                // When notifications are on, the device is registered with the current user's
                // UserCompanyId as its only tag. When they are off, it is registered with the
                // fixed single value "-1".
                var successResponse = await _notificationRegistrationService.RegisterDeviceAsync(userCompanyPreference.IsPushNotificationActive ? new string[] { LanrinexHelper.GetCurrentUser().UserCompanyId.ToString() } : new string[] { "-1" });

                if (successResponse.IsSuccess)
                {
                    // If registration fails, the saved preference is not written back to the cache
                    // and no message is shown.
                    LanrinexHelper.SetCurrentUserCompanyPreferences(userCompanyPreference);
                }
            }
            else
            {
                _navigationService.DisplayMessage(saveResponse.GetErrorMessages());
            }
        }

        /// <summary>
        /// Always true, so all five option commands stay enabled.
        /// </summary>
        private bool CanExecuteSelectOption(object selectedItem)
        {
            return true;
        }


        public RelayCommand SettingOptionCommand { get; set; }
        public RelayCommand GoToSwitchCompanyOptionCommand { get; set; }
        public RelayCommand GoToPushNotificationOptionCommand { get; set; }
        public RelayCommand GoToPrivacyPolicyOptionCommand { get; set; }
        public RelayCommand GoToAboutOptionCommand { get; set; }
        public RelayCommand GoToLogoutOptionCommand { get; set; }
        public Command<SettingViewModel> ToggleSwitchedCommand { get; set; }


        private void ExecuteSwitchCompanyOption(object selectedItem)
        {
            _navigationService.NavigateToPage(TargetPage.Companies);
        }

        private void ExecutePrivacyPolicyOption(object selectedItem)
        {
            // Hands the privacy-policy address from the app resources to the platform launcher.
            Launcher.OpenAsync(AppStrings.PrivacyPolicyURL);
        }

        private void ExecuteAboutOption(object selectedItem)
        {
            _navigationService.NavigateToPage(TargetPage.About);
        }

        /// <summary>
        /// The logout call receives the notification registration service, then either returns to
        /// the login page or shows a generic server error.
        /// </summary>
        private async void ExecuteLogoutOption(object selectedItem)
        {
            if (await _accountService.LogOut(_notificationRegistrationService))
            {
                _navigationService.NavigateToPage(TargetPage.Login, false);
            }
            else
            {
                _navigationService.DisplayMessage(AppStrings.ServerError);
            }
        }

        /// <summary>
        /// Flips the switch only while its value still matches the cached preference. For example,
        /// with both true it becomes false. Tapping again leaves it false until a successful toggle
        /// updates the cache to false.
        /// </summary>
        private void ExecutePushNotificationOption(object selectedItem)
        {
            if (!IsPushNotificationActive != LanrinexHelper.GetCurrentUserCompanyPreferences().IsPushNotificationActive)
            {
                IsPushNotificationActive = !IsPushNotificationActive;
            }
        }


    }
}
