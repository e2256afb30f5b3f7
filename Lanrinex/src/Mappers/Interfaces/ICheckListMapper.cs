/*
 * Maps Checklist models to checklist view models; creating one needs a card ID, filling one does
 * not.
 */
using Lanrinex.Models;
using Lanrinex.ViewModels.Cards;

namespace Lanrinex.Mappers.Interfaces
{
    public interface ICheckListMapper
    {
        CardChecklistViewModel MapModelToViewModel(int cardId, Checklist checklist);

        void MapModelViewModel(Checklist checklist, CardChecklistViewModel cardSubtaskViewModel);
    }
}
