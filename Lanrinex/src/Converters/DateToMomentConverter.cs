/*
 * Turns a nullable DateTime into a short label relative to today. The label is the AppStrings text
 * for today, yesterday or tomorrow, a last or next weekday phrase for two to seven days away, and
 * otherwise a month and day, with the year added outside the current year. French gets its own
 * word order and casing, while every other language uses an English pattern filled with the
 * current culture's day and month names. Past dates are tested first, then future ones, and the
 * first match returns.
 */
using System;
using System.Globalization;
using Lanrinex.Resources;
using Plugin.Multilingual;
using Xamarin.Forms;

namespace Lanrinex.Converters
{
    class DateToMomentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Names come from the multilingual plugin's current culture; the culture argument
            // passed to Convert is not used.
            var currentLanguage = CrossMultilingual.Current.CurrentCultureInfo;

            DateTime? startDate = (DateTime?)value;
            // A null value skips every branch and yields an empty string.
            if(startDate != null)
            {
                if (startDate.Value.Date == DateTime.Today)
                {
                    return AppStrings.Today;
                }

                if (startDate.Value.Date == DateTime.Today.AddDays(-1))
                {
                    return AppStrings.Workspace_Grouping_Title_Yesterday;
                }

                // Covers two to seven days back. DayNames is indexed by DayOfWeek, with Sunday as
                // zero; e.g. on a Friday, a date three days earlier gives "Last tuesday", or
                // "Mardi dernier" in French, where the day name is title-cased and the word
                // follows it.
                if (startDate.Value.Date < DateTime.Today.AddDays(-1) && startDate.Value.Date >= DateTime.Today.AddDays(-7))
                {
                    if (currentLanguage.TwoLetterISOLanguageName == "fr")
                    {
                        return string.Format("{0}{1}", currentLanguage?.TextInfo.ToTitleCase(currentLanguage.DateTimeFormat.DayNames[(int)startDate.Value.DayOfWeek]), " dernier");
                    }
                    else
                    {
                        return string.Format("{0}{1}", "Last ", currentLanguage.DateTimeFormat.DayNames[(int)startDate.Value.DayOfWeek].ToLower());
                    }
                }

                // AbbreviatedMonthNames is zero-based, hence Month - 1. March 5 shows as "Mar 5"
                // in English order or, lowercased for French, "5 mars".
                if (startDate.Value.Date < DateTime.Today.AddDays(-7) && startDate.Value.Year == DateTime.Now.Year)
                {
                    if (currentLanguage.TwoLetterISOLanguageName == "fr")
                    {
                        return string.Format("{0} {1}", startDate.Value.Day, currentLanguage.DateTimeFormat.AbbreviatedMonthNames[startDate.Value.Month - 1]).ToLower();
                    }
                    else
                    {
                        return string.Format("{0} {1}", currentLanguage.DateTimeFormat.AbbreviatedMonthNames[startDate.Value.Month - 1], startDate.Value.Day);
                    }
                }

                // Earlier years add the year: "Mar 5, 2023" or "5 mars 2023".
                if (startDate.Value.Date < DateTime.Today.AddDays(-7) && startDate.Value.Year < DateTime.Now.Year)
                {
                    if (currentLanguage.TwoLetterISOLanguageName == "fr")
                    {
                        return string.Format("{0} {1} {2}", startDate.Value.Day, currentLanguage.DateTimeFormat.AbbreviatedMonthNames[startDate.Value.Month - 1], startDate.Value.Year).ToLower();
                    }
                    else
                    {
                        return string.Format("{0} {1}, {2}", currentLanguage.DateTimeFormat.AbbreviatedMonthNames[startDate.Value.Month - 1], startDate.Value.Day, startDate.Value.Year);
                    }
                }

                // Future dates mirror the past ones: tomorrow, then two to seven days ahead with
                // "Next" or "prochain", then day and month, adding the year only for later years.
                if (startDate.Value.Date == DateTime.Today.AddDays(1))
                {
                    return AppStrings.Workspace_Grouping_Title_Tomorrow;
                }

                // E.g. on a Friday, a date four days ahead is a Tuesday: "Next tuesday" or "Mardi
                // prochain".
                if (startDate.Value.Date > DateTime.Today.AddDays(1) && startDate.Value.Date <= DateTime.Today.AddDays(7))
                {
                    if (currentLanguage.TwoLetterISOLanguageName == "fr")
                    {
                        return string.Format("{0}{1}", currentLanguage?.TextInfo.ToTitleCase(currentLanguage.DateTimeFormat.DayNames[(int)startDate.Value.DayOfWeek]), " prochain");
                    }
                    else
                    {
                        return string.Format("{0}{1}", "Next ", currentLanguage.DateTimeFormat.DayNames[(int)startDate.Value.DayOfWeek].ToLower());
                    }
                }

                if (startDate.Value.Date > DateTime.Today.AddDays(7) && startDate.Value.Year == DateTime.Now.Year)
                {
                    if (currentLanguage.TwoLetterISOLanguageName == "fr")
                    {
                        return string.Format("{0} {1}", startDate.Value.Day, currentLanguage.DateTimeFormat.AbbreviatedMonthNames[startDate.Value.Month - 1]).ToLower();
                    }
                    else
                    {
                        return string.Format("{0} {1}", currentLanguage.DateTimeFormat.AbbreviatedMonthNames[startDate.Value.Month - 1], startDate.Value.Day);
                    }
                }

                if (startDate.Value.Date > DateTime.Today.AddDays(7) && startDate.Value.Year > DateTime.Now.Year)
                {
                    if (currentLanguage.TwoLetterISOLanguageName == "fr")
                    {
                        return string.Format("{0} {1} {2}", startDate.Value.Day, currentLanguage.DateTimeFormat.AbbreviatedMonthNames[startDate.Value.Month - 1], startDate.Value.Year).ToLower();
                    }
                    else
                    {
                        return string.Format("{0} {1}, {2}", currentLanguage.DateTimeFormat.AbbreviatedMonthNames[startDate.Value.Month - 1], startDate.Value.Day, startDate.Value.Year);
                    }
                }
            }
            
            return "";
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (DateTime)value;
        }
    }
}
