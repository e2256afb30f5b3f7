/*
 * Backs a two-tab timer page and decides when the add-time-entry action is shown. The tab
 * selection command sets DisplayAddTimeEntry so the action appears only on the time-entries tab.
 * AddTimeEntryCommand opens the time entry page with an empty TimeEntryDTO. When built with
 * notification data, it also navigates to the notifications page for comment mentions and task
 * assignments.
 */
using Lanrinex.DataTransferObjects;
using Lanrinex.Models;
using Lanrinex.Services;
using Lanrinex.Services.Interfaces;
using Lanrinex.Support;
using Lanrinex.Views.Popups;
using Syncfusion.XForms.TabView;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using static Lanrinex.Views.TimerTabbedPage;
using SelectionChangedEventArgs = Syncfusion.XForms.TabView.SelectionChangedEventArgs;

namespace Lanrinex.ViewModels
{
    public class TimerTabbedViewModel : BaseValidationViewModel
    {
        private bool _displayAddTimeEntry;
        private readonly INavigationService _navigationService;
        private AsyncCommand _addTimeEntryCommand;
        /// <summary>
        /// Member order matters: Timer is 0 and TimeEntries is 1, because TabSelectionChanged casts
        /// the tab index straight to this enum.
        /// </summary>
        public enum TimerTabs
        {
            Timer,
            TimeEntries
        }
        public bool DisplayAddTimeEntry
        {
            get { return _displayAddTimeEntry; }
            set => SetProperty(ref _displayAddTimeEntry, value);
        }

        Command _tabSelectionChangedCommand;

        public TimerTabbedViewModel(INavigationService navigationService, NotificationMessageData notificationData)
        {
            _navigationService = navigationService;
            TabSelectionChangedCommand = new Command(TabSelectionChanged);

            // The can-execute check always returns true, so the command is enabled whenever it is
            // bound.
            AddTimeEntryCommand = new AsyncCommand(AddTimeEntry, CanExecuteAddTimeEntry); ;

            if (notificationData != null)
            {
                // The async void method runs inside the constructor up to its first await, and its
                // navigation then finishes after the constructor returns, with nothing awaiting
                // it.
                RedirectForNotificationSystem(notificationData);
            }
        }
        /// <summary>
        /// Both handled notification types go to the same page with false as the second argument,
        /// and every other type is ignored without navigating.
        /// </summary>
        private async void RedirectForNotificationSystem(NotificationMessageData data)
        {
            switch (data.NotificationType)
            {
                case NotificationCenterType.CommentMention:
                    await _navigationService.NavigateToPage(TargetPage.Notifications,false);
                    break;
                case NotificationCenterType.AssignedToTask:
                    await _navigationService.NavigateToPage(TargetPage.Notifications, false);
                    break;
                default:
                    break;
            }
        }
        public AsyncCommand AddTimeEntryCommand
        {
            get => _addTimeEntryCommand;
            set
            {
                SetProperty(ref _addTimeEntryCommand, value);
            }
        }

        private bool CanExecuteAddTimeEntry()
        {
            bool canExecute = true;
            return canExecute;
        }

        private async Task AddTimeEntry()
        {
            try
            {
                IsBusy = true;
                // The finally block clears IsBusy even when navigation throws.
                await _navigationService.NavigateToPage(TargetPage.TimeEntry, true, new TimeEntryDTO());
            }
            finally
            {
                IsBusy = false;
            }
        }
        public Command TabSelectionChangedCommand
        {
            get => _tabSelectionChangedCommand;
            set
            {
                SetProperty(ref _tabSelectionChangedCommand, value);
            }
        }

        void TabSelectionChanged(object obj)
        {
            // Index 0 hides the add action and index 1 shows it; any other index matches no case
            // and leaves the flag unchanged.
            switch ((TimerTabs)((SelectionChangedEventArgs)obj).Index)
            {
                case TimerTabs.Timer:
                    DisplayAddTimeEntry = false;
                    break;
                case TimerTabs.TimeEntries:
                    DisplayAddTimeEntry = true;
                    break;
            }
        }
    }
}
