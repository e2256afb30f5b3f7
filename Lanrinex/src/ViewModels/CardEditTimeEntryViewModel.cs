/*
 * Backs a form for editing one time entry on a card. The constructor builds the commands and then
 * lets TimeEntryMapper fill the properties from a TimeEntryDTO. Time is entered either as a
 * duration or as start and end times, as TimeTrackingType selects, and setting a start or end
 * recomputes Duration. Project item and time values come from popups opened through the navigation
 * service with this object as listener; the popups call back OnProjectItemSelected or
 * OnTimePickerSave. Saving checks the times against the current company's tracking type, passes
 * the view model to ITimeEntryService.Save, and on success broadcasts a reload message and closes
 * the popup.
 */
using Lanrinex.DataTransferObjects;
using Lanrinex.Mappers;
using Lanrinex.Models;
using Lanrinex.Services;
using Lanrinex.Services.Interfaces;
using Lanrinex.Support;
using Lanrinex.ViewModels.CustomValidationAttributes;
using Lanrinex.ViewModels.Cards;
using Lanrinex.ViewModels.Lookups;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;
using Lanrinex.Resources;

namespace Lanrinex.ViewModels
{
    /// <summary>
    /// The two listener interfaces let the project-item lookup and the time picker popups, which
    /// receive this instance from DisplayPopup, report the user's choice back.
    /// </summary>
    public class CardEditTimeEntryViewModel : BaseValidationViewModel, LookupProjectItemsViewModel.ILookupProjectItemListener, TimePickerViewModel.ILookupTimePickerListener
    {
        /// <summary>
        /// The numeric values travel to the time picker as an int and come back in
        /// OnTimePickerSave, so they must stay in step with the cases there.
        /// </summary>
        private enum TargetField: int
        {
            Duration = 1,
            Start = 2,
            End = 3
        }

        private readonly ITimeEntryService _timeEntryService;

        private readonly INavigationService _navigationService;

        private bool _isBusy;

        public bool IsBusy
        {
            get { return _isBusy; }
            // Commands read IsBusy in their can-execute checks, so they are refreshed on every
            // change to keep buttons disabled while a save or popup is in progress.
            set
            {
                SetProperty(ref _isBusy, value);
                RefreshCanExcuteCommand();
            }
        }

        private void RefreshCanExcuteCommand()
        {
            SaveCommand.RaiseCanExecuteChanged();
            DisplayProjectItemsCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// The value is checked by CustomTimeEntryValidation.ServiceValidation, and the setter
        /// refreshes SaveCommand because a failed check can change CanBeSubmitted.
        /// </summary>
        [System.ComponentModel.DataAnnotations.CustomValidation(typeof(CustomTimeEntryValidation), nameof(CustomTimeEntryValidation.ServiceValidation))]
        public int? ProjectItemId
        {
            get { return _projectItemId; }
            set
            {
                SetProperty(ref _projectItemId, value);
                ValidateProperty(value);
                SaveCommand.RaiseCanExecuteChanged();
            }
        }

        [System.ComponentModel.DataAnnotations.DisplayFormat(ConvertEmptyStringToNull = false)]
        public string ProjectName
        {
            get { return _projectName; }
            set
            {
                SetProperty(ref _projectName, value);
            }
        }

        private int _memberId;
        public int MemberId
        {
            get { return _memberId; }
            set
            {
                SetProperty(ref _memberId, value);
            }
        }
        private string _hoursString;
        private TimeSpan _duration;
        private string _billableHoursString;

        private int _projectId;
        public int ProjectId
        {
            get { return _projectId; }
            set
            {
                SetProperty(ref _projectId, value);
            }
        }

        private string _durationString;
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

        public int? BoardId
        {
            get
            {
                return _boardId;
            }
            set
            {
                SetProperty(ref _boardId, value);
            }
        }

        private string _boardName;
        private int? _cardId;

        public int? CardId
        {
            get
            {
                return _cardId;
            }
            set
            {
                SetProperty(ref _cardId, value);
            }
        }

        private string _cardName;
        private string _timeFormatType;
        private string _dateTimeFormat;
        private DateTime _creationDate;
        private DateTime _workingDate;
        private DateTime? _endTime;
        private DateTime? _startTime;
        private Models.TimeTrackingType _timeTrackingType;
        private string _note;
        private bool _displayFromTo;
        private AsyncCommand _saveCommand;
        private AsyncCommand _displayProjectItemsCommand;
        private Command _clearProjectItemCommand;
        private Command _displayTimePickerCommand;

        public DateTime WorkingDate
        {
            get { return _workingDate; }
            set
            {
                SetProperty(ref _workingDate, value);
            }
        }

        /// <summary>
        /// Set directly in duration mode, or recomputed by UpdateDuration when StartTime or EndTime
        /// changes; DurationString is notified because it is derived from this value.
        /// </summary>
        public TimeSpan Duration
        {
            get
            {
                return _duration;
            }
            set
            {
                SetProperty(ref _duration, value);
                OnPropertyChanged(nameof(DurationString));
            }
        }

        public string DurationString
        {
            // The hh part shows only hours 0 to 23 of the span, so a duration of 25 hours displays
            // as "01:00".
            get { return Duration.ToString("hh\\:mm"); }
            set
            {
                SetProperty(ref _durationString, value);
            }
        }

        /// <summary>
        /// Only the getter is derived; CanDisplayTimePicker reads it to block the duration picker
        /// when start and end times are in use.
        /// </summary>
        public bool IsDurationEnabled
        {
            get
            {
                return !DisplayFromTo;
            }
        }

        public string TimeFormatType
        {
            get
            {
                return _timeFormatType;
            }
            set
            {
                SetProperty(ref _timeFormatType, value);
            }
        }

        public string DateTimeFormat
        {
            get
            {
                return _dateTimeFormat;
            }
            set
            {
                SetProperty(ref _dateTimeFormat, value);
            }
        }
        public bool IsProjectItemRequired
        {
            get
            {
                return _isProjectItemRequired;
            }
            set
            {
                SetProperty(ref _isProjectItemRequired, value);
            }
        }

        public bool IsProjectItemVisible
        {
            get
            {
                return _isProjectItemVisible;
            }
            set
            {
                SetProperty(ref _isProjectItemVisible, value);
            }
        }

        public string ProjectTextColor
        {
            get
            {
                return _projectTextColor;
            }
            set
            {
                SetProperty(ref _projectTextColor, value);
            }
        }

        public string ProjectItemTextColor
        {
            get
            {
                return _projectItemTextColor;
            }
            set
            {
                SetProperty(ref _projectItemTextColor, value);
            }
        }

        public string BoardTextColor
        {
            get
            {
                return _boardTextColor;
            }
            set
            {
                SetProperty(ref _boardTextColor, value);
            }
        }

        public string CardTextColor
        {
            get
            {
                return _cardTextColor;
            }
            set
            {
                SetProperty(ref _cardTextColor, value);
            }
        }

        public bool ProjectIsBillable
        {
            get
            {
                return _projectIsBillable;
            }
            set
            {
                SetProperty(ref _projectIsBillable, value);
            }
        }
        public string HoursString {
            get
            {
                return _hoursString;
            }
            set
            {
                SetProperty(ref _hoursString, value);
            }
        }

        public string BillableHoursString
        {
            get
            {
                return _billableHoursString;
            }
            set
            {
                SetProperty(ref _billableHoursString, value);
            }
        }

        public string ProjectItemName {
            get
            {
                return _projectItemName;
            }
            set
            {
                SetProperty(ref _projectItemName, value);
                // IsProjectItemSelected depends on ProjectItemId but is announced here, so callers
                // set the id before the name, as ExecuteClearProjectItem and OnProjectItemSelected
                // do.
                OnPropertyChanged(nameof(IsProjectItemSelected));
            }
        }

        public bool IsProjectItemSelected
        {
            get
            {
                // A null ProjectItemId compares as false, so both null and 0 count as no
                // selection.
                return ProjectItemId > 0;
            }
        }

        public string BoardName
        {
            get
            {
                return _boardName;
            }
            set
            {
                SetProperty(ref _boardName, value);
            }
        }

        public string CardName
        {
            get
            {
                return _cardName;
            }
            set
            {
                SetProperty(ref _cardName, value);
            }
        }

        public DateTime CreationDate
        {
            get { return _creationDate; }
            set
            {
                SetProperty(ref _creationDate, value);
            }
        }

        public DateTime? EndTime
        {
            get
            {
                return _endTime;
            }
            set
            {
                SetProperty(ref _endTime, value);
                // Duration is recomputed on every change, so setting StartTime and EndTime one
                // after the other briefly yields zero until both are valid.
                UpdateDuration();
                OnPropertyChanged(nameof(EndTimeString));
            }
        }

        public string EndTimeString
        {
            get
            {
                return EndTime.Value.ToString("HH:mm");
            }
        }
        public DateTime? StartTime
        {
            get
            {
                return _startTime;
            }
            set
            {
                SetProperty(ref _startTime, value);
                UpdateDuration();

                OnPropertyChanged(nameof(StartTimeString));
            }
        }

        public string StartTimeString
        {
            get
            {
                return StartTime.Value.ToString("HH:mm");
            }
        }

        public string Note
        {
            get
            {
                return _note;
            }
            set
            {
                SetProperty(ref _note, value);
            }
        }

        public TimeTrackingType TimeTrackingType
        {
            get
            {
                return _timeTrackingType;
            }
            set
            {
                SetProperty(ref _timeTrackingType, value);
                // Switching to StartEnd shows the from/to fields; any other tracking type shows
                // the duration field instead.
                DisplayFromTo = value == TimeTrackingType.StartEnd;
            }
        }

        public bool DisplayFromTo
        {
            get
            {
                return _displayFromTo;
            }
            set
            {
                SetProperty(ref _displayFromTo, value);
            }
        }

        /// <summary>
        /// Commands are created before mapping because the mapper sets properties such as
        /// ProjectItemId whose setters call SaveCommand.RaiseCanExecuteChanged.
        /// </summary>
        public CardEditTimeEntryViewModel(TimeEntryDTO timeEntryDTO, ITimeEntryService timeEntryService, INavigationService navigationService)
        {
            _timeEntryService = timeEntryService;
            _navigationService = navigationService;

            SaveCommand = new AsyncCommand(ExecuteSave, CanExecuteSave);
            DisplayProjectItemsCommand = new AsyncCommand(ExecuteDisplayProjectItems, CanDisplayProjectItem);
            ClearProjectItemCommand = new Command(ExecuteClearProjectItem);
            DisplayTimePickerCommand = new Command(ExecuteDisplayTimePicker, CanDisplayTimePicker);

            var timeEntryMapper = new TimeEntryMapper();
            timeEntryMapper.MapTimeEntryDTOToEditViewModel(timeEntryDTO, this);
        }

        /// <summary>
        /// Compares full DateTime values, dates included. For example, start 09:00 and end 10:30 on
        /// the same day give 01:30; an end at or before the start, or a missing value, gives zero.
        /// </summary>
        private void UpdateDuration()
        {
            if (StartTime.HasValue && EndTime.HasValue && StartTime < EndTime)
            {
                var startTime = StartTime.Value;
                var endTime = EndTime.Value;

                Duration = endTime.Subtract(startTime);
            }
            else
                Duration = TimeSpan.Zero;
        }

        protected override void ValidateProperty(object value, [CallerMemberName] string propertyName = null)
        {
            base.ValidateProperty(value, propertyName);

            // CanBeSubmitted is taken from the base validation state, so its change is raised
            // after each property check to refresh bound save controls.
            OnPropertyChanged(nameof(CanBeSubmitted));
        }

        /// <summary>
        /// Uses the current company's tracking type rather than this entry's TimeTrackingType, and
        /// collects all messages before showing them through DisplayErrors.
        /// </summary>
        protected override bool ValidateSave()
        {
            var canSave = true;
            var errors = new List<string>();

            if (LanrinexHelper.GetCurrentCompany().TimeTrackingType == TimeTrackingType.StartEnd)
            {
                // Only the time of day is compared. For example, start 09:00 and end 08:30 fail
                // here, while equal times pass this test and fail the next one with a zero
                // difference; if either value is null, the lifted comparisons yield false and no
                // error is added.
                if (EndTime?.TimeOfDay.Ticks < StartTime?.TimeOfDay.Ticks)
                {
                    errors.Add(AppStrings.Time_Entry_End_Time_Min_Value_Validation_Message);
                    canSave = false;
                }
                else if ((EndTime?.TimeOfDay.Ticks - StartTime?.TimeOfDay.Ticks) <= TimeSpan.Zero.Ticks)
                {
                    errors.Add(AppStrings.Time_Entry_From_To_Min_Value_Validation_Message);
                    canSave = false;
                }
            }
            if (LanrinexHelper.GetCurrentCompany().TimeTrackingType == TimeTrackingType.Duration)
            {
                // In duration mode a zero or negative Duration is rejected, so 00:00 cannot be
                // saved.
                if (this.Duration.Ticks <= TimeSpan.Parse("00:00:00").Ticks)
                {
                    errors.Add(AppStrings.Time_Entry_Duration_Min_Value_Validation_Message);
                    canSave = false;
                }
            }

            DisplayErrors(errors);

            return canSave;
        }

        public AsyncCommand SaveCommand
        {
            get
            {
                return _saveCommand;
            }
            set
            {
                SetProperty(ref _saveCommand, value);
            }
        }

        private async Task ExecuteSave()
        {
            try
            {
                // Validation runs before IsBusy is set, yet the finally block still resets IsBusy
                // on this early return.
                if (!ValidateSave())
                {
                    return;
                }

                IsBusy = true;
                // An ID of 0 marks an entry that has not been stored yet; the flag is taken before
                // saving and only chooses between the created and updated messages.
                var isNew = ID == 0;
                var result = await _timeEntryService.Save(this);

                if (result.IsSuccess)
                {
                    // Other screens subscribed to "ReloadTimeEntries" reload their lists; the
                    // popup is then closed and the success message shown.
                    MessagingCenter.Send(this, "ReloadTimeEntries");
                    _navigationService.HideTopPopup();
                    _navigationService.DisplayMessage(isNew ? AppStrings.TimeEntryCreatedSuccessfully : AppStrings.TimeEntryUpdatedSuccessfully);
                }
                else
                {
                    _navigationService.DisplayMessage(result.GetErrorMessages());
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        private bool CanExecuteSave()
        {
            return CanBeSubmitted && !IsBusy;
        }

        public AsyncCommand DisplayProjectItemsCommand
        {
            get
            {
                return _displayProjectItemsCommand;
            }
            set
            {
                SetProperty(ref _displayProjectItemsCommand, value);
            }
        }

        private bool CanDisplayProjectItem()
        {
            // Project items are looked up by ProjectId, so without a project the command is
            // disabled and the user is told why each time this check runs and fails.
            var result = ProjectId > 0;
            if (!result)
                _navigationService.DisplayMessage(AppStrings.CannotDisplayProjectItem_Message);
            
            return result;

        }

        private async Task ExecuteDisplayProjectItems()
        {
            try
            {
                IsBusy = true;
                // The project id scopes the lookup, and this instance receives the choice through
                // OnProjectItemSelected.
                await _navigationService.DisplayPopup(TargetPopup.LookupProjectItems, this, ProjectId);
            }
            finally
            {
                IsBusy = false;
            }
        }

        public Command ClearProjectItemCommand
        {
            get
            {
                return _clearProjectItemCommand;
            }
            set
            {
                SetProperty(ref _clearProjectItemCommand, value);
            }
        }

        private void ExecuteClearProjectItem()
        {
            // The id is set before the name so that IsProjectItemSelected, announced by the name
            // setter, already reads false.
            ProjectItemId = 0;
            ProjectItemName = AppStrings.DefaultProjectItemDDLText;
        }

        public Command DisplayTimePickerCommand
        {
            get
            {
                return _displayTimePickerCommand;
            }
            set
            {
                SetProperty(ref _displayTimePickerCommand, value);
            }
        }

        private bool CanDisplayTimePicker(object field)
        {
            // The command parameter is a string holding a TargetField name or number; if parsing
            // fails, targetField stays 0, which matches no member, and the picker is allowed.
            Enum.TryParse((string)field, out TargetField targetField);
            if (targetField == TargetField.Duration && !IsDurationEnabled)
            {
                return false;
            }
            return true;
        }

        private void ExecuteDisplayTimePicker(object field)
        {

            Enum.TryParse((string)field, out TargetField targetField);
            // For a parameter that matches no case, the picker opens at 00:00 with field 0, and
            // OnTimePickerSave then ignores the result.
            var timeToDisplay = new TimeSpan();
            switch (targetField)
            {
                case TargetField.Duration:
                    timeToDisplay = Duration;
                    break;
                case TargetField.Start:
                    // Start and End read .Value, so they need StartTime or EndTime to have a value
                    // before the picker opens.
                    timeToDisplay = StartTime.Value.TimeOfDay;
                    break;
                case TargetField.End:
                    timeToDisplay = EndTime.Value.TimeOfDay;
                    break;
            }
            // The field number is passed along so the picker can return it to OnTimePickerSave
            // with the chosen time.
            _navigationService.DisplayPopup(TargetPopup.TimePicker, this, timeToDisplay, (int)targetField);
        }

        public void OnProjectItemSelected(LookupProjectItemViewModel selectedLookupProjectItemViewModel)
        {
            ProjectItemId = selectedLookupProjectItemViewModel.ID;
            // The id is assigned first so IsProjectItemSelected is current when the name setter
            // announces it.
            ProjectItemName = selectedLookupProjectItemViewModel.Code;
        }

        public void OnTimePickerSave(TimeSpan time, int selectedField)
        {
            switch (selectedField)
            {
                case (int)TargetField.Duration:
                    // In duration mode the time is stored as is; StartTime and EndTime are left
                    // unchanged.
                    Duration = time;
                    break;
                case (int)TargetField.Start:
                    // The picked time is put on the entry's existing date, or today's local date
                    // when none is set. ValidateSave compares only the time of day.
                    var date = EndTime?.Date ?? StartTime?.Date ?? DateTime.Today;
                    StartTime = date.Add(time);
                    break;
                case (int)TargetField.End:
                    // The end time is placed on the start's date first, so both share a day. For
                    // example, a start of 09:00 on a given date and a picked 17:00 give an end of
                    // 17:00 on that same date.
                    var endDate = StartTime?.Date ?? EndTime?.Date ?? DateTime.Today;
                    EndTime = endDate.Add(time);
                    break;
                default:
                    break;
            }
        }
    }
}
