/*
 * Backs the screen shown for an expired subscription and offers two commands: drop to the free
 * plan, or log out to pick another account. The free-plan path asks the user to confirm and calls
 * the account service. It then refreshes the cached current company and opens the main page. The
 * logout path opens the login page only when logout reports success.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Lanrinex.Resources;
using Lanrinex.Services;
using Lanrinex.Services.Interfaces;
using Lanrinex.Support;
using Xamarin.Forms;

namespace Lanrinex.ViewModels
{
    class TrialExpiredViewModel : BaseViewModel
    {
        private readonly INavigationService _navigationService;
        private readonly IAccountService _accountService;
        private INotificationRegistrationService _notificationRegistrationService;
        private ICompanyService _companyService;

        private AsyncCommand _freeAccountSubscriptionPopupCommand;
        private AsyncCommand _switchToDifferentAccountCommand;

        public TrialExpiredViewModel(IAccountService accountService, ICompanyService companyService, INavigationService navigationService, INotificationRegistrationService notificationRegistrationService)
        {
            _navigationService = navigationService;
            _accountService = accountService;
            _notificationRegistrationService = notificationRegistrationService;
            _companyService = companyService;

            FreeAccountSubscriptionPopupCommand = new AsyncCommand(ExecuteFreeAccountSubscriptionPopup);
            SwitchToDifferentAccountCommand = new AsyncCommand(ExecuteSwitchToDifferentAccount);
        }


        public AsyncCommand FreeAccountSubscriptionPopupCommand
        {
            get => _freeAccountSubscriptionPopupCommand;
            set => SetProperty(ref _freeAccountSubscriptionPopupCommand, value);
        }

        private async Task ExecuteFreeAccountSubscriptionPopup()
        {
            // The plan is read before the switch, so the prompt can name the features of the plan
            // the company holds now.
            var accountType = LanrinexHelper.GetCurrentCompany().SubscriptionInformation.SubscriptionPlan;

            // Enterprise selects the enterprise text and Pro the pro text; any other plan value
            // falls through to the freelancer text.
            var questionText = string.Format(AppStrings.FreeAccountSubscriptionConfirmation,
                accountType == SubscriptionPlan.Enterprise
                ? AppStrings.Enterprise_Feature
                : accountType == SubscriptionPlan.Pro
                    ? AppStrings.Pro_Feature
                    : AppStrings.Freelancer_Feature);

            // DisplayAlert returns true only for the confirm button; on cancel the method ends
            // without a server call or any busy state.
            var confirmation = await Application.Current.MainPage.DisplayAlert(AppStrings.AccountExpired_SwitchToFree, questionText, AppStrings.ConfirmationConfirmButtonLabel, AppStrings.ConfirmationCancelButtonLabel);

            if (confirmation)
            {
                IsBusy = true;

                var response = await _accountService.ProcessFreeSubscriptionAsync();

                // On failure, the else branch clears IsBusy and shows the service's error
                // messages; there is no navigation.
                if (response.IsSuccess)
                {
                    // The company ID comes from the cached company, and that company is fetched
                    // again so the cached copy matches the server after the plan change.
                    var currentCompanyId = LanrinexHelper.GetCurrentCompany().ID;

                    var companiesResponse = await _companyService.GetCompany(currentCompanyId);
                    if (companiesResponse.IsSuccess)
                    {
                        // Only the first returned entry becomes current. If the fetch fails, the
                        // old cached company stays, yet navigation below still happens.
                        LanrinexHelper.SetCurrentCompany(companiesResponse.Value.FirstOrDefault());
                    }

                    await _navigationService.NavigateToPage(TargetPage.Main, false);

                    // IsBusy is cleared only after navigation completes, so the busy indicator
                    // stays up through the page change.
                    IsBusy = false;
                }
                else
                {
                    IsBusy = false;
                    _navigationService.DisplayMessage(response.GetErrorMessages());
                }
            }
        }

        public AsyncCommand SwitchToDifferentAccountCommand
        {
            get => _switchToDifferentAccountCommand;
            set => SetProperty(ref _switchToDifferentAccountCommand, value);
        }
        private async Task ExecuteSwitchToDifferentAccount()
        {
            // Logout receives the notification registration service. Its boolean result alone
            // decides between the login page and a generic server error message.
            var isSuccessLogout = await _accountService.LogOut(_notificationRegistrationService);

            if (isSuccessLogout)
                await _navigationService.NavigateToPage(TargetPage.Login, false);
            else
                _navigationService.DisplayMessage(AppStrings.ServerError);

        }
    }
}
