/*
 * Holds a timer's data for binding and runs its on-screen clock. Assigning DateTimeStartUTC starts
 * a one-second device timer that recomputes the elapsed time string and minutes and sends
 * "TimerTick", which TimersViewModel uses to update today's group total. The loop stops when the
 * app is no longer active or when elapsed time reaches a cap. The cap is one day minus a second,
 * or, for start/end tracking, the time left until the midnight after DateTimeStartLocal, which is
 * read again on every tick. Details joins customer, service and card or board names for display.
 */
using Lanrinex.DataTransferObjects;
using Lanrinex.Mappers;
using Lanrinex.Models;
using Lanrinex.Resources;
using Lanrinex.Support;
using System;
using System.ComponentModel.DataAnnotations;
using Xamarin.Forms;
using Timer = Lanrinex.Models.Timer;

namespace Lanrinex.ViewModels
{
    public class TimerViewModel : BaseViewModel
    {
        private int _projectId;
        private int? _projectItemId;
        private int _memberId;
        private string _projectItemName;
        private DateTime _dateTimeStartLocal;
        private DateTime _dateTimeStartUTC;
        private string _projectName;
        private string _projectColor;
        private string _customerName;
        private bool _projectIsBillable;
        private string _displayTimeString;
        private bool _displayTimerWarning;
        private int? _boardId;
        private string _boardName;

        private int? _cardId;
        private string _cardName;

        private string _displayTotalTimeEntriesDuration;
        private int _timeEntriesTotalMinutes;
        private int _timerTotalMinutes;

        public DateTime DateTimeStartLocal { get => _dateTimeStartLocal; set => SetProperty(ref _dateTimeStartLocal, value); }
        /// <summary>
        /// This is set the time in UTC format when user starts timer
        /// </summary>
        /// <value></value>
        public DateTime DateTimeStartUTC
        {
            get => _dateTimeStartUTC;
            set
            {
                SetProperty(ref _dateTimeStartUTC, value);
                // A new start clears any cap warning shown by an earlier loop.
                DisplayTimerWarning = false;
                // The company's tracking type is read once per assignment and is not re-read on
                // each tick.
                var timeTrackingType = LanrinexHelper.GetCurrentCompany().TimeTrackingType;

                // Each assignment starts a separate loop that captures its own start value; the
                // callback's return value decides whether the loop runs again one second later.
                Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    // If the start lies in the future the difference is negative, and the checks
                    // below show zeros instead of formatting it.
                    var timeDiff = DateTime.UtcNow - value;
                    // By default the cap is 86,399 seconds and the display is pinned at
                    // "23:59:59".
                    double maxLengthTimer = 60 * 60 * 24 - 1;
                    string maxTimerDateTime = "23:59:59";

                    // if use start/end only max length is one day to the end of
                    // the day of DateTimeStartLocal
                    // for example if we start the timer at 16.07.2020 10:00:00
                    // this timer could run for (17.07.2020 00:00:00) - (16.07.2020 10:00:00)
                    // seconds and when reach the max length we should not allow
                    // timer tick further
                    if (timeTrackingType == TimeTrackingType.StartEnd)
                    {
                        // For a local start at 22:30:00 the limit is the next midnight, which
                        // gives a cap of 5,400 seconds and a pinned display of "01:30:00".
                        DateTime limitTimerDate = DateTimeStartLocal;
                        DateTime timerEndDayLimitDate = limitTimerDate.AddDays(1).Date;
                        maxLengthTimer = (timerEndDayLimitDate - limitTimerDate).TotalSeconds;
                        maxTimerDateTime = new DateTime((timerEndDayLimitDate - limitTimerDate).Ticks).ToString("HH:mm:ss");
                    }

                    if (timeDiff.TotalSeconds < maxLengthTimer)
                    {
                        // A DateTime built from the elapsed ticks formats a span under one day as
                        // clock time; for example, 1 h 5 min 9 s becomes "01:05:09".
                        DisplayTimeString = timeDiff.Ticks > 0 ? new DateTime(timeDiff.Ticks).ToString("HH:mm:ss") : "00:00:00";
                        // The cast truncates, so 89.9 elapsed minutes count as 89.
                        TimerTotalMinutes = timeDiff.Ticks > 0 ? (int)timeDiff.TotalMinutes : 0;
                        // Already-recorded minutes are added to the elapsed time before
                        // formatting; for example, 30 elapsed minutes plus 45 gives "01:15".
                        DisplayTotalTimeEntriesDuration = timeDiff.Ticks > 0 ? new DateTime(timeDiff.Ticks).AddMinutes(TimeEntriesTotalMinutes).ToString("HH:mm") : "00:00:00";
                        MessagingCenter.Send(this, "TimerTick");
                        // The loop continues only while App.IsAppActive() returns true, and
                        // nothing here restarts it after it ends.
                        return App.IsAppActive();
                    }
                    else
                    {
                        // At the cap the display is pinned to the limit, the warning flag is
                        // raised, and returning false ends this loop.
                        DisplayTimeString = maxTimerDateTime;
                        DisplayTimerWarning = true;
                        return false;
                    }

                });
            }
        }

        public int MemberId { get => _memberId; set => SetProperty(ref _memberId, value); }

        public int ProjectId { get => _projectId; set => SetProperty(ref _projectId, value); }
        public string ProjectName { get => _projectName; set => SetProperty(ref _projectName, value); }
        public string ProjectColor { get => _projectColor; set => SetProperty(ref _projectColor, value); }

        public string CustomerName { get => _customerName; set => SetProperty(ref _customerName, value); }

        public bool ProjectIsBillable { get => _projectIsBillable; set => SetProperty(ref _projectIsBillable, value); }


        public int? ProjectItemId { get => _projectItemId; set => SetProperty(ref _projectItemId, value); }

        public string ProjectItemName
        {
            get => _projectItemName;

            set
            {
                SetProperty(ref _projectItemName, value);
            }
        }
        public string DisplayTotalTimeEntriesDuration { get => _displayTotalTimeEntriesDuration; set => SetProperty(ref _displayTotalTimeEntriesDuration, value); }
        public string DisplayTimeString { get => _displayTimeString; set => SetProperty(ref _displayTimeString, value); }

        public bool DisplayTimerWarning { get => _displayTimerWarning; set => SetProperty(ref _displayTimerWarning, value); }

        public int? BoardId { get => _boardId; set => SetProperty(ref _boardId, value); }

        public string BoardName { get => _boardName; set => SetProperty(ref _boardName, value); }

        public int? CardId { get => _cardId; set => SetProperty(ref _cardId, value); }
        public int TimeEntriesTotalMinutes
        { get => _timeEntriesTotalMinutes; set => SetProperty(ref _timeEntriesTotalMinutes, value); }

        public int TimerTotalMinutes
        { get => _timerTotalMinutes; set => SetProperty(ref _timerTotalMinutes, value); }
        public string CardName { get => _cardName; set => SetProperty(ref _cardName, value); }
        /// <summary>
        /// Built from the current field values on every read.
        /// </summary>
        public string Details
        {
            get
            {
                return GetDetails();
            }
        }
        public TimerViewModel() { }
        public TimerViewModel(int timerId)
        {
            LoadTimer(timerId);
            // Setting page title
            PageTitle = AppStrings.Page_Add_Timer_Title;
        }

        private void LoadTimer(int id)
        {
            // Only id 0 is handled: a new Timer and this instance go to the mapper, and any other
            // id leaves every field at its default.
            if (id == 0)
            {
                TimerMapper timerMapper = new TimerMapper();
                timerMapper.MapModelToViewModel(new Timer(), this);
            }
        }

        private string GetDetails()
        {
            // For example, customer "Acme", service "Design", no card and board "Sprint" give
            // "Acme | Design | Sprint"; the separator is added only when something is already in
            // front.
            string details = CustomerName;

            if (!string.IsNullOrEmpty(ProjectItemName))
            {
                details = string.IsNullOrEmpty(details) ? details + ProjectItemName : details + " | " + ProjectItemName;
            }
            // A card name takes priority, so the board name is used only when there is no card
            // name.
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
    }
}
