// Stand-in for the Syncfusion.SfImageEditor.XForms package (not served here): shows its Source in an Image, no editing toolbar.
using Xamarin.Forms;

namespace Syncfusion.SfImageEditor.XForms
{
    public class ToolbarSettings
    {
        public bool IsVisible { get; set; }
    }

    public class SfImageEditor : ContentView
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(SfImageEditor), null,
            propertyChanged: (bindable, oldValue, newValue) => ((SfImageEditor)bindable)._image.Source = (ImageSource)newValue);

        readonly Image _image = new Image();

        public SfImageEditor()
        {
            Content = _image;
        }

        public ImageSource Source
        {
            get { return (ImageSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        /// <summary>
        /// Kept but never read, since this stub draws no toolbar to show or hide.
        /// </summary>
        public ToolbarSettings ToolbarSettings { get; set; }
    }
}
