/*
 * Holds the bindable display state of one time entry and lets the user start a new timer from it.
 * Each settable property stores its value through SetProperty, while Details and the two Display
 * flags are worked out again on every read from the stored values. StartTimerFromTimeEntryCommand
 * sends ID to the time entry service, reports the outcome through the navigation service and, on
 * success, broadcasts the first returned item over MessagingCenter. Only the two-argument
 * constructor sets up the services and the command.
 */
using System;
using System.Linq;
using Lanrinex.Models;
using Lanrinex.Services.Interfaces;
using Xamarin.Forms;

namespace Lanrinex.ViewModels
{
    public class TimeEntryViewModel : BaseViewModel
    {
        string hoursString;
        TimeSpan duration;
        string billableHoursString;
        int projectId;
        string projectName;
        string projectColor;
        string customerName;
        bool projectIsBillable;
        int? projectItemId = null;
        string projectItemName;
        UserProfileViewModel timeEntryMember;
        int? boardId = null;
        string boardName;
        int? cardId = null;
        string cardName;
        DateTime creationDate;
        DateTime workingDate;
        DateTime? startTime = null;
        DateTime? endTime = null;
        TimeTrackingType timeTrackingType;
        string note;
        readonly ITimeEntryService _timeEntryService;
        readonly INavigationService _navigationService;

        /// <summary>
        /// The service constructor chains to this one, so every instance starts with WorkingDate at
        /// the current local time.
        /// </summary>
        public TimeEntryViewModel()
        {
            WorkingDate = DateTime.Now;
        }

        public UserProfileViewModel TimeEntryMember { get => timeEntryMember; set => SetProperty(ref timeEntryMember, value); }
        public string ProjectName { get => projectName; set => SetProperty(ref projectName, value); }
        public string ProjectColor { get => projectColor; set => SetProperty(ref projectColor, value); }
        public string CustomerName { get => customerName; set => SetProperty(ref customerName, value); }
        public bool ProjectIsBillable { get => projectIsBillable; set => SetProperty(ref projectIsBillable, value); }
        public DateTime WorkingDate { get => workingDate; set => SetProperty(ref workingDate, value); }
        public TimeSpan Duration { get => duration; set => SetProperty(ref duration, value); }
        public string HoursString { get => hoursString; set => SetProperty(ref hoursString, value); }
        public string BillableHoursString { get => billableHoursString; set => SetProperty(ref billableHoursString, value); }
        public int ProjectId { get => projectId; set => SetProperty(ref projectId, value); }
        public int? ProjectItemId { get => projectItemId; set => SetProperty(ref projectItemId, value); }
        public string ProjectItemName { get => projectItemName; set => SetProperty(ref projectItemName, value); }
        public int? BoardId { get => boardId; set => SetProperty(ref boardId, value); }
        public string BoardName { get => boardName; set => SetProperty(ref boardName, value); }
        public int? CardId { get => cardId; set => SetProperty(ref cardId, value); }
        public string CardName { get => cardName; set => SetProperty(ref cardName, value); }

        public string Details => GetDetails();
        public DateTime CreationDate { get => creationDate; set => SetProperty(ref creationDate, value); }
        public DateTime? StartTime { get => startTime; set => SetProperty(ref startTime, value); }
        public DateTime? EndTime { get => endTime; set => SetProperty(ref endTime, value); }
        public string Note { get => note; set => SetProperty(ref note, value); }
        public TimeTrackingType TimeTrackingType { get => timeTrackingType; set => SetProperty(ref timeTrackingType, value); }

        /// <summary>
        /// TimeTrackingType decides which time layout is shown: at most one of DisplayFromTo and
        /// DisplayDuration is true, and both are false for any other tracking type.
        /// </summary>
        public bool DisplayFromTo => TimeTrackingType == TimeTrackingType.StartEnd;

        public bool DisplayDuration => TimeTrackingType == TimeTrackingType.Duration;

        public TimeEntryViewModel(ITimeEntryService timeEntryService, INavigationService navigationService) : this()
        {
            _timeEntryService = timeEntryService;
            _navigationService = navigationService;
            StartTimerFromTimeEntryCommand = new Command(StartTimerFromTimeEntry);
        }

        /// <summary>
        /// Joins CustomerName, ProjectItemName and then either CardName or, when the card name is
        /// empty, BoardName, with " | " between them and empty parts skipped. For example, customer
        /// "C", item "P", no card and board "B" give "C | P | B", and with only item "P" set the
        /// result is "P". When every part is empty the result is CustomerName as stored, which may
        /// be null.
        /// </summary>
        string GetDetails()
        {
            string details = CustomerName;
            if (!string.IsNullOrEmpty(ProjectItemName))
            {
                // The separator is added only when something comes before the part, so a null or
                // empty start just takes the part itself.
                details = string.IsNullOrEmpty(details) ? details + ProjectItemName : details + " | " + ProjectItemName;
            }
            if (!string.IsNullOrEmpty(CardName))
            {
                details = string.IsNullOrEmpty(details) ? details + CardName : details + " | " + CardName;
            }
            else if (!string.IsNullOrEmpty(BoardName))
            {
                details = string.IsNullOrEmpty(details) ? details + BoardName : details + " | " + BoardName;
            }

            return details;
        }

        Command startTimerFromTimeEntry;
        public Command StartTimerFromTimeEntryCommand { get => startTimerFromTimeEntry; set => SetProperty(ref startTimerFromTimeEntry, value); }

        /// <summary>
        /// Being async void, the command cannot be awaited by its caller, and IsBusy marks the span
        /// of the request.
        /// </summary>
        async void StartTimerFromTimeEntry()
        {
            IsBusy = true;
            // The response carries a success flag, a collection of created values and error
            // messages.
            var response = await _timeEntryService.StartTimer(ID);
            if (response.IsSuccess)
            {
                _navigationService.DisplayMessage(Resources.AppStrings.TimerStartedSuccessfully);
                // Broadcasts only when at least one value came back. Subscribers must listen for
                // TimeEntryViewModel senders and the "TimerFromTimeEntryCreated" message to
                // receive the first item.
                if (response.Value.Any())
                {
                    MessagingCenter.Send(this, "TimerFromTimeEntryCreated", response.Value.FirstOrDefault());
                }
            }
            else
            {
                // On failure the service's error messages are shown and nothing is broadcast.
                _navigationService.DisplayMessage(response.GetErrorMessages());
            }
            IsBusy = false;
        }
    }
}
