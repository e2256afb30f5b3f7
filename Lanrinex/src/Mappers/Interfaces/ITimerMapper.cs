/*
 * Maps Timer models to list and edit view models, and turns either kind of view model back into a
 * new Timer model.
 */
using Lanrinex.Models;
using Lanrinex.ViewModels;

namespace Lanrinex.Mappers.Interfaces
{
    interface ITimerMapper
    {
        // Mapping for timers list
        TimerViewModel MapModelToViewModel(Timer timer);

        void MapModelToViewModel(Timer timer, TimerViewModel timerViewModel);

        /// <summary>
        /// Edit view models are only filled in place.
        /// </summary>
        void MapModelToEditViewModel(Timer timer, TimerEditViewModel timerEditViewModel);

        Timer MapViewModelToModel(TimerViewModel timerViewModel);

        // Mapping for timer editing
        Timer MapEditViewModelToModel(TimerEditViewModel timerEditViewModel);
    }
}
