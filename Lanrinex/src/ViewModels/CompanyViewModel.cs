/*
 * Holds one company as shown in the company list, together with the formats, tracking type,
 * storage and subscription data that CompanyMapper copies to and from the company model.
 * CompaniesViewModel reads CanOpen to decide whether a row can be selected, and falls back to
 * mapping this object back to a model when the company fetch fails.
 */
using Lanrinex.Models;
using System;

namespace Lanrinex.ViewModels
{
    public class CompanyViewModel : BaseViewModel
    {
        public string Guid { get; set; }

        public string Name { get; set; }

        public string NameColor { get; set; }

        public string BackgroundColor { get; set; }

        public bool CanOpen { get; set; }

        public DateTime? LastActivity { get; set; }

        public string LogoUrl { get; set; }

        public DateFormat DateFormat { get; set; }

        public TimeFormat TimeFormat { get; set; }

        public TimeSpanFormat TimeSpanFormat { get; set; }

        public TimeTrackingType TimeTrackingType { get; set; }

        public bool IsCurrent { get; set; }

        public bool IsExpired { get; set; }

        /// <summary>
        /// Identifies the user's membership in this company; once the company is stored as current,
        /// this is the key used to load preferences.
        /// </summary>
        public int UserCompanyId { get; set; }

        public bool DisplayLogo { get; set; }

        public bool DisplayEmptyLogo { get; set; }

        public bool IsTimeEntryServiceRequired { get; set; }

        public AttachmentStorageInformation AttachmentStorageInformation { get; set; }

        public SubscriptionInformation SubscriptionInformation { get; set; }
    }
}
