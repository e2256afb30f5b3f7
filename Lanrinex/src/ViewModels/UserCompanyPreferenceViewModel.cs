/*
 * Plain holder for one user's settings within a company: an optional theme, a workspace view type
 * and a push-notification flag.
 */
using Tordezo.LanriNex.Support;
using Lanrinex.Models;

namespace Lanrinex.ViewModels
{
    public class UserCompanyPreferenceViewModel : BaseViewModel
    {
        public int UserCompanyId { get; set; }

        public Theme? Theme { get; set; }

        public UserCompanyPreference.WorkspaceViewType WorkspaceView { get; set; }

        public bool IsPushNotificationActive { get; set; }
    }
}
