/*
 * Shows the cards of one project board, grouped by board list, and keeps that view in step with
 * server-side changes pushed over SignalR. Loading begins when a ProjectDetailViewModel publishes
 * "ProjectTasksTabSelected". InitializeBoardTasks runs once per load cycle: it registers the
 * project hub, picks the first board and calls LoadBoardTasks, which fetches the board, maps it
 * into this instance and registers the board hub. Hub events go to handlers that run on the main
 * thread and patch GroupedProjectTasks in place, then renumber Order so it matches each item's
 * index. Deleting or closing the shown board clears _isLoaded and asks the stored detail view
 * model to reload. Picking a board in the LookupBoards popup comes back through OnBoardSelected.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Client;
using Newtonsoft.Json;
using Lanrinex.Mappers;
using Lanrinex.Models;
using Lanrinex.Resources;
using Lanrinex.Services;
using Lanrinex.Services.Interfaces;
using Lanrinex.Support;
using Lanrinex.Support.EventToCommand;
using Lanrinex.ViewModels.Lookups;
using Xamarin.Essentials;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;

namespace Lanrinex.ViewModels
{
    /// <summary>
    /// Implements the lookup-board listener so that ExecuteDisplayBoards can pass this instance to
    /// the LookupBoards popup and receive the chosen board.
    /// </summary>
    internal class ProjectTasksViewModel : BaseViewModel, LookupBoardsViewModel.ILookupBoardListener
    {
        private readonly INavigationService _navigationService;

        private readonly IBoardService _boardService;

        private readonly IBoardListService _boardListService;

        private readonly ICardService _cardService;

        /// <summary>
        /// Guards InitializeBoardTasks so that selecting the tab again does not reload.
        /// ProjectBoardDeleted and ProjectBoardClosed set it back to false so the next tab message
        /// runs a full load.
        /// </summary>
        private bool _isLoaded;

        private bool _displayNoData;

        private bool _isRefreshing;

        /// <summary>
        /// Zero means no board is shown. IsBoardSelected, LoadBoardTasks and ProjectBoardCreated
        /// all test for a value of zero or below.
        /// </summary>
        private int _boardId;

        private int _projectId;

        private string _boardName;

        private string _projectName;

        /// <summary>
        /// Each group is one board list, and its GroupItems hold that list's cards. The handlers
        /// below keep each group's Order, and each card's Order, equal to its index in its
        /// collection.
        /// </summary>
        private ObservableCollection<GroupedProjectTaskViewModel> _groupedProjectTasks;

        /// <summary>
        /// The sender of the most recent tab message. It stays null until the first message
        /// arrives, and ProjectBoardDeleted and ProjectBoardClosed call LoadProject on it.
        /// </summary>
        private ProjectDetailViewModel _ProjectDetailViewModel;

        private AsyncCommand<ProjectTaskViewModel> _selectWorkspaceCardCommand;

        #region DataProperties

        /// <summary>
        /// Set to true when there is no board or the board fails to load, and to false after a
        /// successful load.
        /// </summary>
        public bool DisplayNoData
        {
            get => _displayNoData;
            set => SetProperty(ref _displayNoData, value);
        }

        /// <summary>
        /// RefreshPage sets this back to false on both of its paths, so the pull-to-refresh
        /// indicator stops even when the refresh is skipped.
        /// </summary>
        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => SetProperty(ref _isRefreshing, value);
        }

        /// <summary>
        /// Derived from ProjectId; true only for a positive id.
        /// </summary>
        public bool IsProjectSelected => ProjectId > 0;

        public int ProjectId
        {
            get => _projectId;
            set
            {
                // DisplayBoardsCommand's can-execute check depends on ProjectId, so the command is
                // told to re-query after every assignment. This happens even when the value is
                // unchanged.
                SetProperty(ref _projectId, value);
                DisplayBoardsCommand.RaiseCanExecuteChanged();
            }
        }

        public string ProjectName
        {
            get => _projectName;
            set => SetProperty(ref _projectName, value);
        }

        public int BoardId
        {
            get => _boardId;
            set => SetProperty(ref _boardId, value);
        }

        public string BoardName
        {
            get => _boardName;
            set => SetProperty(ref _boardName, value);
        }

        /// <summary>
        /// Derived from BoardId; true only for a positive id.
        /// </summary>
        public bool IsBoardSelected => BoardId > 0;

        public ObservableCollection<GroupedProjectTaskViewModel> GroupedProjectTasks
        {
            get => _groupedProjectTasks;
            set => SetProperty(ref _groupedProjectTasks, value);
        }  

        #endregion


        public ProjectTasksViewModel(IBoardService boardService, INavigationService navigationService,
            IBoardListService boardListService, ICardService cardService)
        {
            _navigationService = navigationService;
            _boardService = boardService;
            _boardListService = boardListService;
            _cardService = cardService;


            // The collection is created before any command or subscription exists, so later Clear
            // calls and hub handlers always find an instance.
            GroupedProjectTasks = new ObservableCollection<GroupedProjectTaskViewModel>();

            SelectWorkspaceCardCommand =
                new AsyncCommand<ProjectTaskViewModel>(ExecuteSelectWorkspaceCard, CanExecuteSelectWorkspaceCard);
            RefreshPageCommand = new AsyncCommand(RefreshPage, CanExecuteRefreshPage);
            AddTaskCommand = new RelayCommand(AddTaskEntry);
            DisplayBoardsCommand = new AsyncCommand(ExecuteDisplayBoards, CanDisplayBoard);

            // The sending detail view model supplies the project id, the name and the list of
            // boards. Repeated messages are absorbed by the _isLoaded check inside
            // InitializeBoardTasks.
            MessagingCenter.Subscribe<ProjectDetailViewModel>(this, "ProjectTasksTabSelected", async (projectEditViewModel) =>
            {
                await InitializeBoardTasks(projectEditViewModel);
            });
        }

        /// <summary>
        /// Initializes the tasks.
        /// </summary>
        /// <param name="projectEditViewModel">The view model.</param>
        private async Task InitializeBoardTasks(ProjectDetailViewModel projectEditViewModel)
        {
            // Stored on every message, even when already loaded, so a later reload after deletion
            // or closing uses the latest sender.
            _ProjectDetailViewModel = projectEditViewModel;
            //Load the current board items only when it is not loaded
            if (!_isLoaded)
            {
                // The flag is raised before the first await, so a second tab message that arrives
                // while registration or loading is still running does nothing.
                _isLoaded = true;
                ProjectId = projectEditViewModel.ID;
                ProjectName = projectEditViewModel.Name;

                // Joins the project hub for this project under the current user's email; this is
                // what lets the projectBoardCreated event reach ProjectBoardCreated.
                await RegisterProject(ProjectId,LanrinexHelper.GetCurrentUser().Email);

                // Boards may be null; the null-conditional then yields null, and the no-board
                // branch runs.
                var firstBoard = projectEditViewModel.Boards?.FirstOrDefault();
                if (firstBoard != null)
                {
                    BoardId = firstBoard.ID;
                    BoardName = firstBoard.Name;

                    await LoadBoardTasks(BoardId);
                }
                else
                {
                    // With BoardId at 0, a board created later for this project is loaded
                    // automatically by ProjectBoardCreated.
                    BoardId = 0;
                    BoardName = string.Empty;
                    DisplayNoData = true;

                    // The bound collection is cleared on the main thread because this method can
                    // resume on another thread after the awaits above.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        GroupedProjectTasks.Clear();
                    });
                }
            }
        }

        /// <summary>
        /// Loads the board tasks.
        /// </summary>
        /// <param name="boardId">The board identifier.</param>
        private async Task<bool> LoadBoardTasks(int boardId)
        {
            // While busy, CanExecuteSelectWorkspaceCard returns false and RefreshPage returns at
            // once.
            IsBusy = true;

            var boardMapper = new BoardMapper();
           
            // Fetches the whole board, with its lists and cards, in one call; the result decides
            // between the success path and the reset path below.
            LanrinexResponse<Board> response = await _boardService.Get(boardId);
            if (response.IsSuccess)
            {
                IsBusy = false;
                DisplayNoData = false;
                // Writes the fetched board into this instance through the mapper, rather than
                // building new values here.
                boardMapper.MapModelToViewModel(response.Value, this);

                // InitializeBoardTasks and OnBoardSelected set BoardId before calling, so this
                // branch adopts the fetched ID and Title only when no board was chosen. For
                // example, it runs when ProjectBoardCreated loads the first board of a project
                // that had none.
                if (BoardId <= 0)
                {
                    BoardId = response.Value.ID;
                    BoardName = response.Value.Title;
                }

                // Joins the board hub for the argument boardId, so card and list events for this
                // board start to arrive.
                await RegisterBoard(boardId,
                    LanrinexHelper.GetCurrentUser().Email);

                return true;
            }

            // Failure path: it clears the selection and the displayed groups, and shows the
            // service's error messages.
            IsBusy = false;
            DisplayNoData = true;

            // Resetting to zero lets ProjectBoardCreated load a board later and keeps the board-id
            // checks in the list handlers from matching.
            BoardId = 0;
            BoardName = string.Empty;

            _navigationService.DisplayMessage(response.GetErrorMessages());

            // Cleared on the main thread because the bound collection is changed after an await.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                GroupedProjectTasks.Clear();
            });

            return false;
        }

        #region SignalR

        /// <summary>
        /// Hub handlers are attached only when both the board hub and the project hub are
        /// available; if either is null, no event is subscribed. The generic arguments of each On
        /// call give the types the payload is read as.
        /// </summary>
        protected override void InitializeSignalR()
        {
            var lanrinexHubBoard = SignalRClient.GetLanrinexHub(SignalRClient.HubName.Board);
            var lanrinexHubProject = SignalRClient.GetLanrinexHub(SignalRClient.HubName.Project);


            if (lanrinexHubBoard != null && lanrinexHubProject != null)
            {
                // The event carries only ids, so ProjectBoardCardCreated fetches the card itself.
                lanrinexHubBoard.On<int, int>("projectBoardCardCreated", (projectBoardListId, projectBoardCardId) =>
                {
                    ProjectBoardCardCreated(projectBoardListId, projectBoardCardId);
                });

                lanrinexHubBoard.On<int, int, string>("projectBoardCardTitleModified",
                    (projectBoardCardId, projectBoardCardVersion, title) =>
                    {
                        ProjectBoardCardTitleModified(projectBoardCardId, projectBoardCardVersion, title);
                    });

                lanrinexHubBoard.On<int>("projectBoardCardDeleted", (projectBoardCardId) =>
                {
                    ProjectBoardCardDeleted(projectBoardCardId);
                });

                // A reorder inside one list; the handler moves the card to the destination index
                // it is given.
                lanrinexHubBoard.On<int, int, int, object>("projectBoardCardMoved",
                    (projectBoardCardId, cardDestinationIndex, projectBoardListId,
                        cardsNewOrder) =>
                    {
                        ProjectBoardCardMoved(projectBoardCardId, cardDestinationIndex, projectBoardListId,
                            cardsNewOrder);
                    });

                // The move-to and move-from events together describe a card moving between lists:
                // this one adds the card to the destination list.
                lanrinexHubBoard.On<int, int, object, string, string>("projectBoardCardMovedTo",
                    (projectBoardCardId, destinationProjectBoardListId, cardsNewOrder,
                        destinationProjectBoardListColor, destinationProjectBoardListTitle) =>
                    {
                        ProjectBoardCardMovedTo(projectBoardCardId, destinationProjectBoardListId, cardsNewOrder,
                            destinationProjectBoardListColor, destinationProjectBoardListTitle);
                    });

                // This one removes the card from its source list.
                lanrinexHubBoard.On<int, int, object, string, string>("projectBoardCardMovedFrom",
                    (projectBoardCardId, sourceProjectBoardListId,
                        cardsNewOrder, destinationProjectBoardListColor, destinationProjectBoardListTitle) =>
                    {
                        ProjectBoardCardMovedFrom(projectBoardCardId, sourceProjectBoardListId,
                            cardsNewOrder, destinationProjectBoardListColor, destinationProjectBoardListTitle);
                    });

                lanrinexHubBoard.On<int, int, object>("projectBoardCardCopiedTo",
                    (projectBoardListId, projectBoardCardId, cardsNewOrder) =>
                    {
                        ProjectBoardCardCopiedTo(projectBoardListId, projectBoardCardId);
                    });

                lanrinexHubBoard.On<int, int, DateTime?, DateTime?>("projectBoardCardPlannedEndDateModified",
                    (projectBoardCardId, projectBoardCardVersion, plannedEndDate, doneDate) =>
                    {
                        ProjectBoardCardPlannedEndDateModified(projectBoardCardId, projectBoardCardVersion,
                            plannedEndDate, doneDate);
                    });

                // An archived list is handled in the same way as a deleted one and is removed from
                // the display.
                lanrinexHubBoard.On<int>("projectBoardListArchived", projectBoardListId =>
                {
                    ProjectBoardListDeleted(projectBoardListId);
                });

                lanrinexHubBoard.On<int, int, string>("projectBoardListBackgroundColorEdited",
                    (projectBoardListId, projectBoardListVersion, backgroundColor) =>
                    {
                        ProjectBoardListColorModified(projectBoardListId, projectBoardListVersion,
                            backgroundColor);
                    });

                lanrinexHubBoard.On<int, int, string>("projectBoardListTitleEdited",
                    (projectBoardListId, projectBoardListVersion, title) =>
                    {
                        ProjectBoardListTitleEdited(projectBoardListId, projectBoardListVersion, title);
                    });

                // The new order of lists arrives as a typed list, while the handler moves the list
                // by index.
                lanrinexHubBoard.On<int, int, List<ProjectBoardListViewModel>>("projectBoardListMoved",
                    (projectBoardListId, listDestinationIndex, listsNewOrder) =>
                    {
                        ProjectBoardListMoved(projectBoardListId, listDestinationIndex, listsNewOrder);
                    });

                lanrinexHubBoard.On<int, List<ProjectBoardListViewModel>>("projectBoardListMovedFrom",
                    (projectBoardListId, listsNewOrder) =>
                    {
                        ProjectBoardListMovedFrom(projectBoardListId, listsNewOrder);
                    });

                lanrinexHubBoard.On<int, List<ProjectBoardListViewModel>, int, string>("projectBoardListMovedTo",
                    (projectBoardListId, listsNewOrder, destinationProjectBoardId, destinationBoardName) =>
                    {
                        ProjectBoardListMovedTo(projectBoardListId, listsNewOrder, destinationProjectBoardId,
                            destinationBoardName);
                    });

                lanrinexHubBoard.On<int, string, string>("projectBoardListCreated",
                    (projectBoardListId, title, backgroundColor) =>
                    {
                        ProjectBoardListCreated(projectBoardListId, title, backgroundColor);
                    });

                lanrinexHubBoard.On<int>("projectBoardListUnarchived", projectBoardListId =>
                {
                    ProjectBoardListUnarchived(projectBoardListId);
                });

                lanrinexHubBoard.On<int, int, object>("projectBoardListCopied",
                    (projectBoardId, projectBoardListId, listsNewOrderlistsNewOrder) =>
                    {
                        ProjectBoardListCopied(projectBoardId, projectBoardListId);
                    });

                // The saved board arrives as an untyped object; ProjectBoardNameChanged turns it
                // back into a Board.
                lanrinexHubBoard.On<object>("projectBoardSaved", projectBoardData =>
                {
                    ProjectBoardNameChanged(projectBoardData);
                });

                // Both async handlers are awaited inside the lambda so that unregistering and
                // reloading happen in order.
                lanrinexHubBoard.On<int>("projectBoardDeleted", async (projectBoardId) =>
                {
                    await ProjectBoardDeleted(projectBoardId);
                });

                lanrinexHubBoard.On<int>("projectBoardClosed", async (projectBoardId) =>
                {
                    await ProjectBoardClosed(projectBoardId);
                });

                // The only event taken from the project hub, which RegisterProject joined for this
                // project.
                lanrinexHubProject.On<int>("projectBoardCreated", (projectBoardId) =>
                {
                    ProjectBoardCreated(projectBoardId);
                });

            }
        }

        /// <summary>
        /// Registers with the Project hub using the project id and the user name.
        /// </summary>
        private async Task RegisterProject(int projectId, string username)
        {
            await SignalRClient.Register(SignalRClient.HubName.Project,username, projectId);
        }

        /// <summary>
        /// Registers with the Board hub using the board id and the user name.
        /// </summary>
        private async Task RegisterBoard(int boardId, string username)
        {
            await SignalRClient.Register(SignalRClient.HubName.Board, username, boardId);
        }

        /// <summary>
        /// Unregistering takes only the board id, with no user name.
        /// </summary>
        private async Task UnRegisterBoard(int boardId)
        {
            await SignalRClient.UnRegister(SignalRClient.HubName.Board, boardId);
        }

        /// <summary>
        /// Project the board card created.
        /// </summary>
        /// <param name="projectBoardListId">Project board list identifier.</param>
        /// <param name="projectBoardCardId">Project board card identifier.</param>
        private void ProjectBoardCardCreated(int projectBoardListId, int projectBoardCardId)
        {
            // All work, including the fetch, runs inside the main-thread lambda, because
            // GroupedProjectTasks is bound to the UI.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                var response = await _cardService.Get(projectBoardCardId);
                // Nothing is added if the fetch fails or returns no card.
                if (response.IsSuccess && response.Value != null)
                {
                    // A card whose list is not shown, for example a list on another board, is
                    // ignored.
                    var boardGroup = GroupedProjectTasks.FirstOrDefault(x => x.ID == projectBoardListId);
                    if (boardGroup != null)
                    {
                        var projectTask = new CardMapper().MapModelToProjectTaskViewModel(response.Value);
                        // The card is inserted at its own Order when that is inside the current
                        // range, and appended otherwise. For example, with 5 cards an Order of 2
                        // inserts at index 2, while an Order of 7 appends at index 5.
                        if (projectTask.Order < boardGroup.GroupItems.Count)
                            boardGroup.GroupItems.Insert(projectTask.Order, projectTask);
                        else boardGroup.GroupItems.Add(projectTask);

                        // Called after each change to the number of items in a group.
                        boardGroup.RefreshCounter();
                    }
                }
            });
        }
        /// <summary>
        /// Project the board card title modified.
        /// </summary>
        /// <param name="projectBoardCardId">Project board card identifier.</param>
        /// <param name="projectBoardCardVersion">Project board card version.</param>
        /// <param name="title">Title.</param>
        private void ProjectBoardCardTitleModified(int projectBoardCardId, int projectBoardCardVersion, string title)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // The event has no list id, so every group is searched for the card; if no group
                // holds it, the event is ignored.
                var boardGroup = GroupedProjectTasks.FirstOrDefault(x => x.GroupItems.Any(y => y.ID == projectBoardCardId));
                if (boardGroup != null)
                {
                    // First finds a match here because the group was chosen by the same id test.
                    var item = boardGroup.GroupItems.First(x => x.ID == projectBoardCardId);
                    item.CardTitle = title;
                }
            });

        }

        /// <summary>
        /// Projects the board card deleted.
        /// </summary>
        /// <param name="projectBoardCardId">Projetct board card identifier.</param>
        private void ProjectBoardCardDeleted(int projectBoardCardId)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // The owning group is located by searching the cards of every group, since the
                // event carries only the card id.
                var boardGroup = GroupedProjectTasks.FirstOrDefault(x => x.GroupItems.Any(y => y.ID == projectBoardCardId));
                if (boardGroup != null)
                {
                    var item = boardGroup.GroupItems.First(x => x.ID == projectBoardCardId);
                    // The card is removed, and the group's counter is refreshed before the
                    // remaining cards are renumbered.
                    boardGroup.GroupItems.Remove(item);
                    boardGroup.RefreshCounter();

                    // Renumbering keeps Order equal to the index, which later inserts use as a
                    // position. For example, removing B from [A0, B1, C2] leaves [A0, C1].
                    for (int i = 0; i < boardGroup.GroupItems.Count; i++)
                    {
                        boardGroup.GroupItems[i].Order = i;
                    }
                }
            });
        }

        /// <summary>
        /// Projects the board card moved.
        /// </summary>
        /// <param name="projectBoardCardId">Projetct board card identifier.</param>
        /// <param name="cardDestinationIndex">Card destination index.</param>
        /// <param name="projectBoardListId">Projetct board list identifier.</param>
        /// <param name="cardsNewOrder">Cards new order.</param>
        private void ProjectBoardCardMoved(int projectBoardCardId, int cardDestinationIndex, int projectBoardListId,
            object cardsNewOrder)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // Only moves within the list named by the event are applied; if that list is not
                // shown, nothing happens.
                var boardGroup = GroupedProjectTasks.FirstOrDefault(x => x.ID == projectBoardListId);
                if (boardGroup != null)
                {
                    var taskItem = boardGroup.GroupItems.FirstOrDefault(x => x.ID == projectBoardCardId);
                    // When the card is missing, taskItem is null and IndexOf returns -1, which the
                    // guard below turns into an early return.
                    var position = boardGroup.GroupItems.IndexOf(taskItem);

                    // The move is skipped when the card is not in this list or the destination
                    // index is outside the current count.
                    if (position < 0 || cardDestinationIndex < 0 ||
                        cardDestinationIndex >= boardGroup.GroupItems.Count)
                        return;

                    // ObservableCollection.Move takes the old and new indexes. For example, [A, B,
                    // C, D] with B moved from 1 to 3 becomes [A, C, D, B]; the loop below then
                    // gives the cards Orders 0 to 3.
                    boardGroup.GroupItems.Move(position, cardDestinationIndex);
                    boardGroup.RefreshCounter();

                    for (int i = 0; i < boardGroup.GroupItems.Count; i++)
                    {
                        boardGroup.GroupItems[i].Order = i;
                    }
                }
            });
        }

        /// <summary>
        /// Projects the board card moved to.
        /// </summary>
        /// <param name="projectBoardCardId">Projetct board card identifier.</param>
        /// <param name="destinationProjectBoardListId">Destination board list identifier.</param>
        /// <param name="cardsNewOrder">Cards new order.</param>
        /// <param name="destinationProjectBoardListColor">Destination board list color.</param>
        /// <param name="destinationProjectBoardListTitle">Destination board list title.</param>
        private void ProjectBoardCardMovedTo(int projectBoardCardId, int destinationProjectBoardListId,
            object cardsNewOrder,
            string destinationProjectBoardListColor, string destinationProjectBoardListTitle)
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                // The destination list must already be shown; the card is fetched only in that
                // case.
                var boardGroup = GroupedProjectTasks.FirstOrDefault(x => x.ID == destinationProjectBoardListId);
                if (boardGroup != null)
                {
                    // The fetched card gives its Order within the new list, which decides where it
                    // is inserted.
                    var projectTaskResponse = await _cardService.Get(projectBoardCardId);

                    if (projectTaskResponse.IsSuccess && projectTaskResponse.Value != null)
                    {
                        var projectTask = new CardMapper().MapModelToProjectTaskViewModel(projectTaskResponse.Value);
                        // Same placement as on creation: insert inside the range, append
                        // otherwise. The whole list is then renumbered, so, for example, inserting
                        // at index 1 shifts the former cards 1..n up by one.
                        if (projectTask.Order < boardGroup.GroupItems.Count)
                            boardGroup.GroupItems.Insert(projectTask.Order, projectTask);
                        else boardGroup.GroupItems.Add(projectTask);

                        boardGroup.RefreshCounter();
                        for (int i = 0; i < boardGroup.GroupItems.Count; i++)
                        {
                            boardGroup.GroupItems[i].Order = i;
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Projects the board card moved from.
        /// </summary>
        /// <param name="projectBoardCardId">Projetct board card identifier.</param>
        /// <param name="sourceProjectBoardListId">Source board list identifier.</param>
        /// <param name="cardsNewOrder">Cards new order.</param>
        /// <param name="destinationProjectBoardListColor">Destination board list color.</param>
        /// <param name="destinationProjectBoardListTitle">Destination board list title.</param>
        private void ProjectBoardCardMovedFrom(int projectBoardCardId, int sourceProjectBoardListId,
            object cardsNewOrder,
            string destinationProjectBoardListColor, string destinationProjectBoardListTitle)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // The source list is searched for the card, and an unknown list or card is
                // ignored.
                var boardGroup = GroupedProjectTasks.FirstOrDefault(x => x.ID == sourceProjectBoardListId);
                if (boardGroup != null)
                {
                    var item = boardGroup.GroupItems.FirstOrDefault(x => x.ID == projectBoardCardId);
                    if (item != null)
                    {
                        // Removal is followed by a counter refresh and a renumbering, as for a
                        // deleted card.
                        boardGroup.GroupItems.Remove(item);
                        boardGroup.RefreshCounter();

                        for (int i = 0; i < boardGroup.GroupItems.Count; i++)
                        {
                            boardGroup.GroupItems[i].Order = i;
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Projects the board card copied to.
        /// </summary>
        /// <param name="projectBoardListId">Projetct board list identifier.</param>
        /// <param name="projectBoardCardId">Projetct board card identifier.</param>
        private void ProjectBoardCardCopiedTo(int projectBoardListId, int projectBoardCardId)
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                // The target list must be shown; only then is the copy fetched.
                var boardGroup = GroupedProjectTasks.FirstOrDefault(x => x.ID == projectBoardListId);
                if (boardGroup != null)
                {
                    var projectTask = await _cardService.Get(projectBoardCardId);
                    if (projectTask.IsSuccess && projectTask.Value != null)
                    {
                        var newProjectTask = new CardMapper().MapModelToProjectTaskViewModel(projectTask.Value);
                        // The copy is placed at its Order when that is in range, else appended,
                        // and every card is then renumbered before the counter is refreshed.
                        if (newProjectTask.Order < boardGroup.GroupItems.Count)
                            boardGroup.GroupItems.Insert(newProjectTask.Order, newProjectTask);
                        else boardGroup.GroupItems.Add(newProjectTask);

                        for (int i = 0; i < boardGroup.GroupItems.Count; i++)
                        {
                            boardGroup.GroupItems[i].Order = i;
                        }
                        boardGroup.RefreshCounter();
                    }
                }
            });
        }

        /// <summary>
        /// Projects the board card planned end date modified.
        /// </summary>
        /// <param name="projectBoardCardId">Projetct board card identifier.</param>
        /// <param name="projectBoardCardVersion">Projetct board card version.</param>
        /// <param name="plannedEndDate">Planned end date.</param>
        /// <param name="doneDate">Done date.</param>
        private void ProjectBoardCardPlannedEndDateModified(int projectBoardCardId, int projectBoardCardVersion,
            DateTime? plannedEndDate, DateTime? doneDate)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // The event carries only the card id, so every group is searched; a card that is
                // not shown is ignored.
                var boardGroup = GroupedProjectTasks.FirstOrDefault(x => x.GroupItems.Any(y => y.ID == projectBoardCardId));
                if (boardGroup != null)
                {
                    var item = boardGroup.GroupItems.First(x => x.ID == projectBoardCardId);
                    // The new date is stored first, because the display text below is computed
                    // from item.DueDate.
                    item.DueDate = plannedEndDate;

                    // Two days from today, as in the workspace. For example, on a Wednesday it is
                    // Friday, and daysUntilSaturday becomes 1, so until is Saturday.
                    var firstDate = DateTime.Today.AddDays(2);
                    // Adding 7 before the modulo keeps the result between 0 and 6. For example, if
                    // firstDate is a Saturday, the result is (6 - 6 + 7) % 7 = 0, so until equals
                    // firstDate.
                    int daysUntilSaturday = ((int)DayOfWeek.Saturday - (int)firstDate.DayOfWeek + 7) % 7;
                    DateTime until = firstDate.AddDays(daysUntilSaturday);

                    // The display text is worked out from the due date and the window that runs
                    // from firstDate to until.
                    item.DueDateDisplay = FormatHelper.GetDateTypeTitle(item.DueDate, firstDate, until);
                }
            });
        }
        /// <summary>
        /// Projects the board list created.
        /// </summary>
        /// <param name="projectBoardListId">Project board list identifier.</param>
        /// <param name="title">Title.</param>
        /// <param name="backgroundColor">Background color.</param>
        private void ProjectBoardListCreated(int projectBoardListId, string title, string backgroundColor)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // The existence check stops a list from being added twice when it is already
                // shown.
                var boardGroup = GroupedProjectTasks.Any(x => x.ID == projectBoardListId);
                if (!boardGroup)
                {
                    // A new list is appended with Order equal to the current count; with 3 lists
                    // shown, it gets Order 3, which matches its index.
                    GroupedProjectTasks.Add(new GroupedProjectTaskViewModel()
                    {
                        ID = projectBoardListId,
                        Name = title,
                        Color = backgroundColor,
                        Order = GroupedProjectTasks.Count
                    });
                }
            });
        }

        /// <summary>
        /// Projects the board list deleted.
        /// </summary>
        /// <param name="projectBoardListId">Project board list identifier.</param>
        private void ProjectBoardListDeleted(int projectBoardListId)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // Used both for deletion and for archiving; an unknown list id is ignored.
                var item = GroupedProjectTasks.FirstOrDefault(x => x.ID == projectBoardListId);
                if (item != null)
                {
                    GroupedProjectTasks.Remove(item);

                    // Renumbering keeps each list's Order equal to its index, which
                    // ProjectBoardListMoved depends on.
                    for (int i = 0; i < GroupedProjectTasks.Count; i++)
                    {
                        GroupedProjectTasks[i].Order = i;
                    }
                }
            });
        }

        /// <summary>
        /// Projects the board list color modified.
        /// </summary>
        /// <param name="projectBoardListId">Projetct board list identifier.</param>
        /// <param name="projectBoardListVersion">Projetct board list version.</param>
        /// <param name="backgroundColor">Background color.</param>
        private void ProjectBoardListColorModified(int projectBoardListId, int projectBoardListVersion,
            string backgroundColor)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // Only the colour is updated; a list that is not shown is ignored.
                var item = GroupedProjectTasks.FirstOrDefault(x => x.ID == projectBoardListId);
                if (item != null)
                {
                    item.Color = backgroundColor;
                }
            });
        }

        /// <summary>
        /// Projects the board list title edited.
        /// </summary>
        /// <param name="projectBoardListId">Projetct board list identifier.</param>
        /// <param name="projectBoardListVersion">Projetct board list version.</param>
        /// <param name="title">Title.</param>
        private void ProjectBoardListTitleEdited(int projectBoardListId, int projectBoardListVersion, string title)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // Only the title is updated; a list that is not shown is ignored.
                var item = GroupedProjectTasks.FirstOrDefault(x => x.ID == projectBoardListId);
                if (item != null)
                {
                    item.Name = title;
                }
            });
        }

        /// <summary>
        /// Projects the board list moved.
        /// </summary>
        /// <param name="projectBoardListId">Projetct board list identifier.</param>
        /// <param name="listDestinationIndex">List destination index.</param>
        /// <param name="listsNewOrder">Lists new order.</param>
        private void ProjectBoardListMoved(int projectBoardListId, int listDestinationIndex,
            List<ProjectBoardListViewModel> listsNewOrder)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                var item = GroupedProjectTasks.FirstOrDefault(x => x.ID == projectBoardListId);
                if (item != null)
                {
                    // The list's Order is used as its current index, which holds because every
                    // handler that adds or removes lists renumbers them. For example, lists [X0,
                    // Y1, Z2] with X moved to 2 become [Y, Z, X] and are then renumbered 0 to 2.
                    GroupedProjectTasks.Move(item.Order, listDestinationIndex);

                    for (int i = 0; i < GroupedProjectTasks.Count; i++)
                    {
                        GroupedProjectTasks[i].Order = i;
                    }
                }
            });
        }

        /// <summary>
        /// Projects the board list moved from.
        /// </summary>
        /// <param name="projectBoardListId">Project board list identifier.</param>
        /// <param name="listsNewOrder">Lists new order.</param>
        private void ProjectBoardListMovedFrom(int projectBoardListId, List<ProjectBoardListViewModel> listsNewOrder)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // The source side of a move between boards: the list leaves this board's display.
                var item = GroupedProjectTasks.FirstOrDefault(x => x.ID == projectBoardListId);
                if (item != null)
                {
                    GroupedProjectTasks.Remove(item);

                    for (int i = 0; i < GroupedProjectTasks.Count; i++)
                    {
                        GroupedProjectTasks[i].Order = i;
                    }
                }
            });
        }

        /// <summary>
        /// Projects the board list moved to.
        /// </summary>
        /// <param name="projectBoardListId">Projetct board list identifier.</param>
        /// <param name="listsNewOrder">Lists new order.</param>
        /// <param name="destinationProjectBoardId">Destination board identifier.</param>
        /// <param name="destinationBoardName">Destination board name.</param>
        private void ProjectBoardListMovedTo(int projectBoardListId, List<ProjectBoardListViewModel> listsNewOrder,
            int destinationProjectBoardId, string destinationBoardName)
        {
            // The board check is made on the calling thread, before anything is queued, and only
            // lists moved onto the shown board are fetched and added.
            if (destinationProjectBoardId == BoardId)
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    // The whole list is fetched, with its cards, because the event carries only
                    // its id.
                    var boardListResponse = await _boardListService.Get(projectBoardListId);
                    if (boardListResponse.IsSuccess && boardListResponse.Value != null)
                    {
                        var boardListMapper = new BoardListMapper();
                        var newBoardList = boardListMapper.MapModelToBoardListViewModel(boardListResponse.Value);

                        // The list is placed at its Order when that is in range and appended
                        // otherwise; for example, with 4 lists shown, Order 1 inserts at index 1,
                        // and all lists are then renumbered.
                        if (newBoardList.Order < GroupedProjectTasks.Count)
                            GroupedProjectTasks.Insert(newBoardList.Order, newBoardList);
                        else GroupedProjectTasks.Add(newBoardList);

                        for (int i = 0; i < GroupedProjectTasks.Count; i++)
                        {
                            GroupedProjectTasks[i].Order = i;
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Projects the board list unarchived.
        /// </summary>
        /// <param name="projectBoardListId">Project board list identifier.</param>
        private void ProjectBoardListUnarchived(int projectBoardListId)
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                // There is no board check here: the restored list is fetched and placed among the
                // currently shown lists.
                var boardListResponse = await _boardListService.Get(projectBoardListId);
                if (boardListResponse.IsSuccess && boardListResponse.Value != null)
                {
                    var boardListMapper = new BoardListMapper();
                    var newBoardList = boardListMapper.MapModelToBoardListViewModel(boardListResponse.Value);

                    // The same placement and renumbering are used as for a list moved in from
                    // another board.
                    if (newBoardList.Order < GroupedProjectTasks.Count)
                        GroupedProjectTasks.Insert(newBoardList.Order, newBoardList);
                    else GroupedProjectTasks.Add(newBoardList);

                    for (int i = 0; i < GroupedProjectTasks.Count; i++)
                    {
                        GroupedProjectTasks[i].Order = i;
                    }
                }
            });
        }

        /// <summary>
        /// Projects the board list copied.
        /// </summary>
        /// <param name="boardId">Board identifier.</param>
        /// <param name="projectBoardListId">Project board list identifier.</param>
        private void ProjectBoardListCopied(int boardId, int projectBoardListId)
        {
            // Only a copy made on the shown board is fetched and added; copies on other boards are
            // ignored.
            if (boardId == BoardId)
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    var boardListResponse = await _boardListService.Get(projectBoardListId);
                    if (boardListResponse.IsSuccess && boardListResponse.Value != null)
                    {
                        var boardListMapper = new BoardListMapper();
                        var newBoardList = boardListMapper.MapModelToBoardListViewModel(boardListResponse.Value);

                        // The copy is inserted at its Order when that is in range, otherwise
                        // appended, and then every list is renumbered.
                        if (newBoardList.Order < GroupedProjectTasks.Count)
                            GroupedProjectTasks.Insert(newBoardList.Order, newBoardList);
                        else GroupedProjectTasks.Add(newBoardList);

                        for (int i = 0; i < GroupedProjectTasks.Count; i++)
                        {
                            GroupedProjectTasks[i].Order = i;
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Projects the board created.
        /// </summary>
        /// <param name="projectBoardId">Board identifier.</param>
        private async void ProjectBoardCreated(int projectBoardId)
        {
            // A new board is loaded only when none is shown, for example after a project that had
            // no boards gets its first one; otherwise, the shown board stays.
            if (BoardId <= 0)
            {
                await LoadBoardTasks(projectBoardId);
            }
        }

        /// <summary>
        /// Projects the board name changed.
        /// </summary>
        /// <param name="projectBoardData">Board data.</param>
        private void ProjectBoardNameChanged(object projectBoardData)
        {
            // The untyped payload's string form is parsed as JSON into a Board; only its ID and
            // Title are read.
            Board boardData = JsonConvert.DeserializeObject<Board>(projectBoardData.ToString());
            if (BoardId == boardData.ID)
            {
                BoardName = boardData.Title;
            }
        }

        /// <summary>
        /// Projects the board deleted.
        /// </summary>
        /// <param name="projectBoardId">Board identifier.</param>
        private async Task ProjectBoardDeleted(int projectBoardId)
        {
            // Only the deletion of the shown board triggers a reload. The flag is cleared first so
            // that the next tab message runs a full InitializeBoardTasks.
            if (BoardId == projectBoardId)
            {
                //reload the boards
                _isLoaded = false;
                // Leaves the board hub group before the project is reloaded.
                await UnRegisterBoard(projectBoardId);
                // Depends on _ProjectDetailViewModel having been stored by an earlier tab message.
                await _ProjectDetailViewModel.LoadProject();
            }
        }

        /// <summary>
        /// Projects the board closed.
        /// </summary>
        /// <param name="projectBoardId">Board identifier.</param>
        private async Task ProjectBoardClosed(int projectBoardId)
        {
            // Handled the same way as deletion: the board hub is left, the flag is cleared and the
            // project is reloaded.
            if (BoardId == projectBoardId)
            {
                //reload the boards
                _isLoaded = false;
                await UnRegisterBoard(projectBoardId);
                await _ProjectDetailViewModel.LoadProject();
            }
        }
        /// <summary>
        /// Gets or sets the group selected workspace card command.
        /// </summary>
        /// <value>The group selected command.</value>
        public AsyncCommand<ProjectTaskViewModel> SelectWorkspaceCardCommand
        {
            get => _selectWorkspaceCardCommand;
            set => SetProperty(ref _selectWorkspaceCardCommand, value);
        }

        /// <summary>
        /// Determines whether this instance can execute select workspace card command.
        /// </summary>
        /// <returns><c>true</c> if this instance can execute select workspace card command; otherwise, <c>false</c>.</returns>
        /// <param name="selectedWorkspaceCard">Selected workspace card.</param>
        private bool CanExecuteSelectWorkspaceCard(ProjectTaskViewModel selectedWorkspaceCard)
        {
            // Disabled for a null card and while a load or navigation is in progress.
            return selectedWorkspaceCard != null && !IsBusy;
        }

        /// <summary>
        /// Executes the select workspace card command.
        /// </summary>
        /// <returns>The select workspace card command.</returns>
        /// <param name="selectedWorkspaceCard">Selected workspace card.</param>
        private async Task ExecuteSelectWorkspaceCard(ProjectTaskViewModel selectedWorkspaceCard)
        {
            // The finally block clears IsBusy even if navigation throws, so selection does not
            // stay disabled.
            try
            {
                IsBusy = true;
                if (selectedWorkspaceCard != null)
                {
                    // Opens the card edit page for the chosen card's ID with the CardInfo
                    // selection.
                    await _navigationService.NavigateToPage(TargetPage.CardEdit, true, selectedWorkspaceCard.ID, CardEditSelectIndex.CardInfo);
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Gets or sets the group refresh page command.
        /// </summary>
        /// <value>The group refresh page command.</value>
        public AsyncCommand RefreshPageCommand
        {
            get => _refreshPageCommand;
            set => SetProperty(ref _refreshPageCommand, value);
        }

        /// <summary>
        /// Determines whether this instance can execute refresh page command.
        /// </summary>
        /// <returns><c>true</c> if this instance can execute refresh page command; otherwise, <c>false</c>.</returns>
        private bool CanExecuteRefreshPage()
        {
            // Always enabled; overlapping refreshes are absorbed inside RefreshPage by the IsBusy
            // check.
            return true;
        }

        /// <summary>
        /// Executes the refresh page command.
        /// </summary>
        /// <returns>The refresh page command.</returns>
        private async Task RefreshPage()
        {
            // A refresh during a load is skipped, but the indicator is still cleared.
            if (IsBusy)
            {
                IsRefreshing = false;
                return;
            }

            // Reloads whatever board is currently shown, using the current BoardId.
            await LoadBoardTasks(BoardId);
            IsRefreshing = false;
        }

        private bool CanDisplayBoard()
        {
            // The message is shown from within the can-execute check itself, so it appears on each
            // evaluation while ProjectId is not positive.
            bool isValid = ProjectId > 0;
            if (!isValid)
            {
                _navigationService.DisplayMessage(AppStrings.CannotDisplayProjectBoard_Message);
            }

            return isValid;
        }

        private AsyncCommand _refreshPageCommand;
        private AsyncCommand _displayBoardsCommand;
        private RelayCommand _displayBoardListsCommand;
        private RelayCommand _addTaskCommand;

        public AsyncCommand DisplayBoardsCommand
        {
            get => _displayBoardsCommand;
            set => SetProperty(ref _displayBoardsCommand, value);
        }

        public RelayCommand DisplayBoardListsCommand
        {
            get => _displayBoardListsCommand;
            set => SetProperty(ref _displayBoardListsCommand, value);
        }

        private async Task ExecuteDisplayBoards()
        {
            // Opens the LookupBoards popup with this instance as listener and the project id as
            // its only argument; the chosen board comes back through OnBoardSelected.
            await _navigationService.DisplayPopup(TargetPopup.LookupBoards, this, new object[] { ProjectId });
        }

        /// <summary>
        /// Id and name are set before loading, so the BoardId-at-zero branch in LoadBoardTasks is
        /// skipped; if loading fails, both are reset to empty values.
        /// </summary>
        public async void OnBoardSelected(LookupBoardViewModel selectedLookupBoardViewModel)
        {
            BoardId = selectedLookupBoardViewModel.ID;
            BoardName = selectedLookupBoardViewModel.Name;
            await LoadBoardTasks(BoardId);
        }

        /// <summary>
        /// The command parameter is not read. The message, with this instance as sender, is
        /// published only after the navigation call completes.
        /// </summary>
        private async void AddTaskEntry(object newTimeEntry)
        {
            await _navigationService.NavigateToPage(TargetPage.CardCreate,true);
            MessagingCenter.Send<ProjectTasksViewModel>(this, "PreLoadProjectTaskDetails");

        }

        public void OnBoardListSelected(LookupBoardListViewModel selectedLookupBoardListViewModel, Card card)
        {
        }

        public RelayCommand AddTaskCommand
        {
            get => _addTaskCommand;
            set => SetProperty(ref _addTaskCommand, value);
        }

        #endregion
    }
}
