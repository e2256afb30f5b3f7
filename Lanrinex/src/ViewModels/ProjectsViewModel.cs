/*
 * Keeps a paged list of the current user's company projects that the server keeps up to date. The
 * constructor starts loading page 1 and registers on the company hub without waiting for either. A
 * refresh reloads from page 1 under a semaphore, and the list's threshold command adds later pages
 * while the last page came back full. Each loaded project is registered on the project hub, so
 * pushed code, color and client changes update matching rows on the main thread. Company hub
 * events reload the list on creation and remove a row on deletion.
 */
using Microsoft.AspNet.SignalR.Client;
using Lanrinex.Mappers;
using Lanrinex.Models;
using Lanrinex.Services;
using Lanrinex.Services.Interfaces;
using Lanrinex.Support;
using Lanrinex.ViewModels.Lookups;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Lanrinex.ViewModels
{
    class ProjectsViewModel : BaseViewModel
    {
        private readonly IProjectService _projectService;
        private readonly INavigationService _navigationService;

        private bool _isBusy = false;
        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }
            set
            {
                SetProperty(ref _isBusy, value);
                // Loads turn IsBusy on and off, so command states are queried again here. This
                // lets the load-more command turn off during a load and back on afterwards. It
                // also means the commands must exist before anything sets IsBusy.
                RefreshCanExecuteCommand();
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

        /// <summary>
        /// This is read from the current company's role on each get. It has no setter and raises no
        /// change notification, so a binding keeps the value it read first.
        /// </summary>
        public bool IsAddButtonVisible
        {
            get
            {
                return LanrinexHelper.GetCurrentCompany().IsAtLeastProjectManager;
            }
        }

        private ObservableCollection<LookupProjectViewModel> _projects;
        public ObservableCollection<LookupProjectViewModel> Projects
        {
            get
            {
                return _projects;
            }
            set
            {
                SetProperty(ref _projects, value);
            }
        }

        /// <summary>
        /// This is the size of the last successful page, and load-more uses it to decide whether a
        /// next page may exist; it is 0 after a reset.
        /// </summary>
        private int _lastLoadedCount;
        /// <summary>
        /// This starts at 1 and goes up only after a successful response, so a failed request asks
        /// for the same page next time.
        /// </summary>
        private int _nextPageToLoad;
        /// <summary>
        /// This semaphore has one slot, so only one InitializeProjectsList clears and refills the
        /// list at a time. For example, a pull-to-refresh and a projectCreated event can each start
        /// one. Only InitializeProjectsList takes it.
        /// </summary>
        private readonly System.Threading.SemaphoreSlim _reloadLock = new System.Threading.SemaphoreSlim(1, 1);

        void RefreshCanExecuteCommand()
        {
            RefreshProjectsCommand.ChangeCanExecute();
            ThresholdReachedCommand.RaiseCanExecuteChanged();
            SelectProjectCommand.RaiseCanExecuteChanged();
        }

        public ProjectsViewModel(IProjectService projectService, INavigationService navigationService)
        {
            _projectService = projectService;
            _navigationService = navigationService;

            // The commands are created before Projects is assigned and before loading starts,
            // because the IsBusy setter dereferences them.
            RefreshProjectsCommand = new Command(RefreshProjects, CanExecuteRefreshProjects);
            ThresholdReachedCommand = new AsyncCommand(ThresholdReached, CanExecuteThresholdReached);
            SelectProjectCommand = new AsyncCommand<LookupProjectViewModel>(ExecuteSelectEntry, CanExecuteSelectEntry);
            AddProjectCommand = new AsyncCommand(ExecuteAddProject, CanExecuteAddProject);
            
            Projects = new ObservableCollection<LookupProjectViewModel>();

            // Load projects during the instanciation of this viewmodel
            TaskUtilities.FireAndForgetSafeAsync(InitializeProjectsList());

            // Register Signalr
            TaskUtilities.FireAndForgetSafeAsync(RegisterCompany());
        }

        private async Task InitializeProjectsList()
        {
            await _reloadLock.WaitAsync();
            try
            {
                IsBusy = true;

                // Paging is reset so a reload always starts at page 1. Setting the last count to 0
                // keeps load-more off until page 1 comes back.
                _nextPageToLoad = 1;
                _lastLoadedCount = 0;

                // The list is cleared before the request, so LoadProjects sees zero rows and shows
                // the no-data state if page 1 is empty or fails.
                Projects.Clear();
                var projects = await LoadProjects(_nextPageToLoad);
                foreach (LookupProjectViewModel project in projects)
                {
                    Projects.Add(project);

                    // Each project is registered on the project hub one after another, awaiting
                    // each call, so that hub events for it reach this list.
                    await RegisterProject(project.ID, LanrinexHelper.GetCurrentUser().Email);
                }
            }
            finally
            {
                IsBusy = false;
                _reloadLock.Release();
            }
        }

        private async Task<ObservableCollection<LookupProjectViewModel>> LoadProjects(int pageToLoad)
        {
            try
            {
                IsBusy = true;
                var projectMapper = new ProjectMapper();
                // The page is requested for the current user's UserCompanyId, and the given page
                // number is sent as is.
                var response = await _projectService.GetProjectsByMember(LanrinexHelper.GetCurrentUser().UserCompanyId, pageToLoad);
                if (response.IsSuccess)
                {
                    _nextPageToLoad++;
                    _lastLoadedCount = response.Value.Count;
                    // A successful but empty page falls through to the DisplayNoData check below,
                    // and the returned collection is empty.
                    if (_lastLoadedCount > 0)
                    {
                        DisplayNoData = false;
                        return new ObservableCollection<LookupProjectViewModel>(response.Value.Select(i => projectMapper.MapModelToViewModel(i)).ToList());
                    }
                }
                else
                {
                    _navigationService.DisplayMessage(response.GetErrorMessages());
                }

                // This is reached both when a page comes back empty and when the request fails. The
                // no-data state is shown only when no projects are in the list.
                DisplayNoData = Projects.Count == 0;

                return new ObservableCollection<LookupProjectViewModel>();
            }
            finally
            {
                IsBusy = false;
            }
        }

        #region SignalR

        /// <summary>
        /// Handlers are subscribed only when both hub proxies exist; if either is null, no event is
        /// handled. The company hub carries creation and deletion, and the project hub carries
        /// changes to single projects.
        /// </summary>
        protected async override void InitializeSignalR()
        {
            IHubProxy hubProxyProject = SignalRClient.GetLanrinexHub(SignalRClient.HubName.Company);
            IHubProxy hubProxyTimeEntry = SignalRClient.GetLanrinexHub(SignalRClient.HubName.Project);

            if (hubProxyProject != null && hubProxyTimeEntry != null)
            {
                hubProxyProject.On<int>("projectCreated", (projectId) =>
                {
                    ProjectCreated(projectId);
                });

                hubProxyProject.On<int>("projectDeleted", (projectId) =>
                {
                    ProjectDeleted(projectId);
                });

                // Events for projects not in the list are ignored by the handlers below, because
                // those handlers look the row up by ID first.
                hubProxyTimeEntry.On<int, string>("projectCodeModified", (projectId, code) =>
                {
                    ProjectCodeModified(projectId, code);
                });
                hubProxyTimeEntry.On<int, string>("projectColorModified", (projectId, color) =>
                {
                    ProjectColorModified(projectId, color);
                });
                hubProxyTimeEntry.On<int, int, string>("projectClientModified", (projectId, clientId, clientName) =>
                {
                    ProjectClientModified(projectId, clientId, clientName);
                });
            }
        }

        private async Task RegisterCompany()
        {
            await SignalRClient.Register(SignalRClient.HubName.Company, LanrinexHelper.GetCurrentUser().Email, LanrinexHelper.GetCurrentCompany().ID);
        }

        /// <summary>
        /// Register the user to a project that it is browsing
        /// </summary>
        private async Task RegisterProject(int projectId, string username)
        {
            await SignalRClient.Register(SignalRClient.HubName.Project, username, projectId);
        }

        /// <summary>
        /// Unregister the user to project that it is leaving
        /// </summary>
        private async Task UnRegisterProject(int projectId)
        {
            await SignalRClient.UnRegister(SignalRClient.HubName.Project, projectId);
        }
        private void ProjectCodeModified(int projectId, string code)
        {
            // The row is looked up and changed inside a main-thread callback, so the bound
            // collection and its items are only touched on the main thread.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                var LookupProjectViewModel = Projects.FirstOrDefault(x => x.ID == projectId);
                if (LookupProjectViewModel != null)
                {
                    // The code sent with the event is written to the row's Name property.
                    LookupProjectViewModel.Name = code;
                }
            });
        }
        private void ProjectColorModified(int projectId, string color)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                var LookupProjectViewModel = Projects.FirstOrDefault(x => x.ID == projectId);
                if (LookupProjectViewModel != null)
                {
                    LookupProjectViewModel.DisplayColor = color;
                }
            });
        }
        private void ProjectClientModified(int projectId, int clientId, string clientName)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                var LookupProjectViewModel = Projects.FirstOrDefault(x => x.ID == projectId);
                if (LookupProjectViewModel != null)
                {
                    // Only the client name is written to the row.
                    LookupProjectViewModel.CustomerName = clientName;
                }
            });
        }
        private void ProjectCreated(int projectId)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // The whole list is reloaded rather than one project being inserted. This also
                // resets paging to page 1 and re-registers every loaded project.
                RefreshProjects();
            });
        }
        private void ProjectDeleted(int projectId)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // Unregistering from the project hub starts without waiting and runs whether or
                // not the row is found.
                TaskUtilities.FireAndForgetSafeAsync(UnRegisterProject(projectId));

                var LookupProjectViewModel = Projects.FirstOrDefault(X => X.ID == projectId);
                if (LookupProjectViewModel != null)
                {
                    Projects.Remove(LookupProjectViewModel);
                    // Removing the last row switches to the no-data state.
                    if (Projects.Count == 0)
                    {
                        DisplayNoData = true;
                    }
                }
            });
        }
        #endregion

        #region Refresh Projects Command

        Command _refreshProjectsCommand;
        /// <summary>
        /// Command to get the projects again
        /// </summary>
        public Command RefreshProjectsCommand
        {
            get { return _refreshProjectsCommand; }
            set { SetProperty(ref _refreshProjectsCommand, value); }
        }


        /// <summary>
        /// This always returns true, so a refresh is never blocked by a load in progress; the
        /// reload lock makes overlapping reloads wait their turn.
        /// </summary>
        private bool CanExecuteRefreshProjects()
        {
            return true;
        }

        private void RefreshProjects()
        {
            // The pull-to-refresh indicator is reset at once, while the reload keeps running in
            // the background.
            IsRefreshing = false;
            TaskUtilities.FireAndForgetSafeAsync(InitializeProjectsList());
        }

        #endregion

        #region Load More Projects Command
        AsyncCommand _thresholdReachedCommand;
        public AsyncCommand ThresholdReachedCommand
        {
            get { return _thresholdReachedCommand; }
            set { SetProperty(ref _thresholdReachedCommand, value); }
        }

        /// <summary>
        /// More pages are requested only while the last page came back full and no page is
        /// loading. For example, 45 projects load as 20, 20 and then 5, and after the page of 5
        /// this returns false so scrolling stops loading.
        /// </summary>
        bool CanExecuteThresholdReached() => _lastLoadedCount == 20 && !IsBusy;

        /// <summary>
        /// This takes the page number from _nextPageToLoad, then appends and registers each
        /// returned project. IsBusy stays true for the whole time, so the command reports that it
        /// cannot run again until it finishes.
        /// </summary>
        async Task ThresholdReached()
        {
            try
            {
                IsBusy = true;

                var nextResult = await LoadProjects(_nextPageToLoad);
                foreach (LookupProjectViewModel project in nextResult)
                {
                    Projects.Add(project);
                    await RegisterProject(project.ID, LanrinexHelper.GetCurrentUser().Email);
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        #endregion

        #region Select Project Command
        AsyncCommand<LookupProjectViewModel> _selectProjectCommand;
        public AsyncCommand<LookupProjectViewModel> SelectProjectCommand
        {
            get { return _selectProjectCommand; }
            set { SetProperty(ref _selectProjectCommand, value); }
        }
        /// <summary>
        /// This always returns true, but ExecuteSelectEntry reads selectedProject.ID, so the
        /// argument must not be null.
        /// </summary>
        bool CanExecuteSelectEntry(LookupProjectViewModel selectedProject) => true;

        async Task ExecuteSelectEntry(LookupProjectViewModel selectedProject)
        {
            // This navigates to the detail page for the selected project's ID.
            await _navigationService.NavigateToPage(TargetPage.ProjectDetail, true, selectedProject.ID, 0);
        }
        #endregion

        #region Add Project Command
        AsyncCommand _addProjectCommand;
        public AsyncCommand AddProjectCommand
        {
            get { return _addProjectCommand; }
            set { SetProperty(ref _addProjectCommand, value); }
        }
        bool CanExecuteAddProject()
        {
            return true;
        }

        async Task ExecuteAddProject()
        {
            // This only opens the edit popup and does not change the list itself.
            await _navigationService.DisplayPopup(TargetPopup.ProjectEdit, null, 0);
        }

        #endregion

        #region Imported methode

        /// <summary>
        /// Quand un projet est supprimé par un autre menbre, on prend en charge la mise à jour de la liste des projets
        /// </summary>
        /// <param name="deletedProjectDetailViewModel"></param>
        public void OnProjectDeleted(ProjectDetailViewModel deletedProjectDetailViewModel)
        {
            // This removes the row with the same ID on the caller's thread. Unlike ProjectDeleted,
            // it does not unregister from the project hub and does not update DisplayNoData.
            var projectToRemove = Projects.FirstOrDefault(X => X.ID == deletedProjectDetailViewModel.ID);
            if (projectToRemove != null)
            {
                Projects.Remove(projectToRemove);
            }
        }

        #endregion
    }
}
