/*
 * Backs the screen shown for an expired account, which offers two ways out: switching to another
 * organization, or logging out to use a different account. The constructor stores the injected
 * services and creates both commands, so the commands exist before any binding reads them. Logging
 * out hands the notification registration service to the account service. Only a successful logout
 * moves on to the login page; otherwise a server error message is shown.
 */
using System;
using Lanrinex.Resources;
using Lanrinex.Services;
using Lanrinex.Services.Interfaces;
using Lanrinex.Support;
using Lanrinex.ViewModels;

namespace Lanrinex.ViewModels
{
internal class AccountExpiredMemberViewModel : BaseViewModel
{
    readonly INavigationService _navigationService;
    readonly IAccountService _accountService;
    INotificationRegistrationService _notificationRegistrationService;

    private bool _hasMultipleOrganizations;

    public bool HasMultipleOrganizations
    {
        get => _hasMultipleOrganizations;
        set => SetProperty(ref _hasMultipleOrganizations, value);
    }
    public AccountExpiredMemberViewModel(bool multipleOrganizations, IAccountService accountService, INavigationService navigationService, INotificationRegistrationService notificationRegistrationService)
    {
        _navigationService = navigationService;
        _accountService = accountService;
        _notificationRegistrationService = notificationRegistrationService;

        // Set once from the caller's flag and exposed for binding, with change notification
        // through SetProperty.
        HasMultipleOrganizations = multipleOrganizations;
        SwitchOrganizationPopupCommand = new AsyncCommand(ExecuteSwitchOrganizationPopup);
        SwitchToDifferentAccountCommand = new AsyncCommand(ExecuteSwitchToDifferentAccount);
    }

    private AsyncCommand _switchOrganizationPopupCommand;
    public AsyncCommand SwitchOrganizationPopupCommand
    {
        get => _switchOrganizationPopupCommand;
        set => SetProperty(ref _switchOrganizationPopupCommand, value);
    }

    async System.Threading.Tasks.Task ExecuteSwitchOrganizationPopup()
    {
        await _navigationService.NavigateToPage(TargetPage.Companies, true);
    }

    private AsyncCommand _switchToDifferentAccountCommand;
    public AsyncCommand SwitchToDifferentAccountCommand
    {
        get => _switchToDifferentAccountCommand;
        set => SetProperty(ref _switchToDifferentAccountCommand, value);
    }

    async System.Threading.Tasks.Task ExecuteSwitchToDifferentAccount()
    {
        // LogOut reports success as a bool. On false, the user stays on this page and sees the
        // error message.
        if (await _accountService.LogOut(_notificationRegistrationService))
        {
            await _navigationService.NavigateToPage(TargetPage.Login, false);
        }
        else
        {
            _navigationService.DisplayMessage(AppStrings.ServerError);
        }
    }

}
}
