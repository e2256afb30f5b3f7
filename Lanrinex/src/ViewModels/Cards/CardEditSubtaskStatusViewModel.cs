/*
 * Drives the popup in which the user picks a new status for one subtask. The constructor stores
 * the card and subtask ids and fills the list of four status choices. The bound command receives
 * the tapped choice and sends it to the subtask service. It then closes the popup on success, or
 * keeps the popup open and shows the server's error messages.
 */
using Lanrinex.Models;
using Lanrinex.Services.Interfaces;
using Lanrinex.Support;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Lanrinex.ViewModels.Cards
{
    /// <summary>
    /// Popup view model that sets a subtask's status; picking a status saves it at once and closes
    /// the popup on success.
    /// </summary>
    public class CardEditSubtaskStatusViewModel : BaseViewModel
    {
        private readonly INavigationService _navigationService;
        private readonly ISubtaskService _subtaskService;
        /// <summary>
        /// These ids only address the EditStatus call, and nothing here changes them after
        /// construction.
        /// </summary>
        private int _cardId;
        private int _subtaskId;

        public CardEditSubtaskStatusViewModel(int cardId, int subtaskId, ISubtaskService subtaskService, INavigationService navigationService)
        {
            _navigationService = navigationService;
            _subtaskService = subtaskService;
            _cardId = cardId;
            _subtaskId = subtaskId;

            SubtaskStatusSelectedCommand = new AsyncCommand<SubtaskStatusViewModel>(ExecuteSubtaskStatusSelected);

            InitializeSubtaskStatusList();
        }

        private List<SubtaskStatusViewModel> _subtaskStatus;

        public List<SubtaskStatusViewModel> SubtaskStatus
        {
            get => _subtaskStatus;
            set
            {
                SetProperty(ref _subtaskStatus, value);
            }
        }

        private AsyncCommand<SubtaskStatusViewModel> _subtaskStatusSelectedCommand;

        public AsyncCommand<SubtaskStatusViewModel> SubtaskStatusSelectedCommand
        {
            get => _subtaskStatusSelectedCommand;
            set
            {
                SetProperty(ref _subtaskStatusSelectedCommand, value);
            }
        }

        /// <summary>
        /// One item per CardSubtaskStatus, in the enum's order, with the colours the subtask rows
        /// show; each ID is the enum's integer value and is sent to the service as is.
        /// </summary>
        private void InitializeSubtaskStatusList()
        {
            // The names are literal English text, not AppStrings resources, so unlike the other
            // popup texts they are not localised.
            SubtaskStatus = new List<SubtaskStatusViewModel>
            {
                new SubtaskStatusViewModel() { ID = (int)CardSubtaskStatus.ToDo, Name = "To do", Color = "#B2EBF2" },
                new SubtaskStatusViewModel() { ID = (int)CardSubtaskStatus.InProgress, Name = "In progress", Color = "#00C853" },
                new SubtaskStatusViewModel() { ID = (int)CardSubtaskStatus.Done, Name = "Done", Color = "#212121" },
                new SubtaskStatusViewModel() { ID = (int)CardSubtaskStatus.Blocked, Name = "Blocked", Color = "#f44336" }
            };
        }

        private async Task ExecuteSubtaskStatusSelected(SubtaskStatusViewModel selectedSubtaskStatus)
        {
            try
            {
                // IsBusy stays true for the whole server round trip. The finally block resets it
                // even when EditStatus throws, and the exception then goes on to
                // FireAndForgetSafeAsync when the command ran through ICommand.
                IsBusy = true;

                // The whole choice is sent, not just its ID; for example, tapping "Done" sends the
                // item whose ID is (int)CardSubtaskStatus.Done.
                var response = await _subtaskService.EditStatus(_cardId, _subtaskId, selectedSubtaskStatus);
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
    }
}
