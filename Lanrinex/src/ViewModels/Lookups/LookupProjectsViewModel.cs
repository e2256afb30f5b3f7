/*
 * Shows the current user's company projects in a picker popup, one page at a time and filtered by
 * FilterText. Filter and refresh both restart at page 1: they raise _loadVersion and clear the
 * same collection. The threshold command appends the next page while the previous page held 20
 * items. LoadProjects shares IsBusy and the paging counters with the commands. It drops any
 * response whose version changed while it was awaited, so an older page never mixes into newer
 * results. Selecting a row hides the popup and notifies the listener once. Clear only navigates
 * back.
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

    public class LookupProjectsViewModel : BaseViewModel
    {
        private ILookupProjectListener _lookupProjectListener;

        private readonly IProjectService _projectService;
        private readonly INavigationService _navigationService;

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
        /// Updated only from a response that is accepted. A value of 20 lets the threshold command
        /// run.
        /// </summary>
        private int _lastLoadedCount;
        /// <summary>
        /// Reset to 1 on each reload and raised after each accepted successful response.
        /// </summary>
        private int _nextPageToLoad;
        /// <summary>
        /// Raised on each filter or refresh; a page whose load began under an older value is dropped.
        /// </summary>
        private int _loadVersion;

        /// <summary>
        /// Read again at the start of every page request. Setting it does not reload by itself;
        /// FilterProjectsCommand does that.
        /// </summary>
        private string _filterText;
        public string FilterText
        {
            get { return _filterText; }
            set { SetProperty(ref _filterText, value); }
        }

        private ObservableCollection<LookupProjectViewModel> _projectViewModels;
        public ObservableCollection<LookupProjectViewModel> ProjectViewModels
        {
            get { return _projectViewModels; }
            set { SetProperty(ref _projectViewModels, value); }
        }

        private RelayCommand _selectProjectCommand;
        public RelayCommand SelectProjectCommand
        {
            get { return _selectProjectCommand; }
            set { SetProperty(ref _selectProjectCommand, value); }
        }

        private Command _filterProjectsCommand;
        public Command FilterProjectsCommand
        {
            get { return _filterProjectsCommand; }
            set { SetProperty(ref _filterProjectsCommand, value); }
        }

        private RelayCommand _clearCommand;
        public RelayCommand ClearCommand
        {
            get { return _clearCommand; }
            set { SetProperty(ref _clearCommand, value); }
        }

        private Command _refreshProjectsCommand;
        public Command RefreshProjectsCommand
        {
            get { return _refreshProjectsCommand; }
            set { SetProperty(ref _refreshProjectsCommand, value); }
        }

        private AsyncCommand _thresholdReachedCommand;
        public AsyncCommand ThresholdReachedCommand
        {
            get { return _thresholdReachedCommand; }
            set { SetProperty(ref _thresholdReachedCommand, value); }
        }

        public LookupProjectsViewModel(ILookupProjectListener sender, IProjectService projectService, INavigationService navigationService)
        {
            _lookupProjectListener = sender;
            _projectService = projectService;
            _navigationService = navigationService;

            SelectProjectCommand = new RelayCommand(ExecuteSelectProject);
            ClearCommand = new RelayCommand(ExecuteClearProject);

            // Has no IsBusy check. An older page still in flight is discarded through the version
            // bump instead.
            FilterProjectsCommand = new Command(
                () =>
                {
                    InitializeProjectList();
                });

            RefreshProjectsCommand = new Command(
                () =>
                {
                    // While a load runs, refresh only clears the spinner.
                    if (IsBusy)
                    {
                        IsRefreshing = false;
                        return;
                    }

                    // The returned Task is not awaited, so the spinner clears before the reload
                    // finishes.
                    InitializeProjectList();
                    IsRefreshing = false;
                });

            // Skips while a load runs and can execute only after a full page of 20. The page it
            // loads uses the current FilterText.
            ThresholdReachedCommand = new AsyncCommand(
                async () =>
                {
                    if (IsBusy)
                    {
                        return;
                    }

                    foreach (var item in await LoadProjects(_nextPageToLoad, FilterText))
                    {
                       ProjectViewModels.Add(item);
                    }

                },
                () => _lastLoadedCount == 20);

            // Create the projects list
            ProjectViewModels = new ObservableCollection<LookupProjectViewModel>();
            // The first load is passed to TaskUtilities.FireAndForgetSafeAsync instead of being
            // awaited.
            TaskUtilities.FireAndForgetSafeAsync(InitializeProjectList());
        }

        /// <summary>
        /// Raises the version first so any page still in flight is dropped. It then resets paging
        /// and empties the list in place, which keeps the bound collection object the same.
        /// </summary>
        async Task InitializeProjectList()
        {
            _loadVersion++;
            _nextPageToLoad = 1;
            _lastLoadedCount = 0;

            ProjectViewModels.Clear();

            foreach (var item in await LoadProjects(1, FilterText))
            {
                ProjectViewModels.Add(item);
            }
        }

        /// <summary>
        /// Fetches one page of the current user company's projects that match filterText. An empty
        /// page or a failure returns an empty list and, on the first page, shows no data, and a
        /// failure also shows the service's messages.
        /// </summary>
        private async Task<ObservableCollection<LookupProjectViewModel>> LoadProjects(int pageToLoad, string filterText)
        {
            IsBusy = true;

            var projectMapper = new ProjectMapper();
            // Captured before the request so the check after the await can tell whether a newer
            // reload started meanwhile.
            var loadVersion = _loadVersion;

            LanrinexResponse<List<Project>> result = await _projectService.GetProjectsByMember(LanrinexHelper.GetCurrentUser().UserCompanyId, pageToLoad, filterText);

            // For example, a page for filter "ab" starts under version 1, and typing "abc" raises
            // the version to 2. When the "ab" page returns, 1 differs from 2, so it comes back
            // empty and the counters stay unchanged.
            if (loadVersion != _loadVersion)
            {
                return new ObservableCollection<LookupProjectViewModel>();
            }

            if (result.IsSuccess)
            {
                _nextPageToLoad++;
                _lastLoadedCount = result.Value.Count;
                if (result.Value.Count > 0)
                {
                    IsBusy = false;
                    DisplayNoData = false;

                    return new ObservableCollection<LookupProjectViewModel>(
                        result.Value.Select(
                            i => projectMapper.MapModelToViewModel(i)
                        ).ToList()
                    );
                }
            }
            else
            {
                _navigationService.DisplayMessage(result.GetErrorMessages());
            }

            // Unlike the project item lookup, an empty or failed later page turns the no-data
            // state off rather than leaving it as it was.
            DisplayNoData = pageToLoad == 1;
            IsBusy = false;

            return new ObservableCollection<LookupProjectViewModel>();
        }

        /// <summary>
        /// Ignores anything that is not a project row. IsDirty lets each row be handed to the
        /// listener only once.
        /// </summary>
        private void ExecuteSelectProject(object obj)
        {
            if (obj is LookupProjectViewModel projectViewModel)
            {
                if (projectViewModel.IsDirty == true)
                {
                    return;
                }

                _navigationService.HideTopPopup();
                _lookupProjectListener.OnProjectSelected(projectViewModel);
                projectViewModel.IsDirty = true;
            }
        }

        /// <summary>
        /// Ignores its argument and does not notify the listener.
        /// </summary>
        private void ExecuteClearProject(object obj)
        {
            _navigationService.NavigateBack();
        }

        /// <summary>
        /// Implemented by whatever opens the project lookup.
        /// </summary>
        public interface ILookupProjectListener
        {
            void OnProjectSelected(LookupProjectViewModel selectedLookupProjectViewModel);
        }
    }
}
