using System;
using Lanrinex.Models;
using Lanrinex.Resources;
using Lanrinex.ViewModels;

namespace Lanrinex.Support
{
    /// <summary>
    /// Turns the company's date format, minute counts and due dates into display text.
    /// </summary>
    public static class FormatHelper
    {
        /// <summary>
        /// The separators are escaped so they show as written in every culture.
        /// </summary>
        public static string GetDateFormat(DateFormat dateFormat)
        {
            switch (dateFormat)
            {
                case DateFormat.USDash:
                    return "MM-dd-yyyy";
                case DateFormat.USSlash:
                    return @"MM\/dd\/yyyy";
                case DateFormat.InternationalDash:
                    return "dd-MM-yyyy";
                case DateFormat.InternationalSlash:
                    return @"dd\/MM\/yyyy";
                case DateFormat.InternationalDots:
                    return "dd.MM.yyyy";
                default:
                    return "yyyy-MM-dd";
            }
        }

        /// <summary>
        /// Hours and minutes as "HH:mm"; hours run past 24, e.g. 1500 minutes gives "25:00".
        /// </summary>
        public static string GetTimeStringFromMinutes(int minutes)
        {
            return $"{(minutes / 60).ToString("D2")}:{(minutes % 60).ToString("D2")}";
        }

        /// <summary>
        /// The due-date label of the workspace's date bucket (WorkspaceViewModel.GetCardDateType): from and until bound
        /// the "later this week" range. No date is Unplanned.
        /// </summary>
        public static string GetDateTypeTitle(this DateTime? date, DateTime from, DateTime until)
        {
            return AppStrings.ResourceManager.GetString("DateType" + WorkspaceViewModel.GetCardDateType(date, from, until), AppStrings.Culture);
        }
    }
}
