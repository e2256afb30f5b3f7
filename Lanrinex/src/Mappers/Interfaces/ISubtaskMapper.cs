/*
 * Maps Subtask models to view models, with the creating overload taking a card ID, and builds a
 * new Subtask from a view model.
 */
using Lanrinex.Models;
using Lanrinex.ViewModels.Cards;

namespace Lanrinex.Mappers.Interfaces
{
    public interface ISubtaskMapper
    {
        CardSubtaskViewModel MapModelToViewModel(int cardId, Subtask subtask);

        void MapModelViewModel(Subtask subtask, CardSubtaskViewModel cardSubtaskViewModel);

        Subtask MapCreateViewModelToModel(CardSubtaskViewModel cardSubtaskViewModel);
    }
}
