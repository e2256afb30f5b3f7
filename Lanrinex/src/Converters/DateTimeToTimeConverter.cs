/*
 * Converts a DateTime to its time of day as a TimeSpan and back, fixing the date to today on the
 * way back.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Lanrinex.Converters
{
    class DateTimeToTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var now = DateTime.Now;

            // Null falls back to the current time, with seconds set to zero.
            if (value == null)
                return new TimeSpan(now.Hour, now.Minute, 0);

            var dateTime = (DateTime)value;
            return dateTime.TimeOfDay;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var ts = (TimeSpan)value;
            var now = DateTime.Today;
            // Seconds and any day part of the TimeSpan are dropped; 14:30:45 becomes today at
            // 14:30:00.
            return new DateTime(now.Year, now.Month, now.Day, ts.Hours, ts.Minutes, 0);
        }
    }
}
