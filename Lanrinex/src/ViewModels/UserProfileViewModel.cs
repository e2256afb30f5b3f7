/*
 * Bindable profile summary for a user in a company; each property keeps a backing field and is set
 * through the base class's SetProperty. No value is derived from another, so callers fill
 * FirstLetter, DisplayColor, ShowAvatar and ShowLetter themselves.
 */
namespace Lanrinex.ViewModels
{
    public class UserProfileViewModel : BaseViewModel
    {
        /// <summary>
        /// ShowLetter and ShowAvatar are independent flags, and nothing here keeps them mutually
        /// exclusive, so callers must set both.
        /// </summary>
        private bool _showLetter;

        private bool _showAvatar;

        private string _displayColor;

        private string _firstLetter;

        private string _avatarUrl;

        private bool _isAssigned;

        private string _email;

        private string _fullname;

        private int _userCompanyId;

        public string Fullname
        {
            get => _fullname;

            set => SetProperty(ref _fullname, value);
        }

        public string Email
        {
            get => _email;
            set => SetProperty(ref _email, value);
        }

        public bool IsAssigned
        {
            get => _isAssigned;
            set => SetProperty(ref _isAssigned, value);
        }

        public string AvatarUrl
        {
            get => _avatarUrl;
            set => SetProperty(ref _avatarUrl, value);
        }

        public string FirstLetter
        {
            get => _firstLetter;
            set => SetProperty(ref _firstLetter, value);
        }

        public string DisplayColor
        {
            get => _displayColor;
            set => SetProperty(ref _displayColor, value);
        }

        public bool ShowAvatar
        {
            get => _showAvatar;
            set => SetProperty(ref _showAvatar, value);
        }

        public bool ShowLetter
        {
            get => _showLetter;
            set => SetProperty(ref _showLetter, value);
        }

        /// <summary>
        /// Unlike most properties here, UserCompanyId is an int, so an unset value reads as 0
        /// rather than null.
        /// </summary>
        public int UserCompanyId
        {
            get => _userCompanyId;
            set => SetProperty(ref _userCompanyId, value);
        }
    }
}
