/*
 * Builds a CardChecklistViewModel for a card from a Checklist, copying its fields and appending
 * each checklist item mapped through ChecklistItemMapper.
 */
using Lanrinex.Models;
using Lanrinex.ViewModels.Cards;

namespace Lanrinex.Mappers
{
    internal class ChecklistMapper : Interfaces.ICheckListMapper
    {
        public CardChecklistViewModel MapModelToViewModel(int cardId, Checklist checklist)
        {
            CardChecklistViewModel checklistViewModel = new CardChecklistViewModel(cardId);
            MapModelViewModel(checklist, checklistViewModel);
            return checklistViewModel;
        }

        public void MapModelViewModel(Checklist checklist, CardChecklistViewModel cardChecklistViewModel)
        {
            // ID must be set before the item loop, since each item view model is constructed with
            // cardChecklistViewModel.ID.
            cardChecklistViewModel.ID = checklist.ID;
            cardChecklistViewModel.Title = checklist.Title;
            cardChecklistViewModel.Order = checklist.Order;
            cardChecklistViewModel.ProjectBoardCardId = checklist.CardId;

            // Items are appended without clearing, so mapping twice into one view model repeats
            // them; a null or empty list adds none.
            if (checklist.ChecklistItems != null && checklist.ChecklistItems.Count > 0)
            {
                foreach (ChecklistItem item in checklist.ChecklistItems)
                {
                    cardChecklistViewModel.ChecklistItems.Add(new ChecklistItemMapper().MapModelToViewModel(cardChecklistViewModel.ID, item));
                }
            }
        }
    }
}
