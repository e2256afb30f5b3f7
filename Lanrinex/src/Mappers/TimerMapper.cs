/*
 * Converts running timers between the stored Timer model and the timer list and edit view models.
 * Toward the view, a missing start time defaults to the present moment. A missing project, service
 * item, board or card becomes a zero id with an empty name, or a placeholder dropdown text in the
 * editor, which also receives the company's service item rules. Toward the model, only ids, member
 * and start times are copied back, while names, colors and totals stay display-only.
 */
using System;
using Lanrinex.Mappers.Interfaces;
using Lanrinex.Models;
using Lanrinex.ViewModels;
using Lanrinex.Support;
using Lanrinex.Resources;

namespace Lanrinex.Mappers
{
    /// <summary>
    /// Holds no state. The one-argument MapModelToViewModel creates a view model and delegates to
    /// the overload that fills it.
    /// </summary>
    class TimerMapper : ITimerMapper
    {
        public TimerViewModel MapModelToViewModel(Timer timer)
        {
            TimerViewModel timerViewModel = new TimerViewModel();
            MapModelToViewModel(timer, timerViewModel);
            return timerViewModel;
        }

        public void MapModelToViewModel(Timer timer, TimerViewModel timerViewModel)
        {
            timerViewModel.ID = timer.ID;
            // A timer with no recorded start is shown as starting now, in both local and UTC time.
            timerViewModel.DateTimeStartLocal = timer.DateTimeStartLocal ?? DateTime.Now;
            timerViewModel.DateTimeStartUTC = timer.DateTimeStartUTC ?? DateTime.UtcNow;
            timerViewModel.CanEdit = true;
            timerViewModel.MemberId = timer.MemberId;
            timerViewModel.ProjectId = timer.Project?.ID ?? 0;
            timerViewModel.ProjectName = timer.Project?.Name ?? string.Empty;
            timerViewModel.ProjectColor = timer.Project?.DisplayColor ?? "#FFFFFF";
            timerViewModel.CustomerName = timer.Project?.CustomerName ?? string.Empty;
            timerViewModel.ProjectIsBillable = timer.Project?.IsBillable ?? false;
            timerViewModel.ProjectItemId = timer.ProjectItem?.ID ?? 0;
            timerViewModel.ProjectItemName = timer.ProjectItem?.Code ?? string.Empty;
            // Board and card ids come from the timer's own foreign keys here, while the edit
            // mapping takes them from the loaded Board and Card objects.
            timerViewModel.BoardId = timer.BoardId;
            timerViewModel.BoardName = timer.Board?.Title ?? string.Empty;
            timerViewModel.CardId = timer.CardId;
            timerViewModel.CardName = timer.Card?.Title ?? string.Empty;
            // Total minutes of the timer's time entries, passed through unchanged.
            timerViewModel.TimeEntriesTotalMinutes = timer.TimeEntriesDuration;
        }

        public void MapModelToEditViewModel(Timer timer, TimerEditViewModel timerEditViewModel)
        {
            var company = LanrinexHelper.GetCurrentCompany();
            
            timerEditViewModel.ID = timer.ID;
            timerEditViewModel.DateTimeStartLocal = timer.DateTimeStartLocal ?? DateTime.Now;
            timerEditViewModel.DateTimeStartUTC = timer.DateTimeStartUTC ?? DateTime.UtcNow;
            timerEditViewModel.CanEdit = true;
            timerEditViewModel.MemberId = timer.MemberId;
            timerEditViewModel.ProjectId = timer.Project?.ID ?? 0;
            timerEditViewModel.CustomerName = timer.Project?.CustomerName ?? string.Empty;
            // Placeholder text is shown whenever no project with a non-zero id is loaded.
            timerEditViewModel.ProjectName = (timer.Project?.ID ?? 0) != 0 
                ? timer.Project?.Name ?? string.Empty
                : AppStrings.DefaultProjectDDLText;
            timerEditViewModel.ProjectItemId = timer.ProjectItem?.ID ?? 0;

            //In order for the default text to be displayed in the editor.
            timerEditViewModel.ProjectItemName = (timer.ProjectItem?.ID ?? 0) == 0 
                ? AppStrings.DefaultProjectItemDDLText
                : timer.ProjectItem.Code;

            timerEditViewModel.BoardId = timer.Board?.ID ?? 0;
            timerEditViewModel.BoardName = (timer.Board?.ID ?? 0) != 0
                ? timer.Board?.Title ?? string.Empty
                : AppStrings.DefaultBoardDDLText;

            timerEditViewModel.CardId = timer.Card?.ID ?? 0;
            timerEditViewModel.CardName = (timer.Card?.ID ?? 0) != 0 
                ? timer.Card?.Title ?? string.Empty
                : AppStrings.DefaultCardDDLText;

            //Set service item validation and visibility
            timerEditViewModel.IsProjectItemRequired = company.IsTimeEntryServiceRequired;
            // Hidden on free subscriptions; required when the company demands a service item.
            timerEditViewModel.IsProjectItemVisible = !company.SubscriptionInformation.IsFree;
        }

        /// <summary>
        /// Copies only identifiers, member and start times, so display names and placeholders are
        /// not mapped back.
        /// </summary>
        public Timer MapEditViewModelToModel(TimerEditViewModel timerEditViewModel)
        {
            return new Timer
            {
                ID =  timerEditViewModel.ID,
                MemberId = timerEditViewModel.MemberId,
                DateTimeStartLocal = timerEditViewModel.DateTimeStartLocal,
                DateTimeStartUTC = timerEditViewModel.DateTimeStartUTC,
                ProjectId = timerEditViewModel.ProjectId,
                ProjectItemId = timerEditViewModel.ProjectItemId,
                BoardId = timerEditViewModel.BoardId,
                CardId = timerEditViewModel.CardId
            };
        }

        public Timer MapViewModelToModel(TimerViewModel timerViewModel)
        {
            return new Timer
            {
                ID = timerViewModel.ID,
                MemberId = timerViewModel.MemberId,
                DateTimeStartLocal = timerViewModel.DateTimeStartLocal,
                DateTimeStartUTC = timerViewModel.DateTimeStartUTC,
                ProjectId = timerViewModel.ProjectId,
                ProjectItemId = timerViewModel.ProjectItemId ?? 0,
                BoardId = timerViewModel.BoardId,
                CardId = timerViewModel.CardId
            };
        }
    }
}
