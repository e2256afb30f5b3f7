/*
 * Xamarin.Forms value converter that shows a DateTime as text in the current company's date
 * format, and an empty string for null.
 */
using System;
using System.Globalization;
using Tordezo.LanriNex.Support;
using Lanrinex.Support;
using Xamarin.Forms;

namespace Lanrinex.Converters
{
    class DateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return string.Empty;
            }

            // The pattern comes from FormatHelper.GetDateFormat on the company's DateFormat
            // setting, looked up again on every conversion.
            return ((DateTime)value).ToString(FormatHelper.GetDateFormat(LanrinexHelper.GetCurrentCompany().DateFormat));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (DateTime)value;
        }
    }
}
