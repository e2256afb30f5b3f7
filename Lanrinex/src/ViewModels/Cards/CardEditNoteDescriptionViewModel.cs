/*
 * Backs the popup that edits or deletes a note on a card. It receives the NoteViewModel being
 * edited, keeps it in NoteToEdit, and starts Description from the note's raw text. Save and delete
 * are AsyncCommands over Task-returning handlers, while cancel is a plain Command. Both service
 * handlers clear IsBusy in a finally block and close the popup only when the response succeeds.
 */
using Lanrinex.Models;
using Lanrinex.Resources;
using Lanrinex.Services.Interfaces;
using Lanrinex.Support;
using System;
using System.Threading.Tasks;
using System.Web;
using Xamarin.Forms;

namespace Lanrinex.ViewModels.Cards
{
    public class CardEditNoteDescriptionViewModel : BaseViewModel
    {
        private readonly INoteService _noteService;
        private readonly INavigationService _navigationService;

        public CardEditNoteDescriptionViewModel(NoteViewModel commentToEdit, INoteService noteService, INavigationService navigationService)
        {
            _noteService = noteService;
            _navigationService = navigationService;
            // The note passed in supplies the card id and note id used by both service calls.
            NoteToEdit = commentToEdit;
            // The user edits the note's RawDescription. A null commentToEdit makes this line
            // throw.
            Description = commentToEdit.RawDescription;

            SaveEditCommentPopupCommand = new AsyncCommand(ExecuteSaveEditCommentPopup);
            CancelCommentPopupCommand = new Command(ExecuteCancelCommentPopup);
            DeleteCommentPopupCommand = new AsyncCommand(ExecuteDeleteCommentPopup);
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

        private NoteViewModel _noteToEdit;

        public NoteViewModel NoteToEdit
        {
            get => _noteToEdit;
            set
            {
                SetProperty(ref _noteToEdit, value);
            }
        }

        private AsyncCommand _saveEditCommentPopupCommand;

        public AsyncCommand SaveEditCommentPopupCommand
        {
            get => _saveEditCommentPopupCommand;
            set
            {
                SetProperty(ref _saveEditCommentPopupCommand, value);
            }
        }

        private async Task ExecuteSaveEditCommentPopup()
        {
            try
            {
                IsBusy = true;

                // Edit needs the card id and note id from the note being edited. It sends the text
                // twice, as typed and HTML-decoded; for example, "x &lt; y" also goes as "x < y".
                var response = await _noteService.Edit(_noteToEdit.CardId, _noteToEdit.ID, Description, HttpUtility.HtmlDecode(Description));

                // On failure the popup stays open with the text after the errors are shown.
                if (response.IsSuccess)
                {
                    // Hide edit comment popup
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

        private Command _cancelCommentPopupCommand;

        public Command CancelCommentPopupCommand
        {
            get => _cancelCommentPopupCommand;
            set
            {
                SetProperty(ref _cancelCommentPopupCommand, value);
            }
        }

        private void ExecuteCancelCommentPopup()
        {
            // Hide edit comment popup
            _navigationService.HideTopPopup();
        }

        private AsyncCommand _deleteCommentPopupCommand;

        public AsyncCommand DeleteCommentPopupCommand
        {
            get => _deleteCommentPopupCommand;
            set
            {
                SetProperty(ref _deleteCommentPopupCommand, value);
            }
        }

        private async Task ExecuteDeleteCommentPopup()
        {
            // Declining the confirmation returns before IsBusy is set or the service is called.
            if (await Application.Current.MainPage.DisplayAlert(AppStrings.CardEdit_DeleteCommentConfirmTitle,
                AppStrings.CardEdit_DeleteCommentConfirmBody, AppStrings.Yes, AppStrings.No))
            {
                try
                {
                    IsBusy = true;

                    // Delete needs only the note id; the card id is not sent.
                    var response = await _noteService.Delete(NoteToEdit.ID);
                    if (response.IsSuccess)
                    {
                        // Hide edit comment popup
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
    }
}
