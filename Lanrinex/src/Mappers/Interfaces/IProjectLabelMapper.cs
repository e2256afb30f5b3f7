/*
 * Maps Label models to CardLabelViewModel instances, either newly created or filled in place.
 */
using Lanrinex.Models;
using Lanrinex.ViewModels.Cards;

namespace Lanrinex.Mappers.Interfaces
{
    public interface IProjectLabelMapper
    {
        CardLabelViewModel MapModelToCardLabelViewModel(Label label);

        void MapModelToCardLabelViewModel(Label label, CardLabelViewModel cardLabelViewModel);
    }
}
