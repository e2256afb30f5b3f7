/*
 * Refreshing the layout takes a single flag telling whether notifications exist.
 */
namespace Lanrinex.Services.Interfaces
{
    public interface ILayoutRefresher
    {
        void RefreshLayout(bool hasNotifications);
    }
}
