/*
 * Lists a card's time entries and keeps them in step with board hub events. CardEditViewModel
 * messages drive loading: "CardTimeTabSelected" loads until one load succeeds, and
 * "RefreshCardTimeEntries" clears _loadedOnce, attaches hub handlers once per proxy and reloads.
 * Each load stores its sender in _cardEditViewModel and registers the current user's email with
 * the board hub for every entry's board. Hub events add, replace or remove entries on the main
 * thread and are ignored until a load succeeds; adding and replacing also re-sort by swapping in a
 * new collection. Selecting an entry opens an edit popup, deleting asks for confirmation first,
 * and within this class only the deleted event removes an entry from the list.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Client;
using Lanrinex.DataTransferObjects;
using Lanrinex.Mappers;
using Lanrinex.Models;
using Lanrinex.Services;
using Lanrinex.Services.Interfaces;
using Lanrinex.Support;
using Xamarin.Essentials;
using Xamarin.Forms;

using AppResources = Lanrinex.Resources;

namespace Lanrinex.ViewModels.Cards
{
    public class CardTimeEntryViewModel : BaseViewModel
    {
        private readonly INavigationService _navigationService;
        private readonly ITimeEntryService _timeEntryService;

        /// <summary>
        /// Set after a successful fetch. It gates reloads and all three live-event handlers.
        /// </summary>
        private bool _loadedOnce = false;
        /// <summary>
        /// The proxy that already has handlers, compared by reference, so handlers are attached
        /// once per proxy and a new proxy gets its own set.
        /// </summary>
        private object _registeredHubProxy;
        /// <summary>
        /// Set true only when the fetch fails and false when entries come back; a successful empty
        /// result leaves it unchanged.
        /// </summary>
        private bool _displayNoData;
        private ObservableCollection<TimeEntryViewModel> _timeEntries;
        /// <summary>
        /// The sender of the latest load message; its ID decides which card's created events are
        /// accepted.
        /// </summary>
        private CardEditViewModel _cardEditViewModel;
        private AsyncCommand<TimeEntryViewModel> _selectTimeEntryCommand;
        private AsyncCommand<TimeEntryViewModel> _deleteTimeEntryCommand;


        public bool DisplayNoData
        {
            get => _displayNoData;
            set => SetProperty(ref _displayNoData, value);
        }

        public ObservableCollection<TimeEntryViewModel> TimeEntries
        {
            get => _timeEntries;
            set => SetProperty(ref _timeEntries, value);
        }

        public CardTimeEntryViewModel(ITimeEntryService timeEntryService, INavigationService navigationService)
        {
            _timeEntryService = timeEntryService;
            _navigationService = navigationService;

            TimeEntries = new ObservableCollection<TimeEntryViewModel>();

            SelectTimeEntryCommand = new AsyncCommand<TimeEntryViewModel>(ExecuteSelectEntry, CanExecuteSelectEntry);
            DeleteTimeEntryCommand = new AsyncCommand<TimeEntryViewModel>(ExecuteDeleteEntry, CanExecuteDeleteEntry);

            // Nothing is loaded in the constructor, so the list fills only when one of these
            // messages arrives.
            MessagingCenter.Subscribe<CardEditViewModel>(this, "CardTimeTabSelected", async (cardEditViewModel) =>
            {
                await InitializeTimeEntriesList(cardEditViewModel);
            });

            MessagingCenter.Subscribe<CardEditViewModel>(this, "RefreshCardTimeEntries", async (cardEditViewModel) =>
            {
                await RefreshCardTimeEntries(cardEditViewModel);
            });
        }

        private async Task RefreshCardTimeEntries(CardEditViewModel cardEditViewModel)
        {
            _loadedOnce = false;
            // The hub handlers are registered only once per hub proxy, so a refresh does not add
            // them again.
            InitializeSignalR();
            await InitializeTimeEntriesList(cardEditViewModel);
        }

        private async Task InitializeTimeEntriesList(CardEditViewModel cardEditViewModel)
        {
            // Stored before the _loadedOnce check, so even a skipped load changes which card later
            // created events are matched against.
            _cardEditViewModel = cardEditViewModel;
            if (!_loadedOnce)
            {
                try
                {
                    IsBusy = true;
                    var timeEntryMapper = new TimeEntryMapper();
                    IsBusy = true;

                    var timeEntries = await _timeEntryService.GetAllByCard(cardEditViewModel.ID);
                    if (timeEntries.IsSuccess)
                    {
                        // The list is cleared only after a successful fetch, so a failed refresh
                        // keeps the previous entries on screen.
                        TimeEntries.Clear();
                        _loadedOnce = true;

                        if (timeEntries.Value != null && timeEntries.Value.Any())
                        {
                            DisplayNoData = false;
                            foreach (var timeEntry in timeEntries.Value)
                            {
                                TimeEntries.Add(timeEntryMapper.MapModelToViewModel(timeEntry));
                                // Registration runs once for each entry, so entries that share a
                                // board register that board repeatedly.
                                await RegisterBoard(timeEntry.BoardId.Value, LanrinexHelper.GetCurrentUser().Email);
                            }
                        }
                    }
                    else
                    {
                        DisplayNoData = true;
                        _navigationService.DisplayMessage(timeEntries.GetErrorMessages());
                    }
                }
                finally
                {
                    IsBusy = false;
                }
            }
        }

        public AsyncCommand<TimeEntryViewModel> SelectTimeEntryCommand
        {
            get => _selectTimeEntryCommand;
            set => SetProperty(ref _selectTimeEntryCommand, value);
        }

        /// <summary>
        /// Selection needs a non-null, editable entry while no work is in progress; an entry with
        /// CanEdit false cannot be selected.
        /// </summary>
        private bool CanExecuteSelectEntry(TimeEntryViewModel selectedTimeEntry)
        {
            return selectedTimeEntry != null && selectedTimeEntry.CanEdit && !IsBusy;
        }

        /// <summary>
        /// Fetches a fresh copy of the entry by ID, maps it to TimeEntryDTO and awaits the edit
        /// popup. IsBusy stays true until the popup call returns, and on failure the errors are
        /// shown instead.
        /// </summary>
        private async Task ExecuteSelectEntry(TimeEntryViewModel selectedTimeEntry)
        {
            if (selectedTimeEntry != null)
            {
                IsBusy = true;
                var timeEntryResponse = await _timeEntryService.Get(selectedTimeEntry.ID);
                if (timeEntryResponse.IsSuccess)
                {
                    var timeEntryMapper = new TimeEntryMapper();
                    TimeEntryDTO timeEntryDto = timeEntryMapper.MapTimeEntryToTimeEntryDTO(timeEntryResponse.Value);
                    await _navigationService.DisplayPopup(TargetPopup.CardTimeEntryEdit, timeEntryDto);
                }
                else
                {
                    _navigationService.DisplayMessage(timeEntryResponse.GetErrorMessages());
                }

                IsBusy = false;
            }
        }

        public AsyncCommand<TimeEntryViewModel> DeleteTimeEntryCommand
        {
            get => _deleteTimeEntryCommand;
            set => SetProperty(ref _deleteTimeEntryCommand, value);
        }

        private bool CanExecuteDeleteEntry(TimeEntryViewModel selectedTimeEntry)
        {
            // Always available
            return true;
        }

        /// <summary>
        /// If the user cancels, nothing is sent. A successful delete leaves TimeEntries untouched,
        /// so the row stays until the hub's deleted event removes it. IsBusy is reset in finally
        /// even if the alert or the call throws.
        /// </summary>
        private async Task ExecuteDeleteEntry(TimeEntryViewModel selectedTimeEntry)
        {
            try
            {
                bool answer = await Application.Current.MainPage.DisplayAlert(AppResources.AppStrings.TimeEntryDeleteTitle, AppResources.AppStrings.TimeEntry_DeleteConfirmBody, AppResources.AppStrings.ConfirmationDeleteButtonLabel, AppResources.AppStrings.ConfirmationCancelButtonLabel);

                if (answer)
                {
                    IsBusy = true;
                    var timeEntryResponse = await _timeEntryService.Delete(selectedTimeEntry.ID);

                    if (!timeEntryResponse.IsSuccess)
                    {
                        _navigationService.DisplayMessage(timeEntryResponse.GetErrorMessages());
                    }
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        
        /// <summary>
        /// Registers the given user name with the board hub for one board.
        /// </summary>
        private async Task RegisterBoard(int boardId, string username)
        {
            await SignalRClient.Register(SignalRClient.HubName.Board, username, boardId);
        }

        /// <summary>
        /// Handlers are attached only when a proxy exists and differs from the last one handled.
        /// With no proxy, _registeredHubProxy stays unchanged, so a later refresh tries again.
        /// </summary>
        protected override void InitializeSignalR()
        {
            var lanrinexHubProxy = SignalRClient.GetLanrinexHub(SignalRClient.HubName.Board);
            if (lanrinexHubProxy != null && !ReferenceEquals(lanrinexHubProxy, _registeredHubProxy))
            {
                _registeredHubProxy = lanrinexHubProxy;
                // Each event carries the list ID, card ID, entry ID and worked hours; the handlers
                // pass on only the IDs they match on.
                lanrinexHubProxy.On<int, int, int, decimal?>("projectBoardCardWorkingHourCreated", async (projectBoardListId, projectBoardCardId, projectBoardCardWorkingHourId, workedHours) =>
                {
                    await ProjectBoardCardWorkingHourCreated(projectBoardCardId, projectBoardCardWorkingHourId);
                });

                lanrinexHubProxy.On<int, int, int, decimal?>("projectBoardCardWorkingHourModified", async (projectBoardListId, projectBoardCardId, projectBoardCardWorkingHourId, workedHours) =>
                {
                    await ProjectBoardCardWorkingHourModified(projectBoardCardWorkingHourId);
                });

                lanrinexHubProxy.On<int, int, int, decimal?>("projectBoardCardWorkingHourDeleted", (projectBoardListId, projectBoardCardId, projectBoardCardWorkingHourId, workedHours) =>
                {
                    ProjectBoardCardWorkingHourDeleted(projectBoardCardWorkingHourId);
                });
            }
        }

        private async Task ProjectBoardCardWorkingHourCreated(int cardId, int timeEntryId)
        {
            // Live events are ignored until the first successful load, so they cannot add to a
            // list that is still empty. Events for other cards are ignored.
            if (_loadedOnce && _cardEditViewModel != null && cardId == _cardEditViewModel.ID)
            {
                try
                {
                    var timeEntryMapper = new TimeEntryMapper();
                    IsBusy = true;

                    // Fetches every entry of the card and then picks the new one by ID.
                    var timeEntryResponse = await _timeEntryService.GetAllByCard(cardId);

                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        if (timeEntryResponse.IsSuccess)
                        {
                            if (timeEntryResponse.Value != null)
                            {
                                var timeEntry = timeEntryResponse.Value.FirstOrDefault(x => x.ID == timeEntryId);
                                if (timeEntry != null)
                                {
                                    // Project managers see every new entry, regular members see
                                    // only entries whose MemberId equals their UserCompanyId, and
                                    // lower roles add nothing.
                                    if (LanrinexHelper.GetCurrentCompany().IsAtLeastProjectManager ||
                                        (LanrinexHelper.GetCurrentCompany().IsAtLeastRegularMember && LanrinexHelper.GetCurrentUser().UserCompanyId == timeEntry.MemberId))
                                    {
                                        TimeEntries.Add(timeEntryMapper.MapModelToViewModel(timeEntry));
                                        RefreshTimeEntrySorting();
                                    }
                                }
                            }
                        }
                        else
                        {
                            _navigationService.DisplayMessage(timeEntryResponse.GetErrorMessages());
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
        /// Orders by WorkingDate ascending, then by ID descending, and assigns a new collection, so
        /// code holding the old TimeEntries instance no longer sees changes. For example, (d2, 5),
        /// (d1, 9), (d2, 8) with d1 before d2 become (d1, 9), (d2, 8), (d2, 5).
        /// </summary>
        private void RefreshTimeEntrySorting()
        {
            TimeEntries = new ObservableCollection<TimeEntryViewModel>(TimeEntries.OrderBy(x => x.WorkingDate).ThenByDescending(x => x.ID));
        }

        /// <summary>
        /// Only entries already in the list are refreshed. The index is taken before the fetch, the
        /// entry at that position is replaced with the newly mapped one, and the list is then
        /// re-sorted.
        /// </summary>
        private async Task ProjectBoardCardWorkingHourModified(int projectBoardCardWorkingHourId)
        {
            if (_loadedOnce)
            {
                try
                {
                    var timeEntryMapper = new TimeEntryMapper();

                    var timeEntryToUpdate = TimeEntries.FirstOrDefault(x => x.ID == projectBoardCardWorkingHourId);
                    if (timeEntryToUpdate != null)
                    {
                        IsBusy = true;
                        int timeEntryIndex = TimeEntries.IndexOf(timeEntryToUpdate);

                        var timeEntryResponse = await _timeEntryService.Get(projectBoardCardWorkingHourId);

                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            if (timeEntryResponse.IsSuccess)
                            {
                                if (timeEntryResponse.Value != null)
                                {
                                    TimeEntries[timeEntryIndex] = timeEntryMapper.MapModelToViewModel(timeEntryResponse.Value);
                                    RefreshTimeEntrySorting();
                                }
                            }
                            else
                            {
                                _navigationService.DisplayMessage(timeEntryResponse.GetErrorMessages());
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
        /// Matches on the entry ID alone on the main thread; an ID that is not in the list is
        /// ignored.
        /// </summary>
        private void ProjectBoardCardWorkingHourDeleted(int projectBoardCardWorkingHourId)
        {
            if (_loadedOnce)
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    var timeEntry = TimeEntries.FirstOrDefault(x => x.ID == projectBoardCardWorkingHourId);
                    if (timeEntry != null)
                    {
                        TimeEntries.Remove(timeEntry);
                    }
                });
            }
        }
    }
}
