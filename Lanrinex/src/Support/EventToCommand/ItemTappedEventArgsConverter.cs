using System;
using System.Globalization;
using Xamarin.Forms;

namespace Lanrinex.Support.EventToCommand
{
    /// <summary>
    /// Turns a ListView's ItemTappedEventArgs into the tapped item, for EventToCommandBehavior.
    /// </summary>
    public class ItemTappedEventArgsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((ItemTappedEventArgs)value).Item;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
