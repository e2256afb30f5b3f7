/*
 * Backs a page that lists the lists of one board in pages and hands the chosen one back. The
 * constructor wires the commands and starts loading page 1. LoadBoardLists fetches a page from the
 * board list service, maps it, and updates the paging fields and the busy and empty-state flags.
 * Refresh reloads from page 1 and replaces the collection, while the threshold command appends the
 * next page. Selecting or clearing publishes a MessagingCenter message from this instance and
 * navigates back, so subscribers match on the message name and this sender type.
 */
using Lanrinex.Mappers;
using Lanrinex.Models;
using Lanrinex.Services.Interfaces;
using Lanrinex.Support.EventToCommand;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Lanrinex.ViewModels.Lookups
{
    public class LookupBoardListsViewModel : BaseViewModel
    {
        #region Properties

        private readonly IBoardListService _boardListService;
        private readonly INavigationService _navigationService;
        /// <summary>
        /// Board whose lists are requested, fixed for the life of this instance.
        /// </summary>
        private readonly int _boardId;

        private bool _displayNoData;
        public bool DisplayNoData
        {
            get => _displayNoData;

            set => SetProperty(ref _displayNoData, value);
        }

        private bool _isRefreshing;
        public bool IsRefreshing
        {
            get => _isRefreshing;

            set => SetProperty(ref _isRefreshing, value);
        }

        /// <summary>
        /// Paging state shared by the first load, refresh and threshold commands. _nextPageToLoad
        /// advances after each successful response, including an empty one, while _lastLoadedCount
        /// decides whether another page is fetched.
        /// </summary>
        private int _lastLoadedCount;
        private int _nextPageToLoad;

        private ObservableCollection<LookupBoardListViewModel> _boardListViewModels;
        public ObservableCollection<LookupBoardListViewModel> BoardListViewModels
        {
            // Until a page has been assigned, each read hands out a new empty collection and does
            // not store it.
            get => _boardListViewModels ?? (new ObservableCollection<LookupBoardListViewModel>());
            set => SetProperty(ref _boardListViewModels, value);
        }
        #endregion

        #region Constructor

        public LookupBoardListsViewModel(IBoardListService boardListService, INavigationService navigationService, int boardId)
        {
            PageTitle = Resources.AppStrings.DefaultBoardListDDLText;
            _boardListService = boardListService;
            _navigationService = navigationService;
            _boardId = boardId;

            SelectBoardListCommand = new RelayCommand(ExecuteSelectBoardList);
            ClearCommand = new RelayCommand(ExecuteClearBoardList);
            // Pull-to-refresh handler: while a load is running it only stops the spinner,
            // otherwise it reloads from page 1.
            RefreshBoardListsCommand = new Command(() =>
            {
                if (IsBusy)
                {
                    IsRefreshing = false;
                    return;
                }

                RefreshBoardLists();
                // RefreshBoardLists ends in an async void method, so this runs once the load
                // reaches its first await, not after the data arrives.
                IsRefreshing = false;
            });
            // Infinite-scroll handler that fetches _nextPageToLoad and appends its rows. The
            // second lambda allows it only when the last page held exactly 20 items: page 1 with
            // 20 rows gives true, and a following page with 7 rows gives false.
            ThresholdReachedCommand = new Command(async () =>
            {
                // If is busy, do nothing
                if (IsBusy)
                    return;

                // Add retrieved items to board lists list
                foreach (var customer in await LoadBoardLists(_nextPageToLoad))
                    BoardListViewModels.Add(customer);

            }, () => (_lastLoadedCount == 20));

            // The first load starts during construction, and the collection is assigned later,
            // when the response returns.
            InitializeBoardListsList();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Resets paging to page 1 and replaces the whole collection with that page. It is async
        /// void, so callers cannot await it.
        /// </summary>
        private async void InitializeBoardListsList()
        {
            _nextPageToLoad = 1;
            _lastLoadedCount = 0;
            BoardListViewModels = await LoadBoardLists(_nextPageToLoad);
        }
        /// <summary>
        /// Returns the page as a new collection rather than throwing when the service reports
        /// failure. A failure shows the service's error messages and yields an empty collection.
        /// IsBusy stays true for the length of the request and is cleared on each return path.
        /// </summary>
        private async Task<ObservableCollection<LookupBoardListViewModel>> LoadBoardLists(int pageToLoad)
        {
            //Indicate we are retrieving from the backend
            IsBusy = true;

            var boardListMapper = new BoardListMapper();

            var response = await _boardListService.GetByBoardId(_boardId, pageToLoad);

            if (!response.IsSuccess)
            {
                _navigationService.DisplayMessage(response.GetErrorMessages());
                IsBusy = false;
                // The empty state shows only when the first page fails; a failing later page keeps
                // the rows already on screen.
                DisplayNoData = pageToLoad == 1;
                return new ObservableCollection<LookupBoardListViewModel>();
            }

            // The page counts as consumed before its size is checked, so the next fetch asks for
            // the following page.
            _nextPageToLoad++;
            // An empty page ends paging; the empty-state flag is set only when it is the first page.
            if (response.Value.Count == 0)
            {
                _lastLoadedCount = 0;
                IsBusy = false;
                DisplayNoData = pageToLoad == 1;
                return new ObservableCollection<LookupBoardListViewModel>();
            }

            // Not updated on failure, so the threshold check keeps the count of the last page
            // that loaded.
            _lastLoadedCount = response.Value.Count;
            IsBusy = false;
            DisplayNoData = false;
            // Each model becomes a row through BoardListMapper, in the order the service returned
            // them.
            return new ObservableCollection<LookupBoardListViewModel>(response.Value.Select(i => boardListMapper.MapModelToViewModel(i)).ToList());
        }

        #endregion

        #region Command Methods
        public RelayCommand SelectBoardListCommand {
            get => _selectBoardListCommand;

            set => SetProperty(ref _selectBoardListCommand, value);
        }


        public Command RefreshBoardListsCommand
        {
            get => _refreshBoardListsCommand;

            set => SetProperty(ref _refreshBoardListsCommand, value);
        }

        public RelayCommand ClearCommand {
            get => _clearCommand;

            set => SetProperty(ref _clearCommand, value);
        }
        public Command ThresholdReachedCommand
        {
            get => _thresholdReachedCommand;
            set => SetProperty(ref _thresholdReachedCommand, value);
        }

        /// <summary>
        /// Anything other than a row view model is ignored. IsDirty is set after the first
        /// selection, so a repeated tap on the same row sends nothing more.
        /// </summary>
        private void ExecuteSelectBoardList(object obj)
        {
            var board = obj as LookupBoardListViewModel;

            // Get out if board list is null or dirty
            if (board == null || board.IsDirty) return;

            // Subscribers receive the chosen row as the message argument.
            MessagingCenter.Send(this, "SelectedBoardList", board);

            _navigationService.NavigateBack();
            board.IsDirty = true;
        }
        private void RefreshBoardLists()
        {
            InitializeBoardListsList();
        }

        private void ExecuteClearBoardList(object obj)
        {
            // Carries no payload, unlike SelectedBoardList, and also returns to the previous page.
            MessagingCenter.Send(this, "ClearBoardList");
            _navigationService.NavigateBack();
        }
        #endregion

        #region Commands
        private RelayCommand _selectBoardListCommand;
        private Command _refreshBoardListsCommand;
        private RelayCommand _clearCommand;
        private Command _thresholdReachedCommand;
        #endregion
    }
}
