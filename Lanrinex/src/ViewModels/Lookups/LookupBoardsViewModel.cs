/*
 * Backs a popup that pages through the boards of one project and reports the chosen board to a
 * listener. The constructor stores the listener and services, wires the commands and starts
 * loading page 1. LoadBoards asks the board service for one page, maps the results, and keeps the
 * paging fields and the busy and empty-state flags current. Refresh reloads from page 1 and
 * replaces the collection, the threshold command appends the next page, and a selection closes the
 * top popup before calling the listener.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Lanrinex.Models;
using Lanrinex.Mappers;
using Lanrinex.Services.Interfaces;
using Lanrinex.Support.EventToCommand;

namespace Lanrinex.ViewModels.Lookups
{
    public class LookupBoardsViewModel : BaseViewModel
    {
        /// <summary>
        /// Receives the chosen board row after the popup has been told to hide.
        /// </summary>
        public interface ILookupBoardListener
        {
            void OnBoardSelected(LookupBoardViewModel selectedLookupBoardViewModel);
        }

        #region Properties

        /// <summary>
        /// Set once in the constructor and called for each accepted selection, so it must be
        /// non-null before a row is chosen.
        /// </summary>
        private ILookupBoardListener _lookupBoardListener;
        private readonly IBoardService _boardService;
        private readonly INavigationService _navigationService;
        private readonly int _projectId;

        private bool _displayNoData;
        public bool DisplayNoData
        {
            get => _displayNoData;

            set => SetProperty(ref _displayNoData, value);
        }

        private bool _IsRefreshing;
        public bool IsRefreshing
        {
            get => _IsRefreshing;

            set => SetProperty(ref _IsRefreshing, value);
        }

        /// <summary>
        /// _nextPageToLoad advances after every successful response, even an empty one.
        /// _lastLoadedCount is the size of the last page that loaded and gates the threshold
        /// command.
        /// </summary>
        private int _lastLoadedCount;
        private int _nextPageToLoad;

        private ObservableCollection<LookupBoardViewModel> _boardViewModels;
        public ObservableCollection<LookupBoardViewModel> BoardViewModels
        {
            // Until a page has been assigned, each read returns a new empty collection without
            // storing it.
            get => _boardViewModels ?? (new ObservableCollection<LookupBoardViewModel>());
            set => SetProperty(ref _boardViewModels, value);
        }
        #endregion

        #region Constructor

        public LookupBoardsViewModel(ILookupBoardListener sender, IBoardService boardService, INavigationService navigationService, int projectId)
        {
            _lookupBoardListener = sender;
            _boardService = boardService;
            _navigationService = navigationService;
            _projectId = projectId;

            SelectBoardCommand = new RelayCommand(ExecuteSelectBoard);
            // Pull-to-refresh handler: while a load is running it only stops the spinner,
            // otherwise it restarts from page 1.
            RefreshBoardsCommand = new Command(() =>
            {
                if (IsBusy)
                {
                    IsRefreshing = false;
                    return;
                }

                InitializeBoardsList();
                // InitializeBoardsList is async void, so this runs as soon as the load reaches its
                // first await, before the data arrives.
                IsRefreshing = false;
            });
            // Appends the next page when the list nears its end. The second lambda permits it only
            // after a page of exactly 20 boards: page 1 with 20 gives true, and page 2 with 12
            // gives false.
            ThresholdReachedCommand = new Command(async () =>
            {
                // If is busy, do nothing
                if (IsBusy)
                    return;

                // Add retrieved items to boards list
                foreach (var board in await LoadBoards(_nextPageToLoad))
                    BoardViewModels.Add(board);

            }, () => (_lastLoadedCount == 20));

            // The first load starts during construction, and BoardViewModels is assigned when the
            // response returns.
            InitializeBoardsList();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Sets paging back to page 1 and replaces the collection with that page instead of
        /// appending.
        /// </summary>
        private async void InitializeBoardsList()
        {
            _nextPageToLoad = 1;
            _lastLoadedCount = 0;
            BoardViewModels = await LoadBoards(_nextPageToLoad);
        }
        /// <summary>
        /// Returns a new collection for the page and never surfaces a failed response as an
        /// exception. A failure displays the service's error messages and yields an empty
        /// collection. IsBusy is cleared on every return path.
        /// </summary>
        private async Task<ObservableCollection<LookupBoardViewModel>> LoadBoards(int pageToLoad)
        {
            //Indicate we are retrieving from the backend
            IsBusy = true;

            var boardMapper = new BoardMapper();

            var response = await _boardService.GetProjectBoardsByProject(_projectId, pageToLoad);

            if (!response.IsSuccess)
            {
                _navigationService.DisplayMessage(response.GetErrorMessages());
                IsBusy = false;
                // Only a failing first page shows the empty state, so rows already loaded stay
                // visible.
                DisplayNoData = pageToLoad == 1;
                return new ObservableCollection<LookupBoardViewModel>();
            }

            // Advanced before the size check, so an empty page still moves the counter on.
            _nextPageToLoad++;
            if (response.Value.Count == 0)
            {
                _lastLoadedCount = 0;
                IsBusy = false;
                DisplayNoData = pageToLoad == 1;
                return new ObservableCollection<LookupBoardViewModel>();
            }

            // Left unchanged on failure.
            _lastLoadedCount = response.Value.Count;
            IsBusy = false;
            DisplayNoData = false;
            // Each model is mapped through BoardMapper, keeping the service's order.
            return new ObservableCollection<LookupBoardViewModel>(response.Value.Select(i => boardMapper.MapModelToViewModel(i)).ToList());
        }

        #endregion

        #region Command Methods

        public RelayCommand SelectBoardCommand {
            get => _selectBoardCommand;

            set => SetProperty(ref _selectBoardCommand, value);
        }

        public Command RefreshBoardsCommand {
            get => _refreshBoardsCommand;

            set => SetProperty(ref _refreshBoardsCommand, value);
        }
        public Command ThresholdReachedCommand
        {
            get => _thresholdReachedCommand;
            set => SetProperty(ref _thresholdReachedCommand, value);
        }

        /// <summary>
        /// Ignores anything that is not a board row. IsDirty marks a row once chosen, so a second
        /// tap on it does nothing.
        /// </summary>
        private void ExecuteSelectBoard(object obj)
        {
            var board = obj as LookupBoardViewModel;

            // Get out if board is null or dirty
            if (board == null || board.IsDirty) return;

            // Hides the popup first, then passes the row to the listener.
            _navigationService.HideTopPopup();
            _lookupBoardListener.OnBoardSelected(board);
            board.IsDirty = true;
        }
        #endregion

        #region Commands
        private RelayCommand _selectBoardCommand;
        private Command _refreshBoardsCommand;
        private Command _thresholdReachedCommand;
        #endregion
    }
}
