/*
 * Represents one row of grouped time entries, whose data sits in plain settable properties filled
 * by the caller, and lets the user start a timer from it. Details joins the customer, service and
 * card or board names into one line. StartTimerFromTimeEntryCommand is guarded by IsBusy so it
 * cannot run again while a run is in progress. Depending on the current company's setting, it
 * either opens the timer page or asks the time entry service to start a timer. It then reports the
 * outcome through the navigation service and MessagingCenter.
 */
using Lanrinex.Models;
using Lanrinex.Resources;
using Lanrinex.Services;
using Lanrinex.Services.Interfaces;
using Lanrinex.Support;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using AppResources = Lanrinex.Resources.AppStrings;

namespace Lanrinex.ViewModels {
    public class GroupedTimeEntryRowViewModel : BaseViewModel {
        #region Constructors

        public GroupedTimeEntryRowViewModel() { }

        public GroupedTimeEntryRowViewModel(ITimeEntryService timeEntryService, INavigationService navigationService)
            : this() {
            _timeEntryService = timeEntryService;
            _navigationService = navigationService;
            // The command's CanExecute reads IsBusy, and the IsBusy setter calls
            // RaiseCanExecuteChanged on this command, so the command has to exist before IsBusy is
            // ever set.
            StartTimerFromTimeEntryCommand = new AsyncCommand(StartTimerFromTimeEntry, CanExecuteStartTimerFromTimeEntry);
        }

        #endregion

        #region Private Members

        private readonly ITimeEntryService _timeEntryService;
        private readonly INavigationService _navigationService;

        private bool _isBusy;
        private AsyncCommand _startTimerFromTimeEntry;

        #endregion

        public int? TimeEntryId { get; set; }
        public int UserCompanyId { get; set; }
        public string ProjectCustomerName { get; set; }

        public int? ProjectId { get; set; }
        public string ProjectName { get; set; }
        public string ProjectDisplayColor { get; set; }

        public int? ProjectItemId { get; set; }
        public string ProjectServiceName { get; set; }

        public int? ProjectBoardId { get; set; }
        public string ProjectBoardTitle { get; set; }

        public int? ProjectBoardCardId { get; set; }
        public string ProjectBoardCardTitle { get; set; }
        public bool? ProjectIsBillable { get; set; }

        public int SubTotalMinutes { get; set; }
        public string SubTotalMinutesString { get; set; }
        public int TimeEntriesCount { get; set; }
        public DateTime? Date { get; set; }
        public DateTime? EndTime { get; set; }

        /// <summary>
        /// Computed on each read from the project fields, and it raises no change notification of
        /// its own.
        /// </summary>
        public String Details { get { return GetDetails(); } }

        /// <summary>
        /// IsBusy kind of boolean, used to disable StartTimerFromTimeEntry Button so the user will not be able to touch it again until the first call is finished
        /// </summary>
        /// <returns>bool</returns>
        public bool IsBusy {
            get { return _isBusy; }
            set {
                SetProperty(ref _isBusy, value, nameof(IsBusy));
                StartTimerFromTimeEntryCommand.RaiseCanExecuteChanged();
            }
        }

        #region Private Methods

        /// <summary>
        /// Starts from the customer name, then appends the service name, then the card title, using
        /// the board title only when there is no card title, with " | " between parts. For example,
        /// customer "Client", service "Design", no card and board "Sprint" give "Client | Design |
        /// Sprint"; with no customer the result is "Design | Sprint". The result is null when the
        /// customer is null and every other part is empty.
        /// </summary>
        private string GetDetails() {
            var details = ProjectCustomerName;
            if (!string.IsNullOrEmpty(ProjectServiceName))
                details = string.IsNullOrEmpty(details) ? details + ProjectServiceName : details + (" | " + ProjectServiceName);
            if (!string.IsNullOrEmpty(ProjectBoardCardTitle))
                details = string.IsNullOrEmpty(details) ? details + ProjectBoardCardTitle : details + (" | " + ProjectBoardCardTitle);
            else if (!string.IsNullOrEmpty(ProjectBoardTitle))
                details = string.IsNullOrEmpty(details) ? details + ProjectBoardTitle : details + (" | " + ProjectBoardTitle);
            return details;
        }

        #endregion

        #region Commands

        public AsyncCommand StartTimerFromTimeEntryCommand {
            get { return _startTimerFromTimeEntry; }
            set { SetProperty(ref _startTimerFromTimeEntry, value, nameof(StartTimerFromTimeEntryCommand)); }
        }
        private bool CanExecuteStartTimerFromTimeEntry() {
            return !IsBusy;
        }

        private async Task StartTimerFromTimeEntry() {
            try {
                IsBusy = true;
                var message = "";
                var displayMessage = "";
                var createTimerFromTimeEntry = false;

                // Value is read only when message is "TimerFromTimeEntryCreated", and that is set
                // only after StartTimer succeeded, so this empty default never supplies the value
                // that is read.
                LanrinexResponse<List<Timer>> result = new LanrinexResponse<List<Timer>>();

                // When the company requires a service on time entries and this row has none, no
                // timer is started here. Instead the user is taken to the timer page, and
                // listeners receive "CreateTimerFromTimeEntry" with no payload.
                if (LanrinexHelper.GetCurrentCompany().IsTimeEntryServiceRequired && !ProjectItemId.HasValue) {
                    try {
                        Timer timer = new Timer();
                        timer.MemberId = LanrinexHelper.GetCurrentUser().UserCompanyId;
                        timer.DateTimeStartLocal = DateTime.Now;
                        timer.DateTimeStartUTC = DateTime.UtcNow;
                        timer.ProjectId = ProjectId.GetValueOrDefault();
                        timer.BoardId = ProjectBoardId.GetValueOrDefault();
                        timer.CardId = ID;
                        timer.ProjectItemId = ProjectItemId.GetValueOrDefault();
                        IsBusy = true;
                        await _navigationService.NavigateToPage(TargetPage.Timer, true, 0);
                        createTimerFromTimeEntry = true;
                        message = "CreateTimerFromTimeEntry";
                    } finally {
                        IsBusy = false;
                    }
                } else {
                    // Otherwise the service starts the timer from this row's ID. On failure its
                    // error messages are shown and nothing is sent.
                    result = await _timeEntryService.StartTimer(ID);

                    if (result.IsSuccess) {
                        createTimerFromTimeEntry = result.IsSuccess;
                        message = "TimerFromTimeEntryCreated";
                    } else {
                        _navigationService.DisplayMessage(result.GetErrorMessages());
                    }
                }

                // Reached only on one of the two success paths, and message tells which path it
                // was.
                if (createTimerFromTimeEntry && !string.IsNullOrEmpty(message)) {
                    _navigationService.DisplayMessage(AppResources.TimerStartedSuccessfully);

                    if (!string.IsNullOrEmpty(displayMessage))
                        _navigationService.DisplayMessage(AppResources.ProjectBoardCardUpdatedSuccessfully);

                    if (message == "CreateTimerFromTimeEntry")
                        MessagingCenter.Send(this, message);
                    else {
                        // Only the first returned timer is passed on with
                        // "TimerFromTimeEntryCreated". An empty list sends nothing, even though
                        // the success message was already shown.
                        if (result.Value.Any()) {
                            MessagingCenter.Send(this, "TimerFromTimeEntryCreated", result.Value.FirstOrDefault());
                        }
                    }

                }
            } finally {
                // Cleared in finally so the command is re-enabled even when navigation or the
                // service call throws.
                IsBusy = false;
            }
        }

        #endregion
    }
}
