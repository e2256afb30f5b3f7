/*
 * Reads, marks and deletes notifications through the web API. Each public method builds its own
 * WebRequestHelper and wraps the HTTP reply in a LanrinexResponse that carries a module-specific
 * error message. Get and MarkAsRead pass the reply through GetNotification, which reads the list
 * under the "notifications" key and keeps only its first entry. The three bulk methods share one
 * pattern: the chosen notification types become an SQL-style where fragment, which is placed in a
 * named action payload and sent with PUT to the notifications collection.
 */
using Newtonsoft.Json.Linq;
using Lanrinex.Models;
using Lanrinex.Resources;
using Lanrinex.Services.Interfaces;
using Lanrinex.Support;
using Lanrinex.ViewModels.Lookups;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Lanrinex.Services
{
    /// <summary>
    /// Notification service
    /// </summary>
    public class NotificationService : INotificationService
    {
        /// <summary>
        /// Get Notification
        /// </summary>
        /// <param name="id">Id of the notification</param>
        /// <returns>Notification Lanrinex Response</returns>
        public async Task<LanrinexResponse<Notification>> Get(int id)
        {
            var notificationResponse = new LanrinexResponse<Notification>();

            // An id of 0 returns an empty response without sending any request.
            if (id == default(int))
                return notificationResponse;

            var webHelper = new WebRequestHelper();
            var response = await webHelper.SendRequest(HttpMethod.Get, $"notifications/{id}");

            // The single record comes back inside a list, so the shared helper picks out its first
            // element.
            return GetNotification(response);
        }
        /// <summary>
        /// Get Notifications by user
        /// </summary>
        /// <param name="userCompanyId">User identificator from user company table</param>
        /// <param name="markAsViewed">flag to mark as read or not</param>
        /// <param name="page">page of 20 to fetch, or 0 for all</param>
        /// <returns>Notification List Lanrinex Response</returns>
        public async Task<LanrinexResponse<List<Notification>>> GetNotificationsByUser(int userCompanyId, bool markAsViewed = false, int page = 0)
        {
            var webHelper = new WebRequestHelper();

            // The AND rules keep notifications received by this user but not sent by the same
            // user. The id is an int, so splicing it into the JSON text cannot break the quoting.
            JArray andPayload = new JArray(JObject.Parse("{property: \"UserCompanyReceiver.ID\", operator: \"eq\", value:\"" + userCompanyId.ToString() + "\"}"));
            andPayload.Add(JObject.Parse("{property: \"UserCompanySender.ID\", operator: \"neq\", value:\"" + userCompanyId.ToString() + "\"}"));
            // Listed under filter_rules_or, these two rules each match one NotificationType code.
            JArray orPayload = new JArray(JObject.Parse("{property: \"NotificationType\",operator: \"eq\",value:\"53\"}"));
            orPayload.Add(JObject.Parse("{property: \"NotificationType\",operator: \"eq\",value:\"57\"}"));
            JObject postPayload = new JObject();
            postPayload["filter_rules"] = andPayload;
            postPayload["filter_rules_or"] = orPayload;


            // Whichever query part comes first gets the ? separator. Example: markAsViewed true
            // with page 3 gives notifications/filtered?markAsViewed=true&limit=20&page=3; false
            // with page 2 gives notifications/filtered?limit=20&page=2; page 0 adds no paging
            // parameters.
            var response = await webHelper.SendRequest(HttpMethod.Post, $"notifications/filtered" + (markAsViewed ? "?markAsViewed=true" : "")
                + (page != 0 ? string.Format("{0}limit={1}&page={2}", markAsViewed ? "&" : "?", 20, page) : string.Empty), postPayload.ToString());

            // The list is read from the "notifications" key of the reply.
            return new LanrinexResponse<List<Notification>>(response, "notifications", new MessageInfo(MessageType.CustomError, $"{string.Format(AppStrings.Snackbar_Cannot_GetList_Message, AppStrings.Label_Module_Notification)}"));

        }

        /// <summary>
        /// Delete all notifications by type 
        /// </summary>
        /// <param name="notificationTypeFilter">Notification types to filter</param>
        /// <returns>Lanrinex Response</returns>
        public async Task<LanrinexResponse<bool>> DeleteAll(List<NotificationCenterType> notificationTypeFilter)
        {
            // Each enum value is cast to its int; two types with values 2 and 5 give "2,5", and an
            // empty list gives an empty string.
            string filterTypes = string.Join(",", notificationTypeFilter.Select(x => (int)x));

            JObject payloadObject = new JObject();
            // The fragment begins with AND, e.g. "AND NotificationType IN (2,5)"; with no types it
            // reads "AND NotificationType IN ()".
            payloadObject.Add("sql_where", $"{"AND NotificationType IN (" + filterTypes + ")"}");

            // Apart from the error text, the action name is the only thing that differs between
            // DeleteAll, DeleteAllRead and MarkAllAsRead.
            var payload = LanrinexHelper.GetActionPayload("notification_actions", "delete_all", "notifications", payloadObject);
            var webHelper = new WebRequestHelper();
            // Bulk actions are sent with PUT to the collection URL, not to a single notification.
            var response = await webHelper.SendRequest(HttpMethod.Put, $"notifications", payload);

            return new LanrinexResponse<bool>(response, new MessageInfo(MessageType.CustomError, $"{string.Format(AppStrings.Snackbar_Cannot_Delete_Message, AppStrings.Label_Module_Notification)}"));
        }

        /// <summary>
        /// Delete all read notifications 
        /// </summary>
        /// <param name="notificationTypeFilter">Notification types to filter</param>
        /// <returns>Lanrinex Response</returns>
        public async Task<LanrinexResponse<bool>> DeleteAllRead(List<NotificationCenterType> notificationTypeFilter)
        {
            string filterTypes = string.Join(",", notificationTypeFilter.Select(x => (int)x));

            JObject payloadObject = new JObject();
            payloadObject.Add("sql_where", $"{"AND NotificationType IN (" + filterTypes + ")"}");

            // Same request as DeleteAll except for the delete_all_read action name.
            var payload = LanrinexHelper.GetActionPayload("notification_actions", "delete_all_read", "notifications", payloadObject);
            var webHelper = new WebRequestHelper();
            var response = await webHelper.SendRequest(HttpMethod.Put, $"notifications", payload);

            return new LanrinexResponse<bool>(response, new MessageInfo(MessageType.CustomError, $"{string.Format(AppStrings.Snackbar_Cannot_Delete_Message, AppStrings.Label_Module_Notification)}"));
        }

        /// <summary>
        /// Mark all as read
        /// </summary>
        /// <param name="notificationTypeFilter">Notification types to filter</param>
        /// <returns>Lanrinex Response</returns>
        public async Task<LanrinexResponse<bool>> MarkAllAsRead(List<NotificationCenterType> notificationTypeFilter)
        {
            string filterTypes = string.Join(",", notificationTypeFilter.Select(x => (int)x));

            JObject payloadObject = new JObject();
            payloadObject.Add("sql_where", $"{"AND NotificationType IN (" + filterTypes + ")"}");

            // Same request again with the mark_all_as_read action; its failure text is the update
            // message rather than the delete one.
            var payload = LanrinexHelper.GetActionPayload("notification_actions", "mark_all_as_read", "notifications", payloadObject);
            var webHelper = new WebRequestHelper();
            var response = await webHelper.SendRequest(HttpMethod.Put, $"notifications", payload);

            return new LanrinexResponse<bool>(response, new MessageInfo(MessageType.CustomError, $"{string.Format(AppStrings.Snackbar_Cannot_Update_Message, AppStrings.Label_Module_Notification)}"));
        }

        /// <summary>
        /// Mark Notification as Read
        /// </summary>
        /// <param name="id">Id of the notification</param>
        /// <returns>Notification Lanrinex Response</returns>
        public async Task<LanrinexResponse<Notification>> MarkAsRead(int id)
        {
            // No extra fields are needed, so the payload object is null and the id travels only in
            // the URL.
            var payload = LanrinexHelper.GetActionPayload("notification_actions", "mark_as_read", "notifications", null);
            var webHelper = new WebRequestHelper();
            var response = await webHelper.SendRequest(HttpMethod.Put, $"notifications/{id}", payload);

            // The reply is read the same way as in Get, so Value holds the first notification
            // returned, or null.
            return GetNotification(response);
        }

        /// <summary>
        /// Delete Notification
        /// </summary>
        /// <param name="id">Id of the notification</param>
        /// <returns>Delete Lanrinex Response</returns>
        public async Task<LanrinexResponse<bool>> Delete(int id)
        {
            // Only 0 is rejected here; any other id, negative ones included, is sent.
            if (id == default(int))
                return new LanrinexResponse<bool>();

            var webHelper = new WebRequestHelper();
            var response = await webHelper.SendRequest(HttpMethod.Delete, $"notifications/{id}");

            return new LanrinexResponse<bool>(response, new MessageInfo(MessageType.CustomError, $"{string.Format(AppStrings.Snackbar_Cannot_Delete_Message, AppStrings.Label_Module_Notification)}"));
        }

        /// <summary>
        /// It serializes the json response onto our notification model 
        /// </summary>
        /// <param name="response">Http response</param>
        /// <returns>The notification wrapped in a Lanrinex Response</returns>
        private LanrinexResponse<Notification> GetNotification(HttpResponseMessage response)
        {
            // Supplies the default failure message used by Get and MarkAsRead.
            return GetNotification(response, new MessageInfo(MessageType.CustomError, $"{string.Format(AppStrings.Snackbar_Cannot_Get_Message, AppStrings.Label_Module_Card)}"));
        }

        /// <summary>
        /// It serializes the json response onto our notification model 
        /// </summary>
        /// <param name="response">Http response</param>
        /// <param name="customMessageInfo">Custom message information</param>
        /// <returns>The notification wrapped in a Lanrinex Response</returns>
        private LanrinexResponse<Notification> GetNotification(HttpResponseMessage response, MessageInfo customMessageInfo)
        {
            // The reply is first read as a list under the "notifications" key, and that read also
            // sets StatusCode and Messages.
            var lanrinexResponse = new LanrinexResponse<List<Notification>>(response, "notifications", customMessageInfo);

            // Value is the first notification only when the call succeeded and the list is
            // non-empty; a successful empty list yields null, while the status and messages are
            // still copied.
            return new LanrinexResponse<Notification>
            {
                StatusCode = lanrinexResponse.StatusCode,
                Value = lanrinexResponse.IsSuccess && lanrinexResponse.Value.Count() > 0 ? lanrinexResponse.Value.First() : default(Notification),
                Messages = lanrinexResponse.Messages
            };
        }
    }
}
