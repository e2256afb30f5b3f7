/*
 * Backs a popup that lists a project's members so one can be assigned to a subtask. The
 * constructor stores the card, subtask and currently assigned member ids and wires the selection
 * command. It then starts loading members without awaiting, so Members is filled later. Tapping a
 * member flips its IsAssigned flag and sends that member to the subtask service; success closes
 * the popup and failure shows the errors.
 */
using Lanrinex.Mappers;
using Lanrinex.Services.Interfaces;
using Lanrinex.Support;
using Lanrinex.ViewModels.Lookups;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Lanrinex.ViewModels.Cards
{
    public class CardEditSubtaskAssignMemberViewModel : BaseViewModel
    {
        private readonly ISubtaskService _subtaskService;
        private readonly IProjectMemberService _projectMemberService;
        private readonly INavigationService _navigationService;
        public int _cardId;
        public int _subtaskId;
        /// <summary>
        /// Null when nobody is assigned; in that case no member matches in the IsAssigned
        /// comparison.
        /// </summary>
        private int? _assignedMemberId;

        public CardEditSubtaskAssignMemberViewModel(int cardId, int subtaskId, int? assignedMemberId, ISubtaskService subtaskService, IProjectMemberService projectMemberService, INavigationService navigationService)
        {
            _subtaskService = subtaskService;
            _projectMemberService = projectMemberService;
            _navigationService = navigationService;
            _cardId = cardId;
            _subtaskId = subtaskId;
            _assignedMemberId = assignedMemberId;

            SubtaskAssignMemberSelectedCommand = new AsyncCommand<LookupCardAssignMemberViewModel>(ExecuteAssignMemberSelected);
            // Not awaited, so the constructor returns at once and Members stays null until the
            // load finishes.
            TaskUtilities.FireAndForgetSafeAsync(InitializeProjectMembers());
        }

        private async Task InitializeProjectMembers()
        {
            var userProfileMapper = new UserProfileMapper();

            IsBusy = true;
            // Members are fetched by card id, not by project id or subtask id.
            var response = await _projectMemberService.GetProjectMembers(_cardId);

            if (response.IsSuccess)
            {
                // An empty result leaves Members unset (null), so the list stays empty and no
                // message is shown.
                if (response.Value.Any())
                {
                    // Sorts assigned members first, then by full name. For example, with
                    // _assignedMemberId 7 and members Zoe (7) and Adam (3), Zoe is assigned and
                    // comes first, then Adam. With a null id every IsAssigned is false, so the
                    // order is by name only.
                    Members = new ObservableCollection<LookupCardAssignMemberViewModel>(response.Value.Select(m => new LookupCardAssignMemberViewModel()
                    {
                        ID = m.ID,
                        Member = userProfileMapper.MapModelToUserProfileViewModel(m.Member),
                        IsAssigned = userProfileMapper.MapModelToUserProfileViewModel(m.Member).ID == _assignedMemberId
                    }).ToList().OrderByDescending(z => z.IsAssigned).ThenBy(z => z.Member.Fullname));
                }
            }
            else
            {
                _navigationService.DisplayMessage(response.GetErrorMessages());
            }

            IsBusy = false;
        }

        private ObservableCollection<LookupCardAssignMemberViewModel> _members;

        public ObservableCollection<LookupCardAssignMemberViewModel> Members
        {
            get => _members;
            set
            {
                SetProperty(ref _members, value);
            }
        }

        private AsyncCommand<LookupCardAssignMemberViewModel> _subtaskAssignMemberSelectedCommand;

        public AsyncCommand<LookupCardAssignMemberViewModel> SubtaskAssignMemberSelectedCommand
        {
            get => _subtaskAssignMemberSelectedCommand;
            set
            {
                SetProperty(ref _subtaskAssignMemberSelectedCommand, value);
            }
        }

        private async Task ExecuteAssignMemberSelected(LookupCardAssignMemberViewModel selectedMember)
        {
            IsBusy = true;
            if (selectedMember != null)
            {
                // Flipped before the call so the service receives the requested state. Tapping an
                // assigned member sends IsAssigned false; tapping an unassigned one sends true.
                selectedMember.IsAssigned = !selectedMember.IsAssigned;

                // Passes the whole member view model along with the card id and subtask id.
                var response = await _subtaskService.EditAssignMember(_cardId, _subtaskId, selectedMember);

                if (response.IsSuccess)
                {
                    _navigationService.HideTopPopup();
                }
                else
                {
                    _navigationService.DisplayMessage(response.GetErrorMessages());
                }
            }

            IsBusy = false;
        }
    }
}
