/*
 * Maps Board models to board lookup view models, either new or filled in place.
 */
using Lanrinex.Models;
using Lanrinex.ViewModels.Lookups;

namespace Lanrinex.Mappers.Interfaces
{
    public interface IBoardMapper
    {
        LookupBoardViewModel MapModelToViewModel(Board projectBoard);

        void MapModelToViewModel(Board projectBoard, LookupBoardViewModel projectBoardViewModel);
    }
}
