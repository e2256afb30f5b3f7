/*
 * Drives the add-card screen by holding a cascading project, board and board-list selection. Each
 * level's id feeds validation, the Save button's enabled state and a text color, and choosing or
 * clearing a higher level resets the levels below it. Selections arrive in two ways: through
 * listener callbacks from lookup popups, and through MessagingCenter messages. The constructor
 * builds the commands, subscribes to those messages, fills in placeholder names and then starts an
 * async card load. Saving sends the view model to the card service, broadcasts "ReloadCards", maps
 * the returned card back, pops the current page and opens the card edit page for the new card.
 */
using Newtonsoft.Json;
using Lanrinex.Mappers;
using Lanrinex.Models;
using Lanrinex.Resources;
using Lanrinex.Services;
using Lanrinex.Services.Interfaces;
using Lanrinex.Support;
using Lanrinex.Support.EventToCommand;
using Lanrinex.ViewModels.Lookups;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Lanrinex.ViewModels.Cards
{
    /// <summary>
    /// Implementing the three listener interfaces lets the lookup popups, which receive this
    /// instance through DisplayPopup, report the chosen project, board or board list back through
    /// the On*Selected methods.
    /// </summary>
    public class CardCreateViewModel : BaseValidationViewModel,
        LookupProjectsViewModel.ILookupProjectListener,
        LookupBoardsViewModel.ILookupBoardListener,
        CardEditBoardListViewModel.ILookupBoardListListener
    {
        private readonly ICardService _cardService;
        private readonly INavigationService _navigationService;

        #region Fields
        /// <summary>
        /// An id of 0 means nothing is chosen at that level, and the matching name then holds a
        /// placeholder text from AppStrings.
        /// </summary>
        private int _projectId;
        private string _projectName;
        private int _boardId;
        private string _boardName;
        private int _boardListId;
        private string _boardListName;

        /// <summary>
        /// Hex color strings that are recomputed by the id setters and are never set from outside
        /// this class.
        /// </summary>
        private string _projectTextColor;
        private string _boardTextColor;
        private string _boardListTextColor;

        // Card
        private string _cardName;

        private RelayCommand _saveCommand;
        private RelayCommand _cancelCommand;
        private AsyncCommand _displayProjectsCommand;
        private Command _clearProjectCommand;
        private AsyncCommand _displayBoardsCommand;
        private RelayCommand _displayBoardListsCommand;
        private Command _clearBoardCommand;
        private Command _clearBoardListCommand;
        #endregion

        #region Properties

        /// <summary>
        /// Required can never fail on an int because a boxed int is never null, so Range is the
        /// check that rejects 0 and marks the field invalid.
        /// </summary>
        [Required(AllowEmptyStrings = false, ErrorMessageResourceType = typeof(AppStrings), ErrorMessageResourceName = nameof(AppStrings.Required_Field_Validation_Message))]
        [Range(1, Int32.MaxValue, ErrorMessageResourceType = typeof(AppStrings), ErrorMessageResourceName = nameof(AppStrings.Required_Field_Validation_Message))]
        public int ProjectId
        {
            get
            {
                return _projectId;
            }

            set
            {
                // Validation runs before the field is stored and takes the property name from
                // CallerMemberName; the override then raises CanBeSubmitted so the Save state is
                // refreshed.
                ValidateProperty(value);
                SetProperty(ref _projectId, value);

                // Board and board-list lookups depend on a project being set, so their can-execute
                // state is re-raised along with Save.
                SaveCommand.RaiseCanExecuteChanged();
                DisplayBoardsCommand.RaiseCanExecuteChanged();
                DisplayBoardListsCommand.RaiseCanExecuteChanged();

                // A positive id picks the "TextColor" resource and anything else picks
                // "TextInactiveColor". For example, id 5 gives the active color's hex string and
                // id 0 gives the inactive one.
                ProjectTextColor = ((Color)(value > 0 ? Application.Current.Resources["TextColor"] : Application.
                    Current.Resources["TextInactiveColor"])).ToHex();
            }
        }

        public string ProjectName
        {
            get { return _projectName; }
            set
            {
                SetProperty(ref _projectName, value);
                // IsProjectSelected is computed from ProjectId but is only announced here, so
                // callers set ProjectId before ProjectName for the flag to reflect the new id;
                // every method in this class follows that order.
                OnPropertyChanged("IsProjectSelected");
            }
        }

        public bool IsProjectSelected
        {
            get { return this.ProjectId > 0; }
        }

        [Required(AllowEmptyStrings = false, ErrorMessageResourceType = typeof(AppStrings), ErrorMessageResourceName = nameof(AppStrings.Required_Field_Validation_Message))]
        [Range(1, Int32.MaxValue, ErrorMessageResourceType = typeof(AppStrings), ErrorMessageResourceName = nameof(AppStrings.Required_Field_Validation_Message))]
        public int BoardId
        {
            get { return _boardId; }
            // Same flow as ProjectId, except that only Save and the board-list lookup depend on
            // the board.
            set
            {
                ValidateProperty(value);
                SetProperty(ref _boardId, value);

                SaveCommand.RaiseCanExecuteChanged();
                DisplayBoardListsCommand.RaiseCanExecuteChanged();

                BoardTextColor = ((Color)(value > 0 ? Application.Current.Resources["TextColor"] : Application.
                   Current.Resources["TextInactiveColor"])).ToHex();
            }
        }

        public string ProjectTextColor
        {
            get
            {
                return _projectTextColor;
            }

            set
            {
                this.SetProperty(ref _projectTextColor, value);
            }
        }

        public string BoardTextColor
        {
            get
            {
                return _boardTextColor;
            }

            set
            {
                this.SetProperty(ref _boardTextColor, value);
            }
        }

        public string BoardListTextColor
        {
            get
            {
                return _boardListTextColor;
            }

            set
            {
                this.SetProperty(ref _boardListTextColor, value);
            }
        }

        public string BoardName
        {
            get { return _boardName; }
            set
            {
                SetProperty(ref _boardName, value);
                OnPropertyChanged("IsBoardSelected");
            }
        }

        public bool IsBoardSelected
        {
            get { return this.BoardId > 0; }
        }

        [Required(AllowEmptyStrings = false, ErrorMessageResourceType = typeof(AppStrings), ErrorMessageResourceName = nameof(AppStrings.Required_Field_Validation_Message))]
        [Range(1, Int32.MaxValue, ErrorMessageResourceType = typeof(AppStrings), ErrorMessageResourceName = nameof(AppStrings.Required_Field_Validation_Message))]
        public int BoardListId
        {
            get { return _boardListId; }
            // The board list is the last level, so only Save's state needs refreshing besides
            // validation and color.
            set
            {
                ValidateProperty(value);
                SetProperty(ref _boardListId, value);

                SaveCommand.RaiseCanExecuteChanged();

                BoardListTextColor = ((Color)(value > 0 ? Application.Current.Resources["TextColor"] : Application.
                   Current.Resources["TextInactiveColor"])).ToHex();
            }
        }

        public string BoardListName
        {
            get { return _boardListName; }
            set
            {
                SetProperty(ref _boardListName, value);
                OnPropertyChanged("IsBoardListSelected");
            }
        }

        public bool IsBoardListSelected
        {
            get { return this.BoardListId > 0; }
        }

        [Required(AllowEmptyStrings = false, ErrorMessageResourceType = typeof(AppStrings), ErrorMessageResourceName = nameof(AppStrings.Required_Field_Validation_Message))]
        public string Name
        {
            get
            {
                return _cardName;
            }

            set
            {
                ValidateProperty(value);
                SetProperty(ref _cardName, value);
                SaveCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Writes go straight to _cardName with change notification for this property only, so no
        /// validation error is recorded and Save is not re-evaluated.
        /// </summary>
        public string CardName
        {
            get
            {
                return _cardName;
            }

            set
            {
                SetProperty(ref _cardName, value);
            }
        }
        #endregion

        #region Constructor

        public CardCreateViewModel(int cardId, ICardService cardService
            , INavigationService navigationService)
        {
            _cardService = cardService;
            _navigationService = navigationService;

            // The commands are created before anything else because every id setter calls
            // RaiseCanExecuteChanged on SaveCommand, DisplayBoardsCommand or
            // DisplayBoardListsCommand, and those calls would throw on null.
            this.SaveCommand = new RelayCommand(ExecuteSave, CanExecuteSave);
            this.CancelCommand = new RelayCommand(ExecuteCancel);

            this.DisplayProjectsCommand = new AsyncCommand(this.ExecuteDisplayProjects);
            this.ClearProjectCommand = new Command(ExecuteClearProject);

            this.DisplayBoardsCommand = new AsyncCommand(this.ExecuteDisplayBoards, this.CanDisplayBoard);
            this.ClearBoardCommand = new Command(this.ExecuteClearBoard);

            this.DisplayBoardListsCommand = new RelayCommand(this.ExecuteDisplayBoardLists, this.CanDisplayBoardList);
            this.ClearBoardListCommand = new Command(ExecuteClearBoardList);

            MessagingCenter.Subscribe<LookupBoardListsViewModel, LookupBoardListViewModel>(this
                                    , "SelectedBoardList", this.RefreshBoardList);

            MessagingCenter.Subscribe<LookupBoardListsViewModel>(this,
                                   "ClearBoardList", this.ClearBoardListSelection);

            // Both PreLoad subscriptions use the same message name but different sender types, so
            // each sender is routed to the overload that takes its own view model.
            MessagingCenter.Subscribe<ProjectTasksViewModel>(this,
                             "PreLoadProjectTaskDetails", this.PreLoadProjectTaskDetails);

            MessagingCenter.Subscribe<ProjectDetailViewModel>(this,
                             "PreLoadProjectTaskDetails", this.PreLoadProjectTaskDetails);

            // Only the names are set here and the ids stay 0, so every Is*Selected flag reads
            // false until a selection or the loaded card fills them.
            this.ProjectName = AppStrings.DefaultProjectDDLText;
            this.BoardName = AppStrings.DefaultBoardDDLText;
            this.BoardListName = AppStrings.DefaultBoardListDDLText;

            this.PageTitle = AppStrings.Page_Add_Card_Title;
            // LoadCard is async void and is not awaited, so mapping may finish after the
            // constructor has returned.
            this.LoadCard(cardId);
        }
        #endregion

        private void PreLoadProjectTaskDetails(ProjectDetailViewModel viewModel)
        {
            // The first board in the project is preselected. A project with no boards gives
            // BoardId 0 and an empty BoardName rather than the placeholder text, and the board
            // list is left untouched.
            LookupBoardViewModel firstBoard = viewModel.Boards.FirstOrDefault();
            this.ProjectId = viewModel.ID;
            this.ProjectName = viewModel.Name;
            this.BoardId = firstBoard?.ID ?? 0;
            this.BoardName = firstBoard?.Name ?? string.Empty;
        }

        /// <summary>
        /// Copies project and board straight from the sender. The ids still go through their
        /// setters, so validation, colors and command states update as they would for a manual
        /// selection.
        /// </summary>
        private void PreLoadProjectTaskDetails(ProjectTasksViewModel viewModel)
        {
            this.ProjectId = viewModel.ProjectId;
            this.ProjectName = viewModel.ProjectName;
            this.BoardId = viewModel.BoardId;
            this.BoardName = viewModel.BoardName;
        }

        #region Load Card
        private async void LoadCard(int id)
        {   
            // The mapper fills this view model from the returned card. The title is reassigned
            // afterwards so the page keeps the add-card title whatever the mapping sets.
            CardMapper mapper = new CardMapper();

            this.IsBusy = true;
            var response = await _cardService.Get(id);
            this.IsBusy = false;

            mapper.MapModelToCreateViewModel(response.Value, this);
            this.PageTitle = AppStrings.Page_Add_Card_Title;
        }
        #endregion


        #region Display Lookup Board List


        /// <summary>
        /// The check has a side effect: every evaluation while no project is chosen shows the
        /// "cannot display board" message as well as returning false.
        /// </summary>
        private bool CanDisplayBoard()
        {
            var status = this.ProjectId > 0;
            if (!status)
            {
                _navigationService.DisplayMessage(AppStrings.CannotDisplayProjectBoard_Message);
            }
            return status;
        }


        /// <summary>
        /// Both a project and a board must be positive. Otherwise the board-list message is shown
        /// on each evaluation, so with project 3 and board 0 the message appears and the result is
        /// false.
        /// </summary>
        private bool CanDisplayBoardList(Object cardEditViewModel)
        {
            var status = this.ProjectId > 0 && this.BoardId > 0;
            if (!status)
            {
                _navigationService.DisplayMessage(AppStrings.CannotDisplayProjectBoardList_Message);
            }
            return status;
        } 
        #endregion

        #region Execute Lookup Commands

        /// <summary>
        /// The popup gets this instance as its listener and the project id to filter boards; the
        /// choice comes back through OnBoardSelected.
        /// </summary>
        private async Task ExecuteDisplayBoards()
        {
            await _navigationService.DisplayPopup(TargetPopup.LookupBoards, this, this.ProjectId);
        }

        /// <summary>
        /// The DisplayPopup task is not awaited here. The popup gets the view model's ID and the
        /// board id, and its result returns either through OnBoardListSelected or the
        /// "SelectedBoardList" message.
        /// </summary>
        private void ExecuteDisplayBoardLists(Object cardEditViewModel)
        {
            _navigationService.DisplayPopup(TargetPopup.LookupBoardLists, this, this.ID, this.BoardId);
        }
        #endregion

        #region Messaging Center
        /// <summary>
        /// Handles the "ClearBoardList" message by resetting only the last level, leaving project
        /// and board as they are.
        /// </summary>
        private void ClearBoardListSelection(LookupBoardListsViewModel sender)
        {
            this.BoardListId = 0;
            this.BoardListName = AppStrings.DefaultBoardListDDLText;
        }

        /// <summary>
        /// Handles the "SelectedBoardList" message with the same effect as OnBoardListSelected.
        /// </summary>
        private void RefreshBoardList(LookupBoardListsViewModel sender,
           LookupBoardListViewModel boardListViewModel)
        {
            this.BoardListId = boardListViewModel.ID;
            this.BoardListName = boardListViewModel.Name;
        }

        #endregion
        /// <summary>
        /// Raising CanBeSubmitted after every validation keeps bindings on that flag in step, and
        /// CanExecuteSave reads the same flag.
        /// </summary>
        protected override void ValidateProperty(object value,
            [CallerMemberName] string propertyName = null)
        {
            base.ValidateProperty(value, propertyName);
            OnPropertyChanged(nameof(CanBeSubmitted));
        }


        #region SAVE

        private bool CanExecuteSave(Object cardEditViewModel)
        {
            return this.CanBeSubmitted;
        }


        /// <summary>
        /// On success the order matters: mapping the response sets the new card's ID, which the
        /// navigation to CardEdit then uses. The create page is popped first so that the edit page
        /// takes its place. On failure the service's error messages are shown and the page stays
        /// open. IsBusy is cleared in both branches.
        /// </summary>
        private async void ExecuteSave(object cardEditViewModel)
        {
            this.IsBusy = true;
            var response = await _cardService.Create(this);
            if (response.IsSuccess)
            {
                // The message is sent before navigation so that subscribers can refresh their card
                // lists while this page is still open.
                MessagingCenter.Send(this, "ReloadCards");

                CardMapper mapper = new CardMapper();
                mapper.MapModelToCreateViewModel(response.Value, this);

                await Application.Current.MainPage.Navigation.PopAsync();

                await _navigationService.NavigateToPage(TargetPage.CardEdit, true, this.ID, CardEditSelectIndex.CardInfo);

                _navigationService.DisplayMessage(AppStrings.ProjectBoardCardCreatedSuccessfully);
            }
            else
            {
                _navigationService.DisplayMessage(response.GetErrorMessages());
            }
            this.IsBusy = false;
        }

        public RelayCommand SaveCommand
        {
            get
            {
                return _saveCommand;
            }

            set
            {
                this.SetProperty(ref _saveCommand, value);
            }
        }
        #endregion

        #region CANCEL

        /// <summary>
        /// Leaves the page without saving, and nothing entered is sent to the card service.
        /// </summary>
        private void ExecuteCancel(Object cardViewModel)
        {
            _navigationService.NavigateBack();
        }


        public RelayCommand CancelCommand
        {
            get
            {
                return _cancelCommand;
            }

            set
            {
                this.SetProperty(ref _cancelCommand, value);
            }
        }
        #endregion

        #region Clear Commands

        /// <summary>
        /// Opens the project lookup with this instance as listener; the choice returns through
        /// OnProjectSelected, which also resets board and board list.
        /// </summary>
        private async Task ExecuteDisplayProjects()
        {
            await _navigationService.DisplayPopup(TargetPopup.LookupProjects, this);
        }

        public AsyncCommand DisplayProjectsCommand
        {
            get
            {
                return _displayProjectsCommand;
            }

            set
            {
                this.SetProperty(ref _displayProjectsCommand, value);
            }

        }

        /// <summary>
        /// Clears all three levels top-down, setting each id before its name so the Is*Selected
        /// flags are announced with the cleared ids. Each cleared id fails the Range check, so Save
        /// becomes disabled.
        /// </summary>
        private void ExecuteClearProject()
        {
            this.ProjectId = 0;
            this.ProjectName = AppStrings.DefaultProjectDDLText;

            this.BoardId = 0;
            this.BoardName = AppStrings.DefaultBoardDDLText;

            this.BoardListId = 0;
            this.BoardListName = AppStrings.DefaultBoardListDDLText;
        }


        public Command ClearProjectCommand
        {
            get
            {
                return _clearProjectCommand;
            }

            set
            {
                this.SetProperty(ref _clearProjectCommand, value);
            }
        }

        public AsyncCommand DisplayBoardsCommand
        {
            get
            {
                return _displayBoardsCommand;
            }

            set
            {
                this.SetProperty(ref _displayBoardsCommand, value);
            }
        }

        public RelayCommand DisplayBoardListsCommand
        {
            get
            {
                return _displayBoardListsCommand;
            }

            set
            {
                this.SetProperty(ref _displayBoardListsCommand, value);
            }
        }

        /// <summary>
        /// Keeps the project but clears board and board list, because a board list only has meaning
        /// inside its board.
        /// </summary>
        private void ExecuteClearBoard()
        {
            this.BoardId = 0;
            this.BoardName = AppStrings.DefaultBoardDDLText;

            this.BoardListId = 0;
            this.BoardListName = AppStrings.DefaultBoardListDDLText;
        }

        public Command ClearBoardCommand
        {
            get
            {
                return _clearBoardCommand;
            }

            set
            {
                this.SetProperty(ref _clearBoardCommand, value);
            }
        }

        /// <summary>
        /// Clears only the last level, so project and board stay selected.
        /// </summary>
        private void ExecuteClearBoardList()
        {
            this.BoardListId = 0;
            this.BoardListName = AppStrings.DefaultBoardListDDLText;
        }

        public Command ClearBoardListCommand
        {
            get
            {
                return _clearBoardListCommand;
            }

            set
            {
                this.SetProperty(ref _clearBoardListCommand, value);
            }

        }
        #endregion
        #region Lookup Listeners

        /// <summary>
        /// A new project invalidates any board or board list picked under the previous one, so both
        /// are reset to 0 and placeholder text.
        /// </summary>
        public void OnProjectSelected(LookupProjectViewModel selectedLookupProjectViewModel)
        {
            this.ProjectId = selectedLookupProjectViewModel.ID;
            this.ProjectName = selectedLookupProjectViewModel.Name;
            this.BoardId = 0;
            this.BoardName = AppStrings.DefaultBoardDDLText;
            this.BoardListId = 0;
            this.BoardListName = AppStrings.DefaultBoardListDDLText;
        }

        /// <summary>
        /// Picking a board resets the board list for the same reason, while leaving the project as
        /// it is.
        /// </summary>
        public void OnBoardSelected(LookupBoardViewModel selectedLookupBoardViewModel)
        {
            this.BoardId = selectedLookupBoardViewModel.ID;
            this.BoardName = selectedLookupBoardViewModel.Name;
            this.BoardListId = 0;
            this.BoardListName = AppStrings.DefaultBoardListDDLText;
        }

        /// <summary>
        /// Sets only the board-list level; the card argument is not read here.
        /// </summary>
        public void OnBoardListSelected(LookupBoardListViewModel selectedLookupBoardListViewModel, Card card)
        {
            this.BoardListId = selectedLookupBoardListViewModel.ID;
            this.BoardListName = selectedLookupBoardListViewModel.Name;
        }
        #endregion
    }
}
