/*
 * Drives the login page: it validates the email and password and signs in either with credentials
 * or with Google through the account service. It then picks the company to open and routes the
 * user. After a successful sign-in it fetches the companies, keeps those where the user is a
 * member and whose status is operative or expired, and makes the most recently active one current.
 * An operative company gets its preferences loaded, a SignalR hub connection with notification
 * handlers, the main page and push registration, while an expired one leads to an expiry page.
 * IsConnected turns both login commands off once the user is signed in.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Client;
using Xamarin.Forms;
using Lanrinex.Models;
using Lanrinex.Resources;
using Lanrinex.Services;
using Lanrinex.Services.Interfaces;
using Lanrinex.Support;

namespace Lanrinex.ViewModels
{
    class LoginViewModel : BaseValidationViewModel
    {
        #region Constructors

        public LoginViewModel(IAccountService accountService, ICompanyService companyService, INavigationService navigationService, IUserCompanyPreferenceService companyPreferenceService, INotificationRegistrationService notificationRegistrationService)
        {
            _accountService = accountService;
            _userCompanyPreferenceService = companyPreferenceService;
            _companyService = companyService;
            _navigationService = navigationService;
            _notificationRegistrationService = notificationRegistrationService;
            // Both login commands are created before any property is set, because the Username,
            // Password and IsConnected setters raise their CanExecuteChanged.
            LoginCommand = new AsyncCommand(ExecuteLogin, CanExecuteLogin);
            LoginWithGoogleCommand = new AsyncCommand(ExecuteLoginWithGoogle, CanExecuteLoginWithGoogle);
            ManagePasswordVisibilityCommand = new Command(ExecuteManagePasswordVisibility);
            // The password starts masked, and PasswordShown is its inverse.
            PasswordHidden = true;
        }

        #endregion

        #region Private Members

        private readonly IAccountService _accountService;
        private readonly IUserCompanyPreferenceService _userCompanyPreferenceService;
        private readonly ICompanyService _companyService;
        private readonly INavigationService _navigationService;
        private readonly INotificationRegistrationService _notificationRegistrationService;

        private string _username;
        private string _password;
        private bool _passwordShown;
        private bool _passwordHidden;
        private bool _isConnected;
        private Command _managePasswordVisibilityCommand;
        private AsyncCommand _loginCommand;
        private AsyncCommand _loginWithGoogleCommand;

        #endregion

        #region Public Properties

        /// <summary>
        /// Username must be non-empty and must match this email pattern; failures use the
        /// AppStrings messages named in the attributes.
        /// </summary>
        [Required(AllowEmptyStrings = false, ErrorMessageResourceType = typeof(AppStrings), ErrorMessageResourceName = "Required_Field_Validation_Message")]
        [RegularExpression(@"^(([\w-+]+\.)+[\w-+]+|([\w]{1}|[\w-+]{2,}))@[\w-\.]*(([\w]+[\w-]+\.)+[\w]+)$", ErrorMessageResourceType = typeof(AppStrings), ErrorMessageResourceName = "Required_Field_Format_Validation_Message")]
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public string Username
        {
            get { return _username; }
            set
            {
                SetProperty(ref _username, value, nameof(Username));
                LoginCommand.RaiseCanExecuteChanged();
            }
        }

        [Required(AllowEmptyStrings = false, ErrorMessageResourceType = typeof(AppStrings), ErrorMessageResourceName = "Required_Field_Validation_Message")]
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public string Password
        {
            get { return _password; }
            set
            {
                SetProperty(ref _password, value, nameof(Password));
                LoginCommand.RaiseCanExecuteChanged();
            }
        }

        public bool PasswordHidden
        {
            get { return _passwordHidden; }
            set
            {
                SetProperty(ref _passwordHidden, value, nameof(PasswordHidden));
                // PasswordShown is computed, so it is announced with every change of
                // PasswordHidden.
                OnPropertyChanged(nameof(PasswordShown));
            }
        }

        public bool PasswordShown
        {
            get { return !PasswordHidden; }
        }

        /// <summary>
        /// Only the password is validated on this page (by its entry's validation behaviour), so
        /// any kept error is the password's.
        /// </summary>
        public bool PasswordHasError
        {
            get { return !CanBeSubmitted; }
        }

        public bool IsConnected
        {
            get { return _isConnected; }
            set
            {
                SetProperty(ref _isConnected, value, nameof(IsConnected));
                // Re-evaluates both commands so that they turn off once IsConnected becomes true
                // after a sign-in.
                LoginCommand.RaiseCanExecuteChanged();
                LoginWithGoogleCommand.RaiseCanExecuteChanged();
            }
        }

        public Command ManagePasswordVisibilityCommand
        {
            get { return _managePasswordVisibilityCommand; }
            set { SetProperty(ref _managePasswordVisibilityCommand, value, nameof(ManagePasswordVisibilityCommand)); }
        }

        #endregion

        #region Private Methods

        private void ExecuteManagePasswordVisibility()
        {
            PasswordHidden = !PasswordHidden;
        }

        #endregion


        #region Commands
        public AsyncCommand LoginCommand
        {
            get { return _loginCommand; }
            set { SetProperty(ref _loginCommand, value, nameof(LoginCommand)); }
        }

        private bool CanExecuteLogin()
        {
            // Login is allowed only while the fields pass validation (CanBeSubmitted) and the user
            // is not yet connected.
            return CanBeSubmitted && !IsConnected;
        }

        private async Task ExecuteLogin()
        {
            IsBusy = true;

            var resultLogin = await _accountService.LoginAsync(Username, Password);

            if (resultLogin.IsSuccess)
            {
                // A successful response whose Value is false leaves the user on this page with no
                // message; only a failed response shows its errors.
                IsConnected = resultLogin.Value;

                if (IsConnected)
                {
                    var companiesResponse = await _companyService.GetCompanies(1);

                    if (companiesResponse.IsSuccess)
                    {
                        var validCompanies = companiesResponse.Value.Where(x =>
                                x.IsAtLeastRegularMember && (x.Status == CompanyStatus.Operative || x.Status == CompanyStatus.Expired));

                        // If no candidate has a LastActivity date, the user chooses a company on
                        // the Companies page. Otherwise the most recent LastActivity wins, and
                        // candidates without one sort last. For example, among candidates active
                        // two days ago, five days ago and never, the one active two days ago is
                        // chosen.
                        if (validCompanies.Any(x => x.LastActivity.HasValue))
                        {
                            var company = validCompanies.OrderByDescending(x => x.LastActivity).FirstOrDefault();

                            // Set before either branch, because LogToActiveCompany reads the
                            // current company back through LanrinexHelper.
                            LanrinexHelper.SetCurrentCompany(company);

                            // Given the filter above, any status other than Operative here is
                            // Expired. The multiple-organizations flag counts memberships over all
                            // returned companies, not only the candidates. So a user in one
                            // expired company and one company with another status still gets true.
                            if (company.Status == CompanyStatus.Operative)
                                await LogToActiveCompany(company);
                            else
                                await LogToExpiredCompany(company, companiesResponse.Value.Count(x => x.IsAtLeastRegularMember) > 1);
                        }
                        else
                            await _navigationService.NavigateToPage(TargetPage.Companies, false);
                    }
                    else
                        _navigationService.DisplayMessage(companiesResponse.GetErrorMessages());
                }
            }
            else
                _navigationService.DisplayMessage(resultLogin.Messages.Errors);

            IsBusy = false;
        }

        protected override void InitializeSignalR()
        {
            // Subscribes the three notification events of the UserCompany hub, each of which leads
            // to a menu reload; when no hub proxy is available, nothing is subscribed.
            var chatHubProxy = SignalRClient.GetLanrinexHub(SignalRClient.HubName.UserCompany);

            if(chatHubProxy != null){
                chatHubProxy.On<int>("NotificationRead", (notificationId) => NotificationRead(notificationId));
                chatHubProxy.On<int, bool>("NotificationDeleted", (notificationId, isAdmin) => NotificationDeleted(notificationId, isAdmin));
                chatHubProxy.On<int>("NotificationCreated", (notificationId) => NotificationCreated(notificationId));
            }
        }

        private async Task LogToActiveCompany(Company activeCompany)
        {
            // Looks up preferences by the UserCompanyId of the company that LanrinexHelper holds
            // as current, which the login flow sets just before calling this.
            var userCompanyPreferenceResponse = await _userCompanyPreferenceService.GetByUserCompany(LanrinexHelper.GetCurrentCompany().UserCompanyId);

            // If the preferences cannot be loaded, the errors are shown and the user stays on the
            // login page without a hub connection.
            if (userCompanyPreferenceResponse.IsSuccess)
            {
                LanrinexHelper.SetCurrentUserCompanyPreferences(userCompanyPreferenceResponse.Value);

                // Awaits the hub connection without blocking the UI thread, so Register below
                // runs on a live connection.
                await SignalRClient.Connect();

                // Registers this user's email and UserCompanyId on the UserCompany hub, and only
                // after that subscribes the handlers and opens the main page.
                await SignalRClient.Register(SignalRClient.HubName.UserCompany, LanrinexHelper.GetCurrentUser().Email,LanrinexHelper.GetCurrentUser().UserCompanyId);

                InitializeSignalR();

                await _navigationService.NavigateToPage(TargetPage.Main, true);
                // Runs after navigation and relies on the preferences stored above to decide on
                // push registration.
                EvaluateDeviceForSystemNotifications();
            }
            else
                _navigationService.DisplayMessage(userCompanyPreferenceResponse.GetErrorMessages());
        }

        private async Task LogToExpiredCompany(Company expiredCompany, bool multipleOrganizations)
        {
            TaskUtilities.FireAndForgetSafeAsync(_notificationRegistrationService.RegisterDeviceAsync("-1"));
            //We unregister the device for System Notifications because we will lose the rights of being able to enable notifications to Admins and Ownew 

            if (expiredCompany.IsAdmin || expiredCompany.IsOwned)
            {
                // Owners and admins of a trial that was never paid see the trial expired page.
                // Other owners and admins get the owner/admin expiry page for this company, and
                // every other member gets the member expiry page for the current user's company;
                // both of these pages receive the multiple-organizations flag.
                if (expiredCompany.SubscriptionInformation.IsTrial && !expiredCompany.SubscriptionInformation.HasPaidSubscription)
                    await _navigationService.NavigateToPage(TargetPage.TrialExpired, true);
                else
                    await _navigationService.NavigateToPage(TargetPage.AccountExpiredOwnerAndAdmin, false, expiredCompany.UserCompanyId, multipleOrganizations);
            }
            else
                await _navigationService.NavigateToPage(TargetPage.AccountExpiredMemberManagerAndRegular, false, LanrinexHelper.GetCurrentUser().UserCompanyId, multipleOrganizations);
        }
        #endregion

        #region Commands
        private bool CanExecuteLoginWithGoogle()
        {
            // Google sign-in needs no form fields, so only an existing session disables it.
            return !IsConnected;
        }

        /// <summary>
        /// Uses the same company selection and routing as ExecuteLogin, but the account service
        /// obtains the credentials itself.
        /// </summary>
        private async Task ExecuteLoginWithGoogle()
        {
            IsBusy = true;

            var resultLogin = await _accountService.LoginWithGoogleAsync();

            if (resultLogin.IsSuccess)
            {
                IsConnected = resultLogin.Value;

                if (IsConnected)
                {
                    var companiesResponse = await _companyService.GetCompanies(1);

                    if (companiesResponse.IsSuccess)
                    {
                        var validCompanies = companiesResponse.Value.Where(x =>
                                x.IsAtLeastRegularMember && (x.Status == CompanyStatus.Operative || x.Status == CompanyStatus.Expired));

                        if (validCompanies.Any(x => x.LastActivity.HasValue))
                        {
                            var company = validCompanies.OrderByDescending(x => x.LastActivity).FirstOrDefault();

                            LanrinexHelper.SetCurrentCompany(company);

                            if (company.Status == CompanyStatus.Operative)
                                await LogToActiveCompany(company);
                            else
                                await LogToExpiredCompany(company, companiesResponse.Value.Count(x => x.IsAtLeastRegularMember) > 1);
                        }
                        else
                            await _navigationService.NavigateToPage(TargetPage.Companies, false);
                    }
                    else
                        _navigationService.DisplayMessage(companiesResponse.GetErrorMessages());
                }
            }
            else
                _navigationService.DisplayMessage(resultLogin.Messages.Errors);

            IsBusy = false;
        }

        #endregion

        #region Notification Hub Methods recieved
        
        private void NotificationCreated(int notificationId)
        {
            // Sets the notifications flag in LanrinexHelper, then sends "ReloadMenu" so
            // subscribers can refresh the menu.
            LanrinexHelper.Notifications = true;
            MessagingCenter.Send(this, "ReloadMenu");
        }

        private void NotificationDeleted(int notificationId, bool isAdmin)
        {
            // Deletion and reading only trigger a menu reload.
            MessagingCenter.Send(this, "ReloadMenu");
        }

        private void NotificationRead(int notificationId)
        {
            MessagingCenter.Send(this, "ReloadMenu");
        }

        public AsyncCommand LoginWithGoogleCommand
        {
            get { return _loginWithGoogleCommand; }
            set { SetProperty(ref _loginWithGoogleCommand, value, nameof(LoginWithGoogleCommand)); }
        }

        #endregion

        protected override void ValidateProperty(object value, [CallerMemberName] string propertyName = null)
        {
            // PasswordHasError is derived from CanBeSubmitted, so both are re-announced after
            // every validation so that bound error displays update.
            base.ValidateProperty(value, propertyName);
            OnPropertyChanged(nameof(CanBeSubmitted));
            OnPropertyChanged(nameof(PasswordHasError));
        }

        private void EvaluateDeviceForSystemNotifications()
        {
            // Registers the device under the user's UserCompanyId when push is on, and otherwise
            // with "-1" as in LogToExpiredCompany. Either call is fire-and-forget, so login does
            // not wait for it.
            if (LanrinexHelper.GetCurrentUserCompanyPreferences().IsPushNotificationActive)
                TaskUtilities.FireAndForgetSafeAsync(_notificationRegistrationService.RegisterDeviceAsync(LanrinexHelper.GetCurrentUser().UserCompanyId.ToString()));
            else
                TaskUtilities.FireAndForgetSafeAsync(_notificationRegistrationService.RegisterDeviceAsync("-1"));
        }
    }
}
