/*
 * Backs a popup time picker that edits one time value for a caller. The constructor seeds
 * SelectedTime, and TimeSelectedCommand keeps it in step with the picker's change events.
 * SaveCommand hands the final value plus the caller's field code back to the listener before
 * closing the popup. CancelCommand closes the popup without notifying the listener.
 */
using System;
using Lanrinex.Services.Interfaces;
using Syncfusion.XForms.Pickers;
using Xamarin.Forms;

namespace Lanrinex.ViewModels
{
    public class TimePickerViewModel : BaseViewModel
    {

        readonly INavigationService _navigationService;

        #region Interface

        /// <summary>
        /// Implemented by whatever opens the picker. fieldOfOrigin is the number given to the
        /// constructor, so one listener can tell apart the time fields it opened the picker for.
        /// </summary>
        public interface ILookupTimePickerListener
        {
            void OnTimePickerSave(TimeSpan time, int fieldOfOrigin);
        }

        #endregion

        #region Attributes

        ILookupTimePickerListener _lookupTimePickerListener;
        int _fieldOfOrigin;

        TimeSpan _selectedTime;
        Command<TimeChangedEventArgs> _timeSelectedCommand;
        Command _saveCommand;
        Command _cancelCommand;
        #endregion

        #region Properties

        public TimeSpan SelectedTime
        {
            get => _selectedTime;
            set => SetProperty(ref _selectedTime, value);
        }
        #endregion

        #region Constructors

        public TimePickerViewModel(int fieldOfOrigin, TimeSpan time, ILookupTimePickerListener sender, INavigationService navigationService)
        {
            _navigationService = navigationService;
            _lookupTimePickerListener = sender;
            _fieldOfOrigin = fieldOfOrigin;
            SelectedTime = time;
            TimeSelectedCommand = new Command<TimeChangedEventArgs>(ExecuteTimeSelected);

            SaveCommand = new Command(ExecuteSave);
            CancelCommand = new Command(ExecuteCancel);
        }

        #endregion

        public Command<TimeChangedEventArgs> TimeSelectedCommand { get => _timeSelectedCommand; set => SetProperty(ref _timeSelectedCommand, value); }
        void ExecuteTimeSelected(TimeChangedEventArgs e)
        {
            // NewValue must box a TimeSpan, because the unboxing cast throws for any other type.
            SelectedTime = (TimeSpan)e.NewValue;
        }
        public Command SaveCommand { get => _saveCommand; set => SetProperty(ref _saveCommand, value); }
        void ExecuteSave()
        {
            // The listener receives the value before the popup is hidden.
            _lookupTimePickerListener.OnTimePickerSave(SelectedTime, _fieldOfOrigin);
            _navigationService.HideTopPopup();
        }

        public Command CancelCommand { get => _cancelCommand; set => SetProperty(ref _cancelCommand, value); }
        void ExecuteCancel()
        {
            _navigationService.HideTopPopup();
        }
    }
}
