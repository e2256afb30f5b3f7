/*
 * Maps BoardList models to board-list lookup view models, either returning a new one or filling
 * one given.
 */
using Lanrinex.Models;
using Lanrinex.ViewModels.Lookups;

namespace Lanrinex.Mappers.Interfaces
{
    public interface IBoardListMapper
    {
        LookupBoardListViewModel MapModelToViewModel(BoardList boardList);

        void MapModelToViewModel(BoardList boardList, LookupBoardListViewModel boardListViewModel);
    }
}
