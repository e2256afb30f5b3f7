/*
 * Maps ChecklistItem models to view models; the creating overload also takes a card ID, which the
 * fill-in-place one does not.
 */
using Lanrinex.Models;
using Lanrinex.ViewModels.Cards;

namespace Lanrinex.Mappers.Interfaces
{
    public interface ICheckListItemMapper
    {
        CardChecklistItemViewModel MapModelToViewModel(int cardId, ChecklistItem checklistItem);

        void MapModelToViewModel(ChecklistItem checklistItem, CardChecklistItemViewModel cardChecklistItemsViewModel);
    }
}
