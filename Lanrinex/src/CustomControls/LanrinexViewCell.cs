/*
 * ViewCell carrying a bindable SelectedItemBackgroundColor that defaults to Color.Default; the
 * value is only stored here.
 */
using Xamarin.Forms;

namespace Lanrinex.CustomControls
{
    public class LanrinexViewCell : ViewCell
    {
        public Color SelectedItemBackgroundColor
        {
            get
            {
                return (Color)GetValue(SelectedBackgroundColorProperty);
            }

            set
            {
                SetValue(SelectedBackgroundColorProperty, value);
            }
        }
        /// <summary>
        /// Registered as "SelectedBackgroundColor", binding one-way by default.
        /// </summary>
        public static readonly BindableProperty SelectedBackgroundColorProperty =
            BindableProperty.Create("SelectedBackgroundColor", typeof(Color), typeof(LanrinexViewCell), Color.Default, BindingMode.OneWay, propertyChanging: null);

    }
}
