/*
 * Maps checklist items between the model and CardChecklistItemViewModel. The view model is built
 * with the parent checklist ID the caller passes, then filled from the model; the reverse
 * direction builds a model with ID, title and order only.
 */
using Lanrinex.Models;
using Lanrinex.ViewModels.Cards;

namespace Lanrinex.Mappers
{
    internal class ChecklistItemMapper : Interfaces.ICheckListItemMapper
    {
        public CardChecklistItemViewModel MapModelToViewModel(int checklistId, ChecklistItem checklistItem)
        {
            CardChecklistItemViewModel cardChecklistItemViewModel = new CardChecklistItemViewModel(checklistId);
            MapModelToViewModel(checklistItem, cardChecklistItemViewModel);
            return cardChecklistItemViewModel;
        }

        public void MapModelToViewModel(ChecklistItem checklistItem, CardChecklistItemViewModel cardChecklistItemViewModel)
        {
            cardChecklistItemViewModel.ID = checklistItem.ID;
            cardChecklistItemViewModel.Title = checklistItem.Title;
            cardChecklistItemViewModel.Order = checklistItem.Order;
            // ProjectBoardCardCheckListId is taken from the model's ChecklistId, separately from
            // the ID given to the constructor.
            cardChecklistItemViewModel.ProjectBoardCardCheckListId = checklistItem.ChecklistId;
            cardChecklistItemViewModel.IsCompleted = checklistItem.IsCompleted;
        }

        public ChecklistItem MapViewModelToModel(CardChecklistItemViewModel cardChecklistItemViewModel)
        {
            // IsCompleted and ChecklistId are not copied, so the new model keeps their defaults.
            return new ChecklistItem
            {
                ID = cardChecklistItemViewModel.ID,
                Title = cardChecklistItemViewModel.Title,
                Order = cardChecklistItemViewModel.Order
            };
        }
    }
}
