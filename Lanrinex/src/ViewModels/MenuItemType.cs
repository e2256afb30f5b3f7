/*
 * Lists the menu destinations, numbered 0 to 9 in the order declared.
 */
namespace Lanrinex.ViewModels
{
    public enum MenuItemType
    {
        Companies,
        TimeTracking,
        Workspace,
        Projects,
        Notifications,
        Search,
        Settings,
        About,
        HelpCenter,
        LogOut
    }
}
