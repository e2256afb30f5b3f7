/*
 * Backs a card editor's work tab. It holds the card's subtasks and checklists as observable
 * collections, loads them from services, and keeps them in step with live board events pushed over
 * a SignalR hub. A CardEditViewModel drives it through two MessagingCenter messages.
 * "CardWorkTabSelected" loads only while nothing is loaded. "RefreshCardWork" clears the loaded
 * flag, attaches hub handlers to a hub proxy not yet registered, and loads again. Commands open
 * popups through the navigation service, passing either the tapped item or a fresh view model
 * keyed by its parent id, and checking a checklist item saves its state through the item service.
 * Hub handlers find items by card and parent ids; checklist item status and title pushes apply
 * only when they carry a higher version than the one held.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using Lanrinex.Models;
using Lanrinex.Mappers;
using Xamarin.Forms;
using Lanrinex.Support;
using Lanrinex.Services;
using Lanrinex.Services.Interfaces;
using Microsoft.AspNet.SignalR.Client;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace Lanrinex.ViewModels.Cards
{
    /// <summary>
    /// View model for the card work tab. ID, inherited from BaseViewModel, holds the card currently
    /// shown; it is taken from the editor on every tab message, and several hub handlers compare
    /// incoming card ids against it.
    /// </summary>
    public class CardWorkViewModel : BaseViewModel
    {
        #region Fields

        /// <summary>
        /// Injected services. The subtask and checklist services fetch data, the checklist item
        /// service saves check state, and the navigation service shows popups and error messages.
        /// </summary>
        private readonly INavigationService _navigationService;
        private readonly ISubtaskService _subtaskService;
        private readonly IChecklistService _checklistService;
        private readonly IChecklistItemService _checklistItemService;
        private bool _displayNoData;
        /// <summary>
        /// Guards InitializeWorkList so a repeated tab selection does not fetch again. It is set
        /// true before the loads start and cleared only by RefreshCardWork.
        /// </summary>
        private bool _isLoaded;
        /// <summary>
        /// These three fields are written only by the setters of SubtaskCounter,
        /// IsSubtasksCollapsed and IsChecklistsCollapsed. Those getters compute their values and
        /// never read the fields.
        /// </summary>
        private string _subtaskCounter;
        private bool _isSubtasksCollapsed;
        private bool _isChecklistsCollapsed;
        private ObservableCollection<CardSubtaskViewModel> _cardSubtasks;
        private ObservableCollection<CardChecklistViewModel> _cardChecklists;
        /// <summary>
        /// Editor that sent the latest tab message. Its ID is the parent for the fresh view models
        /// built by the two description popup commands, so those commands need a message to have
        /// arrived first.
        /// </summary>
        private CardEditViewModel _cardEditViewModel;
        /// <summary>
        /// Proxy that already carries this instance's hub handlers. It is compared by reference, so
        /// a different proxy object from SignalRClient gets its own set of handlers.
        /// </summary>
        private object _registeredHubProxy;

        #endregion

        #region Constructor

        /// <summary>
        /// Both collections are created empty here, so bindings and hub handlers find an existing
        /// collection before any load. Each command wraps the matching Execute method; the typed
        /// ones receive the bound item as their parameter.
        /// </summary>
        public CardWorkViewModel(ISubtaskService subtaskService, IChecklistService checklistService, IChecklistItemService checklistItemService, INavigationService navigationService)
        {
            _subtaskService = subtaskService;
            _checklistService = checklistService;
            _checklistItemService = checklistItemService;
            _navigationService = navigationService;
            Checklists = new ObservableCollection<CardChecklistViewModel>();
            Subtasks = new ObservableCollection<CardSubtaskViewModel>();
            ToggleSubtasksCollapseCommand = new Command(ExecuteToggleSubtasksCollapse);
            ToggleChecklistsCollapseCommand = new Command(ExecuteToggleChecklistsCollapse);
            OpenSubtaskDescriptionPopupCommand = new Command(ExecuteOpenSubtaskDescriptionPopup);
            OpenSubtaskStatusPopupCommand = new Command<CardSubtaskViewModel>(ExecuteOpenSubtaskStatusPopup);
            OpenSubtaskAssignMemberPopupCommand = new Command<CardSubtaskViewModel>(ExecuteOpenSubtaskAssignMemberPopup);
            OpenSubtaskDescriptionFromItemPopupCommand = new Command<CardSubtaskViewModel>(ExecuteOpenSubtaskDescriptionFromItemPopup);
            ChecklistItemCheckedCommand = new Command<CardChecklistItemViewModel>(ExecuteChecklistItemCheckedCommand);
            OpenChecklistItemDescriptionFromItemPopupCommand = new Command<CardChecklistItemViewModel>(ExecuteOpenChecklistItemDescriptionFromItemPopup);
            OpenChecklistItemDescriptionPopupCommand = new Command<CardChecklistViewModel>(ExecuteOpenChecklistItemDescriptionPopup);
            OpenChecklistDescriptionFromItemPopupCommand = new Command<CardChecklistViewModel>(ExecuteOpenChecklistDescriptionFromItemPopupCommand);
            OpenChecklistDescriptionPopupCommand = new Command(ExecuteOpenChecklistDescriptionPopup);
            // Selecting the work tab loads data only while nothing is loaded yet; later selections
            // just update the editor reference and ID.
            MessagingCenter.Subscribe<CardEditViewModel>(this, "CardWorkTabSelected", InitializeWorkList);
            // A refresh from the editor forces a reload and makes sure hub handlers are attached.
            MessagingCenter.Subscribe<CardEditViewModel>(this, "RefreshCardWork", RefreshCardWork);
        }

        /// <summary>
        /// Clearing _isLoaded forces InitializeWorkList to fetch again. SignalR handlers are
        /// registered once per hub proxy.
        /// </summary>
        private void RefreshCardWork(CardEditViewModel cardEditViewModel)
        {
            _isLoaded = false;
            // Runs before the reload, so handlers are in place while the fetch is in flight.
            // Pushes arriving then are applied to whatever the collections hold at that moment.
            InitializeSignalR();
            InitializeWorkList(cardEditViewModel);
        }

        #endregion
        #region Properties

        private bool _isSubtasksExpanded = true;
        /// <summary>
        /// Computed on every read as done over total. For example, three subtasks with two Done
        /// give "(2/3)", and an empty list gives "(0/0)". The view rereads it only when a change
        /// notice for SubtaskCounter is raised, as the subtask loader and handlers do after
        /// changing the list or a status.
        /// </summary>
        public string SubtaskCounter
        {
            get
            {
                return "(" + Subtasks.Sum(x => x.Status == CardSubtaskStatus.Done ? 1 : 0).ToString() + "/" + Subtasks.Count.ToString() + ")";
            }
            set => SetProperty(ref _subtaskCounter, value, nameof(SubtaskCounter));
        }
        /// <summary>
        /// Starts true. The setter also raises IsSubtasksCollapsed, because that property is
        /// derived as the negation of this one and would otherwise send no notice of its own.
        /// </summary>
        public bool IsSubtasksExpanded
        {
            get => _isSubtasksExpanded;
            set
            {
                SetProperty(ref _isSubtasksExpanded, value, nameof(IsSubtasksExpanded));
                OnPropertyChanged(nameof(IsSubtasksCollapsed));
            }
        }
        /// <summary>
        /// Always the negation of IsSubtasksExpanded; setting it does not change what the getter
        /// returns.
        /// </summary>
        public bool IsSubtasksCollapsed
        {
            get => !IsSubtasksExpanded;
            set => SetProperty(ref _isSubtasksCollapsed, value, nameof(IsSubtasksCollapsed));
        }
        private bool _isChecklistsExpanded = true;
        /// <summary>
        /// Starts true. Like the subtask pair, it raises IsChecklistsCollapsed, which is derived
        /// from it.
        /// </summary>
        public bool IsChecklistsExpanded
        {
            get => _isChecklistsExpanded;
            set
            {
                SetProperty(ref _isChecklistsExpanded, value, nameof(IsChecklistsExpanded));
                OnPropertyChanged(nameof(IsChecklistsCollapsed));
            }
        }
        /// <summary>
        /// Always the negation of IsChecklistsExpanded, whatever is assigned.
        /// </summary>
        public bool IsChecklistsCollapsed
        {
            get => !IsChecklistsExpanded;
            set => SetProperty(ref _isChecklistsCollapsed, value, nameof(IsChecklistsCollapsed));
        }
        /// <summary>
        /// Loaders and hub handlers clear and refill this collection in place rather than assigning
        /// a new one.
        /// </summary>
        public ObservableCollection<CardSubtaskViewModel> Subtasks
        {
            get => _cardSubtasks;
            set => SetProperty(ref _cardSubtasks, value, nameof(Subtasks));
        }
        public ObservableCollection<CardChecklistViewModel> Checklists
        {
            get => _cardChecklists;
            set => SetProperty(ref _cardChecklists, value, nameof(Checklists));
        }
        public bool DisplayNoData
        {
            get { return _displayNoData; }
            set { SetProperty(ref _displayNoData, value, nameof(DisplayNoData)); }
        }

        #endregion

        #region Logic

        /// <summary>
        /// Stores the editor and card id on every call, even when already loaded, so commands and
        /// handler filters follow the latest editor. The two loads are async void calls started
        /// back to back without awaiting. Each sets IsBusy true at its start and false at its end
        /// on its own.
        /// </summary>
        private void InitializeWorkList(CardEditViewModel cardEditViewModel)
        {
            _cardEditViewModel = cardEditViewModel;
            ID = cardEditViewModel.ID;
            if (!_isLoaded)
            {
                // Set before the loads start, so a second tab message during fetching does not
                // start another pair of loads.
                _isLoaded = true;
                LoadSubtasks(cardEditViewModel.ID);
                LoadChecklists(cardEditViewModel.ID);
            }
        }

        /// <summary>
        /// Fetches the card's subtasks and replaces the list contents only on success. On failure
        /// the current list stays and the service's error messages are shown. As an async void
        /// method, callers cannot await it.
        /// </summary>
        private async void LoadSubtasks(int cardId)
        {
            var subtaskMapper = new SubtaskMapper();
            IsBusy = true;
            var response = await _subtaskService.GetSubtasks(cardId);
            if (response.IsSuccess)
            {
                // Cleared only after a successful response, so a failed fetch leaves the previous
                // items in place.
                Subtasks.Clear();
                // A null or empty value leaves the list empty after the clear above.
                if (response.Value != null && response.Value.Count > 0)
                {
                    foreach (var subtask in response.Value)
                    {
                        Subtasks.Add(subtaskMapper.MapModelToViewModel(cardId, subtask));
                    }
                    // Raised because the counter is computed from the list and the view would
                    // otherwise keep showing the old value.
                    OnPropertyChanged(nameof(SubtaskCounter));
                }
            }
            else
            {
                _navigationService.DisplayMessage(response.GetErrorMessages());
            }
            IsBusy = false;
        }

        /// <summary>
        /// Same flow as LoadSubtasks, applied to checklists. No counter is raised here, since
        /// checklist counters are refreshed on each CardChecklistViewModel.
        /// </summary>
        private async void LoadChecklists(int cardId)
        {
            var checklistMapper = new ChecklistMapper();
            IsBusy = true;
            var response = await _checklistService.GetChecklists(cardId);
            if (response.IsSuccess)
            {
                Checklists.Clear();
                if (response.Value != null && response.Value.Count > 0)
                {
                    foreach (var checklist in response.Value)
                    {
                        Checklists.Add(checklistMapper.MapModelToViewModel(cardId, checklist));
                    }
                }
            }
            else
            {
                _navigationService.DisplayMessage(response.GetErrorMessages());
            }
            IsBusy = false;
        }

        #endregion

        #region Commands

        /// <summary>
        /// Flips the expanded flag; its setter also notifies the collapsed property.
        /// </summary>
        private void ExecuteToggleSubtasksCollapse()
        {
            IsSubtasksExpanded = !IsSubtasksExpanded;
        }
        public Command ToggleSubtasksCollapseCommand
        {
            get { return _toggleSubtasksCollapseCommand; }
            set
            {
                SetProperty(ref _toggleSubtasksCollapseCommand, value, nameof(ToggleSubtasksCollapseCommand));
            }
        }
        private Command _toggleSubtasksCollapseCommand;

        /// <summary>
        /// Flips the checklist expanded flag the same way as for subtasks.
        /// </summary>
        private void ExecuteToggleChecklistsCollapse()
        {
            IsChecklistsExpanded = !IsChecklistsExpanded;
        }
        public Command ToggleChecklistsCollapseCommand
        {
            get { return _toggleChecklistsCollapseCommand; }
            set
            {
                SetProperty(ref _toggleChecklistsCollapseCommand, value, nameof(ToggleChecklistsCollapseCommand));
            }
        }
        private Command _toggleChecklistsCollapseCommand;

        /// <summary>
        /// Opens the subtask description popup with a fresh view model keyed by the editor's card
        /// id. The FromItem command instead passes an existing subtask.
        /// </summary>
        private void ExecuteOpenSubtaskDescriptionPopup()
        {
            _navigationService.DisplayPopup(TargetPopup.CardSubtaskDescription, new CardSubtaskViewModel(_cardEditViewModel.ID));
        }
        public Command OpenSubtaskDescriptionPopupCommand
        {
            get { return _openSubtaskDescriptionPopupCommand; }
            set
            {
                SetProperty(ref _openSubtaskDescriptionPopupCommand, value, nameof(OpenSubtaskDescriptionPopupCommand));
            }
        }
        private Command _openSubtaskDescriptionPopupCommand;

        /// <summary>
        /// Opens the checklist description popup with a fresh checklist view model keyed by the
        /// editor's card id.
        /// </summary>
        private void ExecuteOpenChecklistDescriptionPopup()
        {
            _navigationService.DisplayPopup(TargetPopup.CardChecklistDescription, new CardChecklistViewModel(_cardEditViewModel.ID));
        }
        public Command OpenChecklistDescriptionPopupCommand
        {
            get { return _openChecklistDescriptionPopupCommand; }
            set
            {
                SetProperty(ref _openChecklistDescriptionPopupCommand, value, nameof(OpenChecklistDescriptionPopupCommand));
            }
        }
        private Command _openChecklistDescriptionPopupCommand;

        /// <summary>
        /// Passes the tapped subtask instance itself to the status popup.
        /// </summary>
        private void ExecuteOpenSubtaskStatusPopup(CardSubtaskViewModel cardSubtaskViewModel)
        {
            _navigationService.DisplayPopup(TargetPopup.CardSubtaskStatus, cardSubtaskViewModel);
        }
        public Command OpenSubtaskStatusPopupCommand
        {
            get { return _openSubtaskStatusPopupCommand; }
            set
            {
                SetProperty(ref _openSubtaskStatusPopupCommand, value, nameof(OpenSubtaskStatusPopupCommand));
            }
        }
        private Command _openSubtaskStatusPopupCommand;

        /// <summary>
        /// Passes the tapped subtask instance to the member assignment popup.
        /// </summary>
        private void ExecuteOpenSubtaskAssignMemberPopup(CardSubtaskViewModel cardSubtaskViewModel)
        {
            _navigationService.DisplayPopup(TargetPopup.CardSubtaskAssignMember, cardSubtaskViewModel);
        }
        public Command OpenSubtaskAssignMemberPopupCommand
        {
            get { return _openSubtaskAssignMemberPopupCommand; }
            set
            {
                SetProperty(ref _openSubtaskAssignMemberPopupCommand, value, nameof(OpenSubtaskAssignMemberPopupCommand));
            }
        }
        private Command _openSubtaskAssignMemberPopupCommand;

        /// <summary>
        /// Same popup as the plain description command, but given the existing subtask instead of a
        /// fresh one.
        /// </summary>
        private void ExecuteOpenSubtaskDescriptionFromItemPopup(CardSubtaskViewModel cardSubtaskViewModel)
        {
            _navigationService.DisplayPopup(TargetPopup.CardSubtaskDescription, cardSubtaskViewModel);
        }
        public Command OpenSubtaskDescriptionFromItemPopupCommand
        {
            get { return _openSubtaskDescriptionFromItemPopupCommand; }
            set
            {
                SetProperty(ref _openSubtaskDescriptionFromItemPopupCommand, value, nameof(OpenSubtaskDescriptionFromItemPopupCommand));
            }
        }
        private Command _openSubtaskDescriptionFromItemPopupCommand;

        /// <summary>
        /// Opens the item description popup with the tapped checklist item itself.
        /// </summary>
        private void ExecuteOpenChecklistItemDescriptionFromItemPopup(CardChecklistItemViewModel cardChecklistItemViewModel)
        {
            _navigationService.DisplayPopup(TargetPopup.CardChecklistItemDescription, cardChecklistItemViewModel);
        }
        public Command OpenChecklistItemDescriptionFromItemPopupCommand
        {
            get { return _openChecklistItemDescriptionFromItemPopupCommand; }
            set
            {
                SetProperty(ref _openChecklistItemDescriptionFromItemPopupCommand, value, nameof(OpenChecklistItemDescriptionFromItemPopupCommand));
            }
        }
        private Command _openChecklistItemDescriptionFromItemPopupCommand;

        /// <summary>
        /// Sends whatever IsCompleted value the item holds when the command runs, keyed by the item
        /// id. On failure only the error messages are shown. IsBusy is cleared in finally, so it
        /// resets even if the service call throws.
        /// </summary>
        private async void ExecuteChecklistItemCheckedCommand(CardChecklistItemViewModel cardChecklistItemViewModel)
        {
            try
            {
                var checklistMapper = new ChecklistMapper();
                IsBusy = true;
                var response = await _checklistItemService.EditStatus(cardChecklistItemViewModel.ID, cardChecklistItemViewModel.IsCompleted);
                if (!response.IsSuccess)
                {
                    _navigationService.DisplayMessage(response.GetErrorMessages());
                }
                else
                {
                    // The saved version, so the live echo of this save can't roll back a later tick.
                    cardChecklistItemViewModel.Version = response.Value.Version;
                    // Finds the owning checklist by reference membership. If no shown checklist
                    // holds this instance, no counter is refreshed.
                    Checklists.FirstOrDefault(c => c.ChecklistItems.Contains(cardChecklistItemViewModel))?.RefreshCounter();
                }
            }
            finally
            {
                IsBusy = false;
            }
        }
        public Command<CardChecklistItemViewModel> ChecklistItemCheckedCommand
        {
            get { return _checklistItemCheckedCommand; }
            set
            {
                SetProperty(ref _checklistItemCheckedCommand, value, nameof(ChecklistItemCheckedCommand));
            }
        }
        private Command<CardChecklistItemViewModel> _checklistItemCheckedCommand;

        /// <summary>
        /// Opens the checklist description popup with the tapped checklist itself.
        /// </summary>
        private void ExecuteOpenChecklistDescriptionFromItemPopupCommand(CardChecklistViewModel cardChecklistViewModel)
        {
            _navigationService.DisplayPopup(TargetPopup.CardChecklistDescription, cardChecklistViewModel);
        }
        public Command OpenChecklistDescriptionFromItemPopupCommand
        {
            get { return _openChecklistDescriptionFromItemPopupCommand; }
            set
            {
                SetProperty(ref _openChecklistDescriptionFromItemPopupCommand, value, nameof(OpenChecklistDescriptionFromItemPopupCommand));
            }
        }
        private Command _openChecklistDescriptionFromItemPopupCommand;

        /// <summary>
        /// Opens the item description popup with a fresh item view model keyed by the checklist's
        /// id, unlike the FromItem command that passes an existing item.
        /// </summary>
        private void ExecuteOpenChecklistItemDescriptionPopup(CardChecklistViewModel cardChecklistViewModel)
        {
            _navigationService.DisplayPopup(TargetPopup.CardChecklistItemDescription, new CardChecklistItemViewModel(cardChecklistViewModel.ID));
        }
        public Command OpenChecklistItemDescriptionPopupCommand
        {
            get { return _openChecklistItemDescriptionPopupCommand; }
            set
            {
                SetProperty(ref _openChecklistItemDescriptionPopupCommand, value, nameof(OpenChecklistItemDescriptionPopupCommand));
            }
        }
        private Command _openChecklistItemDescriptionPopupCommand;

        #endregion

        #region SignalR

        /// <summary>
        /// Attaches a handler for each board hub event this tab reacts to. Each lambda maps the
        /// pushed arguments onto a local update method and drops those it does not use. When
        /// SignalRClient returns no proxy, nothing is attached.
        /// </summary>
        protected override void InitializeSignalR()
        {
            var hubProxy = SignalRClient.GetLanrinexHub(SignalRClient.HubName.Board);
            // Each handler registered with On adds another callback, so attaching twice to one
            // proxy would apply every event twice; the reference check prevents that.
            if (hubProxy != null && !ReferenceEquals(hubProxy, _registeredHubProxy))
            {
                _registeredHubProxy = hubProxy;
                // The generic argument types and lambda parameter order must match the order in
                // which the server sends the arguments. A mismatch would bind the wrong values to
                // each name.
                hubProxy.On<int, int, int, string>("projectBoardCardSubCardCreated", (projectBoardListId, projectBoardCardId, projectBoardCardSubCardId, rawDescription) =>
                {
                    SubtaskCreated(projectBoardCardId, projectBoardCardSubCardId, rawDescription);
                });
                hubProxy.On<int, int, int, string>("projectBoardCardSubCardDescriptionModified", (projectBoardCardId, projectBoardCardSubCardId, projectBoardCardSubCardVersion, newDescription) =>
                {
                    SubCardDescriptionModified(projectBoardCardId, projectBoardCardSubCardId, newDescription);
                });
                hubProxy.On<int, int, int, int, CardSubtaskStatus, int, CardSubtaskStatus>("projectBoardCardSubCardStatusModified", (projectBoardListId, projectBoardCardId, projectBoardCardSubCardId, projectBoardCardSubCardVersion, status, subCardMemberId, originalStatus) =>
                {
                    SubCardStatusModified(projectBoardCardId, projectBoardCardSubCardId, status);
                });
                // Async lambda, because an assignment fetches the member from the subtask service
                // before updating the profile.
                hubProxy.On<int, int, int, object>("projectBoardCardSubCardMemberAssigned", async (projectBoardListId, projectBoardCardId, projectBoardCardSubCardId, subCardMember) =>
                {
                    await SubCardMemberAssigned(projectBoardCardId, projectBoardCardSubCardId);
                });
                hubProxy.On<int, int, int, object>("projectBoardCardSubCardMemberUnassigned", (projectBoardListId, projectBoardCardId, projectBoardCardSubCardId, subCardMember) =>
                {
                    SubCardMemberUnAssigned(projectBoardCardId, projectBoardCardSubCardId);
                });
                hubProxy.On<int, int, int, bool>("projectBoardCardSubCardDeleted", (projectBoardListId, projectBoardCardId, sourceProjectBoardCardSubCardId, isSubCardDone) =>
                {
                    SubtaskDeleted(projectBoardCardId, sourceProjectBoardCardSubCardId);
                });
                hubProxy.On<int, int, int, string>("projectBoardCardChecklistTitleModified", (id, checkListId, version, title) =>
                {
                    ChecklistTitleChanged(id, checkListId, version, title);
                });
                hubProxy.On<int, int, string>("projectBoardCardChecklistCreated", (projectBoardCardId, projectBoardCardChecklistId, projectBoardCardChecklistTitle) =>
                {
                    CardChecklistCreated(projectBoardCardId, projectBoardCardChecklistId, projectBoardCardChecklistTitle);
                });
                hubProxy.On<int, int, int, int, int>("projectBoardCardChecklistDeleted", (projectBoardListId, projectBoardCardId, sourceProjectBoardCardChecklistId, checklistItemsCount, completedchecklistItemsCount) =>
                {
                    CardChecklistDeleted(projectBoardCardId, sourceProjectBoardCardChecklistId);
                });
                // The new order arrives as an untyped object and is deserialized from its string
                // form inside the handler method.
                hubProxy.On<int, object>("projectBoardCardChecklistMoved", (id, orderedCardChecklists) =>
                {
                    CardChecklistOrderChanged(id, orderedCardChecklists);
                });
                // A checklist moved away from a card is handled as a deletion from the source
                // card.
                hubProxy.On<int, int, int, object, int, int>("projectBoardCardChecklistMovedFrom", (sourceProjectBoardListId, sourceProjectBoardCardId, projectBoardCardChecklistId, checklistsNewOrder, checklistItemsCount, completedchecklistItemsCount) =>
                {
                    CardChecklistDeleted(sourceProjectBoardCardId, projectBoardCardChecklistId);
                });
                // Moved-to and copied-to events share one handler: fetch the checklist, then apply
                // the pushed order.
                hubProxy.On<int, int, int, object, int, int>("projectBoardCardChecklistMovedTo", async (destinationProjectBoardListId, destinationProjectBoardCardId, projectBoardCardChecklistId, checklistsNewOrder, checklistItemsCount, completedchecklistItemsCount) =>
                {
                    await CardChecklistMovedTo(destinationProjectBoardCardId, projectBoardCardChecklistId, checklistsNewOrder);
                });
                hubProxy.On<int, int, int, object, int, int>("projectBoardCardChecklistCopiedTo", async (projectBoardListId, projectBoardCardId, projectBoardCardChecklistId, checklistsNewOrder, checklistItemsCount, completedchecklistItemsCount) =>
                {
                    await CardChecklistMovedTo(projectBoardCardId, projectBoardCardChecklistId, checklistsNewOrder);
                });
                hubProxy.On<int, int, int, int, int, bool>("projectBoardCardChecklistItemStatusModified", (projectBoardListId, projectBoardCardId, projectBoardCardChecklistId, projectBoardCardChecklistItemId, projectBoardCardChecklistItemVersion, projectBoardChecklistItemIsCompleted) =>
                {
                    CardChecklistItemStatusModified(projectBoardCardId, projectBoardCardChecklistId, projectBoardCardChecklistItemId, projectBoardCardChecklistItemVersion, projectBoardChecklistItemIsCompleted);
                });
                hubProxy.On<int, int, int, int, bool>("projectBoardCardChecklistItemDeleted", (projectBoardListId, projectBoardCardId, projectBoardCardChecklistId, projectBoardCardChecklistItemId, projectBoardChecklistItemIsCompleted) =>
                {
                    CardChecklistItemDeleted(projectBoardCardId, projectBoardCardChecklistId, projectBoardCardChecklistItemId);
                });
                // Argument order differs from the other item events: the checklist id comes last,
                // and the lambda forwards it in that position.
                hubProxy.On<int, int, int, string, int>("projectBoardCardChecklistItemTitleModified", (projectBoardCardId, projectBoardCardChecklistItemId, projectBoardCardChecklistItemVersion, newTitle, projectBoardCardChecklistId) =>
                {
                    CardChecklistItemTitleModified(projectBoardCardId, projectBoardCardChecklistItemId, projectBoardCardChecklistItemVersion, newTitle, projectBoardCardChecklistId);
                });
                hubProxy.On<int, int, int, int, string>("projectBoardCardChecklistItemCreated", (projectBoardListId, projectBoardCardId, projectBoardCardChecklistId, projectBoardCardChecklistItemId, projectBoardCardChecklistItemTitle) =>
                {
                    CardChecklistItemCreated(projectBoardListId, projectBoardCardId, projectBoardCardChecklistId, projectBoardCardChecklistItemId, projectBoardCardChecklistItemTitle);
                });
                // Arrives as card, item, destination index, checklist, order. The call reorders
                // these to card, checklist, item, order and drops the index.
                hubProxy.On<int, int, int, int, object>("projectBoardCardChecklistItemMoved", (projectBoardCardId, projectBoardCardChecklistItemId, checklistItemDestinationIndex, projectBoardCardChecklistId, checklistItemsNewOrder) =>
                {
                    CardChecklistItemOrderChanged(projectBoardCardId, projectBoardCardChecklistId, projectBoardCardChecklistItemId, checklistItemsNewOrder);
                });
                // The source checklist id comes last in the event but is passed second to the
                // handler method.
                hubProxy.On<int, int, int, object, int>("projectBoardCardChecklistItemMovedTo", (projectBoardCardId, projectBoardCardChecklistItemId, destinationProjectBoardCardChecklistId, checklistItemsNewOrder, sourceProjectBoardCardChecklistId) =>
                {
                    CardChecklistItemMovedTo(projectBoardCardId, sourceProjectBoardCardChecklistId, destinationProjectBoardCardChecklistId, projectBoardCardChecklistItemId, checklistItemsNewOrder);
                });
            }
        }

        /// <summary>
        /// Deserializes the pushed order first, then fetches the checklist by id. The response
        /// value is a list, and only its first entry is used. A failed fetch shows the error and
        /// applies none of the order. IsBusy is cleared once the fetch returns, which can be before
        /// the queued main-thread work runs.
        /// </summary>
        private async Task CardChecklistMovedTo(int cardId, int checklistId, object checklistsNewOrder)
        {
            var orderedCheckList = JsonConvert.DeserializeObject<List<Models.Checklist>>(checklistsNewOrder.ToString());
            var checklistMapper = new ChecklistMapper();
            IsBusy = true;
            var response = await _checklistService.GetChecklist(checklistId);
            if (response.IsSuccess)
            {
                if (response.Value != null && response.Value.Count > 0)
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        var checklist = checklistMapper.MapModelToViewModel(cardId, response.Value[0]);
                        // For each entry in the pushed order, a checklist already shown gets its
                        // new order and version. An entry not yet shown causes the fetched
                        // checklist to be added, at most once and only for the open card.
                        foreach (var item in orderedCheckList)
                        {
                            // Matches on both checklist id and card id, so a checklist with the
                            // same id under another card is not updated.
                            var CheckListVM = Checklists.FirstOrDefault(x => x.ID == item.ID && x.CardId == cardId);
                            if (CheckListVM != null)
                            {
                                CheckListVM.Order = item.Order;
                                CheckListVM.Version = item.Version;
                            }
                            else if (cardId == ID && !Checklists.Contains(checklist))
                                Checklists.Add(checklist);
                        }
                        // Re-sorts so the updated orders, and any checklist just added, appear in
                        // Order sequence.
                        RefreshChecklistOrder();
                    });
                }
            }
            else
            {
                _navigationService.DisplayMessage(response.GetErrorMessages());
            }
            IsBusy = false;
        }

        /// <summary>
        /// Copies the pushed order and version onto the named checklist's items, skipping entries
        /// not shown. Then, on the main thread, it re-sorts that checklist. For example, items
        /// holding Order 2, 0 and 1 are re-added as 0, 1, 2. When the checklist is not shown, the
        /// queued step does nothing.
        /// </summary>
        private void CardChecklistItemOrderChanged(int cardID, int checkListid, int checklistItemId, object cardChecklistItems)
        {
            var cardChecklistItemsList = JsonConvert.DeserializeObject<List<ChecklistItem>>(cardChecklistItems.ToString());
            var checklist = Checklists.FirstOrDefault(x => x.ID == checkListid && x.CardId == cardID);
            if (checklist != null)
            {
                foreach (var item in cardChecklistItemsList)
                {
                    var checklistItem = checklist.ChecklistItems.FirstOrDefault(x => x.ID == item.ID);
                    if (checklistItem != null)
                    {
                        checklistItem.Order = item.Order;
                        checklistItem.Version = item.Version;
                    }
                }
            }
            Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
            {
                if (checklist != null && checklist.ChecklistItems != null)
                {
                    // ToList takes a snapshot before Clear. A lazy OrderBy over the same
                    // collection would yield nothing once it is cleared.
                    var checklistItems = checklist.ChecklistItems.OrderBy(x => x.Order).ToList();
                    checklist.ChecklistItems.Clear();
                    foreach (var x in checklistItems)
                    {
                        checklist.ChecklistItems.Add(x);
                    }
                    checklist.RefreshCounter();
                }
            });
        }

        /// <summary>
        /// All work runs on the main thread. The item is removed from the source, added to the
        /// destination if absent, given the pushed orders, and re-sorted, and then both counters
        /// refresh. If the item is not in the source, nothing changes. If the destination is not
        /// shown, the item is only removed from the source.
        /// </summary>
        private void CardChecklistItemMovedTo(int cardId, int sourceChecklistId, int destinationChecklistId, int checklistItemId, object checklistItemsNewOrder)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                var checklistItemsfromfield = JsonConvert.DeserializeObject<List<ChecklistItem>>(checklistItemsNewOrder.ToString());
                var sourceChecklist = Checklists.FirstOrDefault(x => x.CardId == cardId && x.ID == sourceChecklistId);
                if (sourceChecklist != null)
                {
                    var checklistItem = sourceChecklist.ChecklistItems.FirstOrDefault(x => x.ID == checklistItemId);
                    sourceChecklist.ChecklistItems.Remove(checklistItem);
                    if (checklistItem != null)
                    {
                        var destinationchecklist = Checklists.FirstOrDefault(x => x.CardId == cardId && x.ID == destinationChecklistId);
                        if (destinationchecklist != null)
                        {
                            // Prevents a second copy when the destination already holds an item
                            // with this id.
                            var item = destinationchecklist.ChecklistItems.FirstOrDefault(x => x.ID == checklistItem.ID);
                            if (item == null)
                            {
                                destinationchecklist.ChecklistItems.Add(checklistItem);
                            }
                            // Only items present in the destination take new order and version
                            // values; pushed entries without a match are skipped.
                            foreach (var cli in checklistItemsfromfield)
                            {
                                var cardchecklistitem = destinationchecklist.ChecklistItems.FirstOrDefault(x => x.ID == cli.ID);
                                if (cardchecklistitem != null)
                                {
                                    cardchecklistitem.Order = cli.Order;
                                    cardchecklistitem.Version = cli.Version;
                                }
                            }

                            // Same snapshot-then-refill re-sort as in
                            // CardChecklistItemOrderChanged, so the moved item lands at its pushed
                            // position.
                            var checklistItemsT = destinationchecklist.ChecklistItems.OrderBy(x => x.Order).ToList();
                            destinationchecklist.ChecklistItems.Clear();
                            foreach (var x in checklistItemsT)
                            {
                                destinationchecklist.ChecklistItems.Add(x);
                            }
                            sourceChecklist.RefreshCounter();
                            destinationchecklist.RefreshCounter();
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Acts only for the card currently shown, and finds the checklist by id alone. The lookups
        /// run on the calling thread; only the removal and counter refresh are queued to the main
        /// thread.
        /// </summary>
        private void CardChecklistItemDeleted(int projectBoardCardId, int projectBoardCardChecklistId, int projectBoardCardChecklistItemId)
        {
            if (ID == projectBoardCardId)
            {
                var checklist = Checklists.FirstOrDefault(x => x.ID == projectBoardCardChecklistId);
                if (checklist != null)
                {
                    var checklistItemToRemove = checklist.ChecklistItems.FirstOrDefault(x => x.ID == projectBoardCardChecklistItemId);
                    if (checklistItemToRemove != null)
                    {
                        Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                        {
                            checklist.ChecklistItems.Remove(checklistItemToRemove);
                            checklist.RefreshCounter();
                        });
                    }
                }
            }
        }

        /// <summary>
        /// For the open card, adds an item carrying only its id and title when the checklist is
        /// shown. A push for an item already present is ignored.
        /// </summary>
        private void CardChecklistItemCreated(int projectBoardListId, int projectBoardCardId, int projectBoardCardChecklistId, int projectBoardCardChecklistItemId, string projectBoardCardChecklistItemTitle)
        {
            if (ID == projectBoardCardId)
            {
                CardChecklistViewModel checklist = Checklists.FirstOrDefault(x => x.ID == projectBoardCardChecklistId);
                if (checklist != null)
                {
                    CardChecklistItemViewModel item = checklist.ChecklistItems.FirstOrDefault(x => x.ID == projectBoardCardChecklistItemId);
                    if (item == null)
                    {
                        Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                        {
                            // Only ID and Title are set; every other field keeps the ChecklistItem
                            // defaults before mapping.
                            ChecklistItem ChecklistItem = new ChecklistItem()
                            {
                                ID = projectBoardCardChecklistItemId,
                                Title = projectBoardCardChecklistItemTitle,
                            };
                            checklist.ChecklistItems.Add(new ChecklistItemMapper().MapModelToViewModel(projectBoardCardChecklistId, ChecklistItem));
                            checklist.RefreshCounter();
                        });
                    }

                }
            }
        }

        /// <summary>
        /// Applies the pushed order and version to checklists of this card that are already shown,
        /// then re-sorts. Entries for checklists not shown are ignored, and nothing is added.
        /// </summary>
        private void CardChecklistOrderChanged(int id, object cardChecklists)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                var checklistsfromfield = JsonConvert.DeserializeObject<List<Models.Checklist>>(cardChecklists.ToString());
                foreach (var x in checklistsfromfield)
                {
                    var CheckListVM = Checklists.FirstOrDefault(z => z.ID == x.ID && z.CardId == id);
                    if (CheckListVM != null)
                    {
                        CheckListVM.Order = x.Order;
                        CheckListVM.Version = x.Version;
                    }
                }
                RefreshChecklistOrder();
            });
        }

        /// <summary>
        /// Re-sorts by clearing and re-adding, so bound views see the new sequence. OrderBy is
        /// stable, so checklists with equal Order keep their current relative position. Both
        /// callers run it inside a main-thread dispatch.
        /// </summary>
        private void RefreshChecklistOrder()
        {
            var checklistsT = Checklists.OrderBy(x => x.Order).ToList();
            Checklists.Clear();
            foreach (var x in checklistsT)
            {
                Checklists.Add(x);
            }
        }

        /// <summary>
        /// Sets title and version directly without comparing versions, unlike the item title and
        /// status handlers.
        /// </summary>
        private void ChecklistTitleChanged(int id, int checkListId, int version, string title)
        {
            CardChecklistViewModel CheckListVM = Checklists.FirstOrDefault(x => x.ID == checkListId && x.CardId == id);
            if (CheckListVM != null)
            {
                CheckListVM.Title = title;
                CheckListVM.Version = version;
            }
        }

        /// <summary>
        /// Matches both subtask id and card id. The counter is raised after removal because it is
        /// computed from the list.
        /// </summary>
        private void SubtaskDeleted(int cardId, int subCardId)
        {
            CardSubtaskViewModel subtaskToDelete = Subtasks.FirstOrDefault(x => x.ID == subCardId && x.CardId == cardId);
            if (subtaskToDelete != null)
            {
                Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                {
                    Subtasks.Remove(subtaskToDelete);
                    OnPropertyChanged(nameof(SubtaskCounter));
                });
            }
        }
        private void SubtaskCreated(int cardId, int subCardId, string rawDescription)
        {
            if (!(Subtasks.Any(x => x.ID == subCardId && x.CardId == cardId)))
            {
                Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                {
                    CardSubtaskViewModel subtask = new CardSubtaskViewModel(cardId)
                    {
                        ID = subCardId,
                        Description = rawDescription,
                        Status = CardSubtaskStatus.ToDo,
                        SubtaskMember = new UserProfileViewModel()
                    };
                    Subtasks.Add(subtask);
                    OnPropertyChanged(nameof(SubtaskCounter));
                });
            }
        }
        /// <summary>
        /// A description change does not affect done or total, so no counter notice is raised.
        /// </summary>
        private void SubCardDescriptionModified(int cardId, int subCardId, string newDescription)
        {
            CardSubtaskViewModel subtaskToUpdate = Subtasks.FirstOrDefault(x => x.ID == subCardId && x.CardId == cardId);
            if (subtaskToUpdate != null)
            {
                subtaskToUpdate.Description = newDescription;
            }
        }
        /// <summary>
        /// A status change can move a subtask into or out of Done, so the counter is raised again.
        /// For example, one Done out of three reads "(1/3)".
        /// </summary>
        private void SubCardStatusModified(int cardId, int subCardId, CardSubtaskStatus status)
        {
            CardSubtaskViewModel subtaskToUpdate = Subtasks.FirstOrDefault(x => x.ID == subCardId && x.CardId == cardId);
            if (subtaskToUpdate != null)
            {
                subtaskToUpdate.Status = status;
                OnPropertyChanged(nameof(SubtaskCounter));
            }
        }
        /// <summary>
        /// For the open card, maps a new empty User onto the subtask's existing profile object
        /// instead of replacing that object.
        /// </summary>
        private void SubCardMemberUnAssigned(int projectBoardCardId, int projectBoardCardSubCardId)
        {
            if (ID == projectBoardCardId)
            {
                CardSubtaskViewModel subtaskToUpdate = Subtasks.FirstOrDefault(x => x.ID == projectBoardCardSubCardId);
                if (subtaskToUpdate != null)
                {
                    new UserProfileMapper().MapModelToUserProfileViewModel(new User(), subtaskToUpdate.SubtaskMember);
                }
            }
        }
        /// <summary>
        /// For the open card, fetches the subtask's member and maps the first result onto the
        /// existing profile object. A failed fetch leaves the old member and shows no message.
        /// </summary>
        private async Task SubCardMemberAssigned(int projectBoardCardId, int projectBoardCardSubCardId)
        {
            if (ID == projectBoardCardId)
            {
                CardSubtaskViewModel subtaskToUpdate = Subtasks.FirstOrDefault(x => x.ID == projectBoardCardSubCardId);
                if (subtaskToUpdate != null)
                {
                    var response = await _subtaskService.GetSubtaskMember(projectBoardCardSubCardId);
                    if (response.IsSuccess)
                    {
                        new UserProfileMapper().MapModelToUserProfileViewModel(response.Value.FirstOrDefault(), subtaskToUpdate.SubtaskMember);
                    }
                }
            }
        }
        /// <summary>
        /// Adds the checklist at the end when no checklist with this id and card id is shown. Order
        /// is the count when the queued action runs; for example, with three listed it gets Order
        /// 3.
        /// </summary>
        private void CardChecklistCreated(int cardId, int checklistId, string checklistTitle)
        {
            CardChecklistViewModel checklist = Checklists.FirstOrDefault(x => x.ID == checklistId && x.CardId == cardId);
            if (checklist == null)
            {
                Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(() =>
                {
                    var Checklist = new Checklist()
                    {
                        ID = checklistId,
                        Title = checklistTitle,
                        Order = Checklists.Count,
                        CardId = cardId
                    };
                    var Control = new ChecklistMapper();
                    Checklists.Add(Control.MapModelToViewModel(cardId, Checklist));
                });
            }
        }
        /// <summary>
        /// Queues the removal only when a checklist with this id and card id is shown. This handler
        /// serves both deletion and moved-away events.
        /// </summary>
        private void CardChecklistDeleted(int CardId, int sourceProjectBoardCardChecklistId)
        {
            CardChecklistViewModel deletedItem = Checklists.FirstOrDefault(X => X.ID == sourceProjectBoardCardChecklistId && X.CardId == CardId);
            if (deletedItem != null)
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    Checklists.Remove(deletedItem);
                });
            }
        }
        /// <summary>
        /// Applies only when the pushed version is higher than the one held, so stale or repeated
        /// pushes are ignored. For example, held 4 and pushed 5 applies, while pushed 4 is skipped.
        /// </summary>
        private void CardChecklistItemTitleModified(int CardId, int CardChecklistItemId, int CardChecklistItemVersion, string newTitle, int CardChecklistId)
        {
            CardChecklistViewModel Checklist = Checklists.FirstOrDefault(c => c.ID == CardChecklistId && c.CardId == CardId);
            if (Checklist != null)
            {
                var checklistItem = Checklist.ChecklistItems.FirstOrDefault(x => x.ID == CardChecklistItemId);
                if (checklistItem != null && checklistItem.Version < CardChecklistItemVersion)
                {
                    checklistItem.Title = newTitle;
                    checklistItem.Version = CardChecklistItemVersion;
                }
            }
        }
        /// <summary>
        /// Same newer-version rule as title changes. After applying the new state, it refreshes the
        /// checklist counter so the completed count follows the push.
        /// </summary>
        private void CardChecklistItemStatusModified(int CardId, int CardChecklistId, int CardChecklistItemId, int CardChecklistItemVersion, bool ChecklistItemIsCompleted)
        {
            CardChecklistViewModel Checklist = Checklists.FirstOrDefault(c => c.ID == CardChecklistId && c.CardId == CardId);
            if (Checklist != null)
            {
                var CheckListItem = Checklist.ChecklistItems.FirstOrDefault(x => x.ID == CardChecklistItemId);
                if (CheckListItem != null && CheckListItem.Version < CardChecklistItemVersion)
                {
                    CheckListItem.IsCompleted = ChecklistItemIsCompleted;
                    CheckListItem.Version = CardChecklistItemVersion;
                    Checklist.RefreshCounter();
                }
            }
        }
        #endregion
    }
}
