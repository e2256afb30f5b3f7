/*
 * Navigation targets for full pages, from login and expired-account screens through timers,
 * workspace, cards and projects.
 */
namespace Lanrinex.Services
{
    public enum TargetPage
    {
        Login,

        TrialExpired,
        AccountExpiredOwnerAndAdmin,
        AccountExpiredMemberManagerAndRegular,

        Companies,
        Main,

        Timer,
        Timers,
        TimeEntry,

        About,
        Workspace,

        Settings,

        CardCreate,
        CardEdit,

        Notifications,
        Search,

        Projects,
        ProjectDetail
    }
}
