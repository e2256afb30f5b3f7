/*
 * Notification is a full notification record with a type, timing, and sender and receiver as both
 * ids and User objects, plus an optional Card. NotificationMessageData is a smaller payload with
 * only the type, entity id and the two user ids. Dates that may be missing are nullable, while
 * CreationDate is a plain DateTime that reads as DateTime.MinValue when absent.
 */
using System;
using Newtonsoft.Json;
using Tordezo.LanriNex.Support;

namespace Lanrinex.Models
{
    public class Notification : BaseModel
    {
        [JsonProperty("creation_date")]
        public DateTime CreationDate { get; set; }

        [JsonProperty("entity_id")]
        public int EntityId { get; set; } 

        [JsonProperty("entity_url")]
        public string EntityURL { get; set; }

        [JsonProperty("read_date")]
        public DateTime? ReadDate { get; set; }

        [JsonProperty("view_date")]
        public DateTime? ViewDate { get; set; }

        /// <summary>
        /// This property is named MessageType but holds a NotificationCenterType; the matching
        /// member in NotificationMessageData is named NotificationType.
        /// </summary>
        [JsonProperty("notification_type")]
        public NotificationCenterType MessageType { get; set; }

        /// <summary>
        /// Body reads the "new_value" key and is the counterpart of PreviousValue.
        /// </summary>
        [JsonProperty("new_value")]
        public string Body { get; set; }

        [JsonProperty("previous_value")]
        public string PreviousValue { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("notification_start_date")]
        public DateTime? StartDate { get; set; }

        [JsonProperty("notification_end_date")]
        public DateTime? EndDate { get; set; }

        [JsonProperty("notification_receiver_id")]
        public int NotificationReceiver_ID { get; set; }

        [JsonProperty("notification_receiver")]
        public User NotificationReceiver { get; set; }

        [JsonProperty("notification_sender_id")]
        public int NotificationSender_ID { get; set; }

        [JsonProperty("notification_sender")]
        public User NotificationSender { get; set; }

        [JsonProperty("notification_target")]
        public NotificationTarget NotificationTarget { get; set; }

        [JsonProperty("board_task")]
        public Card Card { get; set; }
    }

    public class NotificationMessageData
    {
        [JsonProperty("notification_type")]
        public NotificationCenterType NotificationType { get; set; }

        [JsonProperty("entity_id")]
        public int EntityId { get; set; }

        [JsonProperty("notification_receiver_id")]
        public int NotificationReceiver_ID { get; set; }

        /// <summary>
        /// This key has a capital I, unlike "notification_sender_id" in Notification, and
        /// serialization writes it exactly as spelled here.
        /// </summary>
        [JsonProperty("notification_sender_Id")]
        public int NotificationSender_ID { get; set; }
    }
}
