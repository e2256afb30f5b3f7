// Stand-in for the Syncfusion.SfPicker.XForms package (not served here): a time picker that holds Time and raises TimeSelected when it changes.
using System;
using Xamarin.Forms;

namespace Syncfusion.XForms.Pickers
{
    public enum TimeFormat
    {
        h_mm
    }

    public class TimeChangedEventArgs : EventArgs
    {
        public object NewValue { get; set; }
    }

    public class SfTimePicker : View
    {
        public static readonly BindableProperty TimeProperty = BindableProperty.Create(nameof(Time), typeof(TimeSpan), typeof(SfTimePicker), default(TimeSpan), BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((SfTimePicker)bindable).TimeSelected?.Invoke(bindable, new TimeChangedEventArgs { NewValue = newValue }));

        public event EventHandler<TimeChangedEventArgs> TimeSelected;

        public TimeSpan Time
        {
            get { return (TimeSpan)GetValue(TimeProperty); }
            set { SetValue(TimeProperty, value); }
        }

        /// <summary>
        /// These hold values only: this stub is a bare View with no picker columns or header drawn,
        /// unlike Syncfusion's picker.
        /// </summary>
        public TimeFormat Format { get; set; }
        public bool ShowHeader { get; set; }
        public bool ShowColumnHeader { get; set; }
        public bool EnableLooping { get; set; }
        public Color BorderColor { get; set; }
        public FontAttributes SelectedItemFontAttribute { get; set; }
        public FontAttributes UnselectedItemFontAttribute { get; set; }
        public double SelectedItemFontSize { get; set; }
        public double UnselectedItemFontSize { get; set; }
    }
}
