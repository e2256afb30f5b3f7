/*
 * Lets the user choose which members are assigned to one project from a popup. The constructor
 * stores the project ID and starts loading the assignable members without waiting for them.
 * Tapping a member flips its IsAssigned flag and sends the member to the project service. If that
 * call fails, the error is shown and the whole list is loaded again from the service. The done
 * command closes the popup.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Lanrinex.Mappers;
using Lanrinex.Models;
using Lanrinex.Support;
using Lanrinex.ViewModels.Lookups;
using Lanrinex.Services.Interfaces;
using Xamarin.Forms;

namespace Lanrinex.ViewModels
{
    class ProjectAssignMembersViewModel : BaseViewModel
    {
        private readonly IProjectService _projectService;
        private readonly INavigationService _navigationService;

        private int _projectId;
        private ObservableCollection<LookupProjectAssignMemberViewModel> _members;
        private AsyncCommand<LookupProjectAssignMemberViewModel> _memberAssignedCommand;
        private Command _doneCommand;

        public ObservableCollection<LookupProjectAssignMemberViewModel> Members
        {
            get => _members;
            set { SetProperty(ref _members, value); }
        }

        public ProjectAssignMembersViewModel(int projectId, IProjectService projectService, INavigationService navigationService)
        {
            _projectService = projectService;
            _navigationService = navigationService;
            _projectId = projectId;

            DoneCommand = new Command(ExecuteDone);
            MemberAssignedCommand = new AsyncCommand<LookupProjectAssignMemberViewModel>(ExecuteMemberAssigned, null);

            // The load is not awaited, so Members stays null until the service answers.
            TaskUtilities.FireAndForgetSafeAsync(InitializeOrganizationMembers());
        }

        private async Task InitializeOrganizationMembers()
        {
            int organizationId = LanrinexHelper.GetCurrentCompany().ID;

            var membersResponse = await _projectService.GetProjectAssignableMembers(_projectId);

            // A failed or empty response leaves Members as it was: null on the first load, or the
            // previous list on a reload.
            if (membersResponse.IsSuccess && membersResponse.Value.Count() > 0)
            {
                // OrderByDescending puts true before false. For example, assigned active Ann,
                // unassigned active Bob and assigned inactive Cy come out as Ann, Bob, Cy, and
                // ties are sorted by Member.Fullname.
                Members = new ObservableCollection<LookupProjectAssignMemberViewModel>(
                    membersResponse.Value.Select(x =>
                    {
                        return new ProjectMapper().MapProjectMemberToViewModel(x);
                    }
                    ).OrderByDescending(x => x.IsAssigned && x.IsActive).ThenByDescending(x => x.IsActive).ThenBy(x => x.Member.Fullname)
                );
                
            }
        }

        public AsyncCommand<LookupProjectAssignMemberViewModel> MemberAssignedCommand
        {
            get => _memberAssignedCommand;
            set { SetProperty(ref _memberAssignedCommand, value); }
        }

        private async Task ExecuteMemberAssigned(LookupProjectAssignMemberViewModel selectedMember)
        {
            IsBusy = true;
            if (selectedMember != null)
            {
                // The flag is flipped before the call, so the service receives the new state.
                // After a failed call, the reload replaces the list with what the service returns.
                selectedMember.IsAssigned = !selectedMember.IsAssigned;
                var response = await _projectService.ManageAssignedMembers(_projectId, selectedMember);
                if (!response.IsSuccess)
                {
                    _navigationService.DisplayMessage(response.GetErrorMessages());
                    TaskUtilities.FireAndForgetSafeAsync(InitializeOrganizationMembers());
                }
            }
            IsBusy = false;
        }

        public Command DoneCommand
        {
            get => _doneCommand;
            set { SetProperty(ref _doneCommand, value); }
        }

        private void ExecuteDone()
        {
            _navigationService.HideTopPopup();
        }
    }
}
