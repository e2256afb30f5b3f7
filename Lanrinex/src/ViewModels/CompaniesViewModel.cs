/*
 * Lists the companies the user can open, paged from ICompanyService, and switches the app into the
 * company the user picks. The constructor loads page 1. The threshold command appends later pages
 * while the last server page held 20 items, and refresh reloads from page 1. The paging counters
 * _nextPageToLoad and _lastLoadedCount are shared by these paths and are changed only in
 * LoadCompanies and InitializeCompaniesList. Selecting a company stores it as current, loads the
 * user's preferences for it, registers the device for notifications, and then shows either the
 * trial-expired page or the main page.
 */
using Lanrinex.Mappers;
using Lanrinex.Services;
using Lanrinex.Services.Interfaces;
using Lanrinex.Support;
using Lanrinex.Views;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Lanrinex.ViewModels
{
    public class CompaniesViewModel : BaseViewModel
    {
        private readonly ICompanyService _companyService;

        private readonly IUserCompanyPreferenceService _userCompanyPreferenceService;

        private readonly INavigationService _navigationService;

        private readonly INotificationRegistrationService _notificationRegistrationService;

        private bool _displayNoData;
        private bool _isRefreshing;
        /// <summary>
        /// Size of the last successful server page before filtering; CanExecuteThresholdReached
        /// compares it with 20 to decide whether more pages may follow.
        /// </summary>
        private int _lastLoadedCount;
        /// <summary>
        /// One-based number of the next page to request, advanced only after a successful load.
        /// </summary>
        private int _nextPageToLoad;

        private ObservableCollection<CompanyViewModel> _companies;
        private Command _selectCompanyCommand;
        private Command _refreshCompaniesCommand;
        private AsyncCommand _thresholdReachedCommand;

        public bool IsRefreshing
        {
            get
            {
                return _isRefreshing;
            }
            set
            {
                SetProperty(ref _isRefreshing, value);
            }
        }

        public bool DisplayNoData
        {
            get { return _displayNoData; }
            set { SetProperty(ref _displayNoData, value); }
        }

        public ObservableCollection<CompanyViewModel> Companies
        {
            get
            {
                return _companies;
            }
            set
            {
                SetProperty(ref _companies, value);
            }
        }

        public CompaniesViewModel(ICompanyService companyService, IUserCompanyPreferenceService userCompanyPreferenceService,
            INavigationService navigationService, INotificationRegistrationService notificationRegistrationService)
        {
            _companyService = companyService;
            _userCompanyPreferenceService = userCompanyPreferenceService;
            _notificationRegistrationService = notificationRegistrationService;
            _navigationService = navigationService;

            SelectCompanyCommand = new Command(ExecuteSelectCompany, CanExecuteSelectCompany);
            RefreshCompaniesCommand = new Command(RefreshCompanies, CanExecuteRefreshCompanies);
            ThresholdReachedCommand = new AsyncCommand(ThresholdReached, CanExecuteThresholdReached);
            PageTitle = Resources.AppStrings.ChooseOrganization;
            Companies = new ObservableCollection<CompanyViewModel>();

            InitializeCompaniesList();
        }

        /// <summary>
        /// Started without awaiting from the constructor and the refresh command. The counters are
        /// reset first so the load restarts at page 1, and the list is cleared only after the
        /// await, so the old items stay visible until the new page arrives.
        /// </summary>
        private async void InitializeCompaniesList()
        {
            try
            {
                _nextPageToLoad = 1;
                _lastLoadedCount = 0;

                var companies = await LoadCompanies(_nextPageToLoad);
                Companies.Clear();

                foreach (var company in companies)
                {
                    Companies.Add(company);
                }
            }
            finally
            {
                IsRefreshing = false;
            }
        }

        private async Task<List<CompanyViewModel>> LoadCompanies(int pageToLoad)
        {
            var companyMapper = new CompanyMapper();
            // For example, if page 1 returns 20 companies of which 3 are not memberships,
            // _nextPageToLoad becomes 2, _lastLoadedCount becomes 20, and 17 view models are
            // returned.
            var companies = await _companyService.GetCompanies(pageToLoad);

            if (companies.IsSuccess)
            {
                _nextPageToLoad++;

                // Counted before filtering, so a full server page keeps paging going even when
                // non-members are removed from it.
                _lastLoadedCount = companies.Value.Count();

                //Companies that user are not Company Administrator or Regular Group Member if return
                //or user has no company associated we display No Data Message Label
                var filteredCompanies = companies.Value.Where(x => x.IsAtLeastRegularMember);

                if (filteredCompanies.Count() != 0)
                {
                    DisplayNoData = false;

                    IsRefreshing = false;

                    return new List<CompanyViewModel>(filteredCompanies.ToList().Select(i =>
                    {
                        return companyMapper.MapModelToViewModel(i);
                    }));
                }
            }
            else
            {
                // On failure the counters keep their values, so a threshold hit after an earlier
                // full page requests the same page again.
                _navigationService.DisplayMessage(companies.GetErrorMessages());
            }
            // Reached on failure and on an empty filtered page. The no-data label is shown only for
            // the first page, so earlier pages stay in view while paging.
            DisplayNoData = pageToLoad == 1;
            IsRefreshing = false;

            return new List<CompanyViewModel>();
        }

        private bool CanExecuteSelectCompany(object selectedItem)
        {
            // The parameter is cast directly, so the command expects a CompanyViewModel as its
            // parameter.
            return ((CompanyViewModel)selectedItem).CanOpen;
        }

        private async void ExecuteSelectCompany(object selectedItem)
        {
            var mapper = new CompanyMapper();
            // The current company must be set first, because RefreshUserPreferences reads its
            // UserCompanyId. It is stored as the server returns it, with the member's role flags.
            var companyResponse = await _companyService.GetCompany(((CompanyViewModel)selectedItem).ID);
            // If the fetch fails, the list's own view model is mapped back to a model and stored
            // instead.
            LanrinexHelper.SetCurrentCompany(companyResponse.IsSuccess ? companyResponse.Value.FirstOrDefault() : mapper.MapViewModelToModel((CompanyViewModel)selectedItem));

            await RefreshUserPreferences();
        }

        private async Task RefreshUserPreferences()
        {
            // The preferences are fetched for the UserCompanyId of the company just stored by
            // ExecuteSelectCompany.
            var fetchUserPreferencesResult = await _userCompanyPreferenceService.GetByUserCompany(LanrinexHelper.GetCurrentCompany().UserCompanyId);
            if (fetchUserPreferencesResult.IsSuccess)
            {
                LanrinexHelper.SetCurrentUserCompanyPreferences(fetchUserPreferencesResult.Value);
                if (LanrinexHelper.GetCurrentCompany().SubscriptionInformation.ExpirationProcessed)
                {
                    // The registration is not awaited, and the main page is replaced at once with
                    // TrialExpiredPage.
                    TaskUtilities.FireAndForgetSafeAsync(_notificationRegistrationService.RegisterDeviceAsync(new string[] { "-1" }));
                    App.Current.MainPage = new TrialExpiredPage();
                }
                else
                {
                    // The tag is the current user's UserCompanyId when push notifications are
                    // active in the loaded preferences, and "-1" otherwise; navigation to the main
                    // page happens only after a successful registration.
                    var notificationRegistrationResult = await _notificationRegistrationService.RegisterDeviceAsync(new string[] { LanrinexHelper.GetCurrentUserCompanyPreferences().IsPushNotificationActive ? LanrinexHelper.GetCurrentUser().UserCompanyId.ToString() : "-1" });
                    if (notificationRegistrationResult.IsSuccess)
                    {
                        TaskUtilities.FireAndForgetSafeAsync(_navigationService.NavigateToPage(TargetPage.Main, false));
                    }
                    else
                    {
                        _navigationService.DisplayMessage(fetchUserPreferencesResult.GetErrorMessages());
                    }
                }
            }
            else
            {
                _navigationService.DisplayMessage(fetchUserPreferencesResult.GetErrorMessages());
            }
        }

        public Command SelectCompanyCommand
        {
            get
            {
                return _selectCompanyCommand;
            }
            set
            {
                SetProperty(ref _selectCompanyCommand, value);
            }
        }

        private void RefreshCompanies()
        {
            InitializeCompaniesList();
        }

        private bool CanExecuteRefreshCompanies()
        {
            // IsBusy comes from the base view model.
            return !IsBusy;
        }

        public Command RefreshCompaniesCommand
        {
            get
            {
                return _refreshCompaniesCommand;
            }
            set
            {
                SetProperty(ref _refreshCompaniesCommand, value);
            }
        }

        public AsyncCommand ThresholdReachedCommand
        {
            get
            {
                return _thresholdReachedCommand;
            }
            set
            {
                SetProperty(ref _thresholdReachedCommand, value);
            }
        }

        private bool CanExecuteThresholdReached()
        {
            // Paging continues only after a page holding exactly 20 items before filtering, so a
            // shorter page or a failed first load stops further requests.
            return _lastLoadedCount == 20;
        }

        private async Task ThresholdReached()
        {
            try
            {
                // Appends the next page to the existing items rather than replacing them; an empty
                // result adds nothing.
                var companies = await LoadCompanies(_nextPageToLoad);
                foreach (var company in companies)
                {
                    Companies.Add(company);
                }
            }
            finally
            {
                IsRefreshing = false;
            }
        }
    }
}
