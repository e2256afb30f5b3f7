/*
 * Data-transfer shape for a subscription record. Newtonsoft.Json maps each snake_case JSON key
 * onto a property through JsonProperty attributes.
 */
using Newtonsoft.Json;
using Lanrinex.Models;
using System;

namespace Lanrinex.ViewModels
{
    public class SubscriptionInformation
    {
        /// <summary>
        /// The record carries both the profile's numeric id and, under a separate key, the nested
        /// profile object.
        /// </summary>
        [JsonProperty("user_profile_id")]
        public int UserProfile_ID { get; set; }
        [JsonProperty("user_profile")]
        public UserProfileViewModel UserProfile { get; set; }
        [JsonProperty("period")]
        public SubscriptionPeriod Period { get; set; }
        /// <summary>
        /// Newtonsoft parses the start and end date strings into DateTime values using its default
        /// date handling.
        /// </summary>
        [JsonProperty("start_date")]
        public DateTime StartDate { get; set; }
        [JsonProperty("end_date")]
        public DateTime EndDate { get; set; }
        [JsonProperty("grace_period")]
        public int GracePeriod { get; set; }
        [JsonProperty("subscription_plan")]
        public SubscriptionPlan SubscriptionPlan { get; set; }
        [JsonProperty("max_user_limit")]
        public int MaximumUserLimit { get; set; }
        [JsonProperty("effective_max_user_limit")]
        public int EffectiveMaximumUserLimit { get; set; }
        [JsonProperty("expiration_processed")]
        public bool ExpirationProcessed { get; set; }
        [JsonProperty("reminder_processed")]
        public bool ReminderProcessed { get; set; }
        [JsonProperty("is_archived")]
        public bool IsArchived { get; set; }
        [JsonProperty("is_trial")]
        public bool IsTrial { get; set; }
        [JsonProperty("is_free")]
        public bool IsFree { get; set; }
        [JsonProperty("is_subscriber")]
        public bool IsSubscriber { get; set; }
        [JsonProperty("has_paid_subscription")]
        public bool HasPaidSubscription { get; set; }        
    }
}
