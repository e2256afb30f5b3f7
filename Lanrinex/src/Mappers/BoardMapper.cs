/*
 * Fills board view models from a Board: a lookup with ID and title, or the grouped task lists of a
 * ProjectTasksViewModel. The grouped path rebuilds GroupedProjectTasks on the main thread from the
 * board's non-archived lists in Order, each mapped by BoardListMapper.
 */
using System.Linq;
using Xamarin.Forms;
using Lanrinex.Models;
using Lanrinex.ViewModels;
using Lanrinex.Services.Interfaces;
using Lanrinex.ViewModels.Lookups;
using Xamarin.Essentials;

namespace Lanrinex.Mappers
{
    internal class BoardMapper : Interfaces.IBoardMapper
    {
        public LookupBoardViewModel MapModelToViewModel(Board projectBoard)
        {
            LookupBoardViewModel boardViewModel = new LookupBoardViewModel();
            MapModelToViewModel(projectBoard, boardViewModel);
            return boardViewModel;
        }
        public void MapModelToViewModel(Board projectBoard, LookupBoardViewModel boardViewModel)
        {
            boardViewModel.ID = projectBoard.ID;
            boardViewModel.Name = projectBoard.Title;
        }

        public void MapModelToViewModel(Board projectBoard, ProjectTasksViewModel viewModel)
        {
            // Clearing and refilling run together in one main-thread call that is not awaited, so
            // the view model may still hold the old lists when this method returns.
            MainThread.InvokeOnMainThreadAsync(() =>
            {
                viewModel.GroupedProjectTasks.Clear();
                if (projectBoard.ProjectBoardLists != null)
                {
                    var gbGroupedProjectTaskViewModel = projectBoard.ProjectBoardLists.OrderBy(x => x.Order).Where(x => x.ProjectBoardListStatus != ProjectBoardListStatus.Archived).Select(x => new BoardListMapper().MapModelToBoardListViewModel(x)).ToList();
                    foreach (var item in gbGroupedProjectTaskViewModel)
                    {
                        viewModel.GroupedProjectTasks.Add(item);
                    }
                }
            });
        }
    }
}
