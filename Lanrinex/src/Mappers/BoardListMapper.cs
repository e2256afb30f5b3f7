/*
 * Maps a BoardList into two view model shapes: a lookup entry with ID, name, order and colour, and
 * a grouped task list whose cards are sorted and mapped through CardMapper on the main thread.
 * Both shapes use a fixed default colour when the list has none.
 */
using System.Linq;
using Lanrinex.Support;
using Lanrinex.Models;
using Lanrinex.ViewModels;
using Lanrinex.ViewModels.Lookups;
using System.Collections.ObjectModel;
using Xamarin.Essentials;

namespace Lanrinex.Mappers
{
    internal class BoardListMapper : Interfaces.IBoardListMapper
    {
        public LookupBoardListViewModel MapModelToViewModel(BoardList boardList)
        {
            LookupBoardListViewModel boardListViewModel = new LookupBoardListViewModel();
            MapModelToViewModel(boardList, boardListViewModel);
            return boardListViewModel;
        }

        public GroupedProjectTaskViewModel MapModelToBoardListViewModel(BoardList boardList)
        {
            GroupedProjectTaskViewModel viewModel = new GroupedProjectTaskViewModel();
            MapModelToBoardListViewModel(boardList, viewModel);
            return viewModel;
        }

        public void MapModelToViewModel(BoardList boardList, LookupBoardListViewModel boardListViewModel)
        {
            boardListViewModel.ID = boardList.ID;
            boardListViewModel.Name = boardList.Title;
            boardListViewModel.Order = boardList.Order;
            // A null or empty Color falls back to the fixed default, so views always receive a
            // colour string.
            boardListViewModel.Color = string.IsNullOrEmpty(boardList.Color) ? "#2196f3" : boardList.Color;
        }

        public void MapModelToBoardListViewModel(BoardList boardList, GroupedProjectTaskViewModel viewModel)
        {
            viewModel.ID = boardList.ID;
            viewModel.Name = boardList.Title;
            viewModel.Order = boardList.Order;
            viewModel.Color = string.IsNullOrEmpty(boardList.Color) ? "#2196f3" : boardList.Color;
            // A null Cards collection leaves GroupItems untouched.
            if (boardList.Cards != null)
            {
                // The returned task is not awaited: GroupItems is replaced on the main thread, and
                // this method can return before that runs.
                MainThread.InvokeOnMainThreadAsync(() =>
                {
                    // Cards are sorted by Order before mapping, and a new collection replaces
                    // GroupItems rather than being merged into it.
                    viewModel.GroupItems = new ObservableCollection<ProjectTaskViewModel>(boardList.Cards.OrderBy(x => x.Order).Select(x => new CardMapper().MapModelToProjectTaskViewModel(x)).ToList());
                });
            }
        }
    }
}
