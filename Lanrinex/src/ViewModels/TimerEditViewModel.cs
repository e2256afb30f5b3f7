/*
 * Backs the screen that starts a new timer. It holds the chosen project, project item, board and
 * card as ids with display names and text colors, checks them with data annotations, and passes
 * the whole object to ITimerService.Start. The four selections form a chain: picking or clearing a
 * parent resets its children to 0 and to their default texts, whether the change comes from the
 * Execute commands, the lookup listener methods or the MessagingCenter handlers. Lookup popups
 * open through INavigationService with this object as the listener. IsBusy and each id setter
 * re-query the commands' CanExecute, so the commands must be built before any of those properties
 * is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Lanrinex.Mappers;
using System.Linq;
using System.Threading.Tasks;
using Lanrinex.Models;
using Lanrinex.Services;
using Lanrinex.Services.Interfaces;
using Lanrinex.ViewModels.Cards;
using Lanrinex.ViewModels.CustomValidationAttributes;
using Lanrinex.ViewModels.Lookups;
using Lanrinex.Resources;
using Lanrinex.Support;
using Xamarin.Forms;

namespace Lanrinex.ViewModels
{
    /// <summary>
    /// Creates a class to edit/create a Timer
    /// </summary>
    public class TimerEditViewModel : BaseValidationViewModel, LookupProjectsViewModel.ILookupProjectListener,
        LookupProjectItemsViewModel.ILookupProjectItemListener, LookupBoardsViewModel.ILookupBoardListener,
        LookupCardsViewModel.ILookupCardListener
    {
        #region Business Model Properties

        /// <summary>
        /// These backing fields are written through their properties' setters, which validate,
        /// notify and recolor.
        /// </summary>
        private int _projectId;
        private int? _projectItemId;
        private int _memberId;

        private string _projectServiceName;
        private string _projectTextColor;
        private string _projectItemTextColor;
        private string _boardTextColor;
        private string _cardTextColor;
        private bool _isProjectItemRequired;
        private bool _isProjectItemVisible;
        /// <summary>
        /// These flags record where prefilled values came from; only the task flag changes the path
        /// ExecuteStartTimer takes after a successful start.
        /// </summary>
        private bool _preLoadedFromTask;
        private bool _preLoadedFromTimeEntry;
        public bool IsProjectItemRequired
        {
            get
            {
                return _isProjectItemRequired;
            }
            set
            {
                SetProperty(ref _isProjectItemRequired, value);
            }
        }
        public bool IsProjectItemVisible
        {
            get
            {
                return _isProjectItemVisible;
            }
            set
            {
                SetProperty(ref _isProjectItemVisible, value);
            }
        }

        /// <summary>
        /// Both start times are stamped in ExecuteStartTimer just before Start is called, from
        /// DateTime.Now and DateTime.UtcNow, so they describe nearly the same moment.
        /// </summary>
        private DateTime _dateTimeStartLocal;
        private DateTime _dateTimeStartUTC;
        private string _customerName;
        private string _projectName;
        private int? _boardId;
        private string _boardName;
        private int? _cardId;
        private string _cardName;

        public DateTime DateTimeStartLocal
        {
            get { return _dateTimeStartLocal; }
            set { SetProperty(ref _dateTimeStartLocal, value); }
        }

        public DateTime DateTimeStartUTC
        {
            get { return _dateTimeStartUTC; }
            set { SetProperty(ref _dateTimeStartUTC, value); }
        }

        /// <summary>
        /// Associated Member Id
        /// </summary>
        public int MemberId
        {
            get { return _memberId; }
            set { SetProperty(ref _memberId, value); }
        }

        /// <summary>
        /// Associated Project Id
        /// </summary>
        [Required(ErrorMessageResourceType = typeof(AppStrings),
            ErrorMessageResourceName = "Required_Field_Validation_Message")]
        [Range(1, Int32.MaxValue, ErrorMessageResourceType = typeof(AppStrings),
            ErrorMessageResourceName = nameof(AppStrings.Required_Field_Validation_Message))]
        public int ProjectId
        {
            get
            {
                return _projectId;
            }
            set
            {
                // The incoming value is validated before it is stored. Required never fails for a
                // non-nullable int, so the Range rule does the work: an id of 0 or below is
                // reported with the required-field message, and 5 passes.
                ValidateProperty(value);
                SetProperty(ref _projectId, value);

                // The project decides whether items, boards and cards can be looked up and whether
                // the timer can start, so each of those commands re-queries CanExecute. These
                // calls need the commands to exist, which is why the main constructor creates them
                // before LoadTimer.
                DisplayProjectItemsCommand.RaiseCanExecuteChanged();
                DisplayBoardsCommand.RaiseCanExecuteChanged();
                DisplayCardsCommand.RaiseCanExecuteChanged();
                StartTimerCommand.RaiseCanExecuteChanged();
                // The color follows the id, not the name: any id above 0 uses the TextColor
                // resource, and 0 or below uses TextInactiveColor. Both are converted with ToHex
                // so they can bind as strings.
                ProjectTextColor = value > 0 ?
                    ((Color)App.Current.Resources["TextColor"]).ToHex() :
                    ((Color)App.Current.Resources["TextInactiveColor"]).ToHex();
            }
        }

        /// <summary>
        /// Associated Project Item Id
        /// </summary>
        [CustomValidation(typeof(CustomTimerValidation), nameof(CustomTimerValidation.ServiceValidation))]
        public int? ProjectItemId
        {
            get
            {
                return _projectItemId;
            }
            set
            {
                // The rule for the project item lives in CustomTimerValidation.ServiceValidation.
                // Of the commands, only the Start command is re-queried here.
                ValidateProperty(value);
                SetProperty(ref _projectItemId, value);
                StartTimerCommand.RaiseCanExecuteChanged();
                // This is a lifted comparison on int?: null > 0 is false, so a null id gets the
                // inactive color, as 0 does.
                ProjectItemTextColor = (value > 0) ?
                    ((Color)App.Current.Resources["TextColor"]).ToHex() :
                    ((Color)App.Current.Resources["TextInactiveColor"]).ToHex();
            }
        }

        public int? BoardId
        {
            get { return _boardId; }
            set
            {
                // Only the card lookup is re-queried here, since cards are listed per board.
                ValidateProperty(value);
                SetProperty(ref _boardId, value);
                DisplayCardsCommand.RaiseCanExecuteChanged();
                BoardTextColor = (value > 0) ?
                    ((Color)App.Current.Resources["TextColor"]).ToHex() :
                    ((Color)App.Current.Resources["TextInactiveColor"]).ToHex();
            }
        }

        public int? CardId
        {
            get { return _cardId; }
            set
            {
                // CardId is stored without calling ValidateProperty, so unlike the other id
                // setters it does not raise CanBeSubmitted itself.
                SetProperty(ref _cardId, value);
                CardTextColor = (value > 0) ?
                    ((Color)App.Current.Resources["TextColor"]).ToHex() :
                    ((Color)App.Current.Resources["TextInactiveColor"]).ToHex();
            }
        }

        public bool IsTimerPreLoadedFromTask
        {
            get { return _preLoadedFromTask; }
            set { SetProperty(ref _preLoadedFromTask, value); }
        }

        public bool IsTimerPreLoadedFromTimeEntry
        {
            get { return _preLoadedFromTimeEntry; }
            set { SetProperty(ref _preLoadedFromTimeEntry, value); }
        }

        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public string ProjectTextColor
        {
            get { return _projectTextColor; }
            set { SetProperty(ref _projectTextColor, value); }
        }
        public string ProjectItemTextColor
        {
            get { return _projectItemTextColor; }
            set { SetProperty(ref _projectItemTextColor, value); }
        }
        public string BoardTextColor
        {
            get { return _boardTextColor; }
            set { SetProperty(ref _boardTextColor, value); }
        }
        public string CardTextColor
        {
            get { return _cardTextColor; }
            set { SetProperty(ref _cardTextColor, value); }
        }
        #endregion

        #region Extension Properties
        /// <summary>
        /// Projects' Name
        /// </summary>
        public string ProjectName
        {
            get { return _projectName; }
            set
            {
                SetProperty(ref _projectName, value);
                // IsProjectSelected is computed from ProjectId, but its change is announced here.
                // Every handler therefore sets ProjectId first and ProjectName after it; setting
                // only ProjectId leaves bindings on IsProjectSelected stale.
                OnPropertyChanged(nameof(IsProjectSelected));
            }
        }

        /// <summary>
        /// Project Is Whether selected
        /// </summary>
        public bool IsProjectSelected => ProjectId > 0;

        /// <summary>
        /// Customer Name
        /// </summary>
        public string CustomerName
        {
            get { return _customerName; }
            set { SetProperty(ref _customerName, value); }
        }

        /// <summary>
        /// Project Item Name
        /// </summary>
        public string ProjectItemName
        {
            get { return _projectServiceName; }
            set
            {
                SetProperty(ref _projectServiceName, value);
                // The same rule as ProjectName applies: IsProjectItemSelected reads ProjectItemId
                // but is announced only when the name is set.
                OnPropertyChanged(nameof(IsProjectItemSelected));

            }
        }

        /// <summary>
        /// Project Item Is Whether selected
        /// </summary>
        public bool IsProjectItemSelected => ProjectItemId > 0;

        public string BoardName
        {
            get { return _boardName; }
            set
            {
                SetProperty(ref _boardName, value);
                OnPropertyChanged(nameof(IsBoardSelected));
            }
        }

        /// <summary>
        /// Through the lifted comparison, a null BoardId counts as not selected, just like 0.
        /// </summary>
        public bool IsBoardSelected => BoardId > 0;

        public string CardName
        {
            get { return _cardName; }
            set
            {
                SetProperty(ref _cardName, value);
                OnPropertyChanged(nameof(IsCardSelected));
            }
        }

        public bool IsCardSelected => CardId > 0;

        /// <summary>
        /// Both services are supplied only by the three-argument constructor; the parameterless one
        /// leaves them null.
        /// </summary>
        private readonly ITimerService _timerService;
        private readonly INavigationService _navigationService;
        #endregion
        /// <summary>
        /// The busy flag is shared by the start command and the four lookup commands. Each async
        /// Execute sets it true for the length of its await and resets it in finally.
        /// </summary>
        bool _isBusy;

        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }
            set
            {
                SetProperty(ref _isBusy, value);
                // Every busy change re-queries all five async commands, although only StartTimer
                // and DisplayProjects read IsBusy in their CanExecute.
                RefreshCanExcuteCommand();
            }
        }

        private void RefreshCanExcuteCommand()
        {
            StartTimerCommand.RaiseCanExecuteChanged();
            DisplayBoardsCommand.RaiseCanExecuteChanged();
            DisplayCardsCommand.RaiseCanExecuteChanged();
            DisplayProjectItemsCommand.RaiseCanExecuteChanged();
            DisplayProjectsCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// This constructor leaves the services and every command null. The id setters call
        /// RaiseCanExecuteChanged, so they need an instance built by the constructor below.
        /// </summary>
        public TimerEditViewModel()
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="TimerEditViewModel"/> class.
        /// </summary>
        /// <param name="timerId">Timer unique identifier.</param>
        /// <param name="timerService">Timer service object.</param>
        /// <param name="navigationService">Navigation service object.</param>
        public TimerEditViewModel(int timerId, ITimerService timerService, INavigationService navigationService)
            : this()
        {
            _timerService = timerService;
            _navigationService = navigationService;
            #region Commands Initializing
            // Commands are built before LoadTimer because mapping a model onto this object may go
            // through setters that raise CanExecuteChanged on them.
            StartTimerCommand = new AsyncCommand(ExecuteStartTimer, CanExecuteStartTimer);
            DisplayProjectsCommand = new AsyncCommand(ExecuteDisplayProjects, CanExecuteDisplayProjects);
            ClearProjectCommand = new Command(ExecuteClearProject);
            DisplayProjectItemsCommand = new AsyncCommand(ExecuteDisplayProjectItems, CanExecuteDisplayProjectItems);
            ClearProjectItemCommand = new Command(ExecuteClearProjectItem);
            DisplayBoardsCommand = new AsyncCommand(ExecuteDisplayBoards, CanExecuteDisplayBoards);
            ClearBoardCommand = new Command(ExecuteClearBoard);
            DisplayCardsCommand = new AsyncCommand(ExecuteDisplayCards, CanExecuteDisplayCards);
            ClearCardCommand = new Command(ExecuteClearCard);
            // PageTitle is set after loading and always shows the add-timer title.
            LoadTimer(timerId);
            PageTitle = AppStrings.Page_Add_Timer_Title;
            #endregion
            // MessagingCenter subscriptions are keyed on this instance. Card choices and clears
            // can arrive here by message as well as through OnCardSelected. The last two messages
            // prefill the form from a task or from a time entry.
            MessagingCenter.Subscribe<LookupCardsViewModel, LookupCardViewModel>(this, "SelectedCard", RefreshCard);
            MessagingCenter.Subscribe<LookupCardsViewModel>(this, "ClearCard", ClearCardSelection);
            MessagingCenter.Subscribe<CardEditViewModel>(this, "CreateTimerFromTask", SetTimerValuesFromTask);
            MessagingCenter.Subscribe<GroupedTimeEntryRowViewModel>(this, "CreateTimerFromTimeEntry", SetTimerValuesFromTaskTimeEntry);
        }

        /// <summary>
        /// Loads timer entry.
        /// </summary>
        /// <param name="id">Timer unique identifier</param>
        private void LoadTimer(int id)
        {
            // In case the Id is zero, then it is a new Timer
            if (id == 0)
            {
                // Only id 0 is handled: a blank Timer model is mapped onto this object to give the
                // starting values. Any other id leaves the properties at their field defaults.
                new TimerMapper().MapModelToEditViewModel(new Timer(), this);
            }
        }

        /// <summary>
        /// The item's Code, not a name, is used as the display text, matching
        /// OnProjectItemSelected.
        /// </summary>
        private void RefreshProjectItem(LookupProjectItemsViewModel sender, LookupProjectItemViewModel projectItemViewModel)
        {
            ProjectItemId = projectItemViewModel.ID;
            ProjectItemName = projectItemViewModel.Code;
        }
        /// <summary>
        /// Clearing a board also clears the card, because card lookups are made per board.
        /// </summary>
        private void ClearBoardSelection(LookupBoardsViewModel sender)
        {
            BoardId = 0;
            BoardName = AppStrings.DefaultBoardDDLText;
            CardId = 0;
            CardName = AppStrings.DefaultCardDDLText;
        }

        /// <summary>
        /// A new board resets the previous card to 0 and its default text.
        /// </summary>
        private void RefreshBoard(LookupBoardsViewModel sender, LookupBoardViewModel boardViewModel)
        {
            BoardId = boardViewModel.ID;
            BoardName = boardViewModel.Name;
            CardId = 0;
            CardName = AppStrings.DefaultCardDDLText;
        }

        private void RefreshCard(LookupCardsViewModel sender, LookupCardViewModel cardViewModel)
        {
            CardId = cardViewModel.ID;
            CardName = cardViewModel.Name;
        }

        private void ClearCardSelection(LookupCardsViewModel sender)
        {
            CardId = 0;
            CardName = AppStrings.DefaultCardDDLText;
        }

        /// <summary>
        /// Copies the task's project, card, board and project item as they are, without the child
        /// resets that the lookup handlers perform. A null ProjectItemId becomes 0, which shows the
        /// inactive color and counts as not selected. The flag set last makes ExecuteStartTimer
        /// send TimerCreatedFromTask instead of TimerCreated.
        /// </summary>
        private void SetTimerValuesFromTask(CardEditViewModel sender)
        {
            
            ProjectId = sender.ProjectId;
            ProjectName = sender.ProjectName;
            CardId = sender.ID;
            CardName = sender.Name;
            BoardId = sender.BoardId;
            BoardName = sender.BoardName;
            ProjectItemId = sender.ProjectItemId.GetValueOrDefault();
            ProjectItemName = sender.ProjectItemName;
            IsTimerPreLoadedFromTask = true;
        }
        /// <summary>
        /// Does the same prefill from a time-entry row. A missing ProjectId becomes 0, which fails
        /// the Range rule on ProjectId and disables the project-dependent lookups.
        /// ExecuteStartTimer does not read IsTimerPreLoadedFromTimeEntry, so unless the task flag
        /// is also set, this path ends with the normal TimerCreated message and toast.
        /// </summary>
        private void SetTimerValuesFromTaskTimeEntry(GroupedTimeEntryRowViewModel sender)
        {

            ProjectId = sender.ProjectId.GetValueOrDefault();
            ProjectName= sender.ProjectName;
            CardId = sender.ProjectBoardCardId;
            CardName = sender.ProjectBoardCardTitle;
            BoardId = sender.ProjectBoardId;
            BoardName = sender.ProjectBoardTitle;
            ProjectItemId =sender.ProjectItemId.GetValueOrDefault();
            ProjectItemName = sender.ProjectServiceName;
            IsTimerPreLoadedFromTimeEntry = true;

        }
        /// <summary>
        /// Picking a project resets the project item, board and card to 0 with their default texts,
        /// since each depends on the project.
        /// </summary>
        private void RefreshProject(LookupProjectsViewModel sender, LookupProjectViewModel projectViewModel)
        {
            ProjectId = projectViewModel.ID;
            ProjectName = projectViewModel.Name;
            ProjectItemId = 0;
            ProjectItemName = AppStrings.DefaultProjectItemDDLText;
            BoardId = 0;
            BoardName = AppStrings.DefaultBoardDDLText;
            CardId = 0;
            CardName = AppStrings.DefaultCardDDLText;
        }

        /// <summary>
        /// Every validating setter passes its own name through CallerMemberName. After the base
        /// check, CanBeSubmitted is re-announced so bindings see the new result.
        /// </summary>
        protected override void ValidateProperty(object value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            base.ValidateProperty(value, propertyName);
            OnPropertyChanged(nameof(CanBeSubmitted));
        }

        #region Timer commands

        /// <summary>
        /// The timer can start only when CanBeSubmitted holds and no command is running. Both
        /// inputs change through ValidateProperty or IsBusy, and each of those is followed by a
        /// re-query of this command.
        /// </summary>
        private bool CanExecuteStartTimer() => CanBeSubmitted && !IsBusy;

        public AsyncCommand StartTimerCommand
        {
            get { return _startTimerCommand; }
            set { SetProperty(ref _startTimerCommand, value); }
        }

        async Task ExecuteStartTimer()
        {
            try
            {
                // Setting IsBusy disables this command and the project lookup while the request is
                // in flight.
                IsBusy = true;
                DateTimeStartLocal = DateTime.Now;
                DateTimeStartUTC = DateTime.UtcNow;
                // The member and timestamps are filled in here because Start receives this whole
                // object rather than separate values.
                MemberId = LanrinexHelper.GetCurrentUser().UserCompanyId;
                var response = await _timerService.Start(this);

                // A failed response shows its error messages. A successful response with an empty
                // Value list does nothing further, and the page stays open.
                if (response.IsSuccess)
                {
                    if (response.Value.Any())
                    {
                        // From a task, the page goes back and the first returned timer is sent as
                        // TimerCreatedFromTask, with no toast. Otherwise it is sent as
                        // TimerCreated and a success message is shown. In both branches navigation
                        // happens before the message is sent.
                        if (IsTimerPreLoadedFromTask)
                        {
                            _navigationService.NavigateBack();
                            MessagingCenter.Send(this, "TimerCreatedFromTask", response.Value.FirstOrDefault());
                        }
                        else
                        {
                            _navigationService.NavigateBack();
                            MessagingCenter.Send(this, "TimerCreated", response.Value.FirstOrDefault());
                            _navigationService.DisplayMessage(AppStrings.TimerStartedSuccessfully);
                        }
                    }
                }
                else
                    _navigationService.DisplayMessage(response.GetErrorMessages());
            }
            finally
            {
                // This runs even if Start throws, so the commands are re-enabled; the exception
                // itself still propagates.
                IsBusy = false;
            }
        }

        private AsyncCommand _displayProjectsCommand;

        private Command _clearProjectCommand;

        private AsyncCommand _displayProjectItemsCommand;

        private Command _clearProjectItemCommand;

        private AsyncCommand _displayBoardsCommand;

        private Command _clearBoardCommand;

        private AsyncCommand _displayCardsCommand;

        private Command _clearCardCommand;
        private AsyncCommand _startTimerCommand;

        public AsyncCommand DisplayProjectsCommand
        {
            get { return _displayProjectsCommand; }
            set { SetProperty(ref _displayProjectsCommand, value); }
        }

        /// <summary>
        /// Only IsBusy gates the project lookup, since a project can be picked at any time.
        /// </summary>
        private bool CanExecuteDisplayProjects() => !IsBusy;

        private async Task ExecuteDisplayProjects()
        {
            try
            {
                IsBusy = true;
                // Passes this object, which implements the lookup listener interfaces;
                // OnProjectSelected applies the choice.
                await _navigationService.DisplayPopup(TargetPopup.LookupProjects, this);
            }
            finally
            {
                IsBusy = false;
            }
        }

        public Command ClearProjectCommand
        {
            get { return _clearProjectCommand; }
            set { SetProperty(ref _clearProjectCommand, value); }
        }

        /// <summary>
        /// Clears the whole chain from the top, setting every id from project down to card to 0 and
        /// every name to its default text.
        /// </summary>
        private void ExecuteClearProject()
        {
            ProjectId = 0;
            ProjectName = AppStrings.DefaultProjectDDLText;
            ProjectItemId = 0;
            ProjectItemName = AppStrings.DefaultProjectItemDDLText;
            BoardId = 0;
            BoardName = AppStrings.DefaultBoardDDLText;
            CardId = 0;
            CardName = AppStrings.DefaultCardDDLText;
        }

        public AsyncCommand DisplayProjectItemsCommand
        {
            get { return _displayProjectItemsCommand; }
            set { SetProperty(ref _displayProjectItemsCommand, value); }
        }

        /// <summary>
        /// Besides returning whether a project is chosen, this shows a message whenever it is
        /// evaluated with ProjectId 0 or below, so it has a visible side effect on each evaluation.
        /// </summary>
        private bool CanExecuteDisplayProjectItems()
        {
            var bIsValid = ProjectId > 0;
            if (!bIsValid)
            {
                _navigationService.DisplayMessage(AppStrings.CannotDisplayProjectItem_Message);
            }
            return bIsValid;
        }

        private async Task ExecuteDisplayProjectItems()
        {
            try
            {
                IsBusy = true;
                // Items are listed for the chosen ProjectId, and the choice comes back through
                // OnProjectItemSelected.
                await _navigationService.DisplayPopup(TargetPopup.LookupProjectItems, this, ProjectId);
            }
            finally
            {
                IsBusy = false;
            }
        }

        public Command ClearProjectItemCommand
        {
            get { return _clearProjectItemCommand; }
            set { SetProperty(ref _clearProjectItemCommand, value); }
        }

        /// <summary>
        /// Only the project item is reset; board and card keep their values.
        /// </summary>
        private void ExecuteClearProjectItem()
        {
            ProjectItemId = 0;
            ProjectItemName = AppStrings.DefaultProjectItemDDLText;
        }

        public AsyncCommand DisplayBoardsCommand
        {
            get { return _displayBoardsCommand; }
            set { SetProperty(ref _displayBoardsCommand, value); }
        }

        private bool CanExecuteDisplayBoards()
        {
            // This follows the same check-and-message pattern as the project item lookup, with its
            // own message text.
            var bIsValid = ProjectId > 0;
            if (!bIsValid)
            {
                _navigationService.DisplayMessage(AppStrings.CannotDisplayProjectBoard_Message);
            }
            return bIsValid;
        }

        private async Task ExecuteDisplayBoards()
        {
            try
            {
                IsBusy = true;
                // Boards are listed per project, and the choice comes back through
                // OnBoardSelected.
                await _navigationService.DisplayPopup(TargetPopup.LookupBoards, this, ProjectId);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Clearing a board also clears its card, matching ClearBoardSelection.
        /// </summary>
        private void ExecuteClearBoard()
        {
            BoardId = 0;
            BoardName = AppStrings.DefaultBoardDDLText;
            CardId = 0;
            CardName = AppStrings.DefaultCardDDLText;
        }

        public Command ClearBoardCommand
        {
            get { return _clearBoardCommand; }
            set { SetProperty(ref _clearBoardCommand, value); }
        }

        public AsyncCommand DisplayCardsCommand
        {
            get { return _displayCardsCommand; }
            set { SetProperty(ref _displayCardsCommand, value); }
        }

        private bool CanExecuteDisplayCards()
        {
            // Both ids are needed. For example, ProjectId 3 with BoardId null fails, because null
            // > 0 is false, and the card message is shown.
            var bIsValid = ProjectId > 0 && BoardId > 0;
            if (!bIsValid)
            {
                _navigationService.DisplayMessage(AppStrings.CannotDisplayProjectBoardCard_Message);
            }
            return bIsValid;
        }

        private async Task ExecuteDisplayCards()
        {
            try
            {
                IsBusy = true;
                // The card lookup is keyed by board, not by project. GetValueOrDefault turns a
                // null BoardId into 0.
                await _navigationService.DisplayPopup(TargetPopup.LookupCards, this, BoardId.GetValueOrDefault());
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Only the card level is reset.
        /// </summary>
        private void ExecuteClearCard()
        {
            CardId = 0;
            CardName = AppStrings.DefaultCardDDLText;
        }

        public Command ClearCardCommand
        {
            get { return _clearCardCommand; }
            set { SetProperty(ref _clearCardCommand, value); }
        }

        #endregion

        #region Lookup methods

        /// <summary>
        /// Refreshes the project DDL data
        /// </summary>
        public void OnProjectSelected(LookupProjectViewModel selectedLookupProjectViewModel)
        {
            // These are the same resets as RefreshProject. Setting ProjectId first re-queries the
            // lookup commands, and then item, board and card each go back to 0 and their default
            // texts.
            ProjectId = selectedLookupProjectViewModel.ID;
            ProjectName = selectedLookupProjectViewModel.Name;
            ProjectItemId = 0;
            ProjectItemName = AppStrings.DefaultProjectItemDDLText;
            BoardId = 0;
            BoardName = AppStrings.DefaultBoardDDLText;
            CardId = 0;
            CardName = AppStrings.DefaultCardDDLText;
        }

        /// <summary>
        /// Refreshes the project item DDL data
        /// </summary>
        public void OnProjectItemSelected(LookupProjectItemViewModel selectedLookupProjectItemViewModel)
        {
            // The item's Code is shown as its name, and nothing below it changes.
            ProjectItemId = selectedLookupProjectItemViewModel.ID;
            ProjectItemName = selectedLookupProjectItemViewModel.Code;
        }

        public void OnBoardSelected(LookupBoardViewModel selectedLookupBoardViewModel)
        {
            // A new board resets the card, whose lookup depends on BoardId.
            BoardId = selectedLookupBoardViewModel.ID;
            BoardName = selectedLookupBoardViewModel.Name;
            CardId = 0;
            CardName = AppStrings.DefaultCardDDLText;
        }

        public void OnCardSelected(LookupCardViewModel selectedLookupCardViewModel)
        {
            // The card is the last level of the chain, so nothing else is reset.
            CardId = selectedLookupCardViewModel.ID;
            CardName = selectedLookupCardViewModel.Name;
        }

        #endregion
    }
}
