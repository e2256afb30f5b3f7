/*
 * Holds the state and commands behind a search page that shows either the user's recent search
 * terms or grouped project and task results for the current term. The constructor starts loading
 * recent terms without awaiting them. SearchCommand and recent-term selection run LoadSearch,
 * which clears GroupedItems and fills it from the project service and then the card service. The
 * display flags decide which panel and empty-state message are visible. RefreshPageCommand reruns
 * whichever of the two loads matches the current term.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Lanrinex.Mappers;
using Lanrinex.Models;
using Lanrinex.Resources;
using Lanrinex.Services;
using Lanrinex.Services.Interfaces;
using Lanrinex.Support;
using Lanrinex.Support.EventToCommand;
using Xamarin.Forms;

namespace Lanrinex.ViewModels
{
    public class SearchViewModel : BaseViewModel
    {
        private readonly INavigationService _navigationService;
        private readonly IProjectService _projectService;
        private readonly IRecentSearchTermsService _recentSearchTermsService;
        private readonly ICardService _cardService;
        /// <summary>
        /// Cleared after every refresh attempt, including one skipped because a load is already
        /// running.
        /// </summary>
        private bool _isRefreshing;
        private string _searchTerm;
        private bool _displaySearch;
        private bool _displaySearchNoData;
        private bool _displayRecentSearchNoData;
        private bool _displayNotRecentSearchNoData;
        private ObservableCollection<GroupedSearchItemViewModel> _groupedItems;
        private ObservableCollection<string> _recentSearches;
        private AsyncCommand _searchCommand;
        private AsyncCommand _refreshPageCommand;
        private AsyncCommand<SearchProjectViewModel> _selectProjectCommand;
        private AsyncCommand<SearchTaskViewModel> _selectTaskCommand;
        private AsyncCommand<string> _selectRecentSearchCommand;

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
        public string SearchTerm
        {
            get
            {
                return _searchTerm;
            }
            set
            {
                SetProperty(ref _searchTerm, value);
            }
        }

        /// <summary>
        /// True shows the results panel; false shows the recent-searches panel.
        /// </summary>
        public bool DisplaySearch
        {
            get
            {
                return _displaySearch;
            }
            set
            {
                SetProperty(ref _displaySearch, value);
                // DisplayRecentSearch has no backing field and is computed from _displaySearch, so
                // its change must be raised here by hand.
                OnPropertyChanged(nameof(DisplayRecentSearch));
            }
        }

        /// <summary>
        /// Always the inverse of DisplaySearch, so the two panels are never shown at the same time.
        /// </summary>
        public bool DisplayRecentSearch => !_displaySearch;

        public bool DisplaySearchNoData
        {
            get
            {
                return _displaySearchNoData;
            }
            set
            {
                SetProperty(ref _displaySearchNoData, value);
            }
        }

        public bool DisplayRecentSearchNoData
        {
            get
            {
                return _displayRecentSearchNoData;
            }
            set
            {
                SetProperty(ref _displayRecentSearchNoData, value);
                // DisplayNotRecentSearchNoData's getter is derived from this property, so bindings
                // to it only update when this notification is raised.
                OnPropertyChanged(nameof(DisplayNotRecentSearchNoData));
            }
        }

        public bool DisplayNotRecentSearchNoData
        {
            get
            {
                return !DisplayRecentSearchNoData;
            }
            set
            {
                SetProperty(ref _displayNotRecentSearchNoData, value);
            }
        }

        public ObservableCollection<GroupedSearchItemViewModel> GroupedItems
        {
            get
            {
                return _groupedItems;
            }
            set
            {
                SetProperty(ref _groupedItems, value);
            }
        }

        public ObservableCollection<string> RecentSearches
        {
            get
            {
                return _recentSearches;
            }
            set
            {
                SetProperty(ref _recentSearches, value);
            }
        }

        /// <summary>
        /// Commands are created before the first load starts so they exist as soon as the page
        /// binds.
        /// </summary>
        public SearchViewModel(IProjectService projectService, ICardService cardService, IRecentSearchTermsService recentSearchTermsService, INavigationService navigationService)
        {
            _projectService = projectService;
            _cardService = cardService;
            _recentSearchTermsService = recentSearchTermsService;
            PageTitle = AppStrings.Menu_Search;
            _navigationService = navigationService;

            RefreshPageCommand = new AsyncCommand(RefreshPage);
            SearchCommand = new AsyncCommand(ExecuteSearch);
            SelectProjectCommand = new AsyncCommand<SearchProjectViewModel>(ExecuteSelectProject);
            SelectTaskCommand = new AsyncCommand<SearchTaskViewModel>(ExecuteSelectTask);
            SelectRecentSearchCommand = new AsyncCommand<string>(ExecuteSelectRecentSearch);

            // GroupedItems is created once and then cleared and refilled in place by LoadSearch.
            // RecentSearches stays null until InitializeRecentSearch completes.
            GroupedItems = new ObservableCollection<GroupedSearchItemViewModel>();
            // Not awaited, so the constructor returns before the recent terms arrive.
            TaskUtilities.FireAndForgetSafeAsync(InitializeRecentSearch());
        }

       /// <summary>
       /// Resets the page to its recent-searches state. On success it rebuilds RecentSearches from
       /// the service's items, sets the empty-state flag, hides results and clears SearchTerm. On
       /// failure it shows the error and changes no state.
       /// </summary>
       private async Task InitializeRecentSearch()
        {
            var recentSearchResponse = await _recentSearchTermsService.GetRecentSearch();

            if (recentSearchResponse.IsSuccess)
            {
                if (recentSearchResponse.Value.Count > 0)
                {
                    DisplayRecentSearchNoData = false;
                    RecentSearches = new ObservableCollection<string>(
                        recentSearchResponse.Value.Select(x => x.SearchTerm).ToList());
                }
                else
                {
                    DisplayRecentSearchNoData = true;
                    RecentSearches = new ObservableCollection<string>();
                }

                DisplaySearch = false;
                SearchTerm = string.Empty;
            }
            else
            {
                _navigationService.DisplayMessage(recentSearchResponse.GetErrorMessages());
            }
        }

        /// <summary>
        /// fromRecentSearch is true for a refresh or a tapped recent term, so those searches are
        /// not saved again. Only a typed search via SearchCommand passes false and is recorded.
        /// </summary>
        private async Task LoadSearch(bool fromRecentSearch)
        {
            try
            {
                IsBusy = true;
                // Switching to the results panel before loading also hides the recent list,
                // because of DisplaySearch's setter.
                DisplaySearch = true;
                GroupedItems.Clear();
                // Projects load before tasks, so when both match, the project group is listed
                // first.
                await LoadProjects();
                await LoadTasks();
                // Also true when both service calls failed, since a failed call adds no group.
                DisplaySearchNoData = GroupedItems.Count == 0;
                if (!fromRecentSearch)
                {
                   await _recentSearchTermsService.Save(SearchTerm);
                }
            }
            finally
            {
                // Runs even if a service call throws, so IsBusy cannot stay stuck and block
                // RefreshPage.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Adds at most one group, and only when the search returns at least one project. The
        /// search is scoped to the current user's UserCompanyId.
        /// </summary>
        private async Task LoadProjects()
        {
            var projectMapper = new ProjectMapper();
            var searchResult = await _projectService.GetProjectsMemberByName(SearchTerm, LanrinexHelper.GetCurrentUser().UserCompanyId);

            if (searchResult.IsSuccess)
            {
                if (searchResult.Value.Count > 0)
                {
                    var viewModel = new GroupedSearchItemViewModel
                    {
                        Name = GetGroupingTypeTitle(SearchResultType.Project),
                        Projects = new ObservableCollection<SearchProjectViewModel>(),
                    };

                    var searchedProjects = searchResult.Value.Select(p => projectMapper.MapModelToSearchProjectViewModel(p));
                    foreach (var project in searchedProjects)
                    {
                        viewModel.Projects.Add(project);
                    }

                    GroupedItems.Add(viewModel);
                }
            }
            else
            {
                // A failure here only shows a message; LoadSearch still goes on to LoadTasks.
                _navigationService.DisplayMessage(searchResult.GetErrorMessages());
            }
        }

        /// <summary>
        /// Mirrors LoadProjects for cards: adds a Tasks group only when at least one card matches
        /// the term, and shows an error otherwise.
        /// </summary>
        private async Task LoadTasks()
        {
            var cardMapper = new CardMapper();
            var searchResult = await _cardService.GetCardsByTitle(SearchTerm);

            if (searchResult.IsSuccess)
            {
                if (searchResult.Value.Count > 0)
                {
                    var viewModel = new GroupedSearchItemViewModel
                    {
                        Name = GetGroupingTypeTitle(SearchResultType.Task),
                        Tasks = new ObservableCollection<SearchTaskViewModel>(),
                    };

                    var searchedCards = searchResult.Value.Select(p => cardMapper.MapModelToSearchTaskViewModel(p));
                    foreach (var card in searchedCards)
                    {
                        viewModel.Tasks.Add(card);
                    }

                    GroupedItems.Add(viewModel);
                }
            }
            else
            {
                _navigationService.DisplayMessage(searchResult.GetErrorMessages());
            }
        }

        /// <summary>
        /// Returns the empty string for any value other than the two handled cases.
        /// </summary>
        private string GetGroupingTypeTitle(SearchResultType type)
        {
            var title = string.Empty;
            switch (type)
            {
                case SearchResultType.Project:
                    title = AppStrings.Projects;
                    break;
                case SearchResultType.Task:
                    title = AppStrings.Tasks;
                    break;
            }

            return title;
        }
        #region Commands
        public AsyncCommand SearchCommand
        {
            get
            {
                return _searchCommand;
            }
            set
            {
                SetProperty(ref _searchCommand, value);
            }
        }
        /// <summary>
        /// Searches need at least two characters. A null term makes the comparison false, so "a" or
        /// null does nothing while "ab" runs a search.
        /// </summary>
        private async Task ExecuteSearch()
        {
            if (SearchTerm?.Length >= 2)
            {
                await LoadSearch(false);
            }
        }

        public AsyncCommand RefreshPageCommand
        {
            get
            {
                return _refreshPageCommand;
            }
            set
            {
                SetProperty(ref _refreshPageCommand, value);
            }
        }
        /// <summary>
        /// A refresh while a load is running is dropped rather than queued.
        /// </summary>
        private async Task RefreshPage()
        {
            if (IsBusy)
            {
                IsRefreshing = false;
                return;
            }

            // With a term present, the same search is rerun without saving it again. With an empty
            // or null term, the recent list is reloaded instead.
            if (!string.IsNullOrEmpty(SearchTerm))
            {
                await LoadSearch(true);
            }
            else
            {
                await InitializeRecentSearch();
            }

            IsRefreshing = false;
        }

        public AsyncCommand<SearchProjectViewModel> SelectProjectCommand
        {
            get
            {
                return _selectProjectCommand;
            }
            set
            {
                SetProperty(ref _selectProjectCommand, value);
            }
        }
        private async Task ExecuteSelectProject(SearchProjectViewModel selectedProject)
        {
            // Opens the project's detail page using the tapped item's ID.
            await _navigationService.NavigateToPage(TargetPage.ProjectDetail, true, selectedProject.ID, 0);
        }

        public AsyncCommand<SearchTaskViewModel> SelectTaskCommand
        {
            get
            {
                return _selectTaskCommand;
            }
            set
            {
                SetProperty(ref _selectTaskCommand, value);
            }
        }
        private async Task ExecuteSelectTask(SearchTaskViewModel selectedTask)
        {
            // Opens the card editor for the tapped task, starting on the CardInfo section.
            await _navigationService.NavigateToPage(TargetPage.CardEdit, true, selectedTask.ID, CardEditSelectIndex.CardInfo);
        }

        public AsyncCommand<string> SelectRecentSearchCommand
        {
            get
            {
                return _selectRecentSearchCommand;
            }
            set
            {
                SetProperty(ref _selectRecentSearchCommand, value);
            }
        }
        /// <summary>
        /// Putting the tapped term into SearchTerm first is needed because the loaders read the
        /// query from SearchTerm.
        /// </summary>
        private async Task ExecuteSelectRecentSearch(string terms)
        {
            SearchTerm = terms;
            await LoadSearch(true);
        }
        #endregion

        /// <summary>
        /// Within this class it only selects the title for each results group.
        /// </summary>
        public enum SearchResultType
        {
            Project,
            Task
        }
    }
}
