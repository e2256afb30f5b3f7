/*
 * Keeps a list of the current user's cards, grouped either by due-date bucket or by project, and
 * keeps that list current. The constructor starts loading, and pull-to-refresh, view switches and
 * reload messages start it again. Each load resets paging, fetches page 1 through ICardService and
 * rebuilds GroupedWorkspaceCards, and ThresholdReached appends later pages. While cards load,
 * their boards and projects are registered with SignalR hubs, and the handlers wired in
 * InitializeSignalR patch the loaded groups in place. Collection changes are posted to the main
 * thread, and IsBusy is shared by loading, card selection and paging so that they do not overlap.
 */
using Autofac;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Lanrinex.Mappers;
using Lanrinex.Models;
using Lanrinex.Resources;
using Lanrinex.Services;
using Lanrinex.Services.Interfaces;
using Lanrinex.Support;
using Lanrinex.Support.EventToCommand;
using Xamarin.Essentials;
using Xamarin.Forms;
using Microsoft.AspNet.SignalR.Client;
using Newtonsoft.Json;
using static Lanrinex.Support.LanrinexHelper;

namespace Lanrinex.ViewModels
{
    public class WorkspaceViewModel : BaseViewModel
    {
        private readonly ICardService _cardService;
        private readonly INavigationService _navigationService;
        private readonly IUserCompanyPreferenceService _userCompanyPreferenceService;
        private bool _displayNoData;
        private bool _isRefreshing;
        /// <summary>
        /// The chosen grouping, read from the saved user-company preferences in the constructor.
        /// Every load and most hub handlers branch on it.
        /// </summary>
        private UserCompanyPreference.WorkspaceViewType _workspaceView;
        /// <summary>
        /// Size of the most recently loaded page. It is reset to 0 on each full reload, so paging
        /// stays off until a page of 20 arrives.
        /// </summary>
        private int _lastLoadedCount;
        /// <summary>
        /// Page number sent with the next GetUserCards call. It is reset to 1 by
        /// InitializeWorkspaceCardsList and raised only after a successful response.
        /// </summary>
        private int _nextPageToLoad;
        private ObservableCollection<GroupedWorkspaceCardViewModel> _groupedWorkspaceCards;
        private AsyncCommand<WorkspaceCardViewModel> _selectWorkspaceCardCommand;
        private Command _refreshWorkspaceCardsCommand;
        private Command _dateViewCommand;
        private Command _projectViewCommand;
        private RelayCommand _addCardCommand;
        private AsyncCommand _thresholdReachedCommand;
        private AsyncCommand _actionSheetCommand;

        /// <summary>
        /// The refresh command sets this false as soon as it has started a reload, not when the
        /// reload finishes.
        /// </summary>
        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => SetProperty(ref _isRefreshing, value);
        }
        /// <summary>
        /// Becomes true only when page 1 comes back empty or fails, and false whenever a page has
        /// cards.
        /// </summary>
        public bool DisplayNoData
        {
            get => _displayNoData;
            set => SetProperty(ref _displayNoData, value);
        }

        /// <summary>
        /// Setting this does not reload anything. SwitchDateView and SwitchProjectView start the
        /// reload and save the preference themselves.
        /// </summary>
        public UserCompanyPreference.WorkspaceViewType WorkspaceView
        {
            get => _workspaceView;
            set => SetProperty(ref _workspaceView, value);
        }

        /// <summary>
        /// The instance is set once in the constructor. Loads and RefreshGroups clear and refill
        /// its contents rather than replacing it.
        /// </summary>
        public ObservableCollection<GroupedWorkspaceCardViewModel> GroupedWorkspaceCards
        {
            get => _groupedWorkspaceCards;
            set => SetProperty(ref _groupedWorkspaceCards, value);
        }

        /// <summary>
        /// WorkspaceView must be set before the first load is started, because LoadWorkspaceCards
        /// passes it to the service and groups by it. The load is fire-and-forget, so the
        /// constructor returns before any cards arrive.
        /// </summary>
        public WorkspaceViewModel(ICardService cardService, INavigationService navigationService, IUserCompanyPreferenceService userCompanyPreferenceService)
        {
            _cardService = cardService;
            _navigationService = navigationService;
            _userCompanyPreferenceService = userCompanyPreferenceService;

            SelectWorkspaceCardCommand = new AsyncCommand<WorkspaceCardViewModel>(ExecuteSelectWorkspaceCard, CanExecuteSelectWorkspaceCard);
            DateViewCommand = new Command(SwitchDateView);
            ProjectViewCommand = new Command(SwitchProjectView);
            AddCardCommand = new RelayCommand(AddCardEntry);
            GroupedWorkspaceCards = new ObservableCollection<GroupedWorkspaceCardViewModel>();
            WorkspaceView = GetCurrentUserCompanyPreferences().WorkspaceView;
            // Pull-to-refresh. While another operation holds IsBusy the request is dropped and
            // only the indicator is reset. Otherwise a full reload is started and the indicator is
            // reset at once, without waiting for the load.
            RefreshWorkspaceCardsCommand = new Command(() =>
            {
                if (IsBusy)
                {
                    IsRefreshing = false;
                    return;
                }

                TaskUtilities.FireAndForgetSafeAsync(InitializeWorkspaceCardsList());
                IsRefreshing = false;
            });
            ThresholdReachedCommand = new AsyncCommand(ThresholdReached, CanExecuteThresholdReached);
            ActionSheetCommand = new AsyncCommand(ActionSheetTriggered, CanExecuteActionSheet);

            // A ReloadCards message from the card edit or card create view model triggers a full
            // reload. The App messages re-wire SignalR and reload, or open a card from a
            // notification.
            MessagingCenter.Subscribe<Cards.CardEditViewModel>(this, "ReloadCards", ReloadCardsFromCardEdit);
            MessagingCenter.Subscribe<Cards.CardCreateViewModel>(this, "ReloadCards", ReloadCardsFromCardCreate);
            MessagingCenter.Subscribe<App>(this, "RefreshWorkSpace", RefreshWorkSpace);
            MessagingCenter.Subscribe<App, NotificationMessageData>(this, "RedirectForNotificationSystem", RedirectForNotificationSystem);
            TaskUtilities.FireAndForgetSafeAsync(InitializeWorkspaceCardsList());

        }

        /// <summary>
        /// Opens the card named in a notification. A comment mention lands on the Discussion tab
        /// and a task assignment lands on the card info tab; any other notification type does
        /// nothing. It is async void because MessagingCenter callbacks return void.
        /// </summary>
        private async void RedirectForNotificationSystem(App arg1, NotificationMessageData data)
        {
            switch (data.NotificationType)
            {
                case NotificationCenterType.CommentMention:
                    await _navigationService.NavigateToPage(TargetPage.CardEdit, true, data.EntityId, CardEditSelectIndex.Discussion);
                    break;
                case NotificationCenterType.AssignedToTask:
                    await _navigationService.NavigateToPage(TargetPage.CardEdit, true, data.EntityId, CardEditSelectIndex.CardInfo);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Hub handlers are re-wired before the reload, so events for the boards and projects
        /// registered during the reload have handlers.
        /// </summary>
        private void RefreshWorkSpace(App app)
        {
            InitializeSignalR();
            TaskUtilities.FireAndForgetSafeAsync(InitializeWorkspaceCardsList());
        }

        private void ReloadCardsFromCardCreate(Cards.CardCreateViewModel cardCreateViewModel)
        {
            TaskUtilities.FireAndForgetSafeAsync(InitializeWorkspaceCardsList());
        }

        private void ReloadCardsFromCardEdit(Cards.CardEditViewModel cardEditViewModel)
        {
            TaskUtilities.FireAndForgetSafeAsync(InitializeWorkspaceCardsList());
        }

        /// <summary>
        /// Full reload. Paging restarts at page 1 and the company hub registration is renewed. Page
        /// 1 is fetched before the list is cleared, so the old groups stay visible while the
        /// request runs. If page 1 fails or is empty the list ends up empty, because
        /// LoadWorkspaceCards then returns an empty set.
        /// </summary>
        private async Task InitializeWorkspaceCardsList()
        {
            _nextPageToLoad = 1;
            _lastLoadedCount = 0;
            await RegisterCompany(GetCurrentCompany().ID, GetCurrentUser().Email);

            var cachedLoadedCards = await LoadWorkspaceCards(_nextPageToLoad);
            GroupedWorkspaceCards.Clear();

            foreach (var card in cachedLoadedCards)
            {
                GroupedWorkspaceCards.Add(card);
            }
        }

        /// <summary>
        /// Fetches one page and turns it into groups without touching GroupedWorkspaceCards;
        /// callers decide whether to replace or merge. Groups come out in the order their first
        /// card appears in the response, not in the order RefreshGroups sorts them. IsBusy is held
        /// for the whole call, including the SignalR registrations, and is released in finally even
        /// if the request or a registration throws.
        /// </summary>
        private async Task<ObservableCollection<GroupedWorkspaceCardViewModel>> LoadWorkspaceCards(int pageToLoad)
        {
            try
            {
                IsBusy = true;
                var workspaceCardMapper = new CardMapper();
                var response = await _cardService.GetUserCards(pageToLoad, WorkspaceView);

                if (response.IsSuccess)
                {
                    // Advanced only on success, so after a failed request the same page is asked
                    // for again.
                    _nextPageToLoad++;
                    // Every page updates this, so an empty page stops further paging.
                    _lastLoadedCount = response.Value.Count;
                    if (response.Value.Any())
                    {
                        DisplayNoData = false;
                        // Bounds of the later-this-week bucket: from the day after tomorrow up to
                        // the next Saturday on or after it. On a Wednesday, firstDate is Friday
                        // and (6 - 5 + 7) % 7 = 1, so lastDate is Saturday. On a Friday, firstDate
                        // is Sunday and (6 - 0 + 7) % 7 = 6, so lastDate is the following
                        // Saturday.
                        var firstDate = DateTime.Today.AddDays(2);
                        int daysUntilSaturday = ((int) DayOfWeek.Saturday - (int) firstDate.DayOfWeek + 7) % 7;
                        var lastDate = firstDate.AddDays(daysUntilSaturday);

                        // Date view only: the bucket is stored on each card because the grouping
                        // key below reads CardDateType.
                        if (WorkspaceView == UserCompanyPreference.WorkspaceViewType.Date)
                        {
                            foreach (var card in response.Value)
                            {
                                card.CardDateType = GetCardDateType(card.DueDate, firstDate, lastDate);
                            }
                        }

                        // The key is the project name in project view and the CardDateType number
                        // as text in date view. Those text keys are parsed back to int below for
                        // group IDs and headings.
                        var groupedResults = response.Value.GroupBy(x =>
                        {
                            return WorkspaceView == UserCompanyPreference.WorkspaceViewType.Project ? x.BoardList.ProjectName : ((int) x.CardDateType).ToString();
                        });

                        var groupToReturn = new ObservableCollection<GroupedWorkspaceCardViewModel>();
                        foreach (var group in groupedResults)
                        {
                            // A group is created once per key. In date view its ID is the bucket
                            // number and its colour comes from the first card's due date; every
                            // card in the group shares the bucket, so any card would give the same
                            // colour. In project view its ID is the first card's project id, or 0
                            // when that is null, and its colour is that card's project colour.
                            if (!groupToReturn.Any(x => WorkspaceView == UserCompanyPreference.WorkspaceViewType.Date ? x.ID == Int32.Parse(group.Key) : x.Name == group.Key))
                            {
                                groupToReturn.Add(new GroupedWorkspaceCardViewModel
                                {
                                    Color = WorkspaceView == UserCompanyPreference.WorkspaceViewType.Date ? GetGroupedWorkspaceCardColor(group.First().DueDate, firstDate, lastDate) : group.First().BoardList.ProjectColor,
                                    Name = WorkspaceView == UserCompanyPreference.WorkspaceViewType.Date ? GetGroupingTypeTitle((CardDateType) Int32.Parse(group.Key)) : group.Key,
                                    ID = WorkspaceView == UserCompanyPreference.WorkspaceViewType.Date ? (int) Enum.Parse(typeof(CardDateType), @group.Key) : @group.First().BoardList.ProjectId.GetValueOrDefault()
                                });
                            }

                            foreach (var item in group)
                            {
                                // Looks the group up by the same rule used to create it: bucket ID
                                // in date view, name in project view.
                                var cachedCard = groupToReturn.First(x => WorkspaceView == UserCompanyPreference.WorkspaceViewType.Date ? x.ID == Int32.Parse(group.Key) : x.Name == group.Key);
                                if (cachedCard != null)
                                {
                                    // The group gets its item collection here if it has none yet.
                                    if (cachedCard.GroupItems == null)
                                    {
                                        cachedCard.GroupItems = new ObservableCollection<WorkspaceCardViewModel>();
                                    }

                                    // Cards whose ID is already in the group are skipped. Each
                                    // added card's ProjectColor is overwritten with the group
                                    // colour, so in date view it holds the bucket colour. Count is
                                    // kept equal to the number of items.
                                    if (!cachedCard.GroupItems.Any(x => x.ID == item.ID))
                                    {
                                        var mappedWorkspaceCard = workspaceCardMapper.MapModelToWorkspaceViewModel(item);
                                        mappedWorkspaceCard.ProjectColor = cachedCard.Color;
                                        cachedCard.GroupItems.Add(mappedWorkspaceCard);
                                        cachedCard.Count = cachedCard.GroupItems.Count;

                                    }

                                    // Each card's board and project are registered with their hubs
                                    // so later hub events about them reach the handlers. This
                                    // happens for every card, including cards skipped as
                                    // duplicates.
                                    await RegisterBoard((int)item.BoardList.BoardId, GetCurrentUser().Email);
                                    await RegisterProject((int)item.BoardList.ProjectId, GetCurrentUser().Email);
                                }

                            }



                        }
                        return groupToReturn;
                    }
                }
                else
                {
                    // Errors are shown to the user, and execution then falls through to the empty
                    // result below.
                    _navigationService.DisplayMessage(response.GetErrorMessages());
                }

                // Reached on a failed response and on an empty page alike. Both show the no-data
                // state on the first page and return an empty set instead of null, so callers can
                // iterate it without checks.
                DisplayNoData = pageToLoad == 1;
                return new ObservableCollection<GroupedWorkspaceCardViewModel>();
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Maps a bucket to its localized heading. A value outside the six handled cases gives an
        /// empty string.
        /// </summary>
        private string GetGroupingTypeTitle(CardDateType type)
        {
            string result = string.Empty;

            switch (type)
            {
                case CardDateType.Overdue:
                    result = AppStrings.Workspace_Grouping_Title_Overdue;
                    break;
                case CardDateType.Today:
                    result = AppStrings.Workspace_Grouping_Title_Today;
                    break;
                case CardDateType.Tomorrow:
                    result = AppStrings.Workspace_Grouping_Title_Tomorrow;
                    break;
                case CardDateType.Later:
                    result = AppStrings.Workspace_Grouping_Title_LaterThisWeek;
                    break;
                case CardDateType.Upcoming:
                    result = AppStrings.Workspace_Grouping_Title_Upcoming;
                    break;
                case CardDateType.Unplanned:
                    result = AppStrings.Workspace_Grouping_Title_Unplanned;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Classifies a due date by testing, in this order: no date, before today, today, tomorrow,
        /// firstDate to lastDate, after lastDate. Every caller in this class passes the day after
        /// tomorrow as firstDate, so these ranges cover every date and only a null date reaches
        /// Unplanned. On a Wednesday, a Friday date is Later and next Monday is Upcoming. Only the
        /// date part is compared, so the time of day never changes the bucket.
        /// </summary>
        internal static CardDateType GetCardDateType(DateTime? cardDueDate, DateTime firstDate, DateTime lastDate)
        {
            if (cardDueDate != null)
            {
                // Overdue
                if (((DateTime) cardDueDate).Date < DateTime.Today)
                {
                    return CardDateType.Overdue;
                }

                // Today
                if (((DateTime) cardDueDate).Date == DateTime.Today)
                {
                    return CardDateType.Today;
                }

                // Tomorrows
                if (((DateTime) cardDueDate).Date == DateTime.Today.AddDays(1))
                {
                    return CardDateType.Tomorrow;
                }

                //Later this week
                if (((DateTime) cardDueDate).Date >= firstDate.Date && ((DateTime) cardDueDate).Date <= lastDate.Date)
                {
                    return CardDateType.Later;
                }

                // Upcoming
                if (((DateTime) cardDueDate).Date > lastDate.Date)
                {
                    return CardDateType.Upcoming;
                }
            }

            return CardDateType.Unplanned;
        }

        /// <summary>
        /// Returns a hex colour string per bucket, using the same tests in the same order as
        /// GetCardDateType. The two must change together, or a group's colour would not match its
        /// bucket. A null due date gets the last colour.
        /// </summary>
        private string GetGroupedWorkspaceCardColor(DateTime? cardDueDate, DateTime firstDate, DateTime lastDate)
        {
            if (cardDueDate != null)
            {
                // Overdue
                if (((DateTime) cardDueDate).Date < DateTime.Today)
                {
                    return "#D32F2F";
                }

                // Today
                if (((DateTime) cardDueDate).Date == DateTime.Today)
                {
                    return "#FBC02D";
                }

                // Tomorrows
                if (((DateTime) cardDueDate).Date == DateTime.Today.AddDays(1))
                {
                    return "#43A047";
                }

                //Later this week
                if (((DateTime) cardDueDate).Date >= firstDate.Date && ((DateTime) cardDueDate).Date <= lastDate.Date)
                {
                    return "#03A9F4";
                }

                // Upcoming
                if (((DateTime) cardDueDate).Date > lastDate.Date)
                {
                    return "#90A4AE";
                }
            }

            return "#999999";
        }
        public AsyncCommand<WorkspaceCardViewModel> SelectWorkspaceCardCommand
        {
            get => _selectWorkspaceCardCommand;
            set => SetProperty(ref _selectWorkspaceCardCommand, value);
        }

        /// <summary>
        /// Disabled for a null card and while a load or another action holds IsBusy.
        /// </summary>
        private bool CanExecuteSelectWorkspaceCard(WorkspaceCardViewModel selectedWorkspaceCard)
        {
            return selectedWorkspaceCard != null && !IsBusy;
        }

        /// <summary>
        /// Opens the selected card on its info tab. IsBusy is held until navigation completes,
        /// which blocks paging and a second selection in the meantime. It is released even if
        /// navigation throws.
        /// </summary>
        private async Task ExecuteSelectWorkspaceCard(WorkspaceCardViewModel selectedWorkspaceCard)
        {
            try
            {
                IsBusy = true;
                if (selectedWorkspaceCard != null)
                {
                    await _navigationService.NavigateToPage(TargetPage.CardEdit, true, selectedWorkspaceCard.ID, CardEditSelectIndex.CardInfo);
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Clears the list before reloading. InitializeWorkspaceCardsList on its own keeps the old
        /// groups until page 1 has arrived.
        /// </summary>
        private void RefreshWorkspaceCards()
        {
            GroupedWorkspaceCards.Clear();
            TaskUtilities.FireAndForgetSafeAsync(InitializeWorkspaceCardsList());
        }

        public Command RefreshWorkspaceCardsCommand
        {
            get => _refreshWorkspaceCardsCommand;
            set => SetProperty(ref _refreshWorkspaceCardsCommand, value);
        }

        /// <summary>
        /// Puts the new grouping into the current preferences and saves them through the service.
        /// Only on success are they set as current; otherwise the errors are shown. WorkspaceView
        /// has already been switched by the caller and is not rolled back when saving fails.
        /// </summary>
        private async void SaveWorkspaceGroupPreference(UserCompanyPreference.WorkspaceViewType workspaceViewDisplayType)
        {
            var newUserCompanyPreferences = GetCurrentUserCompanyPreferences();
            newUserCompanyPreferences.WorkspaceView = workspaceViewDisplayType;
            var result = await _userCompanyPreferenceService.Save(new UserCompanyPreferenceMapper().MapModelToViewModel(newUserCompanyPreferences));
            if (result.IsSuccess)
            {
                SetCurrentUserCompanyPreferences(newUserCompanyPreferences);
            }
            else
            {
                _navigationService.DisplayMessage(result.GetErrorMessages());
            }
        }

        /// <summary>
        /// WorkspaceView is set before the reload starts because LoadWorkspaceCards reads it for
        /// both the request and the grouping. Neither the save nor the reload is awaited, so the
        /// two run side by side.
        /// </summary>
        private void SwitchDateView()
        {
            WorkspaceView = UserCompanyPreference.WorkspaceViewType.Date;
            SaveWorkspaceGroupPreference(UserCompanyPreference.WorkspaceViewType.Date);
            TaskUtilities.FireAndForgetSafeAsync(InitializeWorkspaceCardsList());
        }

        public Command DateViewCommand
        {
            get => _dateViewCommand;
            set => SetProperty(ref _dateViewCommand, value);
        }

        /// <summary>
        /// Same steps as SwitchDateView with the reload started before the save. Since neither is
        /// awaited, this order does not make one wait for the other.
        /// </summary>
        private void SwitchProjectView()
        {
            WorkspaceView = UserCompanyPreference.WorkspaceViewType.Project;
            TaskUtilities.FireAndForgetSafeAsync(InitializeWorkspaceCardsList());
            SaveWorkspaceGroupPreference(UserCompanyPreference.WorkspaceViewType.Project);
        }

        public Command ProjectViewCommand
        {
            get => _projectViewCommand;
            set => SetProperty(ref _projectViewCommand, value);
        }

        /// <summary>
        /// Opens the card-create page. A later reload comes from the ReloadCards subscription set
        /// up in the constructor.
        /// </summary>
        private void AddCardEntry(object newTimeEntry)
        {
            _navigationService.NavigateToPage(TargetPage.CardCreate, true);
        }

        public RelayCommand AddCardCommand
        {
            get => _addCardCommand;
            set => SetProperty(ref _addCardCommand, value);
        }

        public AsyncCommand ThresholdReachedCommand
        {
            get => _thresholdReachedCommand;
            set => SetProperty(ref _thresholdReachedCommand, value);
        }

        /// <summary>
        /// Another page is only requested after a full page of 20.
        /// ProjectBoardCardPlannedEndDateModified also calls this method.
        /// </summary>
        private bool CanExecuteThresholdReached()
        {
            // After a page of 20 this is true, so the next threshold loads another page. After a
            // page of 13, or before any load while the count is 0, it is false.
            return _lastLoadedCount == 20;
        }

        /// <summary>
        /// Loads the next page when the end of the list is reached. It does not start while another
        /// load holds IsBusy. A failed or empty page yields an empty set, so nothing is merged.
        /// </summary>
        private async Task ThresholdReached()
        {
            if (IsBusy)
            {
                return;
            }
            var results = await LoadWorkspaceCards(_nextPageToLoad);

            // Groups are matched by Name. For an existing group the new cards are appended at its
            // end, with no duplicate check, count refresh or re-sort. An unmatched group is
            // appended after all the others.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                foreach (var group in results)
                {
                    if (GroupedWorkspaceCards.Any(x => x.Name == group.Name))
                    {
                        foreach (var item in group.GroupItems)
                        {
                            GroupedWorkspaceCards.First(x => x.Name == group.Name).GroupItems.Add(item);
                        }

                        continue;
                    }

                    GroupedWorkspaceCards.Add(group);
                }
            });
        }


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
            // Asks the user to pick a grouping. Only the two view options act; any other result
            // leaves the view as it is. Picking the view already shown still reloads and saves.
            var action = await Xamarin.Forms.Application.Current.MainPage.DisplayActionSheet("Action", AppStrings.Action_Cancel, null, AppStrings.Workspace_Date_View, AppStrings.Workspace_Project_View);
            if (action == AppStrings.Workspace_Date_View)
            {
                SwitchDateView();
            }
            if (action == AppStrings.Workspace_Project_View)
            {
                SwitchProjectView();
            }
        }


        #region SignalR Feedback


        /// <summary>
        /// These helpers wrap SignalRClient for the company, project and board hubs. Registration
        /// sends the user's email from the caller together with the entity id; unregistering sends
        /// only the id.
        /// </summary>
        private async Task RegisterCompany(int companyId, string username)
        {
            await SignalRClient.Register(SignalRClient.HubName.Company, username, companyId);
        }

        private async Task RegisterProject(int projectId, string username)
        {
            await SignalRClient.Register(SignalRClient.HubName.Project, username, projectId);
        }

        private async Task UnRegisterProject(int projectId)
        {
            await SignalRClient.UnRegister(SignalRClient.HubName.Project, projectId);
        }

        private async Task RegisterBoard(int boardId, string username)
        {
            await SignalRClient.Register(SignalRClient.HubName.Board, username, boardId);
        }

        private async Task UnRegisterBoard(int boardId)
        {
            await SignalRClient.UnRegister(SignalRClient.HubName.Board, boardId);
        }

        /// <summary>
        /// Attaches handlers for board, project and company hub events, but only when all three
        /// hubs are available. If any hub is missing, no handler is attached and the list changes
        /// only on reloads. Handlers that touch only card or group properties update in place.
        /// Membership, deletion and date changes can add, move or drop groups through
        /// RefreshGroups.
        /// </summary>
        protected override async void InitializeSignalR()
        {

            var projectBoardHub = SignalRClient.GetLanrinexHub(SignalRClient.HubName.Board);

            var projectHub = SignalRClient.GetLanrinexHub(SignalRClient.HubName.Project);

            var companyHub = SignalRClient.GetLanrinexHub(SignalRClient.HubName.Company);

            if (projectBoardHub != null && projectHub != null && companyHub != null)
            {
                //Card Assigned Member
                projectBoardHub.On<int, object>("projectBoardCardMemberAssigned",
                    async (cardId, member) =>
                    {
                        await projectBoardCardMemberMove(cardId, true);
                    });

                //Card moved to another list
                projectBoardHub.On<int, int, object, string, string>("projectBoardCardMovedTo",
                    (id, boardListId, cardsNewOrder, boardListColor, boardListTitle) =>
                    {
                        CardBoardListModified(id, boardListId, cardsNewOrder, boardListColor, boardListTitle);
                    });


                //Card Unassigned Member
                projectBoardHub.On<int, object>("projectBoardCardMemberUnassigned",
                    async (cardId, member) =>
                    {
                        await projectBoardCardMemberMove(cardId, false);
                    });

                //Card Deleted
                projectBoardHub.On<int>("projectBoardCardDeleted",
                    (projectBoardCardId) =>
                    {
                        ProjectBoardCardDeleted(projectBoardCardId);
                    });

                //Card title updated
                projectBoardHub.On<int, int, string>("projectBoardCardTitleModified",
                    (projectBoardCardId, projectBoardCardVersion, title) =>
                    {
                        ProjectBoardCardTitleModified(projectBoardCardId, projectBoardCardVersion, title);
                    });

                //Card planned End Date Updated
                projectBoardHub.On<int, int, DateTime?, DateTime?>("projectBoardCardPlannedEndDateModified",
                    (projectBoardCardId, projectBoardCardVersion, plannedEndDate, doneDate) =>
                    {
                        ProjectBoardCardPlannedEndDateModified(projectBoardCardId, projectBoardCardVersion, plannedEndDate, doneDate);
                    });

                //Card Copied into board 
                projectBoardHub.On<int, int, object>("projectBoardCardCopiedTo",
                    async (projectBoardListId, projectBoardCardId, cardsNewOrder) =>
                    {
                        await projectBoardCardMemberMove(projectBoardCardId, true);
                    });

                //BoardList Title Updated
                projectBoardHub.On<int, int, string>("projectBoardListTitleEdited",
                    (projectBoardListId, projectBoardListVersion, title) =>
                    {
                        CardProjectBoardListTitleEdited(projectBoardListId, projectBoardListVersion, title);
                    });

                //BoardList BackgroudColor Updated
                projectBoardHub.On<int, int, string>("projectBoardListBackgroundColorEdited",
                    (projectBoardListId, projectBoardListVersion, backgroundColor) =>
                    {
                        CardProjectBoardListBackgroundColorEdited(projectBoardListId, projectBoardListVersion, backgroundColor);
                    });

                //ProjectBoard Deleted
                projectBoardHub.On<int>("projectBoardDeleted",
                   (projectBoardId) =>
                   {
                       ProjectBoardDeleted(projectBoardId);
                   });

                //ProjectBoard Title Updated
                projectBoardHub.On("projectBoardSaved",
                    (object projectBoardData) =>
                    {
                        ProjectBoardSaved(projectBoardData);
                    });

                //Project Deleted
                projectHub.On<int>("projectDeleted",
                  (projectId) =>
                  {
                      ProjectDeleted(projectId);
                  });

                // Project Code Updated
                projectHub.On<int, string>("projectCodeModified",
                  (projectId, code) =>
                  {
                      ProjectCodeModified(projectId, code);
                  });

                //Project Color Updated
                projectHub.On<int, string>("projectColorModified",
                  (projectId, color) =>
                  {
                      ProjectColorModified(projectId, color);
                  });

                // Of the move details, only the card id and the destination board title are used.
                projectHub.On<int, int, int, string, int, string, string>("projectCardMoved",
                  (projectBoardCardId, sourceProjectBoardId, destinationProjectBoardId, destinationBoardTitle, destinationListId, destinationListTitle, destinationListColor) =>
                  {
                      ProjectBoardChanged(projectBoardCardId, destinationBoardTitle);
                  });

                //Company Project Deleted
                companyHub.On<int>("projectDeleted",
                    (projectId) =>
                    {
                        ProjectDeleted(projectId);
                    });

                //Company Project Created
                companyHub.On<int>("projectCreated",
                    async (projectId) =>
                    {
                        await ProjectCreated(projectId);
                    });

                //ProjectBoard Created
                companyHub.On<int, int>("projectBoardCreated",
                    async (projectBoardId, projectId) =>
                    {
                        await ProjectBoardCreated(projectBoardId);
                    });
            }

        }

        /// <summary>
        /// The payload arrives untyped. Its text is parsed as JSON into a Board before the
        /// main-thread update, and every loaded card on that board then gets the board's title.
        /// </summary>
        private void ProjectBoardSaved(object projectBoardData)
        {
            var projectBoard = JsonConvert.DeserializeObject<Models.Board>(projectBoardData.ToString());

            MainThread.BeginInvokeOnMainThread(() =>
            {
                var cards = GroupedWorkspaceCards.SelectMany(x => x.GroupItems).Where(x => x.BoardId == projectBoard.ID);
                foreach (var card in cards)
                {
                    card.BoardTitle = projectBoard.Title;
                }
            });
        }

        private async Task ProjectBoardCreated(int projectBoardId)
        {
            await RegisterBoard(projectBoardId, GetCurrentUser().Email);
        }

        private async Task ProjectCreated(int projectId)
        {
            await RegisterProject(projectId, GetCurrentUser().Email);
        }

        /// <summary>
        /// Sets the list's new background colour on every loaded card in that list, in every group
        /// that holds one. Groups themselves are not added, removed or reordered.
        /// </summary>
        private void CardProjectBoardListBackgroundColorEdited(int projectBoardListId, int projectBoardListVersion, string backgroundColor)
        {
            var selectedGroups = GroupedWorkspaceCards.Where(x => x.GroupItems.Any(c => c.BoardListId == projectBoardListId));
            if (selectedGroups != null && selectedGroups.Any())
            {
                foreach (var selectedgroup in selectedGroups)
                {
                    var workspaceCards = selectedgroup.GroupItems.Where(c => c.BoardListId == projectBoardListId);
                    if (workspaceCards != null && workspaceCards.Any())
                    {
                        foreach (var item in workspaceCards)
                        {
                            item.BoardListColor = backgroundColor;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same steps as the colour handler above, but for the list title. The matching groups are
        /// copied with ToList before the loop.
        /// </summary>
        private void CardProjectBoardListTitleEdited(int projectBoardListId, int projectBoardListVersion, string title)
        {
            var selectedGroups = GroupedWorkspaceCards.Where(x => x.GroupItems.Any(c => c.BoardListId == projectBoardListId)).ToList();
            if (selectedGroups != null && selectedGroups.Any())
            {
                foreach (var selectedgroup in selectedGroups)
                {
                    var workspaceCards = selectedgroup.GroupItems.Where(c => c.BoardListId == projectBoardListId);
                    if (workspaceCards != null && workspaceCards.Any())
                    {
                        foreach (var item in workspaceCards)
                        {
                            item.BoardListTitle = title;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the destination board title on the card with that id in the first group holding it.
        /// </summary>
        private void ProjectBoardChanged(int projectBoardCardId, string destinationBoardTitle)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                var group = GroupedWorkspaceCards.FirstOrDefault(x => x.GroupItems.Any(c => c.ID == projectBoardCardId));
                if (group != null)
                {
                    var groupItem = group.GroupItems.FirstOrDefault(c => c.ID == projectBoardCardId);
                    if (groupItem != null)
                    {
                        groupItem.BoardTitle = destinationBoardTitle;
                    }
                }
            });
        }

        /// <summary>
        /// Changes only the card's list colour and title. The new card order is not applied, and
        /// the card stays in its group.
        /// </summary>
        private void CardBoardListModified(int id, int boardListId, object cardsNewOrder, string boardListColor, string boardListTitle)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                var group = GroupedWorkspaceCards.FirstOrDefault(x => x.GroupItems.Any(c => c.ID == id));
                if (group != null)
                {
                    var groupItem = group.GroupItems.FirstOrDefault(c => c.ID == id);
                    if (groupItem != null)
                    {
                        groupItem.BoardListColor = boardListColor;
                        groupItem.BoardListTitle = boardListTitle;
                    }
                }
            });
        }

        /// <summary>
        /// Re-fetches one card and adds it to, or removes it from, the group it belongs to under
        /// the current view, creating that group if it is missing. The lists filled in the first
        /// main-thread callback are read by RefreshGroups in its own main-thread callback, posted
        /// afterwards, which adds new groups, drops empty ones and re-sorts. Removing a card whose
        /// group is not loaded creates an empty group that lands in both lists, so nothing visible
        /// changes.
        /// </summary>
        private async Task projectBoardCardMemberMove(int cardId, bool addCard)
        {
            try
            {
                IsBusy = true;
                var workspaceCardMapper = new CardMapper();
                var result = await _cardService.Get(cardId);
                var groupsToAdd = new List<GroupedWorkspaceCardViewModel>();
                var groupsToRemove = new List<GroupedWorkspaceCardViewModel>();
                if (result.IsSuccess)
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        var card = workspaceCardMapper.MapModelToWorkspaceViewModel(result.Value);
                        switch (WorkspaceView)
                        {
                            case UserCompanyPreference.WorkspaceViewType.Date:
                                // Same bucket bounds as in LoadWorkspaceCards. The group is found
                                // by using the bucket number as its ID.
                                var firstDate = DateTime.Today.AddDays(2);
                                int daysUntilSaturday = ((int)DayOfWeek.Saturday - (int)firstDate.DayOfWeek + 7) % 7;
                                var lastDate = firstDate.AddDays(daysUntilSaturday);
                                var datetype = GetCardDateType(card.DueDate, firstDate, lastDate);
                                var dateGroup = GroupedWorkspaceCards.FirstOrDefault(x => x.ID == (int)datetype);

                                if (dateGroup == null)
                                {
                                    dateGroup = new GroupedWorkspaceCardViewModel
                                    {
                                        Color = GetGroupedWorkspaceCardColor(card.DueDate, firstDate, lastDate),
                                        Name = GetGroupingTypeTitle(datetype),
                                        ID = (int)datetype
                                    };
                                    groupsToAdd.Add(dateGroup);
                                }

                                if (addCard)
                                {
                                    // This adds to GroupItems on a group that was just created. It
                                    // relies on GroupedWorkspaceCardViewModel supplying a
                                    // collection by default, unlike LoadWorkspaceCards, which
                                    // creates one when it is null. A card already shown is not
                                    // added again.
                                    if (!dateGroup.GroupItems.Any(x => x.ID == card.ID))
                                    {
                                        dateGroup.GroupItems.Add(card);
                                    }
                                }
                                else
                                {
                                    // Removal matches by card ID, so the freshly fetched object
                                    // does not have to be the one shown.
                                    dateGroup.GroupItems.Remove(x => x.ID == card.ID);
                                }

                                // Sorting posts another main-thread callback that clears and
                                // refills this group's items.
                                SortGroupedItems(dateGroup.GroupItems);
                                dateGroup.RefreshCount();
                                // An emptied group is queued for removal. RefreshGroups would also
                                // drop it, since it filters out every group with no items.
                                if (dateGroup.Count < 1)
                                {
                                    groupsToRemove.Add(dateGroup);
                                }

                                break;
                            case UserCompanyPreference.WorkspaceViewType.Project:
                                // Project groups are matched by project name, not by ID. A new
                                // group takes the card's project colour, name and id.
                                var projectGroup = GroupedWorkspaceCards.FirstOrDefault(x => x.Name == card.ProjectName);
                                if (projectGroup == null)
                                {
                                    projectGroup = new GroupedWorkspaceCardViewModel
                                    {
                                        Color = card.ProjectColor,
                                        Name = card.ProjectName,
                                        ID = card.ProjectId
                                    };
                                    groupsToAdd.Add(projectGroup);
                                }

                                if (addCard)
                                {
                                    if (!projectGroup.GroupItems.Any(x => x.ID == card.ID))
                                    {
                                        projectGroup.GroupItems.Add(card);
                                    }
                                }
                                else
                                {
                                    projectGroup.GroupItems.Remove(x => x.ID == card.ID);
                                }

                                SortGroupedItems(projectGroup.GroupItems);
                                projectGroup.RefreshCount();
                                if (projectGroup.Count < 1)
                                {
                                    groupsToRemove.Add(projectGroup);
                                }

                                break;
                        }
                    });

                    RefreshGroups(groupsToAdd, groupsToRemove);
                }
                else
              {
                _navigationService.DisplayMessage(result.GetErrorMessages());
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Rebuilds the group list on the main thread. It copies the current groups, appends
        /// groupsToAdd, removes groupsToRemove and keeps only groups that have items. It then
        /// orders them by ID in date view, so buckets follow the numeric CardDateType order, or by
        /// name in project view. Either list may be null, and passing both as null just prunes and
        /// re-sorts. GroupedWorkspaceCards is cleared and refilled rather than replaced.
        /// </summary>
        private void RefreshGroups(List<GroupedWorkspaceCardViewModel> groupsToAdd, List<GroupedWorkspaceCardViewModel> groupsToRemove)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                var refreshedGroups = new ObservableCollection<GroupedWorkspaceCardViewModel>(GroupedWorkspaceCards);
                if (groupsToAdd != null)
                {
                    foreach (var group in groupsToAdd)
                    {
                        refreshedGroups.Add(group);
                    }
                }

                if (groupsToRemove != null)
                {
                    foreach (var group in groupsToRemove)
                    {
                        refreshedGroups.Remove(group);
                    }
                }

                refreshedGroups = WorkspaceView == UserCompanyPreference.WorkspaceViewType.Date
                    ? new ObservableCollection<GroupedWorkspaceCardViewModel>(refreshedGroups.Where(x => x.GroupItems.Count > 0).OrderBy(x => x.ID).ToList())
                    : new ObservableCollection<GroupedWorkspaceCardViewModel>(refreshedGroups.Where(x => x.GroupItems.Count > 0).OrderBy(x => x.Name).ToList());
                GroupedWorkspaceCards.Clear();
                foreach (var group in refreshedGroups)
                {
                    GroupedWorkspaceCards.Add(group);
                }
            });
        }
        /// <summary>
        /// Orders a group's cards by project name, then dated cards before undated ones, then by
        /// due date ascending. In one project, cards due Friday and Monday of the same week plus
        /// one undated card come out Monday, Friday, undated. The order is computed immediately;
        /// the clear and refill run on the main thread.
        /// </summary>
        private void SortGroupedItems(ObservableCollection<WorkspaceCardViewModel> groupedItems)
        {
            var orderedItems = groupedItems.OrderBy(x => x.ProjectName).ThenByDescending(x => x.DueDate.HasValue).ThenBy(x => x.DueDate).ToList();
            MainThread.BeginInvokeOnMainThread(() =>
            {
                groupedItems.Clear();
                foreach (var item in orderedItems)
                {
                    groupedItems.Add(item);
                }
            });
        }

        /// <summary>
        /// Removes a deleted card from the first group that holds it; a card that is not loaded is
        /// ignored. The group is found on the calling thread and changed on the main thread. When
        /// the group becomes empty, RefreshGroups drops it.
        /// </summary>
        private void ProjectBoardCardDeleted(int projectBoardCardId)
        {
            var groupsToremove = new List<GroupedWorkspaceCardViewModel>();
            var parentGroup = GroupedWorkspaceCards.FirstOrDefault(x => x.GroupItems.Any(c => c.ID == projectBoardCardId));
            if (parentGroup != null)
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    parentGroup.GroupItems.Remove(x => x.ID == projectBoardCardId);
                    parentGroup.RefreshCount();
                    if (parentGroup.GroupItems.Count < 1)
                    {
                        groupsToremove.Add(parentGroup);
                        RefreshGroups(null, groupsToremove);
                    }
                });
            }
        }

        /// <summary>
        /// Renames the card in every group, since the loop does not stop at the first match.
        /// </summary>
        private void ProjectBoardCardTitleModified(int projectBoardCardId, int projectBoardCardVersion, string title)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                foreach (var group in GroupedWorkspaceCards)
                {
                    var workspaceCardForUpdate = group.GroupItems.FirstOrDefault(x => x.ID == projectBoardCardId);
                    if (workspaceCardForUpdate != null)
                    {
                        workspaceCardForUpdate.CardTitle = title;
                    }
                }
            });
        }

        /// <summary>
        /// Applies a new due date to each loaded copy of the card; in project view only DueDate
        /// changes. In date view the bucket is recomputed, and if it differs the card moves into
        /// that bucket's existing group. If no such group exists, a new group is created only when
        /// CanExecuteThresholdReached is false, meaning the last page held fewer than 20 cards.
        /// Otherwise the card only leaves its old group.
        /// </summary>
        private void ProjectBoardCardPlannedEndDateModified(int projectBoardCardId, int projectBoardCardVersion, DateTime? plannedEndDate, DateTime? doneDate)
        {
            var addGroupsToRemove = new List<GroupedWorkspaceCardViewModel>();
            var removeGroupsToRemove = new List<GroupedWorkspaceCardViewModel>();
            foreach (var GroupedCards in GroupedWorkspaceCards)
            {
                var card = GroupedCards.GroupItems.FirstOrDefault(x => x.ID == projectBoardCardId);
                if (card != null)
                {
                        card.DueDate = plannedEndDate;
                        if (WorkspaceView == UserCompanyPreference.WorkspaceViewType.Date)
                        {
                            var firstDate = DateTime.Today.AddDays(2);
                            int daysUntilSaturday = ((int)DayOfWeek.Saturday - (int)firstDate.DayOfWeek + 7) % 7;
                            var lastDate = firstDate.AddDays(daysUntilSaturday);
                            var datetype = GetCardDateType(card.DueDate, firstDate, lastDate);
                            if (GroupedCards.ID != (int)datetype)
                            {
                                if (!GroupedWorkspaceCards.Any(x => x.ID == (int)datetype))
                                {

                                    // A card due today is moved to yesterday and no Overdue group
                                    // is loaded. If the last page had 13 cards, an Overdue group
                                    // is created holding the card. If it had 20, no group is
                                    // created and the card is not shown until a reload.
                                    if (!CanExecuteThresholdReached())
                                    {
                                        var dateGroup = new GroupedWorkspaceCardViewModel
                                        {
                                            Color = GetGroupedWorkspaceCardColor(card.DueDate, firstDate, lastDate),
                                            Name = GetGroupingTypeTitle(datetype),
                                            ID = (int)datetype,
                                            GroupItems = new ObservableCollection<WorkspaceCardViewModel>()
                                        };
                                        // Groups collected in addGroupsToRemove are passed to
                                        // RefreshGroups as its list of groups to add.
                                        addGroupsToRemove.Add(dateGroup);
                                        dateGroup.GroupItems.Add(card);
                                        dateGroup.RefreshCount();
                                        SortGroupedItems(dateGroup.GroupItems);
                                    }

                                }
                                else
                                {
                                    MainThread.BeginInvokeOnMainThread(() =>
                                    {
                                        var group = GroupedWorkspaceCards.FirstOrDefault(x => x.ID == (int)datetype);
                                        group.GroupItems.Add(card);
                                        group.RefreshCount();
                                    });
                                }

                                // The card is taken out of its old group on the main thread, after
                                // the add above has been posted.
                                MainThread.BeginInvokeOnMainThread(() =>
                                {
                                    GroupedCards.GroupItems.Remove(card);
                                    GroupedCards.RefreshCount();
                                });
                                if (GroupedCards.GroupItems.Count < 1)
                                {
                                    removeGroupsToRemove.Add(GroupedCards);
                                }
                            }
                        }
                }
            }

            // RefreshGroups adds the new groups, drops emptied ones and re-sorts.
            RefreshGroups(addGroupsToRemove, removeGroupsToRemove);
        }

        /// <summary>
        /// Removes every card on the deleted board from all groups, then lets RefreshGroups drop
        /// emptied groups and re-sort. The check for loaded cards on that board runs before the
        /// removal, because afterwards none would be left; only if it found some is the board hub
        /// registration dropped.
        /// </summary>
        private void ProjectBoardDeleted(int projectBoardId)
        {
            bool isBoardSubscribed = GroupedWorkspaceCards.Any(x => x.GroupItems.Any(x1 => x1.BoardId == projectBoardId));
            foreach (var group in GroupedWorkspaceCards)
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    group.GroupItems.RemoveAll(x => x.BoardId == projectBoardId);
                });

                group.RefreshCount();
            }
            if (isBoardSubscribed)
            {
                TaskUtilities.FireAndForgetSafeAsync(UnRegisterBoard(projectBoardId));
            }
            RefreshGroups(null, null);
        }

        /// <summary>
        /// Removes a deleted project's cards. In date view its cards are taken out of every bucket
        /// and the emptied buckets are collected. When a group has the project id as its ID, which
        /// is how project groups are keyed, that group is removed whole and the project's hub
        /// registration is dropped.
        /// </summary>
        private void ProjectDeleted(int projectId)
        {
            bool isProjectSubscribed = GroupedWorkspaceCards.Any(x => x.ID == projectId);
            var addGroupsToRemove = new List<GroupedWorkspaceCardViewModel>();
            if (WorkspaceView == UserCompanyPreference.WorkspaceViewType.Date)
            {
                foreach (var group in GroupedWorkspaceCards)
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        group.GroupItems.RemoveAll(x => x.ProjectId == projectId);
                    });

                    group.RefreshCount();
                    if (group.GroupItems.Count < 1)
                    {
                        addGroupsToRemove.Add(group);
                    }
                }
            }

            if (isProjectSubscribed)
            {
                addGroupsToRemove.Add(GroupedWorkspaceCards.FirstOrDefault(x => x.ID == projectId));
                TaskUtilities.FireAndForgetSafeAsync(UnRegisterProject(projectId));
            }
            RefreshGroups(null, addGroupsToRemove);

        }

        /// <summary>
        /// In project view, the group keyed by that project id takes the new code as its name. In
        /// date view nothing changes.
        /// </summary>
        private void ProjectCodeModified(int projectId, string code)
        {
            if (WorkspaceView == UserCompanyPreference.WorkspaceViewType.Project)
            {
                var projectToEdit = GroupedWorkspaceCards.FirstOrDefault(x => x.ID == projectId);
                if (projectToEdit != null)
                {
                    projectToEdit.Name = code;
                }
            }
        }

        /// <summary>
        /// In project view only the group's Color changes; its cards keep the ProjectColor they
        /// were given when loaded.
        /// </summary>
        private void ProjectColorModified(int projectId, string color)
        {
            if (WorkspaceView == UserCompanyPreference.WorkspaceViewType.Project)
            {
                var projectToEdit = GroupedWorkspaceCards.FirstOrDefault(x => x.ID == projectId);
                if (projectToEdit != null)
                {
                    projectToEdit.Color = color;
                }
            }
        }
        #endregion
    }
}
