using Lanrinex.Resources;
using Lanrinex.Services.Interfaces;
using Lanrinex.Support;
using System;
using System.Threading.Tasks;
using System.Web;
using Xamarin.Forms;

namespace Lanrinex.ViewModels.Cards
{
    /// <summary>
    /// Popup view model for creating, editing or deleting one subtask of a card; a subtaskId of 0
    /// means a new subtask. Each save or delete closes the popup on success and shows the error
    /// otherwise.
    /// </summary>
    public class CardEditSubtaskDescriptionViewModel : BaseViewModel
    {
        private readonly ISubtaskService _subtaskService;
        private readonly INavigationService _navigationService;
        private int _cardId;
        private int _subtaskId;

        public CardEditSubtaskDescriptionViewModel(int cardId, int subtaskId, string description, ISubtaskService subtaskService, INavigationService navigationService)
        {
            _subtaskService = subtaskService;
            _navigationService = navigationService;
            _cardId = cardId;
            // ID drives IsNewSubtask and IsEditSubtask, so it holds the same value as _subtaskId.
            ID = subtaskId;
            _subtaskId = subtaskId;
            _description = description;

            SaveNewSubtaskPopupCommand = new AsyncCommand(ExecuteSaveNewSubtaskPopup);
            SaveEditSubtaskPopupCommand = new AsyncCommand(ExecuteSaveEditSubtaskPopup);
            CancelSubtaskPopupCommand = new Command(ExecuteCancelSubtaskPopup);
            DeleteSubtaskPopupCommand = new AsyncCommand(ExecuteDeleteSubtaskPopup);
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

        public bool IsNewSubtask => ID == 0;

        public bool IsEditSubtask => ID > 0;

        private AsyncCommand _saveNewSubtaskPopupCommand;

        public AsyncCommand SaveNewSubtaskPopupCommand
        {
            get => _saveNewSubtaskPopupCommand;
            set
            {
                SetProperty(ref _saveNewSubtaskPopupCommand, value);
            }
        }

        /// <summary>
        /// The description goes as typed (HTML) and HTML-decoded as the raw description.
        /// </summary>
        private Task ExecuteSaveNewSubtaskPopup() => CloseOnSuccess(() => _subtaskService.Create(_cardId, Description, HttpUtility.HtmlDecode(Description)));

        private AsyncCommand _saveEditSubtaskPopupCommand;

        public AsyncCommand SaveEditSubtaskPopupCommand
        {
            get => _saveEditSubtaskPopupCommand;
            set
            {
                SetProperty(ref _saveEditSubtaskPopupCommand, value);
            }
        }

        private Task ExecuteSaveEditSubtaskPopup() => CloseOnSuccess(() => _subtaskService.EditDescription(_cardId, _subtaskId, Description, HttpUtility.HtmlDecode(Description)));

        /// <summary>
        /// Runs the save or delete; the popup closes on success and stays with the error shown otherwise.
        /// </summary>
        private async Task CloseOnSuccess<T>(Func<Task<LanrinexResponse<T>>> call) where T : new()
        {
            try
            {
                IsBusy = true;

                var response = await call();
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

        private void ExecuteCancelSubtaskPopup()
        {
            // Hide popup
            _navigationService.HideTopPopup();
        }

        private Command _cancelSubtaskPopupCommand;

        public Command CancelSubtaskPopupCommand
        {
            get => _cancelSubtaskPopupCommand;
            set
            {
                SetProperty(ref _cancelSubtaskPopupCommand, value);
            }
        }

        /// <summary>
        /// Nothing runs unless the user confirms in the alert.
        /// </summary>
        private async Task ExecuteDeleteSubtaskPopup()
        {
            if (await Application.Current.MainPage.DisplayAlert(AppStrings.CardEdit_DeleteSubtaskConfirmTitle,
                AppStrings.CardEdit_DeleteSubtaskConfirmBody, AppStrings.Yes, AppStrings.No))
            {
                await CloseOnSuccess(() => _subtaskService.Delete(_subtaskId));
            }
        }

        private AsyncCommand _deleteSubtaskPopupCommand;

        public AsyncCommand DeleteSubtaskPopupCommand
        {
            get => _deleteSubtaskPopupCommand;
            set
            {
                SetProperty(ref _deleteSubtaskPopupCommand, value);
            }
        }
    }
}
