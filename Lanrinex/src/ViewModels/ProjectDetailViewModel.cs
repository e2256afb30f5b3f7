/*
 * Drives the project detail page: it loads one project by ID, copies it onto its own properties
 * and keeps them in step with hub events. The constructor starts two tasks without waiting for
 * them. One loads the project and, on success, announces the work tab and registers the user on
 * the project hub. The other registers the user on the company hub. InitializeSignalR attaches
 * handlers for deletion, code and color events and keeps their handles so StopHubSubscriptions can
 * dispose them. The commands open the edit and member popups, delete the project after a
 * confirmation, broadcast tab changes through MessagingCenter and open the task creation page.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Client;
using Lanrinex.Mappers;
using Lanrinex.Services;
using Lanrinex.Services.Interfaces;
using Lanrinex.Support.EventToCommand;
using Syncfusion.XForms.TabView;
using Application = Xamarin.Forms.Application;
using Lanrinex.Support;
using Xamarin.Forms;
using Xamarin.Essentials;
using Lanrinex.Resources;
using Lanrinex.ViewModels.Lookups;

namespace Lanrinex.ViewModels
{
    public class ProjectDetailViewModel : BaseValidationViewModel
    {
        /// <summary>
        /// TabSelectionChanged casts the tab index straight to this enum, so Work must stay at
        /// index 0 and Time at index 1.
        /// </summary>
        public enum ProjectTabs { Work, Time };

        ProjectTabs _lastTabSelected;

        private readonly IProjectService _projectService;
        private readonly INavigationService _navigationService;

        private string _name;
        private string _projectColor;
        private bool _displayNoData;
        private bool _displayAddTask;
        private ObservableCollection<LookupBoardViewModel> _boards;
        private Command _ProjectEditCommand;
        private Command _ProjectAssignMembersCommand;
        private Command _ProjectDeleteCommand;
        private Command _tabSelectionChangedCommand;
        private RelayCommand _addTaskCommand;
        private AsyncCommand _actionSheetCommand;
        /// <summary>
        /// Holds the handles returned by the hub On calls; disposing a handle detaches its handler.
        /// InitializeSignalR fills the list and StopHubSubscriptions empties it.
        /// </summary>
        private readonly System.Collections.Generic.List<IDisposable> _hubSubscriptions = new System.Collections.Generic.List<IDisposable>();

        #region Properties

        public string Name
        {
            get => _name;
            set { SetProperty(ref _name, value); }
        }

        public string ProjectColor
        {
            get => _projectColor;
            set { SetProperty(ref _projectColor, value); }
        }

        public bool DisplayNoData
        {
            get => _displayNoData;
            set { SetProperty(ref _displayNoData, value); }
        }

        public bool DisplayAddTask
        {
            get => _displayAddTask;
            set { SetProperty(ref _displayAddTask, value); }
        }

        public ObservableCollection<LookupBoardViewModel> Boards
        {
            get => _boards;
            set { SetProperty(ref _boards, value); }
        }

        #endregion

        #region Constructor

        public ProjectDetailViewModel(int projectId, IProjectService projectService, INavigationService navigationService)
        {
            // State Management
            ID = projectId;

            // Services
            _projectService = projectService;
            _navigationService = navigationService;

            // Starts true to match the Work tab, which LoadProject announces once the project is
            // in place.
            DisplayAddTask = true;
            Boards = new ObservableCollection<LookupBoardViewModel>();

            // Commands
            TabSelectionChangedCommand = new Command(TabSelectionChanged);
            AddTaskCommand = new RelayCommand(AddTaskEntry);
            ProjectEditCommand = new Command(ProjectEdit);
            ProjectAssignMembersCommand = new Command(ProjectAssignMembers);
            ProjectDeleteCommand = new Command(ProjectDelete);
            ActionSheetCommand = new AsyncCommand(ActionSheetTriggered, CanExecuteActionSheet);

            // Load Data
            TaskUtilities.FireAndForgetSafeAsync(LoadProject());
            // Company registration does not wait for the project load. Project registration
            // happens only inside LoadProject, after a successful fetch.
            TaskUtilities.FireAndForgetSafeAsync(RegisterCompany());
        }

        #endregion

        public async Task LoadProject()
        {
            var projectMapper = new ProjectMapper();
            
            try
            {
                IsBusy = true;

                var lanrinexResponse = await _projectService.Get(ID);

                // On success the mapper copies the project's values onto this view model. On
                // failure the page is left and the service errors are shown.
                if (lanrinexResponse.IsSuccess)
                {
                    projectMapper.MapModelToViewModel(lanrinexResponse.Value, this);
                    
                    // Sent after the mapping, so listeners see the loaded project when the work
                    // tab is announced.
                    MessagingCenter.Send(this, "ProjectTasksTabSelected");
                    // Registers on the project hub with the current user's email as the user name
                    // and this project's ID.
                    await RegisterProject(ID, LanrinexHelper.GetCurrentUser().Email);
                }
                else
                {
                    _navigationService.NavigateBack();
                    _navigationService.DisplayMessage(lanrinexResponse.GetErrorMessages());
                }
            }
            finally
            {
                // IsBusy is cleared in finally, so an exception from the fetch or the registration
                // still ends the busy state.
                IsBusy = false;
            }
        }

        #region SignalR
        /// <summary>
        /// Handlers are attached only when both hub proxies exist; if either is null, nothing is
        /// subscribed. projectDeleted comes from the company hub, and the code and color events
        /// come from the project hub. Each handler compares the incoming ID with ID and ignores
        /// other projects.
        /// </summary>
        protected override void InitializeSignalR()
        {
            var companyHubProxy = SignalRClient.GetLanrinexHub(SignalRClient.HubName.Company);
            var projectHubProxy = SignalRClient.GetLanrinexHub(SignalRClient.HubName.Project);
            if (companyHubProxy != null && projectHubProxy != null)
            {
                _hubSubscriptions.Add(companyHubProxy.On<int>("projectDeleted", (projectId) => ProjectDeleted(projectId)));
                _hubSubscriptions.Add(projectHubProxy.On<int, string>("projectCodeModified", (projectId, code) => ProjectCodeModified(projectId, code)));
                _hubSubscriptions.Add(projectHubProxy.On<int, string>("projectColorModified", (projectId, color) => ProjectColorModified(projectId, color)));
            }
        }

        /// <summary>
        /// Detaches the hub handlers once the project's page is gone, so a closed page no longer
        /// reacts to the project's events.
        /// </summary>
        public void StopHubSubscriptions()
        {
            _hubSubscriptions.ForEach(subscription => subscription.Dispose());
            _hubSubscriptions.Clear();
        }

        private async Task RegisterCompany()
        {
            // Registers the current user's email with the current company's ID on the company hub,
            // which carries the projectDeleted event.
            await SignalRClient.Register(SignalRClient.HubName.Company, LanrinexHelper.GetCurrentUser().Email, LanrinexHelper.GetCurrentCompany().ID);
        }

        private async Task RegisterProject(int projectId, string username)
        {
            await SignalRClient.Register(SignalRClient.HubName.Project, username, projectId);
        }

        private async Task UnRegisterProject(int projectId)
        {
            await SignalRClient.UnRegister(SignalRClient.HubName.Project, projectId);
        }

        private void ProjectCodeModified(int projectId, string code)
        {
            // The project's code is shown as the page's Name.
            if (projectId == ID)
                Name = code;
        }

        private void ProjectColorModified(int projectId, string color)
        {
            if (projectId == ID)
                ProjectColor = color;
        }

        private void ProjectDeleted(int projectId)
        {
            // Navigation is dispatched to the main thread because the hub calls this handler from
            // its connection, which may not be the UI thread. The ID check runs inside the
            // dispatched action.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                if (ID == projectId)
                    _navigationService.NavigateBack();
            });
        }

        #endregion

        #region Commands

        public Command ProjectEditCommand
        {
            get => _ProjectEditCommand;
            set { SetProperty(ref _ProjectEditCommand, value); }
        }

        /// <summary>
        /// async void lets it be both a Command action and a direct call from ActionSheetTriggered.
        /// The popup gets this project's ID and no listener.
        /// </summary>
        private async void ProjectEdit()
        {
            await _navigationService.DisplayPopup(TargetPopup.ProjectEdit, null, ID);
        }

        public Command ProjectAssignMembersCommand
        {
            get => _ProjectAssignMembersCommand;
            set { SetProperty(ref _ProjectAssignMembersCommand, value); }
        }

        private async void ProjectAssignMembers()
        {
            await _navigationService.DisplayPopup(TargetPopup.ProjectAssignMembers, null, ID);
        }

        public Command ProjectDeleteCommand
        {
            get => _ProjectDeleteCommand;
            set { SetProperty(ref _ProjectDeleteCommand, value); }
        }

        private async void ProjectDelete()
        {
            // Nothing happens unless the user confirms.
            if (await Application.Current.MainPage.DisplayAlert(AppStrings.CardEdit_DeleteProjectConfirmTitle, AppStrings.CardEdit_DeleteProjectConfirmBody, AppStrings.Yes, AppStrings.No))
            {
                try
                {
                    IsBusy = true;

                    var lanrinexResponse = await _projectService.Delete(ID);

                    // On a failed delete the error is shown and the page stays. The return still
                    // runs the finally block, so IsBusy is cleared.
                    if (!lanrinexResponse.IsSuccess)
                    {
                        _navigationService.DisplayMessage(lanrinexResponse.GetErrorMessages());
                        return;
                    }

                    // On success the page is left first, and then this project's registration on
                    // the project hub is removed.
                    _navigationService.NavigateBack();
                    await UnRegisterProject(ID);
                }
                finally
                {
                    IsBusy = false;
                }
            }
        }

        public Command TabSelectionChangedCommand
        {
            get => _tabSelectionChangedCommand;
            set { SetProperty(ref _tabSelectionChangedCommand, value); }
        }

        private void TabSelectionChanged(object obj)
        {
            // obj must be a Syncfusion SelectionChangedEventArgs; any other type throws
            // InvalidCastException. An index other than 0 or 1 falls to default and changes only
            // _lastTabSelected.
            int TabIndex = ((Syncfusion.XForms.TabView.SelectionChangedEventArgs)obj).Index;
            _lastTabSelected = (ProjectTabs)TabIndex;

            switch (_lastTabSelected)
            {
                case ProjectTabs.Work:
                    DisplayAddTask = true;
                    MessagingCenter.Send(this, "ProjectTasksTabSelected");
                    break;
                case ProjectTabs.Time:
                    DisplayAddTask = false;
                    MessagingCenter.Send(this, "ProjectTimeTabSelected");
                    break;
                default:
                    break;
            }
        }

        public RelayCommand AddTaskCommand
        {
            get => _addTaskCommand;
            set { SetProperty(ref _addTaskCommand, value); }
        }

        /// <summary>
        /// The argument is ignored. The message is sent only after the navigation call has been
        /// awaited.
        /// </summary>
        private async void AddTaskEntry(object newTimeEntry)
        {
            await _navigationService.NavigateToPage(TargetPage.CardCreate, true);
            MessagingCenter.Send(this, "PreLoadProjectTaskDetails");
        }

        public AsyncCommand ActionSheetCommand
        {
            get => _actionSheetCommand;
            set { SetProperty(ref _actionSheetCommand, value); }
        }

        private bool CanExecuteActionSheet()
        {
            // Always true, so the action sheet command is never disabled by this check.
            return true;
        }

        private async Task ActionSheetTriggered()
        {
            // The title is a literal. Choosing cancel returns a value that matches none of the
            // three branches, so nothing runs.
            string action = await Application.Current.MainPage.DisplayActionSheet("Action", AppStrings.Action_Cancel,
                null, AppStrings.EditProject_Action, AppStrings.AssignProjectMembers_Action, AppStrings.DeleteProject_Action);

            if (action == AppStrings.EditProject_Action)
            {
                ProjectEdit();
            }
            else if (action == AppStrings.AssignProjectMembers_Action)
            {
                ProjectAssignMembers();
            }
            else if (action == AppStrings.DeleteProject_Action)
            {
                // ProjectDelete is async void, so this method does not wait for the confirmation
                // or the delete to finish.
                ProjectDelete();
            }
        }
        #endregion
    }
}
