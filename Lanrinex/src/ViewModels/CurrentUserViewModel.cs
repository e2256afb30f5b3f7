/*
 * Plain data for showing the signed-in user, with flags that pick between an avatar image and a
 * first-letter badge.
 */
namespace Lanrinex.ViewModels
{
    public class CurrentUserViewModel: BaseViewModel
    {
        public string Fullname { get; set; }

        public string Email { get; set; }

        public string AvatarUrl { get; set; }

        public string FirstLetter { get; set; }

        public string DisplayColor { get; set; }

        public bool ShowAvatar { get; set; }

        public bool ShowLetter { get; set; }
    }
}
