using Lanrinex.ViewModels;

namespace Lanrinex.Mappers.Interfaces
{
    /// <summary>
    /// Maps a notification to the view model shown in the notification list.
    /// </summary>
    public interface INotificationMapper
    {
        NotificationViewModel MapModelToViewModel(Models.Notification notification);

        void MapModelToViewModel(Models.Notification notification, NotificationViewModel notificationViewModel);
    }
}
