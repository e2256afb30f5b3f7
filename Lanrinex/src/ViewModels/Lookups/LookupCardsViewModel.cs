/*
 * Backs a popup that pages through the cards of one board and reports the chosen card to a
 * listener. The constructor wires the commands and starts loading page 1. LoadCards requests one
 * page from the card service, maps it to lookup rows, and updates the paging fields and the busy
 * and empty-state flags. Refresh replaces the collection with page 1, the threshold command
 * appends the next page, and selection hides the top popup and then calls the listener.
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
    public class LookupCardsViewModel : BaseViewModel
    {
        public interface ILookupCardListener
        {
            void OnCardSelected(LookupCardViewModel selectedLookupCardViewModel);
        }

        #region Properties

        /// <summary>
        /// Set once in the constructor and called for each accepted selection.
        /// </summary>
        private ILookupCardListener _lookupCardListener;
        private readonly ICardService _cardService;
        private readonly INavigationService _navigationService;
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
        /// _nextPageToLoad moves forward after every successful response, and _lastLoadedCount is
        /// the size of the last page that loaded.
        /// </summary>
        private int _lastLoadedCount;
        private int _nextPageToLoad;

        private ObservableCollection<LookupCardViewModel> _cardViewModels;
        public ObservableCollection<LookupCardViewModel> CardViewModels
        {
            // Returns the stored collection as is; it stays null until the first load assigns one.
            get => _cardViewModels;
            set => SetProperty(ref _cardViewModels, value);
        }
        #endregion

        #region Constructor

        public LookupCardsViewModel(ILookupCardListener sender, ICardService cardService, INavigationService navigationService, int boardId)
        {
            _lookupCardListener = sender;
            _cardService = cardService;
            _navigationService = navigationService;
            _boardId = boardId;

            SelectCardCommand = new RelayCommand(ExecuteSelectCard);
            // Pull-to-refresh handler: while busy it only stops the spinner, otherwise it reloads
            // from page 1.
            RefreshCardsCommand = new Command(() =>
            {
                if (IsBusy)
                {
                    IsRefreshing = false;
                    return;
                }

                InitializeCardList();
                // InitializeCardList is async void, so this line runs once the load hits its first
                // await, not when the cards arrive.
                IsRefreshing = false;
            });
            // Appends the next page of cards. The predicate allows it only after a page of exactly
            // 20, so 20 cards on page 1 allows page 2, and 5 cards on page 2 stops paging.
            ThresholdReachedCommand = new Command(async () =>
            {
                // If is busy, do nothing
                if (IsBusy)
                    return;

                // Add retrieved items to cards list
                foreach (var card in await LoadCards(_nextPageToLoad))
                    CardViewModels.Add(card);

            }, () => (_lastLoadedCount == 20));

            // Loading starts during construction, and CardViewModels is set when the response
            // arrives.
            InitializeCardList();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Resets paging to page 1 and swaps in a new collection with that page.
        /// </summary>
        private async void InitializeCardList()
        {
            _nextPageToLoad = 1;
            _lastLoadedCount = 0;
            CardViewModels = await LoadCards(_nextPageToLoad);
        }
        /// <summary>
        /// Returns the page as a new collection of lookup rows. A failed response shows the
        /// service's error messages and yields an empty collection. IsBusy is cleared before each
        /// return.
        /// </summary>
        private async Task<ObservableCollection<LookupCardViewModel>> LoadCards(int pageToLoad)
        {
            //Indicate we are retrieving from the backend
            IsBusy = true;

            var cardMapper = new CardMapper();
            var response = await _cardService.GetByBoardId(_boardId, pageToLoad);

            if (!response.IsSuccess)
            {
                _navigationService.DisplayMessage(response.GetErrorMessages());
                IsBusy = false;
                // Only a failing first page turns on the empty state.
                DisplayNoData = pageToLoad == 1;
                return new ObservableCollection<LookupCardViewModel>();
            }

            // Counted before the size check, so an empty page still advances the counter.
            _nextPageToLoad++;
            if (response.Value.Count == 0)
            {
                _lastLoadedCount = 0;
                IsBusy = false;
                DisplayNoData = pageToLoad == 1;
                return new ObservableCollection<LookupCardViewModel>();
            }

            // Left unchanged on failure, so the threshold check uses the last page that loaded.
            _lastLoadedCount = response.Value.Count;
            IsBusy = false;
            DisplayNoData = false;
            // Uses MapModelToLookupViewModel, so the rows carry the name and sequence number the
            // lookup shows, in service order.
            return new ObservableCollection<LookupCardViewModel>(response.Value.Select(i => cardMapper.MapModelToLookupViewModel(i)).ToList());
        }

        #endregion

        #region Command Methods

        public RelayCommand SelectCardCommand {
            get => _selectCardCommand;

            set => SetProperty(ref _selectCardCommand, value);
        }

        public Command RefreshCardsCommand {
            get => _refreshCardsCommand;

            set => SetProperty(ref _refreshCardsCommand, value);
        }
        public Command ThresholdReachedCommand
        {
            get => _thresholdReachedCommand;
            set => SetProperty(ref _thresholdReachedCommand, value);
        }

        /// <summary>
        /// Non-card arguments are ignored. IsDirty blocks a second selection of the same row.
        /// </summary>
        private void ExecuteSelectCard(object obj)
        {
            var card = obj as LookupCardViewModel;

            // Get out if card is null or dirty
            if (card == null || card.IsDirty) return;

            // The popup is hidden before the listener is called.
            _navigationService.HideTopPopup();
            _lookupCardListener.OnCardSelected(card);
            card.IsDirty = true;
        }
        #endregion

        #region Commands
        private RelayCommand _selectCardCommand;
        private Command _refreshCardsCommand;
        private Command _thresholdReachedCommand;
        #endregion
    }
}
