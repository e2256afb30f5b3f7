/*
 * A company as returned for a member: its identity and status, the member's role flags, formatting
 * and time tracking settings, and storage and subscription data. The owner, admin, member id and
 * at-least flags describe the member's relation to the company, not the company alone.
 */
using System;
using Newtonsoft.Json;
using Tordezo.LanriNex.Support;

using Lanrinex.ViewModels;

namespace Lanrinex.Models
{
    public class Company : BaseModel
    {
        [JsonProperty("guid")]
        public string Guid { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("status")]
        public CompanyStatus Status { get; set; }

        [JsonProperty("is_owner")]
        public bool IsOwned { get; set; }

        [JsonProperty("is_admin")]
        public bool IsAdmin { get; set; }

        [JsonProperty("last_activity_date")]
        public DateTime? LastActivity { get; set; }

        [JsonProperty("logo_url")]
        public string LogoUrl { get; set; }

        [JsonProperty("date_format")]
        public DateFormat DateFormat { get; set; }

        [JsonProperty("time_format")]
        public TimeFormat TimeFormat { get; set; }

        [JsonProperty("time_span_format")]
        public TimeSpanFormat TimeSpanFormat { get; set; }

        [JsonProperty("time_tracking_type")]
        public TimeTrackingType TimeTrackingType { get; set; }

        /// <summary>
        /// The wire word "service" matches TimeEntry's and Timer's "project_service" key, which the
        /// code maps to ProjectItem.
        /// </summary>
        [JsonProperty("is_service_required")]
        public bool IsTimeEntryServiceRequired { get; set; }

        /// <summary>
        /// This is the same "member_id" key that User.UserCompanyId, Timer.MemberId and
        /// TimeEntry.MemberId read.
        /// </summary>
        [JsonProperty("member_id")]
        public int UserCompanyId { get; set; }

        [JsonProperty("is_at_least_regular_member")]
        public bool IsAtLeastRegularMember { get; set; }

        [JsonProperty("is_at_least_project_manager")]
        public bool IsAtLeastProjectManager { get; set; }

        /// <summary>
        /// TimeRoundingMinutes gives the step that goes with this mode, and no rounding is computed
        /// in this class.
        /// </summary>
        [JsonProperty("time_rounding")]
        public TimeRounding TimeRounding { get; set; }

        [JsonProperty("time_rounding_minutes")]
        public int TimeRoundingMinutes { get; set; }

        [JsonProperty("attachment_storage_information")]
        public AttachmentStorageInformation AttachmentStorageInformation { get; set; }

        [JsonProperty("subscription_information")]
        public SubscriptionInformation SubscriptionInformation { get; set; }


    }
}
