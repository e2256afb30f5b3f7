/*
 * Shows the project items of one project in a popup list, one page at a time. The constructor
 * wires three commands and starts loading page 1. Refresh reloads from page 1 and replaces the
 * whole collection. The threshold command adds the next page while the previous page was full. The
 * commands and LoadProjectItems share IsBusy, _nextPageToLoad and _lastLoadedCount, and IsBusy
 * makes refresh and threshold skip while a load runs. Selecting a row hides the popup, tells the
 * listener, and marks the row so a second tap does nothing.
 */
namespace Lanrinex.ViewModels.Lookups
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using Lanrinex.Mappers;
    using Lanrinex.Models;
    using Lanrinex.Services.Interfaces;
    using Lanrinex.Support;
    using Lanrinex.Support.EventToCommand;
    using Xamarin.Forms;

    public class LookupProjectItemsViewModel : BaseViewModel
    {
        /// <summary>
        /// Receives the selected row.
        /// </summary>
        private ILookupProjectItemListener _lookupProjectItemListener;

        private readonly IProjectItemService _projectItemService;
        private readonly INavigationService _navigationService;

        /// <summary>
        /// Set once in the constructor and sent with every page request.
        /// </summary>
        private readonly int _projectId;

        private bool _displayNoData;
        public bool DisplayNoData
        {
            get
            {
                return _displayNoData;
            }

            set
            {
                SetProperty(ref _displayNoData, value);
            }
        }

        private bool _isRefreshing;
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

        /// <summary>
        /// Size of the last loaded page; a full page of 20 is what lets ThresholdReachedCommand
        /// ask for more.
        /// </summary>
        private int _lastLoadedCount;
        /// <summary>
        /// Starts at 1 on each reload and goes up by one after every successful response, even an
        /// empty one. A failed page is therefore asked for again under the same number.
        /// </summary>
        private int _nextPageToLoad;

        private ObservableCollection<LookupProjectItemViewModel> _projectItemsViewModels;
        public ObservableCollection<LookupProjectItemViewModel> ProjectItemViewModels
        {
            get
            {
                // Until the first load assigns the field, each read returns a new empty collection
                // that is not stored.
                return _projectItemsViewModels ?? new ObservableCollection<LookupProjectItemViewModel>();
            }

            set
            {
                SetProperty(ref _projectItemsViewModels, value);
            }
        }

        private RelayCommand _selectProjectItemCommand;
        public RelayCommand SelectProjectItemCommand
        {
            get { return _selectProjectItemCommand; }
            set { SetProperty(ref _selectProjectItemCommand, value); }
        }

        private Command _refreshProjectItemsCommand;
        public Command RefreshProjectItemsCommand
        {
            get { return _refreshProjectItemsCommand; }
            set { SetProperty(ref _refreshProjectItemsCommand, value); }
        }

        private Command _thresholdReachedCommand;
        public Command ThresholdReachedCommand
        {
            get { return _thresholdReachedCommand; }
            set { SetProperty(ref _thresholdReachedCommand, value); }
        }

        public LookupProjectItemsViewModel(ILookupProjectItemListener sender, IProjectItemService projectItemService, INavigationService navigationService, int projectId)
        {
            _lookupProjectItemListener = sender;
            _projectItemService = projectItemService;
            _navigationService = navigationService;
            _projectId = projectId;

            SelectProjectItemCommand = new RelayCommand(ExecuteSelectProjectItem);

            RefreshProjectItemsCommand = new Command(
                () =>
                {
                    // While a load runs, refresh only clears the pull-to-refresh spinner.
                    if (IsBusy)
                    {
                        IsRefreshing = false;
                        return;
                    }

                    // InitializeProjectItemsList is async void and is not awaited, so the spinner
                    // clears before the reload finishes.
                    InitializeProjectItemsList();
                    IsRefreshing = false;
                });

            // For example, after a page of 13 items the command can no longer run, so paging stops
            // until the next reload.
            ThresholdReachedCommand = new Command(
                async () =>
                {
                    if (IsBusy)
                    {
                        return;
                    }

                    foreach (var item in await LoadProjectItems(_nextPageToLoad))
                    {
                        ProjectItemViewModels.Add(item);
                    }
                }, 
                () => _lastLoadedCount == 20);

            // The first load starts from the constructor without being awaited.
            InitializeProjectItemsList();
        }

        /// <summary>
        /// Replaces the whole collection with page 1, so rows from later pages are gone after a
        /// refresh.
        /// </summary>
        private async void InitializeProjectItemsList()
        {
            _nextPageToLoad = 1;
            _lastLoadedCount = 0;

            ProjectItemViewModels = await LoadProjectItems(_nextPageToLoad);
        }

        /// <summary>
        /// Loads one page and maps it to row view models. IsBusy stays true for the whole request.
        /// An empty page or a failure returns an empty list and, on the first page, shows the no-data state, and a
        /// failure also shows the service's messages.
        /// </summary>
        private async Task<ObservableCollection<LookupProjectItemViewModel>> LoadProjectItems(int pageToLoad)
        {
            IsBusy = true;

            var mapper = new ProjectItemMapper();

            LanrinexResponse<List<ProjectItem>> result = await _projectItemService.GetProjectItems(_projectId, pageToLoad);

            if (result.IsSuccess)
            {
                _nextPageToLoad++;
                // Updated for every page, so an empty page stops further paging.
                _lastLoadedCount = result.Value.Count;
                if (result.Value.Count > 0)
                {
                    IsBusy = false;
                    DisplayNoData = false;

                    return new ObservableCollection<LookupProjectItemViewModel>(
                        result.Value.Select(
                            i => mapper.MapModelToViewModel(i)
                        ).ToList()
                    );
                }
            }
            else
            {
                _navigationService.DisplayMessage(result.GetErrorMessages());
            }

            // Only the first page turns the no-data state on. A later empty or failed page leaves
            // the rows already shown and the flag as they are.
            if (pageToLoad == 1)
            {
                DisplayNoData = true;
            }

            IsBusy = false;

            return new ObservableCollection<LookupProjectItemViewModel>();
        }

        /// <summary>
        /// Ignores anything that is not a project item row. IsDirty acts as a once-only guard for
        /// each row.
        /// </summary>
        private void ExecuteSelectProjectItem(object obj)
        {
            if (obj is LookupProjectItemViewModel projectItemViewModel)
            {
                if (projectItemViewModel.IsDirty)
                {
                    return;
                }

                // The popup is hidden before the listener hears of the choice.
                _navigationService.HideTopPopup();
                _lookupProjectItemListener.OnProjectItemSelected(projectItemViewModel);
                // The row is marked after the listener is notified, so further taps on it return
                // early.
                projectItemViewModel.IsDirty = true;
            }
        }

        /// <summary>
        /// Implemented by whatever opens this lookup. It is called at most once for each row
        /// instance.
        /// </summary>
        public interface ILookupProjectItemListener
        {
            void OnProjectItemSelected(LookupProjectItemViewModel selectedLookupProjectItemViewModel);
        }
    }
}
