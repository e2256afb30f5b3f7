/*
 * Backs a popup that creates, renames or deletes a checklist on a card. The constructor stores the
 * card id, the checklist id and the current title, and binds four commands to the private handlers
 * below. The view binds Title and those commands. A checklist id of zero marks a checklist not yet
 * created, and IsNewChecklist and IsEditChecklist report that so the view can offer the matching
 * save action. The save and delete handlers set IsBusy around one service call, show the
 * response's error messages through the navigation service on failure, and then close the top
 * popup.
 */
using Lanrinex.Models;
using Lanrinex.Resources;
using Lanrinex.Services.Interfaces;
using System.Web;
using Xamarin.Forms;

namespace Lanrinex.ViewModels.Cards
{
    public class CardEditChecklistDescriptionViewModel : BaseViewModel
    {
        private readonly IChecklistService _checklistService;
        private readonly INavigationService _navigationService;
        /// <summary>
        /// Card the checklist belongs to. It is sent when creating and renaming, but not when
        /// deleting.
        /// </summary>
        private int _cardId;
        private int _checklistId;

        public CardEditChecklistDescriptionViewModel(int cardId, int checklistId, string title, IChecklistService checklistService, INavigationService navigationService)
        {
            _checklistService = checklistService;
            _navigationService = navigationService;
            _cardId = cardId;
            // ID, inherited from the base class, drives the two mode flags. _checklistId holds the
            // same value for the service calls.
            ID = checklistId;
            _checklistId = checklistId;
            // Writes the backing field directly, bypassing SetProperty.
            _title = title;

            SaveNewChecklistPopupCommand = new Command(ExecuteSaveNewChecklistPopup);
            SaveEditChecklistPopupCommand = new Command(ExecuteSaveEditChecklistPopup);
            CancelChecklistPopupCommand = new Command(ExecuteCancelChecklistPopup);
            DeleteChecklistPopupCommand = new Command(ExecuteDeleteChecklistPopup);
        }

        private string _title;
        public string Title
        {
            get => _title;
            set
            {
                SetProperty(ref _title, value);
            }
        }

        private bool _isNewChecklist;

        public bool IsNewChecklist
        {
            // Computed from ID, not from the field. For example, ID 0 gives true here and false
            // for IsEditChecklist, so the popup is in create mode.
            get => ID == 0;
            set
            {
                SetProperty(ref _isNewChecklist, value);
            }
        }

        private bool _isEditChecklist;

        public bool IsEditChecklist
        {
            // True for any positive ID, such as 42. A negative ID makes both mode flags false.
            get => ID > 0;
            set
            {
                SetProperty(ref _isEditChecklist, value);
            }
        }

        private Command _saveNewChecklistPopupCommand;

        public Command SaveNewChecklistPopupCommand
        {
            get => _saveNewChecklistPopupCommand;
            set
            {
                SetProperty(ref _saveNewChecklistPopupCommand, value);
            }
        }

        private async void ExecuteSaveNewChecklistPopup()
        {
            IsBusy = true;

            // Creates the checklist under _cardId with the typed Title. No new id is read back
            // into this view model.
            var response = await _checklistService.Create(_cardId, Title);
            // On failure the errors are shown first. The popup is then closed either way, so a
            // failed create still dismisses the form.
            if (!response.IsSuccess)
            {
                _navigationService.DisplayMessage(response.GetErrorMessages());
            }

            // Hide popup
            _navigationService.HideTopPopup();

            IsBusy = false;
        }

        private async void ExecuteSaveEditChecklistPopup()
        {
            IsBusy = true;

            // Renaming passes both the card id and the checklist id. Title is sent as typed,
            // without HTML decoding.
            var response = await _checklistService.EditDescription(
                _cardId,
                _checklistId,
                Title);

            // Both branches end by closing the popup. On failure the error message is shown before
            // it closes.
            if (response.IsSuccess)
            {
                // Hide popup
                _navigationService.HideTopPopup();
            }
            else
            {
                _navigationService.DisplayMessage(response.GetErrorMessages());

                // Hide popup
                _navigationService.HideTopPopup();
            }

            IsBusy = false;
        }

        private Command _saveEditChecklistPopupCommand;

        public Command SaveEditChecklistPopupCommand
        {
            get => _saveEditChecklistPopupCommand;
            set
            {
                SetProperty(ref _saveEditChecklistPopupCommand, value);
            }
        }

        private void ExecuteCancelChecklistPopup()
        {
            // Hide popup
            _navigationService.HideTopPopup();
        }

        private Command _cancelChecklistPopupCommand;

        public Command CancelChecklistPopupCommand
        {
            get => _cancelChecklistPopupCommand;
            set
            {
                SetProperty(ref _cancelChecklistPopupCommand, value);
            }
        }

        private async void ExecuteDeleteChecklistPopup()
        {
            // Asks for confirmation on the application's main page. Choosing No returns without
            // setting IsBusy or calling the service.
            if (await Application.Current.MainPage.DisplayAlert(AppStrings.CardEdit_DeleteChecklistConfirmTitle,
                AppStrings.CardEdit_DeleteChecklistConfirmBody, AppStrings.Yes, AppStrings.No))
            {
                IsBusy = true;

                // Delete takes only the checklist id, unlike create and rename, which also pass
                // the card id.
                var response = await _checklistService.Delete(_checklistId);
                if (!response.IsSuccess)
                {
                    _navigationService.DisplayMessage(response.GetErrorMessages());
                }

                // Hide popup
                _navigationService.HideTopPopup();

                IsBusy = false;
            }
        }

        private Command _deleteChecklistPopupCommand;

        public Command DeleteChecklistPopupCommand
        {
            get => _deleteChecklistPopupCommand;
            set
            {
                SetProperty(ref _deleteChecklistPopupCommand, value);
            }
        }
    }
}
