/*
 * Backs the page that shows and edits one card. It loads the card through ICardService, copies it
 * onto its own bindable properties with CardMapper, and only then registers for SignalR updates on
 * the card's board and project. Commands for the done state, timers, deletion, time entries,
 * attachments and priority call the services and keep the Display toolbar flags in step with the
 * results. The tab view models are driven through MessagingCenter: this class sends tab-selected
 * and refresh messages, and it listens for timer creation, status changes and app refresh until
 * StopMessages is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Client;
using Lanrinex.DataTransferObjects;
using Lanrinex.Mappers;
using Lanrinex.Models;
using Lanrinex.Resources;
using Lanrinex.Services;
using Lanrinex.Services.Interfaces;
using Lanrinex.Support;
using Plugin.FilePicker;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Syncfusion.XForms.TabView;
using Xamarin.Forms;
using SelectionChangedEventArgs = Syncfusion.XForms.TabView.SelectionChangedEventArgs;

namespace Lanrinex.ViewModels.Cards
{
    public class CardEditViewModel : BaseValidationViewModel
    {

        #region Constructor

        /// <summary>
        /// Sets up commands and subscriptions before loading starts. Loading is fire-and-forget, so
        /// the constructor returns before the card's properties are filled, and they keep their
        /// defaults until LoadCard finishes. Whoever owns the page must later call StopMessages,
        /// because the three subscriptions stay active until then.
        /// </summary>
        public CardEditViewModel(int cardId, ICardService cardService, ITimerService timerService, IAttachmentService attachmentService, INavigationService navigationService)
        {
            _cardService = cardService;
            _timerService = timerService;
            _attachmentService = attachmentService;
            _navigationService = navigationService;

            // ID is the key that every service call in this class passes.
            this.ID = cardId;

            DeleteCommand = new AsyncCommand(Delete);
            MarkAsDoneCommand = new AsyncCommand(MarkAsDone);
            MarkAsNotDoneCommand = new AsyncCommand(MarkAsNotDone);
            StartTimerCommand = new AsyncCommand(StartTimer);
            StopTimerCommand = new AsyncCommand(StopTimer);
            TabSelectionChangedCommand = new Command(TabSelectionChanged);
            ActionSheetCommand = new AsyncCommand(ActionSheetTriggered);
            AddTimeEntryCommand = new AsyncCommand(ExecuteAddTimeEntry);
            AddAttachementCommand = new AsyncCommand(ExecuteAddAttachement);
            // The priority flag command alone has a can-execute check, and that check depends on
            // the current company's membership level.
            PriorityFlagTappedCommand = new Command(ExecuteEditPriority, CanExecuteEditPriority);

            // A timer created elsewhere for this card arrives from TimerEditViewModel and goes
            // through UpdateTimerStatus, the same path StartTimer takes after a direct start.
            MessagingCenter.Subscribe<TimerEditViewModel, Timer>(this, "TimerCreatedFromTask", UpdateTimerStatus);
            MessagingCenter.Subscribe<CardInformationViewModel>(this, "CardStatusChanged", (sender) => UpdateToolbarMarkAsDone(sender));
            // The handler is an async lambda, so the sender of RefreshCardEdit does not wait for
            // the reload to finish.
            MessagingCenter.Subscribe<App>(this, "RefreshCardEdit", async (sender) => await RefreshCardEdit());

            // SignalR registration waits inside InitializeCardEdit for a successful load, and
            // errors in the load are left to FireAndForgetSafeAsync.
            TaskUtilities.FireAndForgetSafeAsync(InitializeCardEdit());
        }

        /// <summary>
        /// Drops the subscriptions made in the constructor once the card's page is gone, so a
        /// closed page no longer answers the app's messages, such as the refresh on resume.
        /// </summary>
        public void StopMessages()
        {
            MessagingCenter.Unsubscribe<TimerEditViewModel, Timer>(this, "TimerCreatedFromTask");
            MessagingCenter.Unsubscribe<CardInformationViewModel>(this, "CardStatusChanged");
            MessagingCenter.Unsubscribe<App>(this, "RefreshCardEdit");
        }

        /// <summary>
        /// Registration needs BoardId and ProjectId, which only the mapper call inside a successful
        /// LoadCard fills, hence this order. When the load fails, LoadCard has already navigated
        /// back, so nothing is registered.
        /// </summary>
        private async Task InitializeCardEdit()
        {
            var loadCardSuccess = await LoadCard();
            if (loadCardSuccess)
            {
                TaskUtilities.FireAndForgetSafeAsync(RegisterSignalR());
            }
        }

        /// <summary>
        /// Reloads the card, then asks only the tab chosen last to refresh itself. Until the user
        /// changes tab, _lastTabSelected keeps its default of Information, so a refresh right after
        /// opening sends RefreshCardInformations. LoadCard also sends CardInformationTabSelected on
        /// each success, whatever the tab.
        /// </summary>
        private async Task RefreshCardEdit()
        {
            var loadCardSuccess = await LoadCard();
            if (loadCardSuccess)
            {
                switch (_lastTabSelected)
                {
                    case CardTabs.Information:
                        MessagingCenter.Send(this, "RefreshCardInformations"); break;
                    case CardTabs.Work:
                        MessagingCenter.Send(this, "RefreshCardWork"); break;
                    case CardTabs.Time:
                        MessagingCenter.Send(this, "RefreshCardTimeEntries"); break;
                    case CardTabs.Comment:
                        MessagingCenter.Send(this, "RefreshCardComments"); break;
                    case CardTabs.Attachment:
                        MessagingCenter.Send(this, "RefreshCardAttachements"); break;
                }
            }
        }

        /// <summary>
        /// This is the single place that switches the view between the running-timer and
        /// stopped-timer states; the TimerCreatedFromTask message, StartTimer and StopTimer all
        /// call it. A non-null timer sets the running state and its ID, and null clears them. The
        /// two Display flags always end up opposite, and each branch broadcasts the change.
        /// timerEdit is not read, and direct callers pass null.
        /// </summary>
        private void UpdateTimerStatus(TimerEditViewModel timerEdit, Timer timer)
        {
            var timerMapper = new TimerMapper();

            if (timer != null)
            {
                CurrentCardTimer = timerMapper.MapModelToViewModel(timer);
                TimerId = timer.ID;
                IsTimerRunning = true;
                DisplayStartTimer = false;
                DisplayStopTimer = true;
                MessagingCenter.Send(this, "CardTimerStarted");
            }
            else
            {
                CurrentCardTimer = null;
                TimerId = null;
                IsTimerRunning = false;
                DisplayStartTimer = true;
                DisplayStopTimer = false;
                MessagingCenter.Send(this, "CardTimerStopped");
            }
        }

        /// <summary>
        /// Returns true when the card was fetched and mapped. Returns false when the service
        /// reported a failure, after closing the page and showing the error. IsBusy is reset in
        /// finally, so it is cleared even when a service call throws, and the exception still
        /// reaches the caller.
        /// </summary>
        private async Task<bool> LoadCard()
        {
            try
            {
                var cardMapper = new CardMapper();

                IsBusy = true;

                var result = await _cardService.Get(ID);

                if (result.IsSuccess)
                {
                    cardMapper.MapModelToEditViewModel(result.Value, this);

                    // The mapper has just filled TimerId from the loaded card, so this checks
                    // whether the card says a timer is attached. A null TimerId skips this branch.
                    // Only the timer whose id matches the card's TimerId is used.
                    if (TimerId.HasValue && TimerId != default(int))
                    {
                        // Fetches every timer and picks the one whose ID equals TimerId. If the
                        // fetch fails or no timer matches, CurrentCardTimer and IsTimerRunning
                        // keep whatever they held before this load.
                        var timerResult = await _timerService.GetTimers();

                        if (timerResult.IsSuccess)
                        {
                            TimerMapper timerMapper = new TimerMapper();

                            Timer modelTimer = timerResult.Value.FirstOrDefault(t => t.ID == TimerId);

                            if (modelTimer != null)
                            {
                                CurrentCardTimer = timerMapper.MapModelToViewModel(modelTimer);
                                IsTimerRunning = true;
                            }
                        }
                    }

                    // Sends the freshly loaded card model to listeners. This happens on every
                    // successful load, refreshes included.
                    MessagingCenter.Send(this, "CardInformationTabSelected", result.Value);

                    return true;
                }
                else
                {
                    // The page is left first and the error is shown after.
                    _navigationService.NavigateBack();
                    _navigationService.DisplayMessage(result.GetErrorMessages());

                    return false;
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Mirrors the done state that the information tab reports. Example: a sender with IsDone
        /// true gives IsDone true, DisplayMarkAsNotDone true and DisplayMarkAsDone false, the same
        /// toolbar state MarkAsDone produces.
        /// </summary>
        private void UpdateToolbarMarkAsDone(CardInformationViewModel cardInformationViewModel)
        {
            IsDone = cardInformationViewModel.IsDone;
            DisplayMarkAsNotDone = cardInformationViewModel.IsDone;
            DisplayMarkAsDone = !DisplayMarkAsNotDone;
        }

        #endregion

        #region Fields

        private string _flagColor;
        public string FlagColor
        {
            get
            {
                return _flagColor;
            }
            set
            {
                SetProperty(ref _flagColor, value);
            }
        }

        /// <summary>
        /// Holds the last selected tab as CardTabs. It starts at Information, the enum's zero
        /// value, and RefreshCardEdit reads it.
        /// </summary>
        private CardTabs _lastTabSelected;

        private readonly ICardService _cardService;
        private readonly ITimerService _timerService;
        private readonly IAttachmentService _attachmentService;
        private readonly INavigationService _navigationService;

        private bool _displayAddTimeEntry;
        private bool _displayAddAttachement;

        #endregion

        #region Properties

        private string _name;
        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        private int _projectId;
        public int ProjectId
        {
            get => _projectId;
            set => SetProperty(ref _projectId, value);
        }

        /// <summary>
        /// A null or 0 value means no timer is attached. LoadCard skips the timer lookup for both,
        /// and StopTimer sends null as 0.
        /// </summary>
        private int? _timerId;
        public int? TimerId
        {
            get => _timerId;
            set => SetProperty(ref _timerId, value);
        }

        private string _projectName;
        public string ProjectName
        {
            get => _projectName;
            set => SetProperty(ref _projectName, value);
        }

        private bool _projectIsBillable;
        public bool ProjectIsBillable
        {
            get => _projectIsBillable;
            set => SetProperty(ref _projectIsBillable, value);
        }

        private int _boardId;
        public int BoardId
        {
            get => _boardId;
            set => SetProperty(ref _boardId, value);
        }

        private int? _projectItemId;
        public int? ProjectItemId
        {
            get => _projectItemId;
            set => SetProperty(ref _projectItemId, value);
        }

        private string _projectItemName;
        public string ProjectItemName
        {
            get => _projectItemName;
            set => SetProperty(ref _projectItemName, value);
        }

        private string _boardName;
        public string BoardName
        {
            get => _boardName;
            set => SetProperty(ref _boardName, value);
        }

        private int _boardListId;
        public int BoardListId
        {
            get => _boardListId;
            set => SetProperty(ref _boardListId, value);
        }

        private DateTime? _timerStartTime;
        public DateTime? TimerStartTime
        {
            get => _timerStartTime;
            set => SetProperty(ref _timerStartTime, value);
        }

        private DateTime? _timerStartTimeUtc;
        public DateTime? TimerStartTimeUtc
        {
            get => _timerStartTimeUtc;
            set => SetProperty(ref _timerStartTimeUtc, value);
        }

        private string _projectTextColor;
        public string ProjectTextColor
        {
            get => _projectTextColor;
            set => SetProperty(ref _projectTextColor, value);
        }

        private string _boardTextColor;
        public string BoardTextColor
        {
            get => _boardTextColor;
            set => SetProperty(ref _boardTextColor, value);
        }

        private bool _isDone;
        public bool IsDone
        {
            get { return _isDone; }
            set => SetProperty(ref _isDone, value);
        }

        private bool _isTimerRunning;
        public bool IsTimerRunning
        {
            get { return _isTimerRunning; }
            set => SetProperty(ref _isTimerRunning, value);
        }

        private TimerViewModel _currentCardTimer;
        public TimerViewModel CurrentCardTimer
        {
            get => _currentCardTimer;
            set => SetProperty(ref _currentCardTimer, value);
        }

        private bool _displayStartTimer;
        public bool DisplayStartTimer
        {
            get => _displayStartTimer;
            set => SetProperty(ref _displayStartTimer, value);
        }

        private bool _displayStopTimer;
        public bool DisplayStopTimer
        {
            get => _displayStopTimer;
            set => SetProperty(ref _displayStopTimer, value);
        }

        private bool _displayMarkAsDone;
        public bool DisplayMarkAsDone
        {
            get => _displayMarkAsDone;
            set => SetProperty(ref _displayMarkAsDone, value);
        }

        private bool _displayMarkAsNotDone;
        public bool DisplayMarkAsNotDone
        {
            get => _displayMarkAsNotDone;
            set => SetProperty(ref _displayMarkAsNotDone, value);
        }

        public bool DisplayAddTimeEntry
        {
            get => _displayAddTimeEntry;
            set => SetProperty(ref _displayAddTimeEntry, value);
        }

        public bool DisplayAddAttachement
        {
            get => _displayAddAttachement;
            set => SetProperty(ref _displayAddAttachement, value);
        }

        #endregion

        #region SignalR

        /// <summary>
        /// Handlers go on the Board hub only, and only when that hub already exists; if
        /// GetLanrinexHub returns null, no card pushes are handled. Both handlers receive the card
        /// id, a version and a string value.
        /// </summary>
        protected override void InitializeSignalR()
        {
            if (SignalRClient.GetLanrinexHub(SignalRClient.HubName.Board) != null)
            {
                SignalRClient.GetLanrinexHub(SignalRClient.HubName.Board).On<int, int, string>("projectBoardCardPriorityModified", (id, version, priority) => CardPriorityModified(id, version, priority));
                SignalRClient.GetLanrinexHub(SignalRClient.HubName.Board).On<int, int, string>("projectBoardCardTitleModified", (id, version, title) => CardTitleModified(id, version, title));
            }
        }

        /// <summary>
        /// Applies a pushed priority only when all three checks pass: it is for this card, its
        /// version is above the held Version, and the string parses as a ProjectBoardCardPriority.
        /// Example: with Version 4, a push with version 6 updates FlagColor and sets Version to 6,
        /// and a later push with version 5 is then ignored. A string that does not parse leaves
        /// both FlagColor and Version unchanged.
        /// </summary>
        private void CardPriorityModified(int id, int version, string priority)
        {
            if (id == ID && Version < version && Enum.TryParse(priority, out ProjectBoardCardPriority newPriority))
            {
                FlagColor = newPriority.GetColor();
                Version = version;
            }
        }

        /// <summary>
        /// Follows the same version rule as CardPriorityModified. A push for another card, or with
        /// a version not above Version, is dropped, so a late or repeated push cannot overwrite a
        /// newer title.
        /// </summary>
        private void CardTitleModified(int id, int version, string title)
        {
            if (id == ID && Version < version)
            {
                Name = title;
                Version = version;
            }
        }

        /// <summary>
        /// Joins the board group and then the project group, both under the current user's email.
        /// Each await completes before the next step starts, so an exception in the board step
        /// skips the project step.
        /// </summary>
        private async Task RegisterSignalR()
        {
            await RegisterBoard(BoardId, LanrinexHelper.GetCurrentUser().Email);
            await RegisterProject(ProjectId, LanrinexHelper.GetCurrentUser().Email);
        }

        private async Task RegisterBoard(int boardId, string username)
        {
            await SignalRClient.Register(SignalRClient.HubName.Board, username, boardId);
        }

        private async Task RegisterProject(int projectId, string username)
        {
            await SignalRClient.Register(SignalRClient.HubName.Project, username, projectId);
        }

        #endregion

        #region Commands

        #region Public Commands

        private AsyncCommand _markAsDoneCommand;

        public AsyncCommand MarkAsDoneCommand
        {
            get => _markAsDoneCommand;
            set => SetProperty(ref _markAsDoneCommand, value);
        }

        /// <summary>
        /// Does nothing when the card is already done. On success, the toolbar swaps to show Mark
        /// as not done, and the updated card from the service is broadcast as CardMarkedAsDone. On
        /// failure, IsDone and the toolbar flags stay as they were, and only the error is shown.
        /// </summary>
        private async Task MarkAsDone()
        {
            if (!IsDone)
            {
                IsBusy = true;

                var result = await _cardService.MarkAsDone(ID);

                if (result.IsSuccess)
                {
                    IsDone = true;

                    _navigationService.DisplayMessage(AppStrings.ProjectBoardCardUpdatedMarkAsDoneSuccessfully);

                    MessagingCenter.Send(this, "CardMarkedAsDone", result.Value);

                    DisplayMarkAsDone = false;
                    DisplayMarkAsNotDone = !DisplayMarkAsDone;
                }
                else
                {
                    _navigationService.DisplayMessage(result.GetErrorMessages());
                }

                IsBusy = false;
            }
        }

        private AsyncCommand _markAsNotDoneCommand;

        public AsyncCommand MarkAsNotDoneCommand
        {
            get => _markAsNotDoneCommand;
            set => SetProperty(ref _markAsNotDoneCommand, value);
        }

        /// <summary>
        /// Mirrors MarkAsDone. It runs only when IsDone is true; on success it clears IsDone,
        /// broadcasts CardMarkedAsNotDone with the returned card and shows Mark as done again.
        /// </summary>
        private async Task MarkAsNotDone()
        {
            if (IsDone)
            {
                IsBusy = true;

                var result = await _cardService.MarkAsNotDone(ID);

                if (result.IsSuccess)
                {
                    IsDone = false;

                    _navigationService.DisplayMessage(AppStrings.ProjectBoardCardUpdatedMarkAsNotDoneSuccessfully);

                    MessagingCenter.Send(this, "CardMarkedAsNotDone", result.Value);

                    DisplayMarkAsDone = true;
                    DisplayMarkAsNotDone = !DisplayMarkAsDone;
                }
                else
                {
                    _navigationService.DisplayMessage(result.GetErrorMessages());
                }

                IsBusy = false;
            }
        }

        private AsyncCommand _startTimerCommand;

        public AsyncCommand StartTimerCommand
        {
            get => _startTimerCommand;
            set => SetProperty(ref _startTimerCommand, value);
        }

        /// <summary>
        /// Starts a timer for this card unless one is already running. The timer records both local
        /// and UTC start times from the device clock and carries the card's project, board and
        /// project item. The finally block clears IsBusy on every exit, including the early return.
        /// </summary>
        private async Task StartTimer()
        {
            try
            {
                if (!IsTimerRunning)
                {
                    IsBusy = true;

                    var timer = new Timer()
                    {
                        MemberId = LanrinexHelper.GetCurrentUser().UserCompanyId,
                        DateTimeStartLocal = DateTime.Now,
                        DateTimeStartUTC = DateTime.UtcNow,
                        ProjectId = ProjectId,
                        BoardId = BoardId,
                        CardId = ID,
                        ProjectItemId = ProjectItemId
                    };

                    // When the company requires a service item on time entries and the card has
                    // none, no timer is started here. Instead, the timer page is opened and sent
                    // CreateTimerFromTask. This view model's timer state changes only if a
                    // TimerCreatedFromTask message comes back.
                    if (LanrinexHelper.GetCurrentCompany().IsTimeEntryServiceRequired && (timer.ProjectItemId == null))
                    {
                        await _navigationService.NavigateToPage(TargetPage.Timer, true);
                        MessagingCenter.Send(this, "CreateTimerFromTask");

                        return;
                    }

                    var result = await _timerService.Start(timer);

                    if (result.IsSuccess)
                    {
                        // The service returns a collection, and its first item drives
                        // UpdateTimerStatus. An empty collection yields null, which switches the
                        // view to the stopped state.
                        UpdateTimerStatus(null, result.Value.FirstOrDefault());
                    }
                    else
                    {
                        _navigationService.DisplayMessage(result.GetErrorMessages());
                    }
                }
            }

            finally
            {
                IsBusy = false;
            }
        }

        private AsyncCommand _stopTimerCommand;

        public AsyncCommand StopTimerCommand
        {
            get => _stopTimerCommand;
            set => SetProperty(ref _stopTimerCommand, value);
        }

        /// <summary>
        /// Stops the timer held in TimerId, sending 0 when TimerId is null. Only a successful stop
        /// clears the local timer state, so after a failure the view still shows the timer as
        /// running.
        /// </summary>
        private async Task StopTimer()
        {
            try
            {
                IsBusy = true;

                if (IsTimerRunning)
                {
                    var result = await _timerService.Stop(TimerId.GetValueOrDefault());

                    if (result.IsSuccess)
                    {
                        UpdateTimerStatus(null, null);
                    }
                    else
                    {
                        _navigationService.DisplayMessage(result.GetErrorMessages());
                    }
                }
            }

            finally
            {
                IsBusy = false;
            }
        }

        private AsyncCommand _deleteCommand;

        public AsyncCommand DeleteCommand
        {
            get => _deleteCommand;
            set => SetProperty(ref _deleteCommand, value);
        }

        private async Task Delete()
        {
            try
            {
                // Nothing happens unless the user confirms; the dialog returns true for the accept
                // button.
                if (await Application.Current.MainPage.DisplayAlert(AppStrings.TaskDeleteTitle, AppStrings.ConfirmationDeleteLabel, AppStrings.ConfirmationDeleteButtonLabel, AppStrings.ConfirmationCancelButtonLabel))
                {
                    IsBusy = true;

                    var result = await _cardService.Delete(ID);

                    if (result.IsSuccess)
                    {
                        _navigationService.NavigateBack();
                        _navigationService.DisplayMessage(AppStrings.ProjectBoardCardDeletedSuccessfully);
                    }
                    else
                    {
                        _navigationService.DisplayMessage(result.GetErrorMessages());
                    }

                    IsBusy = false;
                    // ReloadCards is sent after both success and failure, so listeners reload
                    // their card lists either way.
                    MessagingCenter.Send(this, "ReloadCards");
                }
            }

            finally
            {
                IsBusy = false;
            }
        }

        private Command _tabSelectionChangedCommand;

        public Command TabSelectionChangedCommand
        {
            get => _tabSelectionChangedCommand;
            set => SetProperty(ref _tabSelectionChangedCommand, value);
        }

        /// <summary>
        /// The tab index is cast straight to CardTabs, so the tab order in the view must match the
        /// enum order. Information, at index 0, has no case: it only updates _lastTabSelected and
        /// leaves both add buttons as they were. Example: index 2 maps to Time, which sends
        /// CardTimeTabSelected and shows only the add-time-entry button.
        /// </summary>
        private void TabSelectionChanged(object obj)
        {
            var selectedIndex = ((SelectionChangedEventArgs)obj).Index;
            _lastTabSelected = (CardTabs)selectedIndex;

            switch (_lastTabSelected)
            {
                case CardTabs.Work:
                    MessagingCenter.Send(this, "CardWorkTabSelected");
                    DisplayAddTimeEntry = false;
                    DisplayAddAttachement = false;
                    break;

                case CardTabs.Time:
                    MessagingCenter.Send(this, "CardTimeTabSelected");
                    DisplayAddTimeEntry = true;
                    DisplayAddAttachement = false;
                    break;

                case CardTabs.Comment:
                    MessagingCenter.Send(this, "CardCommentTabSelected");
                    DisplayAddTimeEntry = false;
                    DisplayAddAttachement = false;
                    break;

                case CardTabs.Attachment:
                    MessagingCenter.Send(this, "CardAttachmentTabSelected");
                    DisplayAddTimeEntry = false;
                    DisplayAddAttachement = true;
                    break;
            }
        }

        private AsyncCommand _addTimeEntryCommand;

        public AsyncCommand AddTimeEntryCommand
        {
            get => _addTimeEntryCommand;
            set => SetProperty(ref _addTimeEntryCommand, value);
        }

        /// <summary>
        /// Opens the time entry popup prefilled with this card's project, project item and board,
        /// so a new entry starts linked to the card. IsBusy stays true until the popup call's task
        /// completes.
        /// </summary>
        private async Task ExecuteAddTimeEntry()
        {
            try
            {
                IsBusy = true;
                await _navigationService.DisplayPopup(TargetPopup.CardTimeEntryEdit, new TimeEntryDTO() { CardId = ID, CardName = Name, ProjectId = ProjectId, ProjectName = ProjectName, ProjectIsBillable = ProjectIsBillable, ProjectItemId = ProjectItemId, ProjectItemName = ProjectItemName, BoardId = BoardId, BoardName = BoardName });
            }

            finally
            {
                IsBusy = false;
            }
        }

        private AsyncCommand _addAttachementCommand;

        public AsyncCommand AddAttachementCommand
        {
            get => _addAttachementCommand;
            set => SetProperty(ref _addAttachementCommand, value);
        }

        //Flag Tapped - Edit Priority
        private Command _priorityFlagTappedCommand;

        public Command PriorityFlagTappedCommand
        {
            get => _priorityFlagTappedCommand;
            set => SetProperty(ref _priorityFlagTappedCommand, value);
        }

        /// <summary>
        /// Reads the current company each time the check is evaluated; only regular members and
        /// above pass it.
        /// </summary>
        private bool CanExecuteEditPriority(object arg)
        {
            return LanrinexHelper.GetCurrentCompany().IsAtLeastRegularMember;
        }

        private void ExecuteEditPriority(object obj)
        {
            // The popup receives this view model itself, not a DTO.
            _navigationService.DisplayPopup(TargetPopup.CardPriority, this);
        }

        /// <summary>
        /// The returned label is compared with each of the three upload choices. Choosing Cancel
        /// gives the cancel label, which matches none of them, so nothing is uploaded.
        /// </summary>
        private async Task ExecuteAddAttachement()
        {
            var action = await Application.Current.MainPage.DisplayActionSheet(AppStrings.CardEdit_AttachmentUpload, AppStrings.Action_Cancel, null, AppStrings.CardEdit_AttachmentCaptureFromCamera, AppStrings.CardEdit_AttachmentUploadFromAlbum, AppStrings.CardEdit_AttachmentUploadFile);
            if (action == AppStrings.CardEdit_AttachmentCaptureFromCamera)
            {
                await ExecuteAddAttachmentFromCamera();
            }

            if (action == AppStrings.CardEdit_AttachmentUploadFromAlbum)
            {
                await ExecuteAddAttachmentFromGallery();
            }

            if (action == AppStrings.CardEdit_AttachmentUploadFile)
            {
                await ExecuteAddAttachmentFromFile();
            }
        }

        private AsyncCommand _actionSheetCommand;

        public AsyncCommand ActionSheetCommand
        {
            get => _actionSheetCommand;
            set => SetProperty(ref _actionSheetCommand, value);
        }

        private bool CanExecuteActionSheet()
        {
            return true;
        }

        private async Task ActionSheetTriggered()
        {
            // The sheet offers only the timer action and the done action that fit the current
            // state; for example, a running timer offers Stop timer and not Start timer. The
            // chosen label is then compared with each action label in turn.
            var action = await Application.Current.MainPage.DisplayActionSheet("Actions", AppStrings.Action_Cancel, null, IsTimerRunning ? AppStrings.StopTimer_Action :  AppStrings.StartTimer_Action, IsDone ? AppStrings.MarkAsNotDone_Action : AppStrings.MarkAsDone_Action , AppStrings.Delete_Action);
            if (action == AppStrings.MarkAsDone_Action)
            {
                await MarkAsDone();
            }

            if (action == AppStrings.MarkAsNotDone_Action)
            {
                await MarkAsNotDone();
            }

            if (action == AppStrings.StartTimer_Action)
            {
                await StartTimer();
            }

            if (action == AppStrings.StopTimer_Action)
            {
                await StopTimer();
            }

            if (action == AppStrings.Delete_Action)
            {
                await Delete();
            }
        }

        /// <summary>
        /// Takes a photo with default camera options and uploads it as an attachment of this card,
        /// using the photo's path as the file name. A null media file ends the method without an
        /// upload. The stream is cast with as, so a stream that is not a FileStream reaches
        /// ValidateFileToUpload as null. Upload errors are shown, and a successful upload shows
        /// nothing here.
        /// </summary>
        private async Task ExecuteAddAttachmentFromCamera()
        {
            try
            {
                IsBusy = true;

                var options = new StoreCameraMediaOptions();

                await CrossMedia.Current.Initialize();
                var mediaFile = await CrossMedia.Current.TakePhotoAsync(options);

                if (mediaFile != null)
                {
                    var file = mediaFile.GetStream() as System.IO.FileStream;
                    if (LanrinexHelper.ValidateFileToUpload(file))
                    {
                        IsBusy = true;
                        var result = await _attachmentService.Create(ID, file, mediaFile.Path);

                        if (!result.IsSuccess)
                        {
                            _navigationService.DisplayMessage(result.GetErrorMessages());
                        }
                    }
                }
            }

            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Follows the same flow as the camera upload, except that the photo is picked from the
        /// gallery.
        /// </summary>
        private async Task ExecuteAddAttachmentFromGallery()
        {
            try
            {
                IsBusy = true;

                await CrossMedia.Current.Initialize();
                var mediaFile = await CrossMedia.Current.PickPhotoAsync();

                if (mediaFile != null)
                {
                    var file = mediaFile.GetStream() as System.IO.FileStream;
                    if (LanrinexHelper.ValidateFileToUpload(file))
                    {
                        IsBusy = true;
                        var result = await _attachmentService.Create(ID, file, mediaFile.Path);

                        if (!result.IsSuccess)
                        {
                            _navigationService.DisplayMessage(result.GetErrorMessages());
                        }
                    }
                }
            }

            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Follows the same flow for any file from the file picker, except that the name sent is
        /// the picked file's FileName rather than a path.
        /// </summary>
        private async Task ExecuteAddAttachmentFromFile()
        {
            try
            {
                IsBusy = true;

                var fileData = await CrossFilePicker.Current.PickFile();

                if (fileData != null)
                {
                    var file = fileData.GetStream() as System.IO.FileStream;
                    if (LanrinexHelper.ValidateFileToUpload(file))
                    {
                        IsBusy = true;
                        var result = await _attachmentService.Create(ID, file, fileData.FileName);

                        if (!result.IsSuccess)
                        {
                            _navigationService.DisplayMessage(result.GetErrorMessages());
                        }
                    }
                }
            }

            finally
            {
                IsBusy = false;
            }
        }

        #endregion Public Commands

        /// <summary>
        /// The values must stay in the same order as the tabs in the view, because
        /// TabSelectionChanged casts the selected index straight to this enum.
        /// </summary>
        public enum CardTabs
        {
            Information,
            Work,
            Time,
            Comment,
            Attachment
        }

        #endregion Commands
    }
}
