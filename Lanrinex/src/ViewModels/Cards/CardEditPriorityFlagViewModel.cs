/*
 * Backs a popup for choosing a card's priority. The constructor builds a fixed list of five flag
 * entries from ProjectBoardCardPriority values. Each entry takes the enum's integer as its ID and
 * a name and color from the enum's extension methods. The constructor also binds
 * SubtaskStatusSelectedCommand to the selection handler. Picking an entry sends its ID to the card
 * service as the card's new priority; success closes the popup and failure shows the errors.
 */
using Lanrinex.Mappers;
using Lanrinex.Models;
using Lanrinex.Services.Interfaces;
using Lanrinex.Support;
using Lanrinex.ViewModels.Lookups;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Lanrinex.ViewModels.Cards
{
    public class CardEditPriorityFlagViewModel : BaseViewModel
    {
        private readonly INavigationService _navigationService;
        private readonly ICardService _cardService;
        public int _subtaskId;
        /// <summary>
        /// Card whose priority is changed. It is the only id passed to EditPriority.
        /// </summary>
        public int _cardId;

        public CardEditPriorityFlagViewModel(int cardId, ICardService cardService, INavigationService navigationService)
        {
            _navigationService = navigationService;
            _cardService = cardService;
            _cardId = cardId;

            SubtaskStatusSelectedCommand = new AsyncCommand<CardPriorityFlagViewModel>(ExecutePriorityFlagSelected);

            // Called synchronously, so the list exists as soon as the constructor returns, with no
            // service call.
            InitializeSubtaskStatusList();
        }

        public List<CardPriorityFlagViewModel> _cardPriorityFlags;

        public List<CardPriorityFlagViewModel> CardPriorityFlags
        {
            get => _cardPriorityFlags;
            set
            {
                SetProperty(ref _cardPriorityFlags, value);
            }
        }
        /// <summary>
        /// Plain auto-property with no change notification. Only the selection handler sets it, to
        /// the last picked flag.
        /// </summary>
        public CardPriorityFlagViewModel SelectedPriorityFlag { get; set; }

        private AsyncCommand<CardPriorityFlagViewModel> _subtaskStatusSelectedCommand;

        public AsyncCommand<CardPriorityFlagViewModel> SubtaskStatusSelectedCommand
        {
            get => _subtaskStatusSelectedCommand;
            set
            {
                SetProperty(ref _subtaskStatusSelectedCommand, value);
            }
        }

        private void InitializeSubtaskStatusList()
        {
            // The order here is the display order: High, Medium, Normal, Low, None. Each ID is the
            // enum's integer value, so picking Low sends (int)ProjectBoardCardPriority.Low to
            // EditPriority.
            CardPriorityFlags = new List<CardPriorityFlagViewModel>
            {
                new CardPriorityFlagViewModel()
                {
                    ID = (int)ProjectBoardCardPriority.High,
                    Name = ProjectBoardCardPriority.High.GetName(),
                    Color = ProjectBoardCardPriority.High.GetColor()
                },
                new CardPriorityFlagViewModel()
                {
                    ID = (int)ProjectBoardCardPriority.Medium,
                    Name = ProjectBoardCardPriority.Medium.GetName(),
                    Color = ProjectBoardCardPriority.Medium.GetColor()
                },
                new CardPriorityFlagViewModel()
                {
                    ID = (int)ProjectBoardCardPriority.Normal,
                    Name = ProjectBoardCardPriority.Normal.GetName(),
                    Color = ProjectBoardCardPriority.Normal.GetColor()
                },
                new CardPriorityFlagViewModel()
                {
                    ID = (int)ProjectBoardCardPriority.Low,
                    Name = ProjectBoardCardPriority.Low.GetName(),
                    Color = ProjectBoardCardPriority.Low.GetColor()
                },
                new CardPriorityFlagViewModel()
                {
                    ID = (int)ProjectBoardCardPriority.None,
                    Name = ProjectBoardCardPriority.None.GetName(),
                    Color = ProjectBoardCardPriority.None.GetColor()
                }
            };
        }

        private async Task ExecutePriorityFlagSelected(CardPriorityFlagViewModel selectedPriorityFlag)
        {
            IsBusy = true;
            // A null selection skips the service call, but IsBusy is still set and cleared around
            // it.
            if (selectedPriorityFlag != null)
            {
                // Recorded before the request, so it holds the pick even if the save fails.
                SelectedPriorityFlag = selectedPriorityFlag;

                // Sends the chosen flag's ID as the priority of card _cardId.
                var response = await _cardService.EditPriority(_cardId, selectedPriorityFlag.ID);

                if (response.IsSuccess)
                {
                    _navigationService.HideTopPopup();
                }
                else
                {
                    _navigationService.DisplayMessage(response.GetErrorMessages());
                }
            }

            IsBusy = false;
        }
    }
}
