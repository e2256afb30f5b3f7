/*
 * Lists a project's members for one card and lets the user assign or unassign each one by tapping.
 * Loading starts from the constructor through TaskUtilities.FireAndForgetSafeAsync and sets
 * Members once, with assigned members first and then sorted by full name. A tap flips the item's
 * IsAssigned and sends it to the card service. On failure the error is shown and the list is
 * reloaded from the server to undo the local flip. DoneCommand only closes the top popup.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Lanrinex.Support;
using Lanrinex.Mappers;
using Lanrinex.ViewModels.Lookups;
using Lanrinex.Services.Interfaces;
using Lanrinex.Models;

namespace Lanrinex.ViewModels.Cards
{
    public class CardAssignMemberViewModel : BaseViewModel
    {
        private readonly ICardService _cardService;
        private readonly IProjectMemberService _projectMemberService;
        private readonly INavigationService _navigationService;
        int _cardId;

        public CardAssignMemberViewModel(int cardId, ICardService cardService, IProjectMemberService projectMemberService, INavigationService navigationService)
        {
            _cardService = cardService;
            _projectMemberService = projectMemberService;
            _navigationService = navigationService;
            _cardId = cardId;

            DoneCommand = new Command(ExecuteDone);
            MemberAssignedCommand = new AsyncCommand<LookupCardAssignMemberViewModel>(ExecuteMemberAssigned);

            // The constructor cannot await, so the load task is passed to TaskUtilities and runs
            // without the constructor waiting for it.
            TaskUtilities.FireAndForgetSafeAsync(InitializeProjectMembers());
        }


        ObservableCollection<LookupCardAssignMemberViewModel> _members;

        public ObservableCollection<LookupCardAssignMemberViewModel> Members
        {
            get
            {
                return _members;
            }

            set
            {
                SetProperty(ref _members, value);
            }
        }

        async Task InitializeProjectMembers()
        {
            var userProfileMapper = new UserProfileMapper();
            IsBusy = true;
            var response = await _projectMemberService.GetProjectMembers(_cardId);


            // Members keeps its previous value when the call fails or returns no members; on the
            // first load that value is null.
            if (response.IsSuccess)
            {
                if (response.Value.Any())
                {
                    // Example: assigned Zoe, unassigned Adam and assigned Ben become Ben, Zoe,
                    // Adam. OrderByDescending on the bool puts true first, and ThenBy sorts names
                    // inside each group.
                    Members = new ObservableCollection<LookupCardAssignMemberViewModel>(response.Value.Select(m => new LookupCardAssignMemberViewModel
                                                                                                                    {
                                                                                                                        ID = m.ID,
                                                                                                                        Member = userProfileMapper.MapModelToUserProfileViewModel(m.Member),
                                                                                                                        IsAssigned = m.IsAssigned

                                                                                                                    }).ToList()
                                                                                                                      .OrderByDescending(z => z.IsAssigned)
                                                                                                                      .ThenBy(z => z.Member.Fullname)
                    );
                }
            }
            else _navigationService.DisplayMessage(response.GetErrorMessages());

            IsBusy = false;
        }

        AsyncCommand<LookupCardAssignMemberViewModel> _memberAssignedCommand;

        public AsyncCommand<LookupCardAssignMemberViewModel> MemberAssignedCommand
        {
            get { return _memberAssignedCommand; }
            set { SetProperty(ref _memberAssignedCommand, value); }
        }

        private async Task ExecuteMemberAssigned(LookupCardAssignMemberViewModel selectedMember)
        {
            IsBusy = true;
            if (selectedMember != null)
            {
                // Flipped before the request so the service receives the target state; the reload
                // below restores the server's view if the request fails.
                selectedMember.IsAssigned = !selectedMember.IsAssigned;
                var response = await _cardService.ManageAssignedMembers(_cardId, selectedMember);

                if (!response.IsSuccess)
                {
                    _navigationService.DisplayMessage(response.GetErrorMessages());
                    // The reload is started without awaiting it, so this method reaches the line
                    // below while the reload is still running.
                    TaskUtilities.FireAndForgetSafeAsync(InitializeProjectMembers());
                }
            }
            IsBusy = false;
        }

        Command _doneCommand;

        public Command DoneCommand
        {
            get 
            { 
                return _doneCommand; 
            }

            set
            {
                SetProperty(ref _doneCommand, value);
            }
        }

        private void ExecuteDone()
        {
            _navigationService.HideTopPopup();
        }
    }
}
