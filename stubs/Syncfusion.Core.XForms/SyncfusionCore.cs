// Stand-in for the Syncfusion.Core.XForms package (not served here): the text input layout, gradient view and theme dictionary the app's XAML uses.
using Xamarin.Forms;

namespace Syncfusion.XForms.TextInputLayout
{
    public enum ContainerType
    {
        Filled,
        Outlined,
        None
    }

    public class LabelStyle
    {
        public double FontSize { get; set; }
    }

    /// <summary>
    /// Shows its InputView, with the TrailingView after it, inside InputViewPadding.
    /// </summary>
    [ContentProperty(nameof(InputView))]
    public class SfTextInputLayout : ContentView
    {
        public static readonly BindableProperty HasErrorProperty = BindableProperty.Create(nameof(HasError), typeof(bool), typeof(SfTextInputLayout), false);

        readonly Grid _grid = new Grid { ColumnSpacing = 0, ColumnDefinitions = { new ColumnDefinition(), new ColumnDefinition { Width = GridLength.Auto } } };
        View _inputView;
        View _trailingView;

        public SfTextInputLayout()
        {
            Content = _grid;
        }

        public View InputView
        {
            get { return _inputView; }
            set
            {
                Place(_inputView, value, 0);
                _inputView = value;
            }
        }

        public View TrailingView
        {
            get { return _trailingView; }
            set
            {
                Place(_trailingView, value, 1);
                _trailingView = value;
            }
        }

        public bool HasError
        {
            get { return (bool)GetValue(HasErrorProperty); }
            set { SetValue(HasErrorProperty, value); }
        }

        public Thickness InputViewPadding
        {
            get { return _grid.Padding; }
            set { _grid.Padding = value; }
        }

        /// <summary>
        /// These properties only hold their values in this stub: no hint, outline, container or
        /// colours are drawn, unlike Syncfusion's input layout, which renders them.
        /// </summary>
        public string Hint { get; set; }
        public ContainerType ContainerType { get; set; }
        public Color ContainerBackgroundColor { get; set; }
        public Color FocusedColor { get; set; }
        public Color UnfocusedColor { get; set; }
        public Color ErrorColor { get; set; }
        public double OutlineCornerRadius { get; set; }
        public bool ReserveSpaceForAssistiveLabels { get; set; }
        public LabelStyle HintLabelStyle { get; set; }

        void Place(View oldView, View newView, int column)
        {
            if (oldView != null)
                _grid.Children.Remove(oldView);
            if (newView != null)
                _grid.Children.Add(newView, column, 0);
        }
    }
}

namespace Syncfusion.XForms.Graphics
{
    /// <summary>
    /// Paints its BackgroundBrush as the view's background.
    /// </summary>
    public class SfGradientView : BoxView
    {
        public Brush BackgroundBrush
        {
            get { return Background; }
            set { Background = value; }
        }
    }

    public class SfLinearGradientBrush : LinearGradientBrush
    {
    }

    public class SfGradientStop : GradientStop
    {
    }
}

namespace Syncfusion.XForms.Themes
{
    /// <summary>
    /// An empty dictionary here, whereas Syncfusion's theme dictionary brings its controls' theme
    /// resources with it.
    /// </summary>
    public class SyncfusionThemeDictionary : ResourceDictionary
    {
    }
}
