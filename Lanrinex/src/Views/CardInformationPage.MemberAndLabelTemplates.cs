/*
 * Builds, in code, the DataTemplates that draw a card's members as small circles and its labels as
 * colored pills. Each template's factory runs once per item view and binds by property name to
 * that item's BindingContext. Text color comes from GetResourceColor, which looks up the theme key
 * each time a view is built.
 */
namespace Lanrinex.Views
{
    using System.Linq.Expressions;
    using System.Runtime.CompilerServices;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using Lanrinex.Support;
    using Autofac;
    using ImageCircle.Forms.Plugin.Abstractions;

    public partial class CardInformationPage : ContentView
    {
        /// <summary>
        /// Every member view holds both the avatar image and the letter circle. The item's
        /// ShowAvatar and ShowLetter flags decide which one shows. If both are true, the two stack
        /// vertically; if both are false, the view is empty.
        /// </summary>
        private DataTemplate CreateMemberTemplate()
        {
            return new DataTemplate(() =>
            {
                var layout = new StackLayout { Spacing = 0 };

                var avatar = new CircleImage
                {
                    BorderThickness = 0f,
                    HorizontalOptions = LayoutOptions.Start,
                    WidthRequest = 28,
                    HeightRequest = 28,
                    Aspect = Aspect.Fill,
                    Margin = new Thickness(0, 0, 5, 5)
                };
                avatar.SetBinding(Image.SourceProperty, "AvatarUrl");
                avatar.SetBinding(VisualElement.IsVisibleProperty, "ShowAvatar");
                layout.Children.Add(avatar);

                // A CornerRadius of 14 is half the 28 width and height, so the frame is a circle
                // the same size as the avatar. Zero padding leaves the whole circle for the
                // centered letter.
                var letterFrame = new Frame
                {
                    WidthRequest = 28,
                    HeightRequest = 28,
                    Margin = new Thickness(0, 0, 5, 5),
                    Padding = new Thickness(0),
                    CornerRadius = 14f,
                    HasShadow = false
                };
                letterFrame.SetBinding(VisualElement.BackgroundColorProperty, "DisplayColor");
                letterFrame.SetBinding(VisualElement.IsVisibleProperty, "ShowLetter");

                var letter = new Label
                {
                    TextColor = GetResourceColor("DarkThemeTextColor"),
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(1, 0, 0, 0)
                };
                letter.SetBinding(Label.TextProperty, "FirstLetter");

                letterFrame.Content = letter;
                layout.Children.Add(letterFrame);

                return layout;
            });
        }

        private DataTemplate CreateLabelTemplate()
        {
            return new DataTemplate(() =>
            {
                var layout = new StackLayout
                {
                    Spacing = 0,
                    Margin = new Thickness(0, 0, 5, 5)
                };

                // The frame's rounded corners and horizontal padding make a pill whose width
                // follows the Name text. The outer layout holds the margin, so the bound
                // background stops at the pill's edge.
                var frame = new Frame
                {
                    CornerRadius = 13f,
                    Padding = new Thickness(18, 3, 18, 5),
                    HasShadow = false
                };
                frame.SetBinding(VisualElement.BackgroundColorProperty, "DisplayColor");

                var name = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    TextColor = GetResourceColor("DarkThemeTextColor")
                };
                name.SetBinding(Label.TextProperty, "Name");

                frame.Content = name;
                layout.Children.Add(frame);

                return layout;
            });
        }

        /// <summary>
        /// Page resources are checked before application resources, so a key defined here overrides
        /// the app-wide theme. A missing dictionary, a missing key or a non-Color value all fall
        /// through to Color.Default.
        /// </summary>
        private Color GetResourceColor(string key)
        {
            object value;
            if (Resources != null && Resources.TryGetValue(key, out value) && value is Color)
            {
                return (Color)value;
            }

            if (Application.Current != null && Application.Current.Resources != null
                && Application.Current.Resources.TryGetValue(key, out value) && value is Color)
            {
                return (Color)value;
            }

            return Color.Default;
        }
    }
}
