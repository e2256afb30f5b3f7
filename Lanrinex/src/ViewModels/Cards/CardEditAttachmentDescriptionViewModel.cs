/*
 * Backs a popup that renames an attachment's display name or deletes the attachment from a card.
 * Both actions address the attachment by ProjectBoardCardAttachmentId, not by the ID set from
 * attachmentId. On success, each action closes the top popup and broadcasts through
 * MessagingCenter. A rename sends "CardAttachmentUpdate" with the mapped attachment, and a delete
 * sends "RemoveCardAttachment" with no payload. Failures show the service's error messages and
 * leave the popup open.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Lanrinex.Mappers;
using Lanrinex.Services.Interfaces;
using Lanrinex.Resources;

namespace Lanrinex.ViewModels.Cards
{
    public class CardEditAttachmentDescriptionViewModel: BaseViewModel
    {
        private readonly IAttachmentService _attachmentService;
        private readonly INavigationService _navigationService;

        public CardEditAttachmentDescriptionViewModel(int attachmentId, int projectBoardCardAttachmentId, string displayName, IAttachmentService attachmentService, INavigationService navigationService)
        {
            _attachmentService = attachmentService;
            _navigationService = navigationService;

            ID = attachmentId;
            ProjectBoardCardAttachmentId = projectBoardCardAttachmentId;
            // Assigned to the field, so no change notification is raised during construction; the
            // view reads the value when it binds.
            _displayName = displayName;

            SaveEditAttachmentPopupCommand = new Command(ExecuteSaveEditAttachmentPopup);
            CancelAttachmentPopupCommand = new Command(ExecuteCancelAttachmentPopup);
            DeleteAttachmentPopupCommand = new Command(ExecuteDeleteAttachmentPopup);
        }
        
        int _projectBoardCardAttachmentId;
        public int ProjectBoardCardAttachmentId
        {
            get { return _projectBoardCardAttachmentId; }
            set { SetProperty(ref _projectBoardCardAttachmentId, value); }
        }

        string _displayName;
        public string DisplayName
        {
            get { return _displayName; }
            set { SetProperty(ref _displayName, value); }
        }

        Command _saveEditAttachmentPopupCommand;

        public Command SaveEditAttachmentPopupCommand
        {
            get
            {
                return _saveEditAttachmentPopupCommand;
            }

            set
            {
                SetProperty(ref _saveEditAttachmentPopupCommand, value);
            }
        }

        /// <summary>
        /// An async void Command handler; the finally block clears IsBusy whether the rename
        /// succeeds, fails or throws.
        /// </summary>
        private async void ExecuteSaveEditAttachmentPopup()
        {
            try
            {
                IsBusy = true;

                // Sends DisplayName as it stands when the command runs.
                var response = await _attachmentService.EditFileName(ProjectBoardCardAttachmentId, this.DisplayName);

                if (response.IsSuccess)
                {
                    // The popup is asked to hide before the message goes out, so subscribers react
                    // after the close has been requested.
                    _navigationService.HideTopPopup();
                    var attachmentMapper = new AttachmentMapper();
                    var result = attachmentMapper.MapModelToViewModel(response.Value);
                    // The mapped view model is the payload, so subscribers get the attachment as
                    // the server returned it, not the locally edited name.
                    MessagingCenter.Send(this, "CardAttachmentUpdate", result);
                }
                else _navigationService.DisplayMessage(response.GetErrorMessages());

            }
            finally
            {
                IsBusy = false;
            }
        }

        Command _cancelAttachmentPopupCommand;

        public Command CancelAttachmentPopupCommand
        {
            get
            {
                return _cancelAttachmentPopupCommand;
            }

            set
            {
                SetProperty(ref _cancelAttachmentPopupCommand, value);
            }
        }

        private void ExecuteCancelAttachmentPopup()
        {
            _navigationService.HideTopPopup();
        }

        Command _deleteAttachmentPopupCommand;

        public Command DeleteAttachmentPopupCommand
        {
            get
            {
                return _deleteAttachmentPopupCommand;
            }

            set
            {
                SetProperty(ref _deleteAttachmentPopupCommand, value);
            }
        }

        private async void ExecuteDeleteAttachmentPopup()
        {
            // Nothing happens unless the user confirms the alert; IsBusy is set only after
            // confirmation.
            if (await Application.Current.MainPage.DisplayAlert(AppStrings.CardEdit_DeleteAttachmentConfirmTitle, AppStrings.CardEdit_DeleteAttachmentConfirmBody, AppStrings.Yes, AppStrings.No))
            {

                try
                {
                    IsBusy = true;
                    // Uses the field behind ProjectBoardCardAttachmentId, so it targets the same
                    // attachment as the rename.
                    var response = await _attachmentService.Delete(_projectBoardCardAttachmentId);

                    if (response.IsSuccess)
                    {
                        _navigationService.HideTopPopup();
                        // Carries no payload, only this view model as the sender.
                        MessagingCenter.Send(this, "RemoveCardAttachment");
                    }
                    else _navigationService.DisplayMessage(response.GetErrorMessages());

                }
                finally
                {
                    IsBusy = false;
                }
            }
        }
    }
}
