/*
 * Backs a paged list of time entries. It loads pages from the time entry service, maps each model
 * to a row view model, and exposes commands to open, delete and add entries, to refresh the list,
 * and to fetch the next page when the list's end is reached. A full reload clears the list and
 * starts again at page 1. Reloads are serialized by a one-slot semaphore and run at construction
 * and whenever a reload message arrives from the timer, edit or app senders. Paging state lives in
 * two counters that LoadTimeEntries advances, and each change of the busy flag re-evaluates the
 * CanExecute of the commands.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Lanrinex.DataTransferObjects;
using Lanrinex.Mappers;
using Lanrinex.Models;
using Lanrinex.Resources;
using Lanrinex.Services;
using Lanrinex.Services.Interfaces;
using Lanrinex.Support;
using Xamarin.Forms;

namespace Lanrinex.ViewModels
{
    public class TimeEntriesViewModel : BaseViewModel
    {
        private readonly ITimeEntryService _timeEntryService;
        private readonly INavigationService _navigationService;
        private bool _displayNoData;
        private bool _isRefreshing;
        /// <summary>
        /// Size of the most recent successful page, including an empty one; reloads reset it to 0,
        /// which keeps ThresholdReachedCommand disabled until a page arrives.
        /// </summary>
        private int _lastLoadedCount = 0;
        /// <summary>
        /// Page number passed to the next GetAll call; each reload resets it to 1 and each
        /// successful fetch increments it, so after the first page it holds 2.
        /// </summary>
        private int _nextPageToLoad = 0;
        private ObservableCollection<TimeEntryViewModel> _timeEntries;
        /// <summary>
        /// Single-slot lock so that overlapping reloads, such as a message arriving while the
        /// constructor's load is still running, clear and refill the list one at a time.
        /// </summary>
        private readonly System.Threading.SemaphoreSlim _reloadLock = new System.Threading.SemaphoreSlim(1, 1);
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                SetProperty(ref this._isBusy, value);
                // Each change re-raises CanExecute on every command, so the guards that read
                // IsBusy refresh their bound controls.
                RefreshCanExcuteCommand();
            }
        }

        /// <summary>
        /// Dereferences all five commands, so IsBusy must not be set before the constructor has
        /// assigned them, or this throws.
        /// </summary>
        private void RefreshCanExcuteCommand()
        {
            RefreshTimeEntriesCommand.ChangeCanExecute();
            SelectTimeEntryCommand.RaiseCanExecuteChanged();
            DeleteTimeEntryCommand.RaiseCanExecuteChanged();
            ThresholdReachedCommand.RaiseCanExecuteChanged();
            AddTimeEntryCommand.RaiseCanExecuteChanged();
        }

        private bool _isBusy;
        public bool IsRefreshing
        {
            get => _isRefreshing;
            set
            {
                SetProperty(ref this._isRefreshing, value);
            }
        }

        public bool DisplayNoData
        {
            get => _displayNoData;
            set
            {
                SetProperty(ref this._displayNoData, value);
            }
        }

        public ObservableCollection<TimeEntryViewModel> TimeEntries
        {
            get => _timeEntries;
            set
            {
                SetProperty(ref this._timeEntries, value);
            }
        }

        public TimeEntriesViewModel(ITimeEntryService timeEntryService, INavigationService navigationService)
        {
            _timeEntryService = timeEntryService;
            _navigationService = navigationService;

            TimeEntries = new ObservableCollection<TimeEntryViewModel>();

            //Initialize all the commmands to the default states
            SelectTimeEntryCommand = new AsyncCommand<TimeEntryViewModel>(ExecuteSelectEntry, CanExecuteSelectEntry);
            DeleteTimeEntryCommand = new AsyncCommand<TimeEntryViewModel>(ExecuteDeleteEntry, CanExecuteDeleteEntry);
            AddTimeEntryCommand = new AsyncCommand(AddTimeEntry, CanExecuteAddTimeEntry);
            RefreshTimeEntriesCommand = new Command(RefreshTimeEntries, CanExecuteRefreshTimeEntries);
            ThresholdReachedCommand = new AsyncCommand(ThresholdReached, CanExecuteThresholdReached);


            TimeEntries = new ObservableCollection<TimeEntryViewModel>();

            // Starts the first load without awaiting it. This must come after the commands are
            // created, because the load sets IsBusy, which touches every command.
            TaskUtilities.FireAndForgetSafeAsync(this.InitializeTimeEntriesList());

            // Each of the three subscriptions triggers a full reload from page 1 rather than
            // appending to the current list.
            MessagingCenter.Subscribe<TimersViewModel>(this, "ReloadFromTimer", (sender) =>
            {
                RefreshTimeEntries();
            });

            MessagingCenter.Subscribe<TimeEntryEditViewModel>(this, "ReloadTimeEntries", (sender) =>
            {
                RefreshTimeEntries();
            });

            MessagingCenter.Subscribe<App>(this, "ReloadTimeEntries", (sender) =>
            {
                 RefreshTimeEntries();
            });
        }
        private async System.Threading.Tasks.Task InitializeTimeEntriesList()
        {
            await _reloadLock.WaitAsync();
            try
            {
                IsBusy = true;
                // Both counters are reset before the list is cleared, so paging restarts at page 1
                // and the threshold command stays disabled while the first page loads.
                _nextPageToLoad = 1;
                _lastLoadedCount = 0;
                this.TimeEntries.Clear();
                var entries = await LoadTimeEntries(_nextPageToLoad);
                foreach (var item in entries)
                {
                    this.TimeEntries.Add(item);
                }
            }
            finally
            {
                _reloadLock.Release();
                IsBusy = false;

            }
        }

        /// <summary>
        /// Fetches one page and returns it as mapped row view models without touching the list, so
        /// the caller does the adding. On failure it shows the service's error messages and leaves
        /// both counters unchanged, so the same page number is requested next time.
        /// </summary>
        private async Task<ObservableCollection<TimeEntryViewModel>> LoadTimeEntries(int pageToLoad)
        {
            try
            {
                IsBusy = true;
                var timeEntryMapper = new TimeEntryMapper();
                var result = await _timeEntryService.GetAll(pageToLoad);
                if (result.IsSuccess)
                {
                    // Advanced only on success. For example, page 1 returning 20 entries leaves
                    // the next page at 2 and the count at 20.
                    _nextPageToLoad++;
                    // Every page updates this count, which gates ThresholdReachedCommand, so an
                    // empty page stops further paging.
                    _lastLoadedCount = result.Value.Count;
                    if(result.Value.Count != 0)
                    {
                        DisplayNoData = false;
                        return new ObservableCollection<TimeEntryViewModel>(result.Value.Select(i => timeEntryMapper.MapModelToViewModel(i)).ToList());
                    }
                }
                else
                {
                    _navigationService.DisplayMessage(result.GetErrorMessages());
                }
                // Reached on a failed call or an empty page. The no-data flag is raised only when
                // the list holds no entries.
                DisplayNoData = this.TimeEntries.Count == 0;
                return new ObservableCollection<TimeEntryViewModel>();
            }
            finally
            {
                IsBusy = false;

            }
        }

        private AsyncCommand<TimeEntryViewModel> _selectTimeEntryCommand;
        public AsyncCommand<TimeEntryViewModel> SelectTimeEntryCommand
        {
            get => _selectTimeEntryCommand;
            set
            {
                SetProperty(ref this._selectTimeEntryCommand, value);
            }
        }

        /// <summary>
        /// Allows opening only a non-null entry whose CanEdit is set, and only while nothing is
        /// busy.
        /// </summary>
        private bool CanExecuteSelectEntry(TimeEntryViewModel selectedTimeEntry)
        {
            if (selectedTimeEntry != null && selectedTimeEntry.CanEdit && !IsBusy)
                return true;

            return false;
        }

        private async Task ExecuteSelectEntry(TimeEntryViewModel selectedTimeEntry)
        {
            try
            {
                IsBusy = true;
                if (selectedTimeEntry != null)
                {
                    var timeEntryMapper = new TimeEntryMapper();

                    IsBusy = true;
                    // Re-reads the entry from the service by ID instead of using the row view
                    // model, then passes the mapped DTO to the edit page.
                    var entry = await _timeEntryService.Get(selectedTimeEntry.ID);
                    if (entry.IsSuccess)
                    {
                        var timeEntryDTO = timeEntryMapper.MapTimeEntryToTimeEntryDTO(entry.Value);
                        await _navigationService.NavigateToPage(TargetPage.TimeEntry, true, timeEntryDTO);
                    }
                    else
                    {
                        _navigationService.DisplayMessage(entry.GetErrorMessages());
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from the fetch or the navigation is shown as a message instead of
                // propagating from the command.
                _navigationService.DisplayMessage(ex.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private AsyncCommand<TimeEntryViewModel> _deleteTimeEntryCommand;
        public AsyncCommand<TimeEntryViewModel> DeleteTimeEntryCommand
        {
            get => _deleteTimeEntryCommand;
            set
            {
                SetProperty(ref this._deleteTimeEntryCommand, value);
            }
        }

        private bool CanExecuteDeleteEntry(TimeEntryViewModel selectedTimeEntry)
        {
            // Same rule as selection: a non-null, editable entry while nothing is busy.
            if (selectedTimeEntry != null && selectedTimeEntry.CanEdit && !IsBusy)
                return true;

            return false;
        }

        private async Task ExecuteDeleteEntry(TimeEntryViewModel selectedTimeEntry)
        {
            try
            {
                // Continues only when the user picks the delete button in the confirmation alert.
                // Cancelling skips the service call, and the finally still clears IsBusy.
                if (await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(AppStrings.TimeEntryDeleteTitle, AppStrings.TimeEntry_DeleteConfirmBody, AppStrings.ConfirmationDeleteButtonLabel, AppStrings.ConfirmationCancelButtonLabel))
                {
                    IsBusy = true;
                    var deleteResult = await _timeEntryService.Delete(selectedTimeEntry.ID);
                    if (deleteResult.IsSuccess)
                    {
                        // On success the row is removed locally by ID instead of reloading, so the
                        // paging counters are untouched. A row that is no longer in the list is
                        // simply skipped.
                        var timeEntryModelToRemove = TimeEntries.FirstOrDefault(X => X.ID == selectedTimeEntry.ID);
                        if (timeEntryModelToRemove != null)
                        {
                            TimeEntries.Remove(timeEntryModelToRemove);
                        }
                        _navigationService.DisplayMessage(AppStrings.TimeEntryDeletedSuccessfully);
                    }
                    else
                    {
                        _navigationService.DisplayMessage(deleteResult.GetErrorMessages());
                    }
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        private AsyncCommand _addTimeEntryCommand;
        public AsyncCommand AddTimeEntryCommand
        {
            get => _addTimeEntryCommand;
            set
            {
                SetProperty(ref this._addTimeEntryCommand, value);
            }
        }

        private bool CanExecuteAddTimeEntry()
        {
            // Always executable, regardless of IsBusy.
            return true;
        }

        private async Task AddTimeEntry()
        {
            try
            {
                IsBusy = true;
                // Navigates to the same page as selection, but with a new empty TimeEntryDTO
                // instead of one read from the service.
                await _navigationService.NavigateToPage(TargetPage.TimeEntry, true, new TimeEntryDTO());

            }
            finally
            {
                IsBusy = false;
            }
        }


        private Command _refreshTimeEntriesCommand;
        public Command RefreshTimeEntriesCommand
        {
            get => _refreshTimeEntriesCommand;
            set
            {
                SetProperty(ref this._refreshTimeEntriesCommand, value);
            }
        }

        private bool CanExecuteRefreshTimeEntries()
        {
            // Always executable, so a refresh can be requested even while a load is in progress;
            // the lock then queues it.
            return true;
        }

        private void RefreshTimeEntries()
        {
            // IsRefreshing is cleared at once because the reload below is not awaited. The reload
            // itself waits on the lock before clearing the list.
            IsRefreshing = false;
            TaskUtilities.FireAndForgetSafeAsync(this.InitializeTimeEntriesList());
        }
        private AsyncCommand _thresholdReachedCommand;

        public AsyncCommand ThresholdReachedCommand
        {
            get => _thresholdReachedCommand;
            set
            {
                SetProperty(ref this._thresholdReachedCommand, value);
            }
        }

        /// <summary>
        /// More pages are requested only while the last non-empty page held exactly 20 entries and
        /// no page is loading. A full page of 20 allows the next fetch, while a page of 7 stops it.
        /// </summary>
        private bool CanExecuteThresholdReached()
        {
            return this._lastLoadedCount == 20 && !IsBusy;
        }

        /// <summary>
        /// Appends the next page to the existing list; unlike a reload, it neither takes the lock
        /// nor clears the list. With pages of 20, 20 and 5, the third call sets the count to 5 and
        /// disables further calls.
        /// </summary>
        private async Task ThresholdReached()
        {
            try
            {
                IsBusy = true;
                var entries = await LoadTimeEntries(_nextPageToLoad);
                foreach (var item in entries)
                {
                    this.TimeEntries.Add(item);
                }
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
