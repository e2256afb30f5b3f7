/*
 * Passes a TimeSpan through in both directions, turning a null source into an empty string for
 * display.
 */
using System;
using System.Globalization;
using Tordezo.LanriNex.Support;
using Lanrinex.Support;
using Xamarin.Forms;

namespace Lanrinex.Converters
{
    class TimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return string.Empty;
            }
            
            // Non-null values are cast, not formatted, so a value of any other type throws
            // InvalidCastException.
            return (TimeSpan)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (TimeSpan)value;
        }
    }
}
