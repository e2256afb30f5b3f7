using System.Collections.Generic;
using System.Threading.Tasks;
using Lanrinex.Models;
using Lanrinex.Support;

namespace Lanrinex.Services.Interfaces
{
    /// <summary>
    /// The bulk mark and delete calls act only on the notification types given in the filter list.
    /// </summary>
    public interface INotificationService
    {
        Task<LanrinexResponse<Notification>> Get(int id);

        /// <summary>
        /// Pass markAsViewed as true to mark the fetched notifications as viewed on the same
        /// request. A page above 0 fetches that page of 20; 0 fetches them all.
        /// </summary>
        Task<LanrinexResponse<List<Notification>>> GetNotificationsByUser(int userCompanyId, bool markAsViewed = false, int page = 0);

        Task<LanrinexResponse<bool>> MarkAllAsRead(List<NotificationCenterType> notificationTypeFilter);

        Task<LanrinexResponse<Notification>> MarkAsRead(int id);

        Task<LanrinexResponse<bool>> DeleteAllRead(List<NotificationCenterType> notificationTypeFilter);

        Task<LanrinexResponse<bool>> DeleteAll(List<NotificationCenterType> notificationTypeFilter);

        Task<LanrinexResponse<bool>> Delete(int id);
    }
}
