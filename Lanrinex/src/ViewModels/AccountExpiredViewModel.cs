/*
 * Backs the screen shown when an account has expired, offering two ways out. The constructor
 * stores the navigation, account and notification registration services, then builds two async
 * commands over methods that use them. One command opens the Companies page. The other logs out
 * and goes to the Login page only if logout succeeds, and otherwise shows a server error.
 * HasMultipleOrganizations is fixed from the constructor argument and raises change notification
 * through the inherited SetProperty.
 */
using System;
using Lanrinex.Resources;
using System.Threading.Tasks;
using Syncfusion.XForms.Chat;
using Lanrinex.Services;
using Lanrinex.Services.Interfaces;
using Lanrinex.Support;

namespace Lanrinex.ViewModels
{
    internal class AccountExpiredViewModel : BaseViewModel
    {
        readonly INavigationService _navigationService;
        readonly IAccountService _accountService;
        readonly INotificationRegistrationService _notificationRegistrationService;

        bool _hasMultipleOrganizations;
        public bool HasMultipleOrganizations
        {
            get
            {
                return _hasMultipleOrganizations;
            }
            set
            {
                SetProperty(ref _hasMultipleOrganizations, value);
            }
        }

		/// <summary>
		/// The services are assigned before the commands are built, so the command handlers find
		/// them set whenever a binding runs them.
		/// </summary>
		public AccountExpiredViewModel(bool multipleOrganizations, IAccountService accountService, 
                                       INavigationService navigationService, 
                                       INotificationRegistrationService notificationRegistrationService)
		{
            _navigationService = navigationService;
            _accountService = accountService;
            _notificationRegistrationService = notificationRegistrationService;

            HasMultipleOrganizations = multipleOrganizations;

            SwitchOrganizationPopupCommand = new AsyncCommand(ExecuteSwitchOrganizationPopup);
            SwitchToDifferentAccountCommand = new AsyncCommand(ExecuteSwitchToDifferentAccount);  
		}

        AsyncCommand _switchOrganizationPopupCommand;
		public AsyncCommand SwitchOrganizationPopupCommand
		{
			get
			{
				return _switchOrganizationPopupCommand;
			}
			set
			{
				SetProperty(ref _switchOrganizationPopupCommand, value);
			}
		}

		async Task ExecuteSwitchOrganizationPopup()
		{
			// Passes true as the second navigation argument, unlike the Login navigation, which
			// relies on the default.
			await _navigationService.NavigateToPage(TargetPage.Companies, true);
		}

        AsyncCommand _switchToDifferentAccountCommand;
		public AsyncCommand SwitchToDifferentAccountCommand
		{
			get
			{
				return _switchToDifferentAccountCommand;
			}
			set
			{
				SetProperty(ref _switchToDifferentAccountCommand, value);
			}
		}

		async Task ExecuteSwitchToDifferentAccount()
		{
            // LogOut reports success as a bool; the notification registration service is handed
            // over so logout can use it.
            if (await _accountService.LogOut(_notificationRegistrationService))
            {
                await _navigationService.NavigateToPage(TargetPage.Login);
            }
            else
            {
                // On a failed logout the user stays on this page and only sees the
                // AppStrings.ServerError text.
                _navigationService.DisplayMessage(AppStrings.ServerError);
            }
		}
    }
}
