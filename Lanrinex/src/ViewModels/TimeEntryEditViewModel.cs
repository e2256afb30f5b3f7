/*
 * A view model behind a form that edits a single time entry, filled from a transfer object by a
 * mapper in the constructor. The user picks a project, then a project item or a board, then a card
 * on that board, through lookup popups that call this object back through the listener methods at
 * the end of the class. Choosing or clearing a parent resets its children to their default names.
 * Times come back from a picker popup through OnTimePickerSave. Saving runs the checks in
 * ValidateSave, passes this object to the time entry service, and on success broadcasts a reload
 * message and navigates back. IsBusy disables the lookup and save commands while any of these
 * awaited steps runs.
 */
using Lanrinex.DataTransferObjects;
using Lanrinex.Models;
using Lanrinex.Mappers;
using Lanrinex.Resources;
using Lanrinex.Services;
using Lanrinex.Services.Interfaces;
using Lanrinex.Support;
using Lanrinex.ViewModels.Lookups;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;
using Lanrinex.ViewModels.CustomValidationAttributes;

namespace Lanrinex.ViewModels
{
    /// <summary>
    /// Implements the listener interfaces so that each lookup popup, opened with this object as its
    /// second argument, can hand its selection straight back to the matching On...Selected method.
    /// </summary>
    public class TimeEntryEditViewModel : BaseValidationViewModel
        , LookupProjectsViewModel.ILookupProjectListener
        , LookupProjectItemsViewModel.ILookupProjectItemListener
        , LookupBoardsViewModel.ILookupBoardListener
        , LookupCardsViewModel.ILookupCardListener
        , TimePickerViewModel.ILookupTimePickerListener
    {

        /// <summary>
        /// Both services are supplied to the constructor and used for saving and for every popup,
        /// message and navigation step.
        /// </summary>
        private readonly ITimeEntryService _timeEntryService;
        private readonly INavigationService _navigationService;

        private string _hoursString;
        private TimeSpan _duration;
        private string _billableHoursString;
        private string _durationString;
        private int _projectId;
        private string _projectName;
        private bool _projectIsBillable;
        private string _projectTextColor;
        private string _projectItemTextColor;
        private string _boardTextColor;
        private string _cardTextColor;
        private bool _isProjectItemRequired;
        private bool _isProjectItemVisible;
        private int? _projectItemId;
        private string _projectItemName;
        private int? _boardId;
        private string _boardName;
        private int? _cardId;
        private string _cardName;
        private string _timeFormatType;
        private string _dateTimeFormat;
        private DateTime _creationDate;
        private DateTime _workingDate;
        private DateTime? _endTime;
        private DateTime? _startTime;
        private TimeTrackingType _timeTrackingType;
        private string _note;
        private bool _displayFromTo;
        private bool _displayDuration;
        private AsyncCommand _saveCommand;
        private Command _displayTimePickerCommand;
        private AsyncCommand _displayProjectsCommand;
        private Command _clearProjectCommand;
        private AsyncCommand _displayProjectItemsCommand;
        private Command _clearProjectItemCommand;
        private AsyncCommand _displayBoardsCommand;
        private Command _clearBoardCommand;
        private AsyncCommand _displayCardsCommand;
        private Command _clearCardCommand;
        private Command _cancelCommand;

        private bool _isBusy;
        /// <summary>
        /// Each change raises can-execute on the save and lookup commands, so buttons bound to them
        /// are disabled while a save or popup is in progress and enabled again once the finally
        /// blocks reset the flag.
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }
            set { SetProperty(ref _isBusy, value); RefreshCanExcuteCommand(); }
        }
        /// <summary>
        /// Covers the save command and the four lookup commands; the time picker, clear and cancel
        /// commands do not depend on IsBusy and are left out.
        /// </summary>
        private void RefreshCanExcuteCommand()
        {
            SaveCommand.RaiseCanExecuteChanged();
            DisplayBoardsCommand.RaiseCanExecuteChanged();
            DisplayCardsCommand.RaiseCanExecuteChanged();
            DisplayProjectItemsCommand.RaiseCanExecuteChanged();
            DisplayProjectsCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// The Range attribute makes 0 an error, so a cleared project (ProjectId = 0) marks the
        /// form invalid until a project is chosen again.
        /// </summary>
        [Required(AllowEmptyStrings = false, ErrorMessageResourceType = typeof(AppStrings), ErrorMessageResourceName = nameof(AppStrings.Required_Field_Validation_Message))]
        [Range(1, int.MaxValue, ErrorMessageResourceType = typeof(AppStrings), ErrorMessageResourceName = nameof(AppStrings.Required_Field_Validation_Message))]
        public int ProjectId
        {
            get { return _projectId; }
            set
            {
                // Validation runs on the incoming value before it is stored; the override below
                // also raises CanBeSubmitted, which CanExecuteSave reads.
                ValidateProperty(value);
                SetProperty(ref _projectId, value);
                SaveCommand.RaiseCanExecuteChanged();
                DisplayProjectItemsCommand.RaiseCanExecuteChanged();
                DisplayBoardsCommand.RaiseCanExecuteChanged();
                DisplayCardsCommand.RaiseCanExecuteChanged();
                // Picks the active text colour for any positive id and the inactive one for 0,
                // converted to a hex string for binding; the same pattern is repeated in the item,
                // board and card setters.
                ProjectTextColor = (value > 0 ? (Color)Application.Current.Resources["TextColor"] : (Color)Application.Current.Resources["TextInactiveColor"]).ToHex();
            }
        }

        /// <summary>
        /// The custom check runs through ValidateProperty in the setter, so its result feeds
        /// CanBeSubmitted as the project id does.
        /// </summary>
        [CustomValidation(typeof(CustomTimeEntryValidation), "ServiceValidation")]
        public int? ProjectItemId
        {
            get { return _projectItemId; }
            set { ValidateProperty(value); SetProperty(ref _projectItemId, value); SaveCommand.RaiseCanExecuteChanged(); ProjectItemTextColor = (value > 0 ? (Color)Application.Current.Resources["TextColor"] : (Color)Application.Current.Resources["TextInactiveColor"]).ToHex(); }
        }

        /// <summary>
        /// Changing the board refreshes only the card command, because CanDisplayCard is the one
        /// that reads BoardId.
        /// </summary>
        public int? BoardId
        {
            get { return _boardId; }
            set { ValidateProperty(value); SetProperty(ref _boardId, value); DisplayCardsCommand.RaiseCanExecuteChanged(); BoardTextColor = (value > 0 ? (Color)Application.Current.Resources["TextColor"] : (Color)Application.Current.Resources["TextInactiveColor"]).ToHex(); }
        }

        /// <summary>
        /// The card id is not validated and touches no command, since nothing below depends on it.
        /// </summary>
        public int? CardId
        {
            get { return _cardId; }
            set { SetProperty(ref _cardId, value); CardTextColor = (value > 0 ? (Color)Application.Current.Resources["TextColor"] : (Color)Application.Current.Resources["TextInactiveColor"]).ToHex(); }
        }

        public DateTime WorkingDate
        {
            get { return _workingDate; }
            set { SetProperty(ref _workingDate, value); }
        }

        public TimeSpan Duration
        {
            get { return _duration; }
            // DurationString is computed from Duration, so its change notice is raised here; for
            // example, 1 hour 30 minutes is shown as "01:30".
            set { SetProperty(ref _duration, value); OnPropertyChanged(nameof(DurationString)); }
        }

        public string DurationString
        {
            get { return Duration.ToString(@"hh\:mm"); }
            set { SetProperty(ref _durationString, value); }
        }

        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public string ProjectName { get { return _projectName; } set { SetProperty(ref _projectName, value); OnPropertyChanged(nameof(IsProjectSelected)); } }
        /// <summary>
        /// Derived from the id alone; 0 counts as nothing selected. The item, board and card flags
        /// below follow the same rule, with a null id also comparing as not greater than 0.
        /// </summary>
        public bool IsProjectSelected { get { return ProjectId > 0; } }

        public string TimeFormatType
        {
            get { return _timeFormatType; }
            set { SetProperty(ref _timeFormatType, value); }
        }

        public string DateTimeFormat
        {
            get { return _dateTimeFormat; }
            set { SetProperty(ref _dateTimeFormat, value); }
        }

        public bool IsProjectItemRequired
        {
            get { return _isProjectItemRequired; }
            set { SetProperty(ref _isProjectItemRequired, value); }
        }

        public bool IsProjectItemVisible
        {
            get { return _isProjectItemVisible; }
            set { SetProperty(ref _isProjectItemVisible, value); }
        }

        public string ProjectTextColor
        {
            get { return _projectTextColor; }
            set { SetProperty(ref _projectTextColor, value); }
        }

        public string ProjectItemTextColor
        {
            get { return _projectItemTextColor; }
            set { SetProperty(ref _projectItemTextColor, value); }
        }

        public string BoardTextColor
        {
            get { return _boardTextColor; }
            set { SetProperty(ref _boardTextColor, value); }
        }

        public string CardTextColor
        {
            get { return _cardTextColor; }
            set { SetProperty(ref _cardTextColor, value); }
        }

        public bool ProjectIsBillable
        {
            get { return _projectIsBillable; }
            set { SetProperty(ref _projectIsBillable, value); }
        }

        public string HoursString
        {
            get { return _hoursString; }
            set { SetProperty(ref _hoursString, value); }
        }

        public string BillableHoursString
        {
            get { return _billableHoursString; }
            set { SetProperty(ref _billableHoursString, value); }
        }

        public string ProjectItemName { get { return _projectItemName; } set { SetProperty(ref _projectItemName, value); OnPropertyChanged(nameof(IsProjectItemSelected)); } }
        public bool IsProjectItemSelected { get { return ProjectItemId > 0; } }

        public string BoardName { get { return _boardName; } set { SetProperty(ref _boardName, value); OnPropertyChanged(nameof(IsBoardSelected)); } }
        public bool IsBoardSelected { get { return BoardId > 0; } }

        public string CardName { get { return _cardName; } set { SetProperty(ref _cardName, value); OnPropertyChanged(nameof(IsCardSelected)); } }
        public bool IsCardSelected { get { return CardId > 0; } }

        public DateTime CreationDate
        {
            get { return _creationDate; }
            set { SetProperty(ref _creationDate, value); }
        }

        public DateTime? EndTime
        {
            get { return _endTime; }
            set { SetProperty(ref _endTime, value); OnPropertyChanged(nameof(EndTimeString)); }
        }

        public string EndTimeString
        {
            // Formats in 24-hour time, so 2:05 PM shows as "14:05"; StartTimeString below works
            // the same way.
            get { return EndTime.Value.ToString("HH:mm"); }
        }

        public DateTime? StartTime
        {
            get { return _startTime; }
            set { SetProperty(ref _startTime, value); OnPropertyChanged(nameof(StartTimeString)); }
        }

        public string StartTimeString
        {
            get { return StartTime.Value.ToString("HH:mm"); }
        }

        public string Note
        {
            get { return _note; }
            set { SetProperty(ref _note, value); }
        }

        public TimeTrackingType TimeTrackingType
        {
            get { return _timeTrackingType; }
            // Exactly one display flag is true for StartEnd or Duration, and both are false for
            // any other value.
            set { SetProperty(ref _timeTrackingType, value); DisplayFromTo = value == TimeTrackingType.StartEnd; DisplayDuration = value == TimeTrackingType.Duration; }
        }

        public bool DisplayFromTo
        {
            get { return _displayFromTo; }
            set { SetProperty(ref _displayFromTo, value); }
        }

        public bool DisplayDuration
        {
            get { return _displayDuration; }
            set { SetProperty(ref _displayDuration, value); }
        }

        /// <summary>
        /// Commands are created before mapping so that setters the mapping may go through, such as
        /// ProjectId, which raises can-execute on four commands, find them already assigned.
        /// </summary>
        public TimeEntryEditViewModel(TimeEntryDTO timeEntryDTO, ITimeEntryService timeEntryService, INavigationService navigationService)
        {
            _timeEntryService = timeEntryService;
            _navigationService = navigationService;

            CancelCommand = new Command(ExecuteCancel);
            SaveCommand = new AsyncCommand(ExecuteSave, CanExecuteSave);
            DisplayTimePickerCommand = new Command(ExecuteDisplayTimePicker, CanDisplayTimePicker);
            DisplayProjectsCommand = new AsyncCommand(ExecuteDisplayProjects, CanExecuteDisplayProjects);
            ClearProjectCommand = new Command(ExecuteClearProject);
            DisplayProjectItemsCommand = new AsyncCommand(ExecuteDisplayProjectItems, CanDisplayProjectItem);
            ClearProjectItemCommand = new Command(ExecuteClearProjectItem);
            DisplayBoardsCommand = new AsyncCommand(ExecuteDisplayBoards, CanDisplayBoard);
            ClearBoardCommand = new Command(ExecuteClearBoard);
            DisplayCardsCommand = new AsyncCommand(ExecuteDisplayCards, CanDisplayCard);
            ClearCardCommand = new Command(ExecuteClearCard);

            TimeEntryMapper timeEntryMapper = new TimeEntryMapper();
            timeEntryMapper.MapTimeEntryDTOToEditViewModel(timeEntryDTO, this);
        }

        /// <summary>
        /// Every property validation also notifies CanBeSubmitted, which keeps the save button's
        /// state current after each edit.
        /// </summary>
        protected override void ValidateProperty(object value, [CallerMemberName] string propertyName = null)
        {
            base.ValidateProperty(value, propertyName);
            OnPropertyChanged(nameof(CanBeSubmitted));
        }

        /// <summary>
        /// Collects all failed rules into one list and shows them together through DisplayErrors.
        /// The rules follow the current company's tracking type, not this entry's TimeTrackingType
        /// property.
        /// </summary>
        protected override bool ValidateSave()
        {
            bool isValid = true;
            List<string> errorMessages = new List<string>();

            //validate time entry start is less than end time
            if (LanrinexHelper.GetCurrentCompany().TimeTrackingType == TimeTrackingType.StartEnd)
            {
                // Only the time of day is compared, so the dates stored with StartTime and EndTime
                // play no part.
                long? endTimeTicks = this.EndTime?.TimeOfDay.Ticks;
                long? startTimeTicks = this.StartTime?.TimeOfDay.Ticks;
                // Example: start 09:00 and end 08:30 gives end less than start and adds the
                // end-time message. If either time is null, this comparison and the one below are
                // both false and nothing is added.
                if (endTimeTicks < startTimeTicks)
                {
                    errorMessages.Add(AppStrings.Time_Entry_End_Time_Min_Value_Validation_Message);
                    isValid = false;
                }
                else
                {
                    // Reached when end is not before start; equal times such as 09:00 to 09:00
                    // give a difference of 0 and add the from-to message.
                    if (endTimeTicks - startTimeTicks <= 0)
                    {
                        errorMessages.Add(AppStrings.Time_Entry_From_To_Min_Value_Validation_Message);
                        isValid = false;
                    }
                }
            }

            //validate duration is not equal or less than 0
            if (LanrinexHelper.GetCurrentCompany().TimeTrackingType == TimeTrackingType.Duration)
            {
                // A zero duration fails as well as a negative one, so at least one tick of time
                // must be entered.
                if (this.Duration.Ticks <= TimeSpan.Parse("00:00:00").Ticks)
                {
                    errorMessages.Add(AppStrings.Time_Entry_Duration_Min_Value_Validation_Message);
                    isValid = false;
                }
            }

            // Errors are displayed on every call, including when the list is empty.
            DisplayErrors(errorMessages);

            return isValid;
        }

        public AsyncCommand SaveCommand
        {
            get { return _saveCommand; }
            set { SetProperty(ref _saveCommand, value); }
        }

        private async Task ExecuteSave()
        {
            try
            {
                //validation
                if (!ValidateSave())
                {
                    // Returning inside the try still runs the finally block, which resets IsBusy.
                    return;
                }
                IsBusy = true;

                // An ID of 0 selects the "created" message below, any other value the "updated"
                // one.
                bool isNew = ID == 0;

                // The service receives this view model itself, not a transfer object, so it reads
                // the current property values at the moment of the call.
                LanrinexResponse<bool> response = await _timeEntryService.Save(this);

                if (response.IsSuccess)
                {
                    // Sent before navigating back so that subscribers to this message reload their
                    // time entries.
                    MessagingCenter.Send(this, "ReloadTimeEntries");
                    //go back
                    _navigationService.NavigateBack();
                    _navigationService.DisplayMessage(isNew ? AppStrings.TimeEntryCreatedSuccessfully : AppStrings.TimeEntryUpdatedSuccessfully);
                }
                else
                {
                    // On failure the form stays open with its values, so the user can correct them
                    // and save again.
                    _navigationService.DisplayMessage(response.GetErrorMessages());
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        private bool CanExecuteSave()
        {
            // Requires a valid form and no work in progress; both inputs raise can-execute when
            // they change.
            return CanBeSubmitted && IsBusy == false;
        }

        public Command DisplayTimePickerCommand
        {
            get { return _displayTimePickerCommand; }
            set { SetProperty(ref _displayTimePickerCommand, value); }
        }

        private bool CanDisplayTimePicker(object field)
        {
            return true;
        }

        /// <summary>
        /// The command parameter is the field name as a string. For example, "Start" parses to
        /// TargetField.Start (2), the picker opens at StartTime's time of day, and 2 is passed on
        /// so OnTimePickerSave knows which property to set.
        /// </summary>
        private void ExecuteDisplayTimePicker(object field)
        {
            // The parse result is ignored; when the text matches no name, selectedField stays 0,
            // which matches no case, so the picker opens at zero and 0 is passed on.
            Enum.TryParse((string)field, out TargetField selectedField);

            TimeSpan time = new TimeSpan();
            switch (selectedField)
            {
                case TargetField.Duration:
                    time = Duration;
                    break;
                case TargetField.Start:
                    time = StartTime.Value.TimeOfDay;
                    break;
                case TargetField.End:
                    time = EndTime.Value.TimeOfDay;
                    break;
                default:
                    break;
            }

            _navigationService.DisplayPopup(TargetPopup.TimePicker, this, time, (int)selectedField);
        }

        public AsyncCommand DisplayProjectsCommand
        {
            get { return _displayProjectsCommand; }
            set { SetProperty(ref _displayProjectsCommand, value); }
        }

        private bool CanExecuteDisplayProjects()
        {
            return !IsBusy;
        }

        /// <summary>
        /// Awaits the popup with IsBusy set, so the lookup and save commands stay disabled until
        /// the awaited call completes.
        /// </summary>
        private async Task ExecuteDisplayProjects()
        {
            try
            {
                IsBusy = true;
                await _navigationService.DisplayPopup(TargetPopup.LookupProjects, this);
            }
            finally
            {
                IsBusy = false;
            }
        }

        public Command ClearProjectCommand
        {
            get { return _clearProjectCommand; }
            set { SetProperty(ref _clearProjectCommand, value); }
        }

        /// <summary>
        /// Clearing the project also clears the item, board and card, since those are only chosen
        /// within a project; each id is set before its name so the Is...Selected flags read the new
        /// id.
        /// </summary>
        private void ExecuteClearProject()
        {
            // Setting 0 runs validation, so the form becomes invalid and saving is disabled until
            // another project is picked.
            ProjectId = 0;
            ProjectName = AppStrings.DefaultProjectDDLText;

            ProjectItemId = 0;
            ProjectItemName = AppStrings.DefaultProjectItemDDLText;

            BoardId = 0;
            BoardName = AppStrings.DefaultBoardDDLText;

            CardId = 0;
            CardName = AppStrings.DefaultCardDDLText;
        }

        public AsyncCommand DisplayProjectItemsCommand
        {
            get { return _displayProjectItemsCommand; }
            set { SetProperty(ref _displayProjectItemsCommand, value); }
        }

        /// <summary>
        /// Returns false while no project is chosen and, in that case, also shows a message saying
        /// why the item lookup is unavailable.
        /// </summary>
        private bool CanDisplayProjectItem()
        {
            bool isValid = this.ProjectId > 0;
            if (!isValid)
            {
                _navigationService.DisplayMessage(AppStrings.CannotDisplayProjectItem_Message);
            }

            return isValid;
        }

        private async Task ExecuteDisplayProjectItems()
        {
            try
            {
                IsBusy = true;
                // The project id is passed so the popup can list items for the chosen project
                // only.
                await _navigationService.DisplayPopup(TargetPopup.LookupProjectItems, this, ProjectId);

            }
            finally
            {
                IsBusy = false;
            }
        }

        public Command ClearProjectItemCommand
        {
            get { return _clearProjectItemCommand; }
            set { SetProperty(ref _clearProjectItemCommand, value); }
        }

        /// <summary>
        /// Only the item is reset; project, board and card are left as they are.
        /// </summary>
        private void ExecuteClearProjectItem()
        {
            ProjectItemId = 0;
            ProjectItemName = AppStrings.DefaultProjectItemDDLText;
        }

        public AsyncCommand DisplayBoardsCommand
        {
            get { return _displayBoardsCommand; }
            set { SetProperty(ref _displayBoardsCommand, value); }
        }

        /// <summary>
        /// Same rule as the item lookup: a project must be chosen first, otherwise a message is
        /// shown and false is returned.
        /// </summary>
        private bool CanDisplayBoard()
        {
            bool isValid = this.ProjectId > 0;
            if (!isValid)
            {
                _navigationService.DisplayMessage(AppStrings.CannotDisplayProjectBoard_Message);
            }

            return isValid;
        }

        private async Task ExecuteDisplayBoards()
        {
            try
            {
                IsBusy = true;
                // The boards popup also receives the project id, so boards are listed for the
                // chosen project.
                await _navigationService.DisplayPopup(TargetPopup.LookupBoards, this, ProjectId);

            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Clearing the board also clears its card, since a card is only chosen within a board.
        /// </summary>
        private void ExecuteClearBoard()
        {
            BoardId = 0;
            BoardName = AppStrings.DefaultBoardDDLText;

            CardId = 0;
            CardName = AppStrings.DefaultCardDDLText;
        }

        public Command ClearBoardCommand
        {
            get { return _clearBoardCommand; }
            set { SetProperty(ref _clearBoardCommand, value); }
        }

        public AsyncCommand DisplayCardsCommand
        {
            get { return _displayCardsCommand; }
            set { SetProperty(ref _displayCardsCommand, value); }
        }

        /// <summary>
        /// Both a project and a board must be chosen; a null BoardId compares as not greater than 0
        /// and fails the check.
        /// </summary>
        private bool CanDisplayCard()
        {
            bool isValid = this.ProjectId > 0 && this.BoardId > 0;
            if (!isValid)
            {
                _navigationService.DisplayMessage(AppStrings.CannotDisplayProjectBoardCard_Message);
            }

            return isValid;
        }

        private async Task ExecuteDisplayCards()
        {
            try
            {
                IsBusy = true;
                // BoardId is nullable; when it is null, 0 is passed.
                await _navigationService.DisplayPopup(TargetPopup.LookupCards, this, BoardId ?? 0);


            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Resets only the card; the board and project stay selected.
        /// </summary>
        private void ExecuteClearCard()
        {
            CardId = 0;
            CardName = AppStrings.DefaultCardDDLText;
        }

        public Command ClearCardCommand
        {
            get { return _clearCardCommand; }
            set { SetProperty(ref _clearCardCommand, value); }
        }

        public Command CancelCommand
        {
            get { return _cancelCommand; }
            set { SetProperty(ref _cancelCommand, value); }
        }

        /// <summary>
        /// Leaves without saving; edits are not sent to the service.
        /// </summary>
        private void ExecuteCancel()
        {
            _navigationService.NavigateBack();
        }

        /// <summary>
        /// Called back by the time picker popup with the field number that ExecuteDisplayTimePicker
        /// passed in; a number outside 1 to 3 changes nothing.
        /// </summary>
        public void OnTimePickerSave(TimeSpan time, int selectedField)
        {
            switch ((TargetField)selectedField)
            {
                case TargetField.Duration:
                    this.Duration = time;
                    break;
                case TargetField.Start:
                    // Stores the entry's existing date, or today's local date when none is set, plus
                    // the picked time. Validation uses only the time of day.
                    this.StartTime = (EndTime?.Date ?? StartTime?.Date ?? DateTime.Today).Add(time);
                    break;
                case TargetField.End:
                    // Uses the same date base as StartTime, so the two values share a date.
                    this.EndTime = (StartTime?.Date ?? EndTime?.Date ?? DateTime.Today).Add(time);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Choosing a project replaces the whole chain below it, so any item, board or card from a
        /// previous project is reset to its default text.
        /// </summary>
        public void OnProjectSelected(LookupProjectViewModel selectedLookupProjectViewModel)
        {
            ProjectId = selectedLookupProjectViewModel.ID;
            ProjectName = selectedLookupProjectViewModel.Name;

            ProjectItemId = 0;
            ProjectItemName = AppStrings.DefaultProjectItemDDLText;

            BoardId = 0;
            BoardName = AppStrings.DefaultBoardDDLText;

            CardId = 0;
            CardName = AppStrings.DefaultCardDDLText;

            // The billable flag comes from the lookup row, so it changes only when a project is
            // picked here and is left as it was when the project is cleared.
            ProjectIsBillable = selectedLookupProjectViewModel.IsBillable;
        }

        public void OnProjectItemSelected(LookupProjectItemViewModel selectedLookupProjectItemViewModel)
        {
            ProjectItemId = selectedLookupProjectItemViewModel.ID;
            // The item's Code, not a name, is shown as its display text.
            ProjectItemName = selectedLookupProjectItemViewModel.Code;
        }

        /// <summary>
        /// A new board resets the card, because the old card belonged to the previous board.
        /// </summary>
        public void OnBoardSelected(LookupBoardViewModel selectedLookupBoardViewModel)
        {
            BoardId = selectedLookupBoardViewModel.ID;
            BoardName = selectedLookupBoardViewModel.Name;

            CardId = 0;
            CardName = AppStrings.DefaultCardDDLText;
        }

        /// <summary>
        /// The card is the last level, so nothing is reset after it.
        /// </summary>
        public void OnCardSelected(LookupCardViewModel selectedLookupCardViewModel)
        {
            CardId = selectedLookupCardViewModel.ID;
            CardName = selectedLookupCardViewModel.Name;
        }

        /// <summary>
        /// Values start at 1, so the 0 left by a failed parse matches none of them and falls
        /// through to the default cases in both switches.
        /// </summary>
        private enum TargetField
        {
            Duration = 1,
            Start = 2,
            End = 3
        }
    }
}
