/*
 * Turns notification models into notification view models, either into a new instance or into one
 * the caller already holds. The filling step copies fields and maps the sender and receiver
 * profiles when they are present. It then builds the display message from the message type using
 * the resource strings.
 */
using Lanrinex.Mappers.Interfaces;
using Lanrinex.Models;
using Lanrinex.Resources;
using Lanrinex.ViewModels;

namespace Lanrinex.Mappers
{
    class NotificationMapper : INotificationMapper
    {
        /// <summary>
        /// Creates an empty view model and delegates to the filling overload, so both entry points
        /// produce the same mapping.
        /// </summary>
        public NotificationViewModel MapModelToViewModel(Models.Notification notification)
        {
            var notificationViewModel = new NotificationViewModel();

            MapModelToViewModel(notification, notificationViewModel);

			return notificationViewModel;
        }

        public void MapModelToViewModel(Models.Notification notification, NotificationViewModel notificationViewModel)
        {
            notificationViewModel.CanEdit = true;
            notificationViewModel.ID = notification.ID;
            notificationViewModel.CreationDate = notification.CreationDate;
            notificationViewModel.Body = notification.Body;
            notificationViewModel.ReadDate = notification.ReadDate;
            notificationViewModel.ViewDate = notification.ViewDate;
            // Sender and receiver stay null when the model lacks them, rather than holding an
            // empty profile.
            notificationViewModel.SenderMember = notification.NotificationSender != null ? new UserProfileMapper().MapModelToUserProfileViewModel(notification.NotificationSender) : null;
            notificationViewModel.ReceiverMember = notification.NotificationReceiver != null ? new UserProfileMapper().MapModelToUserProfileViewModel(notification.NotificationReceiver) : null;

            // A notification without a card yields an empty title instead of null.
            notificationViewModel.TaskTitle = notification.Card?.Title ?? "";
            notificationViewModel.Message = GetMessage(notification.MessageType, notification.NotificationSender, notification.NotificationReceiver, notification.PreviousValue);

            notificationViewModel.EntityId = notification.EntityId;
            notificationViewModel.EntityURL = notification.EntityURL;
            notificationViewModel.MessageType = notification.MessageType;
        }

        /// <summary>
        /// Only comment mentions and task assignments get a text, and every other type gets an
        /// empty string. Both handled cases read senderMember.Fullname, so those notifications need
        /// a sender.
        /// </summary>
        private string GetMessage(NotificationCenterType messageType, Models.User senderMember, Models.User receiverMember, string previousValue)
        {
            string message;
            switch (messageType)
            {
                case NotificationCenterType.CommentMention:
                    message = string.Format(AppStrings.Notification_Comment_Mention_Message, senderMember.Fullname);
                    break;
                case NotificationCenterType.AssignedToTask:
                    // previousValue is parsed as a member id, and when it equals the receiver's id
                    // the "assigned to me" text is used. For example, "42" with receiver ID 42
                    // picks that text. "42" with receiver 7, or a non-numeric value, picks the
                    // text naming both sender and receiver.
                    if (int.TryParse(previousValue, out var previousMemberId) && previousMemberId == receiverMember.ID)
                    {
                        message = string.Format(AppStrings.Notification_Task_Assigned_To_Me_Message, senderMember.Fullname);
                    }
                    else
                    {
                        message = string.Format(AppStrings.Notification_Task_Assigned_Message, senderMember.Fullname, receiverMember.Fullname);
                    }
                    break;
                default:
                    message = "";
                    break;
            }
            return message;
        }
    }
}
