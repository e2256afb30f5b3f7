/*
 * Maps TimeEntry models to list and edit view models and back, and routes through TimeEntryDTO: a
 * model becomes a DTO, and a DTO fills an edit view model.
 */
using Lanrinex.DataTransferObjects;
using Lanrinex.Models;
using Lanrinex.ViewModels;

namespace Lanrinex.Mappers.Interfaces
{
    interface ITimeEntryMapper
    {
        TimeEntryViewModel MapModelToViewModel(TimeEntry timeEntry);

        void MapModelToViewModel(TimeEntry timeEntry, TimeEntryViewModel timeEntryViewModel);

        void MapModelToEditViewModel(TimeEntry timeEntry, TimeEntryEditViewModel timeEntryEditViewModel);

        TimeEntry MapViewModelToModel(TimeEntryViewModel timeEntryViewModel);

        TimeEntry MapEditViewModelToModel(TimeEntryEditViewModel timeEntryEditViewModel);

        TimeEntryDTO MapTimeEntryToTimeEntryDTO(TimeEntry timeEntry);

        /// <summary>
        /// Fills an existing edit view model rather than creating one.
        /// </summary>
        void MapTimeEntryDTOToEditViewModel(TimeEntryDTO timeEntryDTO, TimeEntryEditViewModel timeEntryEditViewModel);
    }
}
