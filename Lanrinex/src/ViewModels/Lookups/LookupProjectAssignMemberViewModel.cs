/*
 * Represents one member row in a project assignment list, with flags for assignment and activity.
 * The active flag picks text and icon colors from application resources and sets the row's image
 * opacity.
 */
using Xamarin.Forms;

namespace Lanrinex.ViewModels.Lookups
{
    public class LookupProjectAssignMemberViewModel : BaseViewModel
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

        private bool _isActive;
        public bool IsActive
        {
            get => _isActive;
            set
            {
                SetProperty(ref _isActive, value);
                // CheckIconColor is computed from _isActive, so its change is raised here for
                // bindings to re-read it.
                OnPropertyChanged("CheckIconColor");
            } }

        /// <summary>
        /// Looks up the color by resource key on each read and converts it to hex text. The key
        /// must exist in Application.Current.Resources and hold a Color, or the cast fails.
        /// </summary>
        public string CheckIconColor => _isActive
            ? ((Color)Application.Current.Resources["AccentColor"]).ToHex()
            : ((Color)Application.Current.Resources["InactiveItemColor"]).ToHex();

        /// <summary>
        /// Uses the same resource lookup, with the normal text color when active and the inactive
        /// color otherwise.
        /// </summary>
        public string NameColor => _isActive
            ? ((Color)Application.Current.Resources["TextColor"]).ToHex()
            : ((Color)Application.Current.Resources["InactiveItemColor"]).ToHex();

        /// <summary>
        /// Returned as text: "1" when active, "0.5" when inactive.
        /// </summary>
        public string ImageOpacity => _isActive? "1" : "0.5";
        #endregion
    }
}
