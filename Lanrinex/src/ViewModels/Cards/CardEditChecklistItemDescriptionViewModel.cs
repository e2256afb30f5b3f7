/*
 * Backs a popup that adds, edits or deletes one checklist item. The constructor keeps the parent
 * checklist id, the item id and its current text, and wires four commands to the handlers below.
 * An item id of zero means a new item, and IsNewChecklistItem and IsEditChecklistItem report that
 * to the view. The save and delete handlers wrap their service call in try/finally, so IsBusy is
 * cleared even if the call throws. They differ in when the popup closes: create and delete close
 * it only on success, while edit closes it after any result.
 */
using Lanrinex.Models;
using Lanrinex.Resources;
using Lanrinex.Services.Interfaces;
using System;
using Xamarin.Forms;

namespace Lanrinex.ViewModels.Cards
{
    public class CardEditChecklistItemDescriptionViewModel : BaseViewModel
    {
        private readonly IChecklistItemService _checklistItemService;
        private readonly INavigationService _navigationService;
        /// <summary>
        /// Parent checklist id, used only when creating a new item.
        /// </summary>
        private int _checkListId;
        private int _checklistItemId;

        public CardEditChecklistItemDescriptionViewModel(int checkListId, int checklistItemId, string description, IChecklistItemService checklistItemService, INavigationService navigationService)
        {
            _checklistItemService = checklistItemService;
            _navigationService = navigationService;
            _checkListId = checkListId;
            // ID feeds the two mode flags below. _checklistItemId carries the same value to the
            // edit and delete calls.
            ID = checklistItemId;
            _checklistItemId = checklistItemId;
            _description = description;

            SaveNewChecklistItemPopupCommand = new Command(ExecuteSaveNewChecklistItemPopup);
            SaveEditChecklistItemPopupCommand = new Command(ExecuteSaveEditChecklistItemPopup);
            CancelChecklistItemPopupCommand = new Command(ExecuteCancelChecklistItemPopup);
            DeleteChecklistItemPopupCommand = new Command(ExecuteDeleteChecklistItemPopup);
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

        private bool _isNewChecklistItem;

        public bool IsNewChecklistItem
        {
            // Derived from ID. For example, ID 0 means the popup is adding a new item.
            get => ID == 0;
            set
            {
                SetProperty(ref _isNewChecklistItem, value);
            }
        }

        private bool _isEditChecklistItem;

        public bool IsEditChecklistItem
        {
            // Edit mode needs a positive ID, so a new item reports false here.
            get => ID > 0;
            set
            {
                SetProperty(ref _isEditChecklistItem, value);
            }
        }

        private Command _saveNewChecklistItemPopupCommand;

        public Command SaveNewChecklistItemPopupCommand
        {
            get => _saveNewChecklistItemPopupCommand;
            set
            {
                SetProperty(ref _saveNewChecklistItemPopupCommand, value);
            }
        }

        private async void ExecuteSaveNewChecklistItemPopup()
        {
            // The finally block clears IsBusy even when Create throws.
            try
            {
                IsBusy = true;

                // Adds the item to checklist _checkListId using the typed Description.
                var response = await _checklistItemService.Create(_checkListId, Description);
                // Only a successful create closes the popup. On failure the popup stays open with
                // the typed text after the message is shown.
                if (response.IsSuccess)
                {
                    _navigationService.HideTopPopup();
                }
                else
                {
                    _navigationService.DisplayMessage(response.GetErrorMessages());
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async void ExecuteSaveEditChecklistItemPopup()
        {
            try
            {
                IsBusy = true;

                // Editing identifies the item by its own id alone. The parent checklist id is not
                // passed.
                var response = await _checklistItemService.EditDescription(_checklistItemId, Description);
                if (!response.IsSuccess)
                {
                    _navigationService.DisplayMessage(response.GetErrorMessages());
                }
                // Runs after both outcomes, so the popup closes even when the edit failed and its
                // message was shown.
                _navigationService.HideTopPopup();
            }
            finally
            {
                IsBusy = false;
            }
        }

        private Command _saveEditChecklistItemPopupCommand;

        public Command SaveEditChecklistItemPopupCommand
        {
            get => _saveEditChecklistItemPopupCommand;
            set
            {
                SetProperty(ref _saveEditChecklistItemPopupCommand, value);
            }
        }

        /// <summary>
        /// Closes the popup without calling the service, so the edited text is not saved.
        /// </summary>
        private void ExecuteCancelChecklistItemPopup()
        {
            // Hide popup
            _navigationService.HideTopPopup();
        }

        private Command _cancelChecklistItemPopupCommand;

        public Command CancelChecklistItemPopupCommand
        {
            get => _cancelChecklistItemPopupCommand;
            set
            {
                SetProperty(ref _cancelChecklistItemPopupCommand, value);
            }
        }

        private async void ExecuteDeleteChecklistItemPopup()
        {
            // The confirmation runs first and outside the try block, so declining never touches
            // IsBusy.
            if (await Application.Current.MainPage.DisplayAlert(AppStrings.CardEdit_DeleteChecklistItemConfirmTitle,
                AppStrings.CardEdit_DeleteChecklistItemConfirmBody, AppStrings.Yes, AppStrings.No))
            {
                try
                {
                    IsBusy = true;

                    var response = await _checklistItemService.Delete(_checklistItemId);
                    // As with create, a failed delete leaves the popup open after showing the
                    // errors.
                    if (response.IsSuccess)
                    {
                        _navigationService.HideTopPopup();
                    }
                    else
                    {
                        _navigationService.DisplayMessage(response.GetErrorMessages());
                    }
                }
                finally
                {
                    IsBusy = false;
                }
            }
        }

        private Command _deleteChecklistItemPopupCommand;

        public Command DeleteChecklistItemPopupCommand
        {
            get => _deleteChecklistItemPopupCommand;
            set
            {
                SetProperty(ref _deleteChecklistItemPopupCommand, value);
            }
        }
    }
}
