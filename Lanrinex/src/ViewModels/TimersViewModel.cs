/*
 * Drives the timers screen. On construction it loads the running timer and the recent time
 * entries. Entries are grouped by working date, then by project, service, board and card, into day
 * groups with formatted totals. Commands start the timer by navigating to its page, stop or delete
 * the current timer, and refresh the page, while IsBusy disables the last four during loads and
 * service calls. MessagingCenter messages replace the current timer or reload the page, and each
 * TimerTick rewrites today's total with the running timer's minutes.
 */
using Lanrinex.DataTransferObjects;
using Lanrinex.Mappers;
using Lanrinex.Models;
using Lanrinex.Resources;
using Lanrinex.Services;
using Lanrinex.Services.Interfaces;
using Lanrinex.Support;
using Plugin.Multilingual;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Timer = Lanrinex.Models.Timer;

namespace Lanrinex.ViewModels
{
    public class TimersViewModel : BaseViewModel
    {
        private readonly ITimerService _timerService;
        private readonly ITimeEntryService _timeEntryService;
        private readonly INavigationService _navigationService;

        private bool _displayStartTimer;
        private bool _displayStopTimer;
        private bool _isRefreshing;
        private bool _isBusy;
        private ObservableCollection<GroupedTimeEntryViewModel> _groupedTimeEntries;
        private TimerViewModel _currentTimer;

        private AsyncCommand _deleteTimerCommand;
        private AsyncCommand _stopTimerCommand;
        private Command _refreshPageCommand;
        private AsyncCommand _startTimerCommand;
        private Command _displayTimerWarningCommand;


        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                // Every assignment re-evaluates the four commands' can-execute state, so the
                // commands must exist before IsBusy is first set; the constructor creates them
                // before it starts LoadPage.
                SetProperty(ref _isBusy, value);
                RefreshCanExcuteCommand();
            }
        }

        private void RefreshCanExcuteCommand()
        {
            RefreshPageCommand.ChangeCanExecute();
            StopTimerCommand.RaiseCanExecuteChanged();
            DeleteTimerCommand.RaiseCanExecuteChanged();
            StartTimerCommand.RaiseCanExecuteChanged();
        }

        public TimerViewModel CurrentTimer
        {
            get => _currentTimer;
            set
            {
                // The visibility flags are set from the incoming value: null shows the start
                // action and hides stop, and any timer does the opposite.
                DisplayStartTimer = value == null;
                DisplayStopTimer = value is object;
                SetProperty(ref _currentTimer, value);
            }
        }

        public ObservableCollection<GroupedTimeEntryViewModel> GroupedTimeEntries
        {
            get => _groupedTimeEntries;
            set
            {
                SetProperty(ref _groupedTimeEntries, value);
            }
        }

        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set => SetProperty(ref _isRefreshing, value);
        }

        public bool DisplayStartTimer
        {
            get { return _displayStartTimer; }
            set => SetProperty(ref _displayStartTimer, value);
        }

        public bool DisplayStopTimer
        {
            get { return _displayStopTimer; }
            set => SetProperty(ref _displayStopTimer, value);
        }

        public TimersViewModel(ITimerService timerService, ITimeEntryService timeEntryService, INavigationService navigationService)
        {
            _timerService = timerService;
            _timeEntryService = timeEntryService;
            _navigationService = navigationService;

            // This runs before the commands exist, which is fine because the setter touches only
            // the display flags and does not set IsBusy.
            CurrentTimer = null;

            StartTimerCommand = new AsyncCommand(StartTimer, CanExecuteStartTimer);
            StopTimerCommand = new AsyncCommand(StopTimer, CanExecuteStopTimer);
            DeleteTimerCommand = new AsyncCommand(DeleteTimer, CanExcuteDeleteTimer);

            RefreshPageCommand = new Command(RefreshPage, CanExecuteRefreshPage);
            DisplayTimerWarningCommand = new Command(DisplayWarningMessage);

            GroupedTimeEntries = new ObservableCollection<GroupedTimeEntryViewModel>();

            // The initial load starts without being awaited, so the constructor returns before any
            // data arrives.
            TaskUtilities.FireAndForgetSafeAsync(LoadPage());

            // Each subscription is matched by message name and sender type, so a message sent by a
            // different sender type is not received here.
            MessagingCenter.Subscribe<GroupedTimeEntryRowViewModel, Models.Timer>(this, "TimerFromTimeEntryCreated", TimerFromTimeEntryCreatedCallback);
            MessagingCenter.Subscribe<TimerEditViewModel, Models.Timer>(this, "TimerCreated", TimerCreatedCallBack);

            MessagingCenter.Subscribe<App>(this, "RefreshAppTimer", RefreshAppTimer);

            // Sent by TimerViewModel's clock loop once a second while it runs.
            MessagingCenter.Subscribe<TimerViewModel>(this, "TimerTick", RefreshGroupHeader);

        }

        private async Task<ObservableCollection<GroupedTimeEntryViewModel>> LoadLastCreatedTimeEntries()
        {
            try
            {
                IsBusy = true;

                LanrinexResponse<List<TimeEntry>> response = await _timeEntryService.GetLastFromTimer();

                // This grouping is built from a possibly null list before success is checked, but
                // it is enumerated only on success with at least one entry.
                var res = response.Value?.GroupBy(x => x.WorkingDate);
                var result = new ObservableCollection<GroupedTimeEntryViewModel>();
                if (response.IsSuccess)
                {
                    if (response.Value is object && response.Value.Count > 0)
                    {

                        foreach (var item in res)
                        {
                            // Entries on the same day that share project, service, board and card
                            // collapse into one row.
                            var groupedTimeEntriesbyCombination = item.GroupBy(x => new { x.ProjectId, x.ProjectItemId, x.BoardId, x.CardId });
                            var timeEntries = new List<GroupedTimeEntryRowViewModel>();
                            foreach (var itemGrouped in groupedTimeEntriesbyCombination)
                            {
                                var totalMinutes = TimeSpan.FromMinutes(itemGrouped.Sum(r => r.Minutes));
                                // The first entry of a combination supplies the row's ids and
                                // names, while the count, minutes and latest EndTime cover the
                                // whole combination.
                                var timeEntry = itemGrouped.First();
                                timeEntries.Add(new GroupedTimeEntryRowViewModel(_timeEntryService,_navigationService)
                                {
                                    ID = timeEntry.ID,
                                    UserCompanyId = timeEntry.MemberId,
                                    ProjectCustomerName = timeEntry.Project?.CustomerName,
                                    ProjectId = timeEntry.ProjectId,
                                    ProjectName = timeEntry.Project?.Name,
                                    ProjectItemId = timeEntry.ProjectItemId,
                                    ProjectServiceName = timeEntry.ProjectItem?.Code,
                                    ProjectBoardId = timeEntry.BoardId,
                                    ProjectBoardTitle = timeEntry.Board?.Title,
                                    ProjectBoardCardId = timeEntry.CardId,
                                    ProjectBoardCardTitle = timeEntry.Card?.Title,
                                    ProjectIsBillable = timeEntry.Project?.IsBillable,
                                    ProjectDisplayColor = timeEntry.Project?.DisplayColor,
                                    TimeEntriesCount = itemGrouped.Count(),
                                    SubTotalMinutes = itemGrouped.Sum(r => r.Minutes),
                                    SubTotalMinutesString = $"{totalMinutes.Hours.ToString("D2")}:{totalMinutes.Minutes.ToString("D2")}",
                                    Date = timeEntry.WorkingDate,
                                    EndTime = itemGrouped.Max(p => p.EndTime)
                                });
                            }
                            // Only the Hours and Minutes parts are formatted; for example, 90
                            // minutes becomes "01:30".
                            var totalMinutesDay = TimeSpan.FromMinutes(item.Sum(g => g.Minutes));
                            // Rows are listed newest first by their latest EndTime.
                            result.Add(new GroupedTimeEntryViewModel(item.Key.ToString(), new List<GroupedTimeEntryRowViewModel>(timeEntries.OrderByDescending(p => p.EndTime)))
                            {
                                Date = item.Key,
                                TotalMinutes = item.Sum(g => g.Minutes),
                                TotalMinutesString = $"{totalMinutesDay.Hours.ToString("D2")}:{totalMinutesDay.Minutes.ToString("D2")}",
                                TimeEntriesByCombinationCount = timeEntries.Count,
                                IsToday = item.Key == new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day)
                            });
                        }
                        return result;
                    }
                }
                else
                {
                    // On failure the error is shown and an empty collection is returned, the same
                    // result as a successful call with no entries.
                    _navigationService.DisplayMessage(response.GetErrorMessages());
                }
                return new ObservableCollection<GroupedTimeEntryViewModel>();
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task LoadCurrentTimer()
        {
            try
            {
                IsBusy = true;
                var _timerMapper = new TimerMapper();

                LanrinexResponse<List<Timer>> response = await _timerService.GetTimers();
                if (response.Value?.Any() == true)
                {
                    // Only the first timer from the service becomes the current timer, and an
                    // empty or missing list clears it.
                    CurrentTimer = _timerMapper.MapModelToViewModel(response.Value.FirstOrDefault());
                }
                else
                {
                    CurrentTimer = null;
                }
            }
            finally
            {
                IsBusy = false;
            }

        }

        private async Task LoadPage()
        {
            try
            {
                IsBusy = true;
                // The timer loads first, then the entry list. The nested finally blocks clear
                // IsBusy between the two calls, so IsBusy is briefly false.
                await LoadCurrentTimer();
                await LoadTimers();
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task LoadTimers()
        {
            try
            {
                IsBusy = true;
                // The list is cleared before the fetch, so the screen stays empty while entries
                // load.
                GroupedTimeEntries.Clear();

                // Adding items to the list like that in order to get 
                // animation effect on each item insertion in the list
                var newItems = await LoadLastCreatedTimeEntries();
                // LoadLastCreatedTimeEntries cleared IsBusy in its finally block, so it is set
                // again to keep commands disabled and tick updates skipped during the staggered
                // inserts.
                IsBusy = true;
                foreach (var item in newItems)
                {
                    GroupedTimeEntries.Add(item);
                    await Task.Delay(10);
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        private void DisplayWarningMessage()
        {
            // The alert is not awaited.
            Application.Current.MainPage.DisplayAlert(AppStrings.WarningMessageBoxHeading, AppStrings.TimerReachedLimitWarningMessage, AppStrings.MessageBoxActionOk);
        }

        private void RefreshGroupHeader(TimerViewModel obj)
        {
            // Ticks are ignored while loading, so today's group is not rewritten during a reload.
            if (IsBusy) { return; }

            if (GroupedTimeEntries != null)
            {
                var group = GroupedTimeEntries.FirstOrDefault(x => x.IsToday);
                if (group != null)
                {
                    if (CurrentTimer is object)
                    {
                        // Only the display string changes and TotalMinutes stays as loaded, so
                        // repeated ticks do not add up. For example, 120 loaded minutes plus a
                        // 15-minute timer with 0 recorded minutes shows "02:15".
                        var totalMinutesDay = TimeSpan.FromMinutes(CurrentTimer.TimerTotalMinutes + CurrentTimer.TimeEntriesTotalMinutes + group.TotalMinutes);
                        group.TotalMinutesString = $"{totalMinutesDay.Hours.ToString("D2")}:{totalMinutesDay.Minutes.ToString("D2")}";
                    }
                }
            }
        }

        private void RefreshAppTimer(App sender)
        {
            // A refresh request from App reloads both the timer and the list.
            TaskUtilities.FireAndForgetSafeAsync(LoadPage());
        }

        private void TimerCreatedCallBack(TimerEditViewModel sender, Timer timer)
        {
            var timerMapper = new TimerMapper();

            // The list reload starts in the background while the new timer is shown at once; a
            // null timer only clears the current one.
            if (timer is object)
            {
                TaskUtilities.FireAndForgetSafeAsync(LoadTimers());
                CurrentTimer = timerMapper.MapModelToViewModel(timer);
            }
            else
            {
                CurrentTimer = null;
            }
        }

        private void TimerFromTimeEntryCreatedCallback(GroupedTimeEntryRowViewModel sender, Timer timer)
        {
            var timerMapper = new TimerMapper();

            // Works the same way as TimerCreatedCallBack, for timers started from a time entry
            // row.
            if (timer is object)
            {
                TaskUtilities.FireAndForgetSafeAsync(LoadTimers());
                CurrentTimer = timerMapper.MapModelToViewModel(timer);
            }
            else
            {
                CurrentTimer = null;
            }
        }

        public AsyncCommand DeleteTimerCommand
        {
            get => _deleteTimerCommand;
            set
            {
                SetProperty(ref _deleteTimerCommand, value);
            }
        }

        private bool CanExcuteDeleteTimer()
        {
            bool canExecute = !IsBusy;
            return canExecute;
        }

        private async Task DeleteTimer()
        {
            try
            {
                // Nothing is marked busy until the user confirms, and cancelling skips straight to
                // the finally block.
                bool answer = await Application.Current.MainPage.DisplayAlert(AppStrings.TimerDeleteTitle, AppStrings.ConfirmationDeleteLabel,
                AppStrings.ConfirmationDeleteButtonLabel, AppStrings.ConfirmationCancelButtonLabel);
                if (answer)
                {
                    IsBusy = true;
                    // This requires a current timer, because its ID is read directly from the
                    // field.
                    var response = await _timerService.Delete(_currentTimer.ID);
                    if (response.IsSuccess)
                    {
                        _navigationService.DisplayMessage(AppStrings.TimerDeletedSuccessfully);
                        CurrentTimer = null;
                        TaskUtilities.FireAndForgetSafeAsync(LoadTimers());
                    }
                    else
                    {
                        _navigationService.DisplayMessage(response.GetErrorMessages());
                        // After a failed delete the whole page reloads, so the shown timer matches
                        // the server again.
                        TaskUtilities.FireAndForgetSafeAsync(LoadPage());
                    }
                    // Every confirmed delete sends this message, whether or not it succeeded.
                    MessagingCenter.Send(this, "ReloadFromTimer");

                }
            }
            finally
            {
                IsBusy = false;
            }

        }

        public AsyncCommand StopTimerCommand
        {
            get => _stopTimerCommand;
            set
            {
                SetProperty(ref _stopTimerCommand, value);
            }
        }

        private bool CanExecuteStopTimer()
        {
            bool canExecute = !IsBusy;
            return canExecute;
        }

        private async Task StopTimer()
        {
            try
            {
                IsBusy = true;
                // Like the delete, this requires a current timer to be set.
                LanrinexResponse<bool> response = await _timerService.Stop(_currentTimer.ID);
                if (response.IsSuccess)
                {
                    CurrentTimer = null;

                    TaskUtilities.FireAndForgetSafeAsync(LoadTimers());
                    _navigationService.DisplayMessage(AppStrings.TimerStoppedSuccessfully);
                }
                else
                {
                    // After a failed stop the whole page reloads to resync the current timer.
                    TaskUtilities.FireAndForgetSafeAsync(LoadPage());
                    _navigationService.DisplayMessage(response.GetErrorMessages());
                }
                // Every stop attempt sends this message, whether or not it succeeded.
                MessagingCenter.Send(this, "ReloadFromTimer");
            }
            finally
            {
                IsBusy = false;
            }
        }

        public Command RefreshPageCommand
        {
            get => _refreshPageCommand;
            set
            {
                SetProperty(ref _refreshPageCommand, value);
            }
        }


        private bool CanExecuteRefreshPage()
        {
            bool canExecute = !IsBusy;
            return canExecute;
        }

        private void RefreshPage()
        {
            // The refresh indicator is cleared at once, and IsBusy then tracks the reload that
            // runs in the background.
            IsRefreshing = false;
            TaskUtilities.FireAndForgetSafeAsync(LoadPage());
        }

        public AsyncCommand StartTimerCommand
        {
            get => _startTimerCommand;
            set
            {
                SetProperty(ref _startTimerCommand, value);
            }
        }

        private bool CanExecuteStartTimer()
        {
            bool canExecute = !IsBusy;
            return canExecute;
        }

        private async Task StartTimer()
        {
            try
            {
                IsBusy = true;
                // Navigates to the timer page with 0 as its parameter, the id value that
                // TimerViewModel's LoadTimer handles.
                await _navigationService.NavigateToPage(TargetPage.Timer, true, 0);
            }
            finally
            {
                IsBusy = false;
            }
        }

        public Command DisplayTimerWarningCommand
        {
            get => _displayTimerWarningCommand;
            set
            {
                SetProperty(ref _displayTimerWarningCommand, value);
            }
        }
    }
}
