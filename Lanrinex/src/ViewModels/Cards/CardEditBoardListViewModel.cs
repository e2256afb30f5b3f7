/*
 * Shows the lists of a board so a card can be moved to another list. The lists are loaded once
 * from the board list service by an unawaited call started in the constructor. Selecting a list
 * asks the card service to move the card. Only after a successful response is the popup closed and
 * the ILookupBoardListListener given both the chosen list and the updated card. Each list item is
 * marked IsDirty after a successful move, so tapping it again does nothing.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Lanrinex.Mappers;
using Lanrinex.Support;
using Lanrinex.Models;
using Lanrinex.Services.Interfaces;
using Lanrinex.ViewModels.Lookups;
using Rg.Plugins.Popup.Services;

namespace Lanrinex.ViewModels.Cards
{
    public class CardEditBoardListViewModel : BaseViewModel
    {
        ILookupBoardListListener _lookupBoardListListener;

        /// <summary>
        /// Implemented by whatever is passed as sender to the constructor; it receives the selected
        /// list together with the Card returned by the move.
        /// </summary>
        public interface ILookupBoardListListener
        {
            void OnBoardListSelected(LookupBoardListViewModel selectedLookupBoardListViewModel, Card card);
        }

        private readonly IBoardListService _boardListService;
        private readonly INavigationService _navigationService;
        private readonly ICardService _cardService;

        public int _cardId;
        public int _boardId;

        public CardEditBoardListViewModel(int cardId, int boardId, ILookupBoardListListener sender, IBoardListService boardListService, ICardService cardService, INavigationService navigationService)
        {
            _lookupBoardListListener = sender;
            _boardListService = boardListService;
            _navigationService = navigationService;
            _cardService = cardService;
            _cardId = cardId;
            _boardId = boardId;
            BoardListSelectedCommand = new AsyncCommand<object>(ExecuteBoardListSelected);

            TaskUtilities.FireAndForgetSafeAsync(InitializeBoardListsList());
        }

        ObservableCollection<LookupBoardListViewModel> _boardLists;

        public LookupBoardListViewModel SelectedStatus { get; set; }

        public ObservableCollection<LookupBoardListViewModel> BoardLists
        {
            get
            {
                return _boardLists;
            }

            set
            {
                SetProperty(ref _boardLists, value);
            }
        }

        private async Task InitializeBoardListsList()
        {
            var boardlist = await LoadBoardLists();
            // The collection is created empty and then filled one item at a time, so each Add
            // raises its own collection change after the single property change.
            BoardLists = new ObservableCollection<LookupBoardListViewModel>();
            foreach (var item in boardlist)
                BoardLists.Add(item);
        }

        /// <summary>
        /// Returns an empty collection, never null, for a failed or empty response, so the caller's
        /// foreach always has a collection to iterate.
        /// </summary>
        async Task<ObservableCollection<LookupBoardListViewModel>> LoadBoardLists()
        {
            IsBusy = true;
            var mapper = new BoardListMapper();

            var response = await _boardListService.GetByBoardId(_boardId);

            if (response.IsSuccess)
            {
                if (response.Value.Count != 0)
                {
                    IsBusy = false;
                    // Keeps the order the service returned; no sorting is applied here.
                    return new ObservableCollection<LookupBoardListViewModel>(response.Value.Select(i => mapper.MapModelToViewModel(i))
                                                                                            .ToList()
                    );
                }
            }
            else _navigationService.DisplayMessage(response.GetErrorMessages());

            IsBusy = false;
            return new ObservableCollection<LookupBoardListViewModel>();
        }

        AsyncCommand<object> _boardListSelectedCommand;

        public AsyncCommand<object> BoardListSelectedCommand
        {
            get
            {
                return _boardListSelectedCommand;
            }

            set
            {
                SetProperty(ref _boardListSelectedCommand, value);
            }
        }

        private async Task ExecuteBoardListSelected(object obj)
        {
            // A null parameter, or one that is not a LookupBoardListViewModel, ends the method at
            // the check below.
            var selectedBoard = obj as LookupBoardListViewModel;

            // IsDirty is set to true at the end of a successful move, which blocks a second move
            // to the same list item.
            if (selectedBoard == null || selectedBoard.IsDirty)
                return;

            // On an error the message is shown and the popup stays open; card.Value is passed on
            // only after a successful response.
            var card = await _cardService.EditBoardList(_cardId, selectedBoard.ID); 

            if (!card.IsSuccess)
            {
                _navigationService.DisplayMessage(card.GetErrorMessages());
                return;
            }

            // SelectedStatus changes only after the server has accepted the move.
            SelectedStatus = selectedBoard;
            _navigationService.HideTopPopup();

            _lookupBoardListListener.OnBoardListSelected(selectedBoard, card.Value);
            // Set after the listener runs, so the listener still sees the item with IsDirty false.
            selectedBoard.IsDirty = true;
        }
    }
}
