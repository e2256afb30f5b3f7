/*
 * Backs a popup that pages through customers, optionally filtered by text, and reports the chosen
 * one to a listener. The first load, refresh and the filter command all go through
 * InitializeCustomersList, which bumps a load version and replaces the collection with page 1. The
 * threshold command appends the next page using the same filter. LoadCustomers compares the
 * version it started with against the current one after the request, so a response that returns
 * after a newer reload is dropped as null instead of overwriting fresher results.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Lanrinex.Models;
using Lanrinex.Mappers;
using Lanrinex.Services.Interfaces;
using Lanrinex.Support.EventToCommand;

namespace Lanrinex.ViewModels.Lookups
{
    public class LookupCustomersViewModel : BaseViewModel
    {
        public interface ILookupCustomerListener
        {
            void OnCustomerSelected(LookupCustomerViewModel selectedLookupCustomerViewModel);
        }

        #region Properties

        /// <summary>
        /// Set once in the constructor and called for each accepted selection.
        /// </summary>
        private ILookupCustomerListener _lookupCustomerListener;
        private readonly ICustomerService _customerService;
        private readonly INavigationService _navigationService;
        private readonly int _projectId;

        /// <summary>
        /// Sent with every page request, threshold loads included. Setting it alone does not
        /// reload; FilterCustomersCommand does.
        /// </summary>
        private string _filterText;
        public string FilterText
        {
            get => _filterText;

            set => SetProperty(ref _filterText, value);
        }

        private bool _displayNoData;
        public bool DisplayNoData
        {
            get => _displayNoData;

            set => SetProperty(ref _displayNoData, value);
        }

        private bool _IsRefreshing;
        public bool IsRefreshing
        {
            get => _IsRefreshing;

            set => SetProperty(ref _IsRefreshing, value);
        }

        /// <summary>
        /// _nextPageToLoad moves forward after every successful response, and _lastLoadedCount is
        /// the size of the last page that loaded and gates the threshold command.
        /// </summary>
        private int _lastLoadedCount;
        private int _nextPageToLoad;
        /// <summary>
        /// Incremented by each reload. LoadCustomers reads it before and after the request to tell
        /// whether it has been superseded.
        /// </summary>
        private int _loadVersion;

        private ObservableCollection<LookupCustomerViewModel> _CustomerViewModels;
        public ObservableCollection<LookupCustomerViewModel> CustomerViewModels
        {
            // Until a page has been assigned, each read returns a new empty collection without
            // storing it.
            get => _CustomerViewModels ?? (new ObservableCollection<LookupCustomerViewModel>());
            set => SetProperty(ref _CustomerViewModels, value);
        }
        #endregion

        #region Constructor

        public LookupCustomersViewModel(ILookupCustomerListener sender, ICustomerService customerService, INavigationService navigationService, int projectId)
        {
            _lookupCustomerListener = sender;
            _customerService = customerService;
            _navigationService = navigationService;
            _projectId = projectId;

            SelectCustomerCommand = new RelayCommand(ExecuteSelectCustomer);
            FilterCustomersCommand = new Command(ExecuteFilterCustomers);
            // Pull-to-refresh handler: while busy it only stops the spinner, otherwise it reloads
            // page 1 with the current filter.
            RefreshCustomersCommand = new Command(() =>
            {
                if (IsBusy)
                {
                    IsRefreshing = false;
                    return;
                }

                InitializeCustomersList();
                // InitializeCustomersList is async void, so this runs once the load reaches its
                // first await.
                IsRefreshing = false;
            });
            // Appends the next page for the current FilterText. A null result from a superseded
            // load falls back to an empty collection, so nothing is appended. The predicate allows
            // paging only after a page of exactly 20 customers.
            ThresholdReachedCommand = new Command(async () =>
            {
                // If is busy, do nothing
                if (IsBusy)
                    return;

                // Add retrieved items to customers list
                foreach (var customer in await LoadCustomers(_nextPageToLoad, FilterText) ?? new ObservableCollection<LookupCustomerViewModel>())
                    CustomerViewModels.Add(customer);

            }, () => (_lastLoadedCount == 20));

            // Loading starts during construction, and the collection is assigned when a current
            // response arrives.
            InitializeCustomersList();
        }

        #endregion

        #region Methods

        private async void InitializeCustomersList()
        {
            // Incrementing before the request marks every load still waiting as stale, a threshold
            // load among them.
            _loadVersion++;
            _nextPageToLoad = 1;
            _lastLoadedCount = 0;
            var customers = await LoadCustomers(_nextPageToLoad, FilterText);
            // Null means a newer reload began while this one waited; the collection is left alone
            // for that newer load to assign.
            if (customers != null)
                CustomerViewModels = customers;
        }
        /// <summary>
        /// Returns null for a superseded load, an empty collection for a failure or an empty page,
        /// and otherwise the mapped page.
        /// </summary>
        private async Task<ObservableCollection<LookupCustomerViewModel>> LoadCustomers(int pageToLoad, string filterText)
        {
            // Captured before the await. For example, a filter applied at version 1 moves it to 2,
            // and a second filter moves it to 3, so the version-2 response finds 3 and returns
            // null.
            var version = _loadVersion;
            //Indicate we are retrieving from the backend
            IsBusy = true;

            var customerMapper = new CustomerMapper();
            var response = await _customerService.GetCustomers(pageToLoad, filterText);

            // A newer reload has started since this request; its result is dropped.
            if (version != _loadVersion)
                return null;

            if (!response.IsSuccess)
            {
                _navigationService.DisplayMessage(response.GetErrorMessages());
                IsBusy = false;
                // Only a failing first page shows the empty state.
                DisplayNoData = pageToLoad == 1;
                return new ObservableCollection<LookupCustomerViewModel>();
            }

            // Counted before the size check, so an empty page still advances the counter.
            _nextPageToLoad++;
            if (response.Value.Count == 0)
            {
                _lastLoadedCount = 0;
                IsBusy = false;
                DisplayNoData = pageToLoad == 1;
                return new ObservableCollection<LookupCustomerViewModel>();
            }

            // Left unchanged on failure.
            _lastLoadedCount = response.Value.Count;
            IsBusy = false;
            DisplayNoData = false;
            return new ObservableCollection<LookupCustomerViewModel>(response.Value.Select(i => customerMapper.MapModelToViewModel(i)).ToList());
        }

        #endregion

        #region Command Methods

        public RelayCommand SelectCustomerCommand {
            get => _selectCustomerCommand;

            set => SetProperty(ref _selectCustomerCommand, value);
        }

        public Command FilterCustomersCommand
        {
            get => _filterCustomersCommand;
            set => SetProperty(ref _filterCustomersCommand, value);
        }

        public Command RefreshCustomersCommand {
            get => _refreshCustomersCommand;

            set => SetProperty(ref _refreshCustomersCommand, value);
        }
        public Command ThresholdReachedCommand
        {
            get => _thresholdReachedCommand;
            set => SetProperty(ref _thresholdReachedCommand, value);
        }

        /// <summary>
        /// Non-customer arguments are ignored, and IsDirty blocks a repeat selection of the same
        /// row.
        /// </summary>
        private void ExecuteSelectCustomer(object obj)
        {
            var customer = obj as LookupCustomerViewModel;

            // Get out if customer is null or dirty
            if (customer == null || customer.IsDirty) return;

            // The popup is hidden before the listener receives the row.
            _navigationService.HideTopPopup();
            _lookupCustomerListener.OnCustomerSelected(customer);
            customer.IsDirty = true;
        }

        /// <summary>
        /// Restarts at page 1 with whatever FilterText holds now, replacing the current rows.
        /// </summary>
        private void ExecuteFilterCustomers()
        {
            InitializeCustomersList();
        }
        #endregion

        #region Commands
        private RelayCommand _selectCustomerCommand;
        private Command _filterCustomersCommand;
        private Command _refreshCustomersCommand;
        private Command _thresholdReachedCommand;
        #endregion
    }
}
