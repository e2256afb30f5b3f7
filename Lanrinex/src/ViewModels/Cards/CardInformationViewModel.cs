/*
 * Holds the state behind a card's information tab and keeps it matched to three sources: the card
 * given when the tab is selected, SignalR events from the board and project hubs, and the results
 * of edits made here through the card and member services. A CardEditViewModel drives it with
 * MessagingCenter messages that load the card, report timer and done changes, and ask for the hub
 * handlers to be registered. Each hub event except the project label edit applies only when its
 * card or board list ID matches this card's, and several also check the version held. Paired flags
 * such as HasMembers and HasNoMembers are always set as opposites, so the view can show either
 * content or a placeholder.
 */
using Microsoft.AspNet.SignalR.Client;
using Newtonsoft.Json.Linq;
using Lanrinex.Mappers;
using Lanrinex.Models;
using Lanrinex.Resources;
using Lanrinex.Services;
using Lanrinex.Services.Interfaces;
using Lanrinex.Support;
using Lanrinex.ViewModels.Lookups;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Lanrinex.ViewModels.Cards
{
    /// <summary>
    /// Implements the board list lookup listener, so the board list popup, opened with this
    /// instance, can report the chosen list back through OnBoardListSelected.
    /// </summary>
    public  class CardInformationViewModel : BaseValidationViewModel, CardEditBoardListViewModel.ILookupBoardListListener
    {
        #region Private Attributes

        private readonly ICardService _cardService;
        private readonly IProjectBoardCardMemberService _projectBoardCardMemberService;
        private readonly INavigationService _navigationService;
        /// <summary>
        /// StartDate and DueDate hold the values the server returned. The Selected pair hold what
        /// the date pickers show, and the save commands compare the two pairs to decide whether to
        /// send anything.
        /// </summary>
        private DateTime? _startDate;
        private DateTime? _dueDate;
        private DateTime? _selectedStartDate;
        private DateTime? _selectedDueDate;
        /// <summary>
        /// Each date has a pair of opposite flags, set together on every change, so the view can
        /// show either the date or an empty placeholder.
        /// </summary>
        private bool _isStartDate;
        private bool _isDueDate;
        private bool _isStartDateEmpty;
        private bool _isDueDateEmpty;
        private DateTime? _estimatedTime;
        private DateTime? _loggedTime;
        private DateTime? _doneDate;
        private int _membersCount;
        private int _projectId;
        private string _description;
        private string _rawDescription;
        private string _subtaskCounter;
        private bool _isMembersCount;
        private bool _isDone;
        private string _doneColor;
        private int _boardListId;
        private string _boardListName;
        private bool _isTimerRunning;
        private bool _isEstimatedTimeEmpty;
        private bool _isLoggedTimeEmpty;
        private bool _hasMembers;
        private bool _hasNoMembers;
        private bool _isLabels;
        private bool _isLabelsEmpty;
        private string _boardListColor;
        private bool _isDescriptionDefined;
        private bool _isDescriptionNotDefined;
        private int? _timerId;
        private int _boardId;
        private TimerViewModel _currentTimer;
        private CardEditBoardListViewModel _cardEditStatusViewModel;
        private CardAssignMemberViewModel _cardAssignMembersViewModel;
        private CardEditDescriptionViewModel _cardEditDescriptionViewModel;
        private ObservableCollection<CardLabelViewModel> _cardLabels;
        private ObservableCollection<UserProfileViewModel> _members;
        /// <summary>
        /// Holds the ID of every member entry the service returned, not only the entries shown, and
        /// drives HasMembers.
        /// </summary>
        private ObservableCollection<int> _assignedMemberIds;
        private ObservableCollection<int> _assignedLabelIds;
        private string _dateTimeFormat;
        private Command _openAssignMembersPopupCommand;
        private Command _openAssignLabelsPopupCommand;
        private Command _openLookupBoardListsPopupCommand;
        private Command _openDescriptionPopupCommand;
        private Command _openCalendarPopupCommand;
        private Command _saveStartDatePopupCommand;
        private Command _saveDueDatePopupCommand;
        #endregion

        #region Public Properties

        public string Description { get => _description;
            set => SetProperty(ref _description, value); }

        public string RawDescription { get => _rawDescription;
            set => SetProperty(ref _rawDescription, value); }

        public int MembersCount { get => _membersCount;
            set => SetProperty(ref _membersCount, value); }

        public int ProjectId { get => _projectId;
            set => SetProperty(ref _projectId, value); }

        public int? TimerId { get => _timerId;
            set => SetProperty(ref _timerId, value); }

        public string SubtaskCounter { get => _subtaskCounter;
            set => SetProperty(ref _subtaskCounter, value); }

        public bool IsMembersCount { get => _isMembersCount;
            set => SetProperty(ref _isMembersCount, value); }

        public DateTime? StartDate
        {
            get { return _startDate; }
            set
            {
                SetProperty(ref _startDate, value);
            }
        }

        public DateTime? DueDate
        {
            get { return _dueDate; }
            set
            {
                SetProperty(ref _dueDate, value);

            }
        }

        public DateTime? SelectedStartDate
        {
            get { return _selectedStartDate; }
            set { SetProperty(ref _selectedStartDate, value); }
        }

        public DateTime? SelectedDueDate { get => _selectedDueDate; set => SetProperty(ref _selectedDueDate, value); }

        public DateTime? EstimatedTime { get => _estimatedTime; set => SetProperty(ref _estimatedTime, value); }
        public DateTime? LoggedTime { get => _loggedTime; set => SetProperty(ref _loggedTime, value); }

        public DateTime? DoneDate { get => _doneDate; set => SetProperty(ref _doneDate, value); }

        public TimerViewModel CurrentTimer { get => _currentTimer; set => SetProperty(ref _currentTimer, value); }
        public int BoardListId { get => _boardListId; set => SetProperty(ref _boardListId, value); }

        public string BoardListColor { get => _boardListColor; set => SetProperty(ref _boardListColor, value); }
        public string BoardListName { get => _boardListName; set => SetProperty(ref _boardListName, value); }
        public int BoardId { get => _boardId; set => SetProperty(ref _boardId, value); }

        public bool IsDescriptionDefined { get => _isDescriptionDefined; set => SetProperty(ref _isDescriptionDefined, value); }
        public bool IsDescriptionNotDefined { get => _isDescriptionNotDefined; set => SetProperty(ref _isDescriptionNotDefined, value); }
        /// <summary>
        /// Also raises DoneColor, because DoneColor is computed from this flag and would not
        /// otherwise notify the view.
        /// </summary>
        public bool IsDone { get => _isDone; 
            set 
            {
                SetProperty(ref _isDone, value);
                OnPropertyChanged(nameof(DoneColor));
            }
        }


        public string DoneColor
        { 
            // Reads the colour from the application resources on each get. A done card gets the
            // accent colour and any other card the inactive text colour, both as hex strings.
            get => (IsDone) ? ((Color)Application.Current.Resources["AccentColor"]).ToHex() : ((Color)Application.Current.Resources["TextInactiveColor"]).ToHex();
            set 
            { 
                SetProperty(ref _doneColor, value); 
            } 
        }

        public bool IsTimerRunning { get => _isTimerRunning; set => SetProperty(ref _isTimerRunning, value); }
        public bool HasMembers { get => _hasMembers; set => SetProperty(ref _hasMembers, value); }
        public bool HasNoMembers { get => _hasNoMembers; set => SetProperty(ref _hasNoMembers, value); }
        public bool IsLabels { get => _isLabels; set => SetProperty(ref _isLabels, value); }
        public bool IsLabelsEmpty { get => _isLabelsEmpty; set => SetProperty(ref _isLabelsEmpty, value); }
        public bool IsStartDateEmpty { get => _isStartDateEmpty; set => SetProperty(ref _isStartDateEmpty, value); }
        public bool IsDueDateEmpty { get => _isDueDateEmpty; set => SetProperty(ref _isDueDateEmpty, value); }
        public bool IsStartDate { get => _isStartDate; set => SetProperty(ref _isStartDate, value); }
        public bool IsDueDate { get => _isDueDate; set => SetProperty(ref _isDueDate, value); }
        public bool IsEstimatedTimeEmpty { get => _isEstimatedTimeEmpty; set => SetProperty(ref _isEstimatedTimeEmpty, value); }
        public bool IsLoggedTimeEmpty { get => _isLoggedTimeEmpty; set => SetProperty(ref _isLoggedTimeEmpty, value); }
        public ObservableCollection<CardLabelViewModel> Labels { get => _cardLabels; set => SetProperty(ref _cardLabels, value); }
        public ObservableCollection<UserProfileViewModel> Members { get => _members; set => SetProperty(ref _members, value); }

        public ObservableCollection<int> AssignedMemberIds { get => _assignedMemberIds; set => SetProperty(ref _assignedMemberIds, value); }
        public ObservableCollection<int> AssignedLabelIds { get => _assignedLabelIds; set => SetProperty(ref _assignedLabelIds, value); }
        public string DateTimeFormat { get => _dateTimeFormat; set => SetProperty(ref _dateTimeFormat, value); }
        public CardEditBoardListViewModel CardEditStatusViewModel { get => _cardEditStatusViewModel; set=> SetProperty(ref _cardEditStatusViewModel, value); }
        public CardAssignMemberViewModel CardAssignMemberViewModel { get => _cardAssignMembersViewModel; set=> SetProperty(ref _cardAssignMembersViewModel, value); }
        public CardEditDescriptionViewModel CardEditDescriptionViewModel { get => _cardEditDescriptionViewModel; set=> SetProperty(ref _cardEditDescriptionViewModel, value); }

        #endregion
        #region Constructor
        public CardInformationViewModel(ICardService cardService,
                                        IProjectBoardCardMemberService projectBoardCardMemberService,
                                        INavigationService navigationService)
        {
            _cardService = cardService;
            _projectBoardCardMemberService = projectBoardCardMemberService;
            _navigationService = navigationService;
            // The collections are created here so that the hub handlers and ReloadCardMembers can
            // work on them before any card has been loaded.
            Labels = new ObservableCollection<CardLabelViewModel>();
            Members = new ObservableCollection<UserProfileViewModel>();
            AssignedMemberIds = new ObservableCollection<int>();
            AssignedLabelIds = new ObservableCollection<int>();
            OpenLookupBoardListsPopupCommand = new Command(ExecuteOpenLookupBoardListsPopup);
            OpenDescriptionPopupCommand = new Command(ExecuteOpenDescriptionPopup);
            OpenAssignMembersPopupCommand = new Command(ExecuteOpenAssignMembersPopup);
            OpenAssignLabelsPopupCommand = new Command(ExecuteOpenAssignLabelsPopup);
            OpenCalendarPopupCommand = new Command(ExecuteOpenCalendarPopup);
            SaveStartDatePopupCommand = new Command(ExecuteSaveStartDatePopup);
            SaveDueDatePopupCommand = new Command(ExecuteSaveDueDatePopup);
            UpdateMarkAsDoneCommand = new AsyncCommand(ExecuteUpdateMarkAsDone);

            // Every subscription names CardEditViewModel as the sender type, so only messages sent
            // under these names by that type reach these handlers.
            MessagingCenter.Subscribe<CardEditViewModel, Card>(this, "CardMarkedAsDone", ManageMarkAsDone);
            MessagingCenter.Subscribe<CardEditViewModel, Card>(this, "CardMarkedAsNotDone", ManageMarkAsNotDone);
            MessagingCenter.Subscribe<CardEditViewModel>(this, "CardTimerStopped", ManageTimerStop);
            MessagingCenter.Subscribe<CardEditViewModel>(this, "CardTimerStarted", ManageTimerStart);
            // Selecting the information tab is what loads a card into this instance; until then
            // the properties keep their constructor values.
            MessagingCenter.Subscribe<CardEditViewModel, Card>(this, "CardInformationTabSelected", LoadInformation);
            MessagingCenter.Subscribe<CardEditViewModel>(this, "RefreshCardInformations", RefreshCardInformations);
        }
        #endregion

        #region Methods
        private void RefreshCardInformations(CardEditViewModel cardEditViewModel)
        {
            // Runs the hub handler registration, which adds this card's event handlers to both hub
            // proxies.
            InitializeSignalR();
        }

        private void LoadInformation(CardEditViewModel cardEditViewModel, Card card)
        {
            var cardMapper = new CardMapper();
            // The mapper fills this instance from the card; the project ID and the running timer
            // are then taken from the sender.
            cardMapper.MapModelToInformationViewModel(card, this);
            ProjectId = cardEditViewModel.ProjectId;
            // When the condition holds, the sender's CurrentCardTimer becomes the shown timer and
            // the timer is marked as running.
            if (TimerId != 0)
            {
                CurrentTimer = cardEditViewModel.CurrentCardTimer;
                IsTimerRunning = true;
            }
        }

        private void ManageTimerStart(CardEditViewModel cardEditViewModel)
        {
            CurrentTimer = cardEditViewModel.CurrentCardTimer;
            // TimerId follows the new timer's ID, so a later LoadInformation finds a timer
            // present.
            TimerId = cardEditViewModel.CurrentCardTimer.ID;
            IsTimerRunning = true;
            _navigationService.DisplayMessage(AppStrings.TimerStartedSuccessfully);
        }

        private void ManageTimerStop(CardEditViewModel cardEditViewModel)
        {
            CurrentTimer = null;
            TimerId = null;
            IsTimerRunning = false;
            _navigationService.DisplayMessage(AppStrings.TimerStoppedSuccessfully);

        }

        /// <summary>
        /// Also called right after a successful MarkAsDone with a null sender, so it must not use
        /// its first parameter. card.BoardList must not be null, because the list title and colour
        /// are read from it.
        /// </summary>
        private void ManageMarkAsDone(CardEditViewModel cardEditViewModel, Card card)
        {
            IsDone = true;
            BoardListId = card.BoardListId;
            BoardListName = card.BoardList.Title;
            BoardListColor = card.BoardList.Color;
        }

        /// <summary>
        /// Mirror of ManageMarkAsDone with IsDone false; it is also called with a null sender after
        /// MarkAsNotDone.
        /// </summary>
        private void ManageMarkAsNotDone(CardEditViewModel cardEditViewModel, Card card)
        {
            IsDone = false;
            BoardListId = card.BoardListId;
            BoardListName = card.BoardList.Title;
            BoardListColor = card.BoardList.Color;
        }

        /// <summary>
        /// Derives both label flags from AssignedLabelIds, not from Labels, so callers must update
        /// the ID list before calling it.
        /// </summary>
        private void ManageLabelPlaceholderVisibility()
        {
            IsLabels = AssignedLabelIds.Count > 0;
            IsLabelsEmpty = !IsLabels;
        }

        /// <summary>
        /// Fetches the card's member entries and rebuilds the avatar row. With more than five
        /// entries, only four are shown and MembersCount holds the number hidden; otherwise all are
        /// shown and MembersCount is the total.
        /// </summary>
        private async Task ReloadCardMembers(int cardId)
        {
            var userProfileMapper = new UserProfileMapper();
            IsBusy = true;
            var response = await _projectBoardCardMemberService.GetProjectBoardCardMembers(cardId);
            if (response.IsSuccess)
            {
                var counterMember = response.Value.Count();
                IsMembersCount = counterMember > 5;

                if (response.Value.Any())
                {
                    // Example with 7 entries: IsMembersCount is true, MembersCount is 3 and 4 are
                    // taken. With 5 entries: IsMembersCount is false, MembersCount is 5 and all 5
                    // are taken.
                    MembersCount = (counterMember > 5) ? counterMember - 4 : counterMember;
                    int outCounterMember = (counterMember > 5) ? 4 : counterMember;
                    // The first entries in the service's order are taken before sorting, so the
                    // sort by entry ID, highest first, only reorders those already chosen for
                    // display.
                    var usersList = response.Value
                                            .Take(outCounterMember)
                                            .Select(m => new LookupCardAssignMemberViewModel
                                            {
                                                ID = m.ID,
                                                Member = userProfileMapper.MapModelToUserProfileViewModel(m.Member)
                                            }).OrderByDescending(z => z.ID)
                                            .Select(upvm => upvm.Member);
                    Members = new ObservableCollection<UserProfileViewModel>(usersList);
                }
                // The ID list is rebuilt from every entry, including any beyond the four shown, so
                // HasMembers reflects the full count.
                AssignedMemberIds.Clear();
                foreach (var member in response.Value.Select(x => x.ID))
                {
                    AssignedMemberIds.Add(member);
                }
                // The paired flag is set to the exact opposite, so the view can show either the
                // members row or its placeholder.
                HasMembers = AssignedMemberIds.Count > 0;
                HasNoMembers = !HasMembers;
            }
            else
            {
                _navigationService.DisplayMessage(response.GetErrorMessages());
            }
            IsBusy = false;
        }

        /// <summary>
        /// Needs both the board hub and the project hub; if either proxy is missing, no handler is
        /// registered. The generic arguments of each registration must match what the server sends
        /// for that event name, since the client converts the arguments to those types.
        /// </summary>
        protected override void InitializeSignalR()
        {
            IHubProxy lanrinexHub = SignalRClient.GetLanrinexHub(SignalRClient.HubName.Board);
            IHubProxy lanrinexLabelHub = SignalRClient.GetLanrinexHub(SignalRClient.HubName.Project);
            if (lanrinexHub == null || lanrinexLabelHub == null) { return; }

            lanrinexHub.On<int, int, string>("projectBoardCardDescriptionModified", (id, version, description) => 
                { CardDescriptionModified(id, version, description); });

            lanrinexHub.On<int, int, DateTime?>("projectBoardCardPlannedStartDateModified", (id, version, plannedStartDate) => 
                { CardPlannedStartDateModified(id, version, plannedStartDate); });

            lanrinexHub.On<int, int, DateTime?, DateTime?>("projectBoardCardPlannedEndDateModified", (id, projectBoardCardVersion, plannedEndDate, doneDate) => 
                { CardPlannedEndDateModified(id, projectBoardCardVersion, plannedEndDate, doneDate); });

            lanrinexHub.On<int, int, DateTime?, DateTime?, bool?>("projectBoardCardDoneDateModified", (id, version, plannedEndDate, doneDate, modifyStartDate) => 
                { CardDoneDateModified(id, version, plannedEndDate, doneDate, modifyStartDate); });

            // The new card order is received as a plain object, because the handler does not read
            // its shape.
            lanrinexHub.On<int, int, object, string, string>("projectBoardCardMovedTo", (id, boardListId, cardsNewOrder, boardListColor, boardListTitle) =>
                { CardBoardListModified(id, boardListId, cardsNewOrder,boardListColor, boardListTitle); });

            lanrinexHub.On<int, int, string, string, int>("projectBoardCardProjectLabelAssigned", (id, projectLabelId, labelName, displayColor, version) =>
                {CardProjectLabelAssigned(id, projectLabelId, labelName, displayColor, version); });

            lanrinexHub.On<int, int>("ProjectBoardCardProjectLabelUnassigned", (id, projectLabelId) =>
                { CardProjectLabelUnassigned(id, projectLabelId); });

            // This one event comes from the project hub and carries no card ID, so its handler
            // matches by label ID instead.
            lanrinexLabelHub.On<int, string, string, int>("projectBoardCardProjectLabelModified", (projectLabelId, labelName, displayColor, version) =>
                { CardProjectLabelModified(projectLabelId, labelName, displayColor, version); });

            lanrinexHub.On<int, int, string>("ProjectBoardListTitleEdited", (projectBoardListId, projectBoardListVersion, title) =>
                { CardProjectBoardListTitleEdited(projectBoardListId, projectBoardListVersion, title); });

            lanrinexHub.On<int, int, string>("ProjectBoardListBackgroundColorEdited", (projectBoardListId, projectBoardListVersion, backgroundColor) =>
                { CardProjectBoardListBackgroundColorEdited(projectBoardListId, projectBoardListVersion, backgroundColor); });

            // All three member events ignore their payload and reload the members from the
            // service, so the view shows the server's full list however the change was reported.
            lanrinexHub.On<int, string>("projectBoardCardMemberChange", (id, memberHtml) =>
                { CardBoardMemberChanged(id); });
            lanrinexHub.On<int, object>("projectBoardCardMemberAssigned", (id, member) =>
                { CardBoardMemberChanged(id); });
            lanrinexHub.On<int, object>("projectBoardCardMemberUnassigned", (id, member) =>
                { CardBoardMemberChanged(id); });
        }

        /// <summary>
        /// Matches by board list ID rather than card ID, so an edit to the list this card sits in
        /// updates its badge; no version is checked.
        /// </summary>
        private void CardProjectBoardListBackgroundColorEdited(int projectBoardListId, int projectBoardListVersion, string backgroundColor)
        {
            if (BoardListId == projectBoardListId) { BoardListColor = backgroundColor; }
        }

        private void CardProjectBoardListTitleEdited(int projectBoardListId, int projectBoardListVersion, string title )
        {
            if (BoardListId == projectBoardListId) { BoardListName = title; }
        }

        /// <summary>
        /// Accepts an equal or newer version. Example: with Version 4 held, an event of version 4
        /// applies and version 3 is ignored. Any description received, even an empty one, sets the
        /// description flag to defined.
        /// </summary>
        private void CardDescriptionModified(int id, int version, string description)
        {
            if (id == ID && Version <= version)
            {
                Description = description;
                Version = version;
                IsDescriptionDefined = true;
                IsDescriptionNotDefined = !IsDescriptionDefined;
            }
        }

        /// <summary>
        /// Same version rule as the description. A null date clears the start date and switches the
        /// flags to the empty placeholder.
        /// </summary>
        private void CardPlannedStartDateModified(int id, int version, DateTime? plannedStartDate)
        {
            if (id == ID && Version <= version)
            {
                StartDate = plannedStartDate;
                Version = version;
                IsStartDate = StartDate.HasValue;
                IsStartDateEmpty = !StartDate.HasValue;
            }
        }

        /// <summary>
        /// Same version rule, applied to the due date and its flags.
        /// </summary>
        private void CardPlannedEndDateModified(int id, int version, DateTime? plannedEndDate, DateTime? doneDate)
        {
            if (id == ID && Version <= version)
            {
                DueDate = plannedEndDate;
                Version = version;
                IsDueDate = DueDate.HasValue;
                IsDueDateEmpty = !DueDate.HasValue;
            }
        }

        /// <summary>
        /// Uses a strict version check, unlike the other card handlers here: with Version 4 held,
        /// only an event of version 5 or more applies. It then sends CardStatusChanged so
        /// subscribers learn that the done state may have changed.
        /// </summary>
        private void CardDoneDateModified(int id, int version, DateTime? plannedEndDate, DateTime? doneDate, bool? modifyStartDate)
        {
            if (id == ID && Version < version)
            {
                Version = version;
                IsDone = doneDate.HasValue;
                MessagingCenter.Send(this, "CardStatusChanged");
            }
        }

        /// <summary>
        /// No version check here: the latest event received decides the list ID, name and colour.
        /// </summary>
        private void CardBoardListModified(int id, int boardListId, object cardsNewOrder, string boardListColor, string boardListTitle)
        {
            if (id == ID) {
                BoardListId = boardListId;
                BoardListName = boardListTitle;
                BoardListColor = boardListColor;
            }
        }

        /// <summary>
        /// The reload is queued on the main thread because it replaces Members and edits
        /// AssignedMemberIds, which the view binds to. It is started without being awaited, so this
        /// handler returns at once.
        /// </summary>
        private void CardBoardMemberChanged(int cardId)
        {
            if (cardId == ID)
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    ReloadCardMembers(cardId).FireAndForgetSafeAsync();
                });
            }
        }

        /// <summary>
        /// A label already in Labels is skipped, so a repeated event adds no duplicate and leaves
        /// Version unchanged. The ID goes into AssignedLabelIds before the placeholder flags are
        /// recomputed from that list.
        /// </summary>
        private void CardProjectLabelAssigned(int id, int projectLabelId, string labelName, string displayColor, int version)
        {
            if (id == ID)
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    if (!Labels.Any(x => x.ID == projectLabelId))
                    {
                        Labels.Add(new CardLabelViewModel() 
                        {
                            ID = projectLabelId, Name = labelName, DisplayColor = displayColor
                        }) ;
                        AssignedLabelIds.Add(projectLabelId);
                        ManageLabelPlaceholderVisibility();
                        Version = version;
                    }
                });
            }
        }

        /// <summary>
        /// Only an unassign event for this card removes the label from this view. If the label is
        /// missing, null is passed to Labels.Remove, which changes nothing. The default 0 is passed
        /// to AssignedLabelIds.Remove in the same case.
        /// </summary>
        private void CardProjectLabelUnassigned(int id, int projectLabelId)
        {
            if (id == ID)
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    Labels.Remove(Labels.Where(x => x.ID == projectLabelId).FirstOrDefault());
                    AssignedLabelIds.Remove(AssignedLabelIds.Where(x => x == projectLabelId).FirstOrDefault());
                    ManageLabelPlaceholderVisibility();
                });
            }
        }

        /// <summary>
        /// Looks the label up by its label ID among the labels held here; an event for a label this
        /// card does not hold changes nothing.
        /// </summary>
        private void CardProjectLabelModified( int projectLabelId, string labelName, string displayColor, int version )
        {
            var itemLabel = Labels.Where(x => x.ID == projectLabelId).FirstOrDefault();
            if (itemLabel != null)
            {
                itemLabel.DisplayColor = displayColor;
                itemLabel.Name = labelName;
            }
        }

        private void ExecuteOpenAssignMembersPopup()
        {
            _navigationService.DisplayPopup(TargetPopup.CardMembers, this);
        }

        public Command OpenAssignMembersPopupCommand { get => _openAssignMembersPopupCommand; set => SetProperty(ref _openAssignMembersPopupCommand, value); }

        private void ExecuteOpenAssignLabelsPopup()
        {
            _navigationService.DisplayPopup(TargetPopup.CardLabels, this);
        }
        public Command OpenAssignLabelsPopupCommand { get => _openAssignLabelsPopupCommand; set => SetProperty(ref _openAssignLabelsPopupCommand, value); }

        public Command OpenLookupBoardListsPopupCommand { get => _openLookupBoardListsPopupCommand; set => SetProperty(ref _openLookupBoardListsPopupCommand, value); }
        /// <summary>
        /// The board list popup also receives the card and board IDs, along with this instance,
        /// which implements the listener that OnBoardListSelected serves.
        /// </summary>
        private void ExecuteOpenLookupBoardListsPopup()
        {
            _navigationService.DisplayPopup(TargetPopup.LookupBoardLists, this, ID, BoardId);
        }

        public Command OpenDescriptionPopupCommand { get => _openDescriptionPopupCommand; set => SetProperty(ref _openDescriptionPopupCommand, value); }
        private void ExecuteOpenDescriptionPopup()
        {
            _navigationService.DisplayPopup(TargetPopup.CardDescription, this);
        }

        /// <summary>
        /// The command parameter must be the DatePicker itself; giving it focus opens the
        /// platform's date dialog.
        /// </summary>
        private void ExecuteOpenCalendarPopup(object commandParameter)
        {
            ((DatePicker)commandParameter).Focus();
        }

        public Command OpenCalendarPopupCommand { get => _openCalendarPopupCommand; set => SetProperty(ref _openCalendarPopupCommand, value); }

        /// <summary>
        /// The parameter "clear" empties the selection first, so a clear goes through the same
        /// comparison and save as a picked date.
        /// </summary>
        private async void ExecuteSaveStartDatePopup(object parameter)
        {
            if (parameter.ToString().Equals("clear"))
            {
                SelectedStartDate = null;
            }
            // Skips the call when nothing changed: both dates empty, or both set to the same
            // moment. Example: an empty StartDate with a picked date goes on to save, while a
            // clear when StartDate is already empty returns here.
            if ((SelectedStartDate == null && StartDate == null) || (SelectedStartDate != null && StartDate != null && SelectedStartDate.Value == StartDate.Value)) return;
            IsBusy = true;
            // The date goes out in the sortable ISO form, whatever the device culture, and null is
            // sent when there is none. Only the date the server returns is kept, so the view
            // shows what was stored.
            var response = await _cardService.EditPlannedStartDate(ID, SelectedStartDate?.ToString("s"));
            if (response.IsSuccess)
            {
               
                StartDate = response.Value.StartDate;
                IsStartDate = StartDate.HasValue;
                IsStartDateEmpty = !StartDate.HasValue;
            }
            else
            {
                _navigationService.DisplayMessage(response.GetErrorMessages());
            }
            IsBusy = false;
        } 
        public Command SaveStartDatePopupCommand { get => _saveStartDatePopupCommand; set => SetProperty(ref _saveStartDatePopupCommand, value); }
        /// <summary>
        /// Same flow as the start date: clearing sends null and removes the due date.
        /// </summary>
        private async void ExecuteSaveDueDatePopup(object parameter)
        {
            if (parameter.ToString().Equals("clear"))
            {
                SelectedDueDate = null;
            }
            if ((SelectedDueDate == null && DueDate == null) || (SelectedDueDate != null && DueDate != null && SelectedDueDate.Value == DueDate.Value)) return;
            IsBusy = true;
            var response = await _cardService.EditDueDate(ID, SelectedDueDate?.ToString("s"));
            if (response.IsSuccess)
            {
                DueDate = response.Value.DueDate;
                IsDueDate = DueDate.HasValue;
                IsDueDateEmpty = !DueDate.HasValue;
            }
            else
            {
                _navigationService.DisplayMessage(response.GetErrorMessages());
            }
            IsBusy = false;
        }
        public Command SaveDueDatePopupCommand { get => _saveDueDatePopupCommand; set => SetProperty(ref _saveDueDatePopupCommand, value); }

        public AsyncCommand UpdateMarkAsDoneCommand { get => _updateMarkAsDoneCommand; set => SetProperty(ref _updateMarkAsDoneCommand, value); }
        private AsyncCommand _updateMarkAsDoneCommand;
        /// <summary>
        /// The current IsDone decides which call is made, so each run switches the card's state on
        /// the server. On success, the returned card supplies the board list through the same
        /// handlers the messages use, called with a null sender.
        /// </summary>
        private async Task ExecuteUpdateMarkAsDone()
        {
            IsBusy = true;
            if (!IsDone)
            {
                var responseMark = await _cardService.MarkAsDone(ID);
                if (responseMark.IsSuccess)
                {
                    _navigationService.DisplayMessage(AppStrings.ProjectBoardCardUpdatedMarkAsDoneSuccessfully);
                    ManageMarkAsDone(null, responseMark.Value);
                }
                else
                {
                    _navigationService.DisplayMessage(responseMark.GetErrorMessages());
                }
            }
            else
            {
                var responseMark = await _cardService.MarkAsNotDone(ID);
                if (responseMark.IsSuccess)
                {
                    IsDone = false;
                    _navigationService.DisplayMessage(AppStrings.ProjectBoardCardUpdatedMarkAsNotDoneSuccessfully);
                    ManageMarkAsNotDone(null, responseMark.Value);
                }
                else
                {
                    _navigationService.DisplayMessage(responseMark.GetErrorMessages());
                }
            }
            IsBusy = false;
        }

        /// <summary>
        /// The card passed in, not the chosen list, decides IsDone through its done date.
        /// CardStatusChanged is then sent so that other subscribers can refresh.
        /// </summary>
        public void OnBoardListSelected(LookupBoardListViewModel selectedLookupBoardListViewModel, Card card)
        {
            BoardListId = selectedLookupBoardListViewModel.ID;
            BoardListName = selectedLookupBoardListViewModel.Name;
            BoardListColor = selectedLookupBoardListViewModel.Color;
            BoardListName = selectedLookupBoardListViewModel.Name;
            BoardListId = selectedLookupBoardListViewModel.ID;
            IsDone = card.DoneDate.HasValue;
            MessagingCenter.Send<CardInformationViewModel> (this, "CardStatusChanged");
        }

        #endregion

    }
}
