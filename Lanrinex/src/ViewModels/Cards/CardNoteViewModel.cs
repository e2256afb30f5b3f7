/*
 * Shows a card's notes as chat messages and keeps them current from board hub events. Loading is
 * driven by CardEditViewModel messages: "CardCommentTabSelected" loads the list until one load
 * succeeds, and "RefreshCardComments" attaches hub handlers and forces a new load. Sending a
 * message only creates the note on the server, so within this class a new note reaches Messages
 * through the hub's created event. The created, modified and deleted handlers compare the event's
 * card ID with CardId and change Messages on the main thread. _loadedOnce and CardId are the state
 * these paths share.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Web;
using Microsoft.AspNet.SignalR.Client;
using Lanrinex.DataTransferObjects;
using Lanrinex.Mappers;
using Lanrinex.Models;
using Lanrinex.Services;
using Lanrinex.Services.Interfaces;
using Lanrinex.Support;
using Syncfusion.XForms.Chat;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Lanrinex.ViewModels.Cards
{
    public class CardNoteViewModel : BaseViewModel
    {
        private readonly INoteService _noteService;
        private readonly INavigationService _navigationService;

        private int _cardId;
        /// <summary>
        /// Set only after a successful fetch. While it is true, a tab-selected message does
        /// nothing, and RefreshCardComments clears it to force a reload.
        /// </summary>
        private bool _loadedOnce = false;


        /// <summary>
        /// Bound to the chat view and typed as object; the live-event handlers cast each item to
        /// NoteViewModel to compare IDs.
        /// </summary>
        private ObservableCollection<object> _messages;
        /// <summary>
        /// The constructor fills this from the signed-in user's full name and avatar URL.
        /// </summary>
        private Author _currentUser;
        private Command<SendMessageEventArgs> _createNoteCommand;
        private Command<NoteViewModel> _editCommentCommand;

        public int CardId
        {
            get => _cardId;
            set => SetProperty(ref _cardId, value);
        }

        public ObservableCollection<object> Messages
        {
            get => _messages;
            set => SetProperty(ref _messages, value);
        }

        public Author CurrentUser
        {
            get => _currentUser; set => SetProperty(ref _currentUser, value);
        }

        /// <summary>
        /// Creates the commands and subscribes to two CardEditViewModel messages but loads nothing,
        /// so Messages stays empty until one of those messages arrives.
        /// </summary>
        public CardNoteViewModel(INoteService commentService, INavigationService navigationService)
        {
            _noteService = commentService;
            _navigationService = navigationService;

            Messages = new ObservableCollection<object>();
            var currentUser = LanrinexHelper.GetCurrentUser();
            _currentUser = new Author
            {
                Name = currentUser.Fullname,
                Avatar = currentUser.AvatarUrl
            };

            SendMessageCommand = new Command<SendMessageEventArgs>(ExecuteCreateNote);
            // The edit command's can-execute check compares the note's UserCompany_Id with the
            // current user's UserCompanyId, so editing is offered only for the user's own notes.
            EditCommentCommand = new Command<NoteViewModel>(ExecuteEditCommand, ExecuteCanEditComment);

            MessagingCenter.Subscribe<CardEditViewModel>(this, "CardCommentTabSelected", InitializeCommentslist);
            MessagingCenter.Subscribe<CardEditViewModel>(this, "RefreshCardComments", RefreshCardComments);
        }

        /// <summary>
        /// _loadedOnce is cleared after the hub handlers are attached, so the following load always
        /// fetches, even if an earlier load succeeded.
        /// </summary>
        private void RefreshCardComments(CardEditViewModel cardEditViewModel)
        {
            InitializeSignalR();
            _loadedOnce = false;
            InitializeCommentslist(cardEditViewModel);
        }

        /// <summary>
        /// Takes the card ID from the sender, fetches its notes and replaces Messages with them. On
        /// failure _loadedOnce stays false and the errors are shown, so the next tab selection
        /// tries again. A null or empty result leaves Messages cleared.
        /// </summary>
        private async void InitializeCommentslist(CardEditViewModel cardEditViewModel)
        {
            if (!_loadedOnce)
            {
                var noteMapper = new NoteMapper();
                // CardId is set before the await, so hub events for this card already match while
                // the fetch is running.
                CardId = cardEditViewModel.ID;
                IsBusy = true;

                var notes = await _noteService.GetNotes(CardId);
                if (notes.IsSuccess)
                {
                    _loadedOnce = true;
                    Messages.Clear();

                    if (notes.Value != null && notes.Value.Count > 0)
                    {
                        // Notes are shown in ascending ID order; for example, IDs 7, 3 and 5
                        // display as 3, 5, 7.
                        foreach (var note in notes.Value.OrderBy(x => x.ID))
                        {
                            Messages.Add(noteMapper.MapModelToTextMessage(note));
                        }
                    }
                }
                else
                {
                    _navigationService.DisplayMessage(notes.GetErrorMessages());
                }

                IsBusy = false;
            }
        }

        /// <summary>
        /// Marks the event handled so the chat control does not add the typed text itself, then
        /// creates the note on the server. On success the editor is asked to clear through
        /// "ClearMessageEditor", and on failure the errors are shown.
        /// </summary>
        private async void ExecuteCreateNote(SendMessageEventArgs parameter)
        {
            parameter.Handled = true;
            IsBusy = true;
            var content = parameter.Message.Text;

            // The raw text and an HTML-decoded copy are both sent. For example, "&lt;b&gt;" is
            // decoded to "<b>".
            var newNote = await _noteService.Create(CardId, content, HttpUtility.HtmlDecode(content));
            if (!newNote.IsSuccess)
            {
                _navigationService.DisplayMessage(newNote.GetErrorMessages());
            }
            else
            {
                MessagingCenter.Send(this, "ClearMessageEditor");
            }

            IsBusy = false;
        }

        public Command<SendMessageEventArgs> SendMessageCommand
        {
            get => _createNoteCommand;
            set => SetProperty(ref _createNoteCommand, value);
        }
     
        private bool ExecuteCanEditComment(NoteViewModel noteViewModel)
        {
            return noteViewModel.UserCompany_Id == LanrinexHelper.GetCurrentUser().UserCompanyId;
        }

        /// <summary>
        /// Opens the note description popup for the selected note; this method does not change the
        /// note itself.
        /// </summary>
        private void ExecuteEditCommand(NoteViewModel noteViewModel)
        {
            _navigationService.DisplayPopup(TargetPopup.CardNoteDescription, noteViewModel);
        }


        public Command<NoteViewModel> EditCommentCommand {
            get => _editCommentCommand;
            set => SetProperty(ref _editCommentCommand, value);
        }

        /// <summary>
        /// Attaches handlers for the created, modified and deleted note events on the board hub. If
        /// no hub proxy is available, nothing is attached and no live updates arrive.
        /// </summary>
        protected override void InitializeSignalR()
        {
            var lanrinexHubProxy = SignalRClient.GetLanrinexHub(SignalRClient.HubName.Board);
            if (lanrinexHubProxy != null)
            {
                lanrinexHubProxy.On<int, int>("projectBoardCardNoteCreated", (projectBoardCardId, noteId) =>
                 {
                     CardNoteCreated(projectBoardCardId, noteId);
                 });

                lanrinexHubProxy.On<int, int, int, string>("projectBoardCardNoteModified", (projectBoardCardId, noteId, version, content) =>
                {
                    CardNoteModified(projectBoardCardId, noteId, version, content);
                });

                lanrinexHubProxy.On<int, int>("projectBoardCardNoteDeleted", (projectBoardCardId, noteId) =>
                 {
                     CardNoteDeleted(projectBoardCardId, noteId);
                 });
            }
        }

        /// <summary>
        /// Ignores notes for other cards. Otherwise it fetches the note, then on the main thread
        /// appends it only if no item with the same ID is already in Messages, which avoids a
        /// duplicate when a load already returned it.
        /// </summary>
        private async void CardNoteCreated(int projectBoardCardId, int noteId)
        {
            if (CardId == projectBoardCardId)
            {
                try
                {
                    IsBusy = true;
                    var noteResponse = await _noteService.Get(noteId);

                    // The collection bound to the view is changed on the main thread, because the
                    // hub callback and the awaited fetch may finish on another thread.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        if (noteResponse.IsSuccess)
                        {
                            if (noteResponse.Value != null)
                            {
                                var noteMapper = new NoteMapper();
                                if (!Messages.Any(x => (x as NoteViewModel).ID == noteResponse.Value.ID))
                                {
                                    Messages.Add(noteMapper.MapModelToTextMessage(noteResponse.Value));
                                }
                            }
                        }
                        else
                        {
                            _navigationService.DisplayMessage(noteResponse.GetErrorMessages());
                        }
                    });
                }
                finally
                {
                    IsBusy = false;
                }
            }
        }

        /// <summary>
        /// For the current card, the new content is written into Description, RawDescription and
        /// Text of the note with a matching ID. An ID that is not in Messages is ignored.
        /// </summary>
        private void CardNoteModified(int projectBoardCardId, int noteId, int version, string content)
        {
            if (CardId == projectBoardCardId)
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    var message = Messages.FirstOrDefault(x => ((NoteViewModel)x).ID == noteId);
                    if (message != null)
                    {
                        var note = (NoteViewModel)message;
                        note.Description = content;
                        note.RawDescription = content;
                        note.Text = content;
                    }
                });
            }
        }

        /// <summary>
        /// Removes the matching note on the main thread; nothing happens if the card differs or the
        /// ID is not in the list.
        /// </summary>
        private void CardNoteDeleted(int projectBoardCardId, int noteId)
        {
            if (CardId == projectBoardCardId)
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    var message = Messages.FirstOrDefault(x => ((NoteViewModel)x).ID == noteId);
                    if (message != null)
                    {
                        Messages.Remove(message);
                    }
                });
            }
        }
    }
}
