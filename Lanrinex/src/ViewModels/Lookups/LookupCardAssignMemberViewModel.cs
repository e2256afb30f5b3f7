/*
 * Pairs a user profile with a flag telling whether that member is assigned, as one row of a
 * member-assignment list. Both setters notify bindings.
 */
namespace Lanrinex.ViewModels.Lookups
{
    public class LookupCardAssignMemberViewModel : BaseViewModel
    {
        #region Properties
        private UserProfileViewModel _member;
        public UserProfileViewModel Member
        {
            get => _member;
            set => SetProperty(ref _member, value);
        }

        private bool _isAssigned;
        public bool IsAssigned
        {
            get => _isAssigned;
            set => SetProperty(ref _isAssigned, value);
        }

        #endregion
    }
}
