/*
 * Shows a paged list of one project's time entries and keeps it current. Loading runs through
 * InitializeTimeEntriesList, which clears the list and loads page 1, and ThresholdReached, which
 * appends the next page. Both call LoadTimeEntries, which advances _nextPageToLoad and records the
 * last page size that gates further paging. MessagingCenter messages trigger full reloads. Board
 * hub events add, replace or remove single entries, but are ignored until a page has loaded.
 * IsBusy is set by loading, selecting, deleting and two hub handlers, and every change re-queries
 * all four commands.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Client;
using Lanrinex.DataTransferObjects;
using Lanrinex.Mappers;
using Lanrinex.Resources;
using Lanrinex.Services;
using Lanrinex.Services.Interfaces;
using Lanrinex.Support;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Lanrinex.ViewModels
{
    public class ProjectTimeEntriesViewModel : BaseViewModel
    {
        #region Service fields

        readonly INavigationService _navigationService;
        readonly ITimeEntryService _timeEntryService;

        #endregion

        #region Regular fields

        /// <summary>
        /// Guards every live hub handler; set once a page has loaded, cleared by the resets.
        /// </summary>
        bool _loadedOnce;
        bool _displayNoData;
        /// <summary>
        /// Size of the most recent successful page. CanExecuteThresholdReached compares it against
        /// the page size, and the resets set it to 0 so no further page is requested until page 1
        /// returns.
        /// </summary>
        int _lastLoadedCount;
        /// <summary>
        /// One-based page number that the next LoadTimeEntries call requests. It is advanced only
        /// by a successful response, so after a failure the same page is asked for again.
        /// </summary>
        int _nextPageToLoad;
        /// <summary>
        /// The project that every page request is made for. The ProjectTimeTabSelected handler
        /// writes this field directly rather than going through the ProjectId setter.
        /// </summary>
        int _projectId;
        bool _isRefreshing;
        bool _isBusy;

        #endregion

        #region Properties

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => SetProperty(ref _isRefreshing, value);
        }

        /// <summary>
        /// Computed from ProjectId on each read; an id of 0 or less counts as no project selected.
        /// </summary>
        public bool IsProjectSelected => ProjectId > 0;

        public int ProjectId
        {
            get => _projectId;
            set => SetProperty(ref _projectId, value);
        }

        public bool DisplayNoData
        {
            get => _displayNoData;
            set => SetProperty(ref _displayNoData, value);
        }

        ObservableCollection<TimeEntryViewModel> _timeEntries;
        public ObservableCollection<TimeEntryViewModel> TimeEntries
        {
            get => _timeEntries;
            set => SetProperty(ref _timeEntries, value);
        }

        AsyncCommand<TimeEntryViewModel> _selectTimeEntryCommand;
        public AsyncCommand<TimeEntryViewModel> SelectTimeEntryCommand
        {
            get => _selectTimeEntryCommand;
            set => SetProperty(ref _selectTimeEntryCommand, value);
        }

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                SetProperty(ref _isBusy, value);
                // Re-queries all four commands, so they must exist before IsBusy is first set. The
                // constructor creates them before any subscription can fire.
                RefreshCanExcuteCommand();
            }
        }

        AsyncCommand<TimeEntryViewModel> _deleteTimeEntryCommand;
        public AsyncCommand<TimeEntryViewModel> DeleteTimeEntryCommand
        {
            get => _deleteTimeEntryCommand;
            set => SetProperty(ref _deleteTimeEntryCommand, value);
        }

        Command _refreshTimeEntriesCommand;
        public Command RefreshTimeEntriesCommand
        {
            get => _refreshTimeEntriesCommand;
            set => SetProperty(ref _refreshTimeEntriesCommand, value);
        }

        AsyncCommand _thresholdReachedCommand;
        public AsyncCommand ThresholdReachedCommand
        {
            get => _thresholdReachedCommand;
            set => SetProperty(ref _thresholdReachedCommand, value);
        }
        #endregion

        #region Constructors
        public ProjectTimeEntriesViewModel(
            ITimeEntryService timeEntryService,
            INavigationService navigationService)
        {
            _timeEntryService = timeEntryService;
            _navigationService = navigationService;

            #region Commands Initialization

            // Created before the commands and subscriptions so that loaders and hub handlers
            // always have a collection to add to. RefreshTimeEntrySorting later swaps in new
            // instances.
            TimeEntries = new ObservableCollection<TimeEntryViewModel>();

            // The can-execute delegates depend on IsBusy, CanEdit and the last page size. They are
            // re-evaluated only when RefreshCanExcuteCommand runs.
            SelectTimeEntryCommand = new AsyncCommand<TimeEntryViewModel>(ExecuteSelectEntry, CanExecuteSelectEntry);
            DeleteTimeEntryCommand = new AsyncCommand<TimeEntryViewModel>(ExecuteDeleteEntry, CanExecuteDeleteEntry);
            RefreshTimeEntriesCommand = new Command(RefreshTimeEntries, CanExecuteRefreshTimeEntries);
            ThresholdReachedCommand = new AsyncCommand(ThresholdReached, CanExecuteThresholdReached);

            #endregion

            #region MessageCenter Subscription

            // When a project is selected in time tab reload time entries

            MessagingCenter.Subscribe<ProjectDetailViewModel>(this, "ProjectTimeTabSelected", async (projectEditViewModel) =>
            {
                // Writes the field rather than ProjectId, so nothing here raises a change for
                // ProjectId or IsProjectSelected. The list is then rebuilt from page 1 for the new
                // project.
                _projectId = projectEditViewModel.ID;

                await InitializeTimeEntriesList();
            });

            // When a timer reload time entries

            MessagingCenter.Subscribe<TimersViewModel>(this, "ReloadFromTimer", (sender) =>
            {
                // Timer, edit and app messages all go through RefreshTimeEntries, which shows the
                // refresh indicator and reloads from page 1 without awaiting the reload.
                RefreshTimeEntries();
            });

            // When a time entry is edited reload time entries

            MessagingCenter.Subscribe<TimeEntryEditViewModel>(this, "ReloadTimeEntries", (sender) =>
            {
                RefreshTimeEntries();
            });

            // When the app asks for it reload time entries

            MessagingCenter.Subscribe<App>(this, "ReloadTimeEntries", (sender) =>
            {
                RefreshTimeEntries();
            });

            #endregion
        }

        /// <summary>
        /// Resets paging and the hub guard, attaches the Board hub handlers, then starts a page-1
        /// reload without awaiting it.
        /// </summary>
        private void RefreshTimeEntries(ProjectDetailViewModel viewModel)
        {
            _loadedOnce = false;
            _nextPageToLoad = 1;
            _lastLoadedCount = 0;
            InitializeSignalR();
            TaskUtilities.FireAndForgetSafeAsync(InitializeTimeEntriesList());
        }

        /// <summary>
        /// Rebuilds the list from page 1: it clears the list, then adds whatever LoadTimeEntries
        /// returns, which is nothing when the page is empty or the request fails. Its finally
        /// clears both IsBusy and IsRefreshing, so the pull-to-refresh indicator stops even when an
        /// exception is thrown.
        /// </summary>
        private async Task InitializeTimeEntriesList()
        {
            try
            {
                IsBusy = true;

                // Repeats the reset so that callers which did not reset paging themselves, such as
                // the tab-selected handler, still start at page 1.
                _nextPageToLoad = 1;
                _lastLoadedCount = 0;
                TimeEntries.Clear();

                foreach (TimeEntryViewModel timeEntryViewModel in await LoadTimeEntries(_nextPageToLoad))
                {
                    TimeEntries.Add(timeEntryViewModel);
                }
            }
            finally
            {
                IsBusy = false;
                IsRefreshing = false;
            }
        }

        /// <summary>
        /// Fetches one page for _projectId and maps it to view models. Example: page 1 returns 20
        /// entries, so _nextPageToLoad becomes 2 and _lastLoadedCount becomes 20, which enables
        /// ThresholdReached. Page 2 then returns 7, leaving the values at 3 and 7, and paging
        /// stops.
        /// </summary>
        private async Task<ObservableCollection<TimeEntryViewModel>> LoadTimeEntries(int pageToLoad)
        {
            try
            {
                IsBusy = true;

                var timeEntryMapper = new TimeEntryMapper();

                LanrinexResponse<System.Collections.Generic.List<Models.TimeEntry>> result = await _timeEntryService.GetAllByProject(_projectId, pageToLoad);

                if (result.IsSuccess)
                {
                    // Advanced on every successful response, including an empty page.
                    _nextPageToLoad++;
                    _loadedOnce = true;
                    // Every page updates this, so an empty page stops further paging.
                    _lastLoadedCount = result.Value.Count;
                    if (result.Value.Count > 0)
                    {
                        DisplayNoData = false;

                        var items = new ObservableCollection<TimeEntryViewModel>(result.Value
                                    .Select(i => timeEntryMapper.MapModelToViewModel(i)).ToList());

                        return items;
                    }
                }
                else
                {
                    // On failure the paging counters keep their values and the service's error
                    // messages are shown.
                    _navigationService.DisplayMessage(result.GetErrorMessages());
                }

                // Reached for an empty page or a failed request. The no-data state is shown only
                // for the first page, so an empty later page keeps the entries already listed.
                DisplayNoData = pageToLoad == 1;

                return new ObservableCollection<TimeEntryViewModel>();
            }
            finally
            {
                // Clearing IsBusy here re-queries the commands after _lastLoadedCount has been
                // updated. This is what lets ThresholdReachedCommand react to the new page size.
                IsBusy = false;
            }
        }

        #endregion

        #region Select TimeEntry        
        private bool CanExecuteSelectEntry(TimeEntryViewModel selectedTimeEntry)
        {
            // Rejects null items, entries whose CanEdit is false, and any selection while IsBusy
            // is set.
            return selectedTimeEntry != null && selectedTimeEntry.CanEdit && !IsBusy;
        }

        private async Task ExecuteSelectEntry(TimeEntryViewModel selectedTimeEntry)
        {
            if (selectedTimeEntry != null)
            {
                IsBusy = true;

                // Fetches the entry again by ID instead of using the list item, then maps it to a
                // DTO for the edit popup.
                LanrinexResponse<Models.TimeEntry> response = await _timeEntryService.Get(selectedTimeEntry.ID);

                if (response.IsSuccess)
                {
                    TimeEntryMapper timeEntryMapper = new TimeEntryMapper();

                    var dto = timeEntryMapper.MapTimeEntryToTimeEntryDTO(response.Value);

                    await _navigationService.DisplayPopup(Services.TargetPopup.CardTimeEntryEdit, dto);
                }
                else
                {
                    _navigationService.DisplayMessage(response.GetErrorMessages());
                }

                // Reset only after the awaited DisplayPopup call completes, so the commands stay
                // disabled until then.
                IsBusy = false;
            }
        }

        #endregion

        #region Refresh Buttons Binding

        /// <summary>
        /// The Xamarin.Forms Command is refreshed with ChangeCanExecute and the AsyncCommand
        /// instances with RaiseCanExecuteChanged. All four are re-queried so that bound controls
        /// update their enabled state.
        /// </summary>
        private void RefreshCanExcuteCommand()
        {
            RefreshTimeEntriesCommand.ChangeCanExecute();
            SelectTimeEntryCommand.RaiseCanExecuteChanged();
            DeleteTimeEntryCommand.RaiseCanExecuteChanged();
            ThresholdReachedCommand.RaiseCanExecuteChanged();
        }

        #endregion

        #region Delete TimeEntry

        private bool CanExecuteDeleteEntry(TimeEntryViewModel selectedTimeEntry)
        {
            // Always returns true, so deletion is not gated by IsBusy or CanEdit.
            return true;
        }

        private async Task ExecuteDeleteEntry(TimeEntryViewModel selectedTimeEntry)
        {
            try
            {
                // Asks for confirmation on the current main page. Cancelling skips the delete but
                // still passes through the finally.
                bool isDeleteButtonPressed = await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(AppStrings.TimeEntryDeleteTitle, AppStrings.TimeEntry_DeleteConfirmBody, AppStrings.ConfirmationDeleteButtonLabel, AppStrings.ConfirmationCancelButtonLabel);

                if (isDeleteButtonPressed)
                {
                    IsBusy = true;

                    // Only the delete request is sent; this method does not change the list.
                    var response = await _timeEntryService.Delete(selectedTimeEntry.ID);

                    if (!response.IsSuccess)
                    {
                        _navigationService.DisplayMessage(response.GetErrorMessages());
                    }
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        #endregion

        #region Refresh TimeEntry

        /// <summary>
        /// Resets paging and the hub guard and turns IsRefreshing on. It then hands
        /// InitializeTimeEntriesList to TaskUtilities.FireAndForgetSafeAsync without awaiting it,
        /// and that reload's finally turns IsRefreshing off.
        /// </summary>
        private void RefreshTimeEntries()
        {
            _nextPageToLoad = 1;
            _lastLoadedCount = 0;
            _loadedOnce = false;
            IsRefreshing = true;
            TaskUtilities.FireAndForgetSafeAsync(InitializeTimeEntriesList());
        }

        private bool CanExecuteRefreshTimeEntries()
        {
            return true;
        }

        #endregion

        #region Threshold reached

        private bool CanExecuteThresholdReached()
        {
            // 20 is taken as the full page size: only a full last page suggests more entries
            // exist, and no next page is asked for while one is loading.
            return _lastLoadedCount == 20 && !IsBusy;
        }

        /// <summary>
        /// Appends the page at _nextPageToLoad to the existing entries; an empty or failed page
        /// adds nothing.
        /// </summary>
        private async Task ThresholdReached()
        {
            try
            {
                IsBusy = true;

                foreach (var timeEntry in await LoadTimeEntries(_nextPageToLoad))
                {
                    TimeEntries.Add(timeEntry);
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        #endregion

        #region SignalR

        /// <summary>
        /// Registers the given user on the Board hub for one board id through SignalRClient.
        /// </summary>
        private async Task RegisterBoard(int boardId, string username)
        {
            await SignalRClient.Register(SignalRClient.HubName.Board, username, boardId);
        }

        /// <summary>
        /// Attaches handlers for three working-hour events on the Board hub; if no connection is
        /// returned, none are attached. Each event carries list, card and working-hour ids plus
        /// worked hours. Only the card id, used on creation, and the working-hour id are passed on.
        /// </summary>
        protected override void InitializeSignalR()
        {
            // Working hours
            var hubConnection = SignalRClient.GetLanrinexHub(SignalRClient.HubName.Board);

            if (hubConnection != null)
            {
                hubConnection.On("projectBoardCardWorkingHourCreated", async (int projectBoardListId, int projectBoardCardId, int projectBoardCardWorkingHourId, decimal? workedHours) =>
                {
                    await ProjectBoardCardWorkingHourCreated(projectBoardCardId, projectBoardCardWorkingHourId);
                });

                hubConnection.On("projectBoardCardWorkingHourModified", async (int projectBoardListId, int projectBoardCardId, int projectBoardCardWorkingHourId, decimal? workedHours) =>
                {
                    await ProjectBoardCardWorkingHourModified(projectBoardCardWorkingHourId);
                });

                hubConnection.On("projectBoardCardWorkingHourDeleted", (int projectBoardListId, int projectBoardCardId, int projectBoardCardWorkingHourId, decimal? workedHours) =>
                {
                    // Handled synchronously; the removal itself is posted to the main thread.
                    ProjectBoardCardWorkingHourDeleted(projectBoardCardWorkingHourId);
                });

            }
        }

        /// <summary>
        /// Fetches all entries for the card, because the event carries no entry data, and picks the
        /// one with the new ID. It adds the entry only if the current member may see it: a company
        /// role of at least project manager, or at least regular member when the entry's MemberId
        /// equals the current user's UserCompanyId. The list and the error display are changed on
        /// the main thread.
        /// </summary>
        private async Task ProjectBoardCardWorkingHourCreated(int cardId, int timeEntryId)
        {
            if (_loadedOnce)
            {
                try
                {
                    IsBusy = true;

                    var timeEntryMapper = new TimeEntryMapper();

                    LanrinexResponse<System.Collections.Generic.List<Models.TimeEntry>> result = await _timeEntryService.GetAllByCard(cardId);

                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        if (result.IsSuccess)
                        {
                            if (result.Value != null)
                            {
                                var timeEntryItem = result.Value.FirstOrDefault(x => x.ID == timeEntryId);

                                if (timeEntryItem != null)
                                {
                                    if (LanrinexHelper.GetCurrentCompany().IsAtLeastProjectManager ||
                                    (LanrinexHelper.GetCurrentCompany().IsAtLeastRegularMember && LanrinexHelper.GetCurrentUser().UserCompanyId == timeEntryItem.MemberId))
                                    {
                                        TimeEntries.Add(timeEntryMapper.MapModelToViewModel(timeEntryItem));

                                        RefreshTimeEntrySorting();
                                    }
                                }
                            }
                        }
                        else
                        {
                            _navigationService.DisplayMessage(result.GetErrorMessages());
                        }
                    });
                }
                finally
                {
                    IsBusy = false;
                }
            }
        }

        /// <summary>
        /// Replaces the collection with a sorted copy, oldest working date first and higher IDs
        /// first within one date. For example, two entries on the same day with IDs 5 and 9 end up
        /// as 9 then 5. The new instance is assigned through the TimeEntries setter rather than
        /// moving items in place.
        /// </summary>
        private void RefreshTimeEntrySorting()
        {
            TimeEntries = new ObservableCollection<TimeEntryViewModel>(TimeEntries.OrderBy(x => x.WorkingDate).ThenByDescending(x => x.ID));
        }

        /// <summary>
        /// Acts only on entries already in the list, so changes to entries on pages not yet loaded
        /// are ignored. The fetched copy replaces the item at the index it had when found, and the
        /// list is then re-sorted because its working date may have changed.
        /// </summary>
        private async Task ProjectBoardCardWorkingHourModified(int projectBoardCardWorkingHourId)
        {
            if (_loadedOnce)
            {
                try
                {
                    var timeEntryMapper = new TimeEntryMapper();

                    //Find Time Entry To Update
                    var timeEntry = TimeEntries.FirstOrDefault(x => x.ID == projectBoardCardWorkingHourId);

                    if (timeEntry != null)
                    {
                        IsBusy = true;

                        var timeEntryIndex = TimeEntries.IndexOf(timeEntry);

                        var response = await _timeEntryService.Get(projectBoardCardWorkingHourId);

                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            if (response.IsSuccess)
                            {
                                if (response.Value != null)
                                {
                                    TimeEntries[timeEntryIndex] = timeEntryMapper.MapModelToViewModel(response.Value);

                                    RefreshTimeEntrySorting();
                                }
                            }
                            else
                            {
                                _navigationService.DisplayMessage(response.GetErrorMessages());
                            }
                        });
                    }
                }
                finally
                {
                    IsBusy = false;
                }
            }
        }

        /// <summary>
        /// Removes the entry with the given ID on the main thread; an ID not in the list changes
        /// nothing.
        /// </summary>
        private void ProjectBoardCardWorkingHourDeleted(int projectBoardCardWorkingHourId)
        {
            if (_loadedOnce)
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    //Find Time Entry To Remove
                    var timeEntry = TimeEntries.FirstOrDefault(x => x.ID == projectBoardCardWorkingHourId);

                    if (timeEntry != null)
                    {
                        TimeEntries.Remove(timeEntry);
                    }
                });
            }
        }


        #endregion
    }
}
