/*
 * Backs the popup that edits a card's description. The constructor loads the current text into
 * Description, which the view binds, and wires a save command and a cancel command. Saving sends
 * the text to the card service. On success the popup closes; on failure the errors are shown and
 * the popup stays open.
 */
using Lanrinex.Models;
using Lanrinex.Resources;
using Lanrinex.Services.Interfaces;
using System;
using System.Web;
using Xamarin.Forms;

namespace Lanrinex.ViewModels.Cards
{
    public class CardEditDescriptionViewModel : BaseViewModel
    {
        private readonly ICardService _cardService;
        private readonly INavigationService _navigationService;
        private int _cardId;

        public CardEditDescriptionViewModel(int cardId, string description, ICardService cardService, INavigationService navigationService)
        {
            _cardService = cardService;
            _navigationService = navigationService;
            _cardId = cardId;
            // Set through the property, so SetProperty already runs during construction.
            Description = description;

            SaveDescriptionPopupCommand = new Command(ExecuteSaveDescriptionPopup);
            CancelDescriptionPopupCommand = new Command(ExecuteCancelDescriptionPopup);
        }

        private string _description;

        public string Description
        {
            get => _description;
            set
            {
                SetProperty(ref _description, value);
            }
        }

        private Command _saveDescriptionPopupCommand;

        public Command SaveDescriptionPopupCommand
        {
            get => _saveDescriptionPopupCommand;
            set
            {
                SetProperty(ref _saveDescriptionPopupCommand, value);
            }
        }

        private async void ExecuteSaveDescriptionPopup()
        {
            // Set before the await so the view can show progress while the request runs.
            IsBusy = true;

            // The description is sent twice, as typed and HTML-decoded, for example "a &amp; b"
            // also goes as "a & b".
            var response = await _cardService.EditDescription(_cardId, Description, HttpUtility.HtmlDecode(Description));

            // Only success closes the popup, so after a failure the edited text remains for
            // another attempt.
            if (response.IsSuccess)
            {
                _navigationService.HideTopPopup();
            }
            else
            {
                _navigationService.DisplayMessage(response.GetErrorMessages());
            }

            IsBusy = false;
        }

        /// <summary>
        /// Discards the edit: nothing is sent and the popup closes.
        /// </summary>
        private void ExecuteCancelDescriptionPopup()
        {
            // Hide popup
            _navigationService.HideTopPopup();
        }

        private Command _cancelDescriptionPopupCommand;

        public Command CancelDescriptionPopupCommand
        {
            get => _cancelDescriptionPopupCommand;
            set
            {
                SetProperty(ref _cancelDescriptionPopupCommand, value);
            }
        }
    }
}
