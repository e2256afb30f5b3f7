/*
 * Builds in code the row template for a subtask list. Each row has a status square and an HTML
 * description on the left, and on the right the assigned member's avatar or initial, or an assign
 * icon. Every tappable part gets a recognizer from CreateItemTap. That recognizer reads its
 * command from an ancestor ContentView's BindingContext and passes the row's own item as the
 * parameter, so page-level commands learn which subtask was tapped. Item flags decide which views
 * are visible.
 */
using System.Collections.Generic;
using ImageCircle.Forms.Plugin.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lanrinex.Views
{
    public partial class CardWorkPage : ContentView
    {
        /// <summary>
        /// The factory lambda runs each time the list realizes a row, so every row gets its own
        /// views and recognizers, and none are shared between rows.
        /// </summary>
        DataTemplate CreateSubtaskTemplate()
        {
            return new DataTemplate(() =>
            {
                // Status
                var status = new BoxView()
                {
                    WidthRequest = 14,
                    HeightRequest = 14,
                    CornerRadius = new CornerRadius(3),
                    Margin = new Thickness(0, 5, 0, 0),
                    VerticalOptions = LayoutOptions.Start,
                    GestureRecognizers = {
                        CreateItemTap("BindingContext.OpenSubtaskStatusPopupCommand")
                    }
                };
                // The square takes its fill from the item's StatusColor. Tapping it sends this
                // item to the status popup command.
                status.SetBinding(VisualElement.BackgroundColorProperty, new Binding("StatusColor"));

                // Description
                var description = new Label()
                {
                    Padding = new Thickness(20,0,10,0),
                    FontSize = 16, 
                    TextType = TextType.Html,
                    GestureRecognizers = {
                        CreateItemTap("BindingContext.OpenSubtaskDescriptionFromItemPopupCommand")
                    },
                    Margin = new OnPlatform<Thickness>
                    {
                        Platforms =
                        {
                            new On { Platform = new List<string> { "iOS" }, Value = new Thickness(0, 5, 20, 0) },
                            new On { Platform = new List<string> { "Android" }, Value = new Thickness(0, 0, 0, 0) }
                        }
                    },
                };
                // TextType is Html, so Description is parsed as HTML markup rather than shown as
                // literal text.
                description.SetBinding(Label.TextColorProperty, new Binding("TextColor"));
                description.SetBinding(Label.TextProperty, new Binding("Description"));

                // For image
                var avatar = new CircleImage()
                {
                    BorderThickness = 0,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start,
                    WidthRequest = 28,
                    HeightRequest = 28,
                    Aspect = Aspect.Fill,
                    MinimumWidthRequest = 50,
                };
                // The avatar and the letter frame below both bind through SubtaskMember.
                // ShowAvatar and ShowLetter choose which one appears, and if both are true both
                // are stacked.
                avatar.SetBinding(Image.SourceProperty, new Binding("SubtaskMember.AvatarUrl"));
                avatar.SetBinding(VisualElement.IsVisibleProperty, new Binding("SubtaskMember.ShowAvatar"));

                // Alternative for Avatar (without avatar)
                var firstLetter = new Label()
                {
                    TextColor = (Color)Application.Current.Resources["DarkThemeTextColor"],
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(1, 0, 0, 0)
                };
                firstLetter.SetBinding(Label.TextProperty, new Binding("SubtaskMember.FirstLetter"));

                // A 28x28 frame with CornerRadius 14 draws a circle the same size as the 28x28
                // avatar, so the initial can stand in for the picture.
                var letterFrame = new Frame()
                {
                    WidthRequest = 28,
                    HeightRequest = 28,
                    VerticalOptions = LayoutOptions.Center,
                    Padding = new Thickness(0),
                    CornerRadius = 14,
                    HasShadow = false,
                    MinimumWidthRequest = 100,
                    Content = firstLetter
                };
                letterFrame.SetBinding(VisualElement.BackgroundColorProperty, new Binding("SubtaskMember.DisplayColor"));
                letterFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding("SubtaskMember.ShowLetter"));

                // The whole member group is visible only when IsAssigned is true, whatever
                // ShowAvatar or ShowLetter say.
                var assignedMember = new StackLayout()
                {
                    Spacing = 0,
                    Margin = new Thickness(0, -2, 0, 0),
                    Padding = new Thickness(0, 0, 2, 0),
                    Children =
                    {
                        avatar,
                        letterFrame
                    }
                };
                assignedMember.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsAssigned"));

                // This glyph needs the MaterialFontFamily resource, which is cast to
                // OnPlatform<string>. If the resource is missing or has another type, building a
                // row throws.
                var assignIcon = new Label()
                {
                    StyleClass = new List<string> { "nc-label" },
                    FontSize = 33,
                    Margin = new Thickness(0, -3, 0, 0),
                    FontFamily = (OnPlatform<string>)Application.Current.Resources["MaterialFontFamily"],
                    Text = "\uE853",
                    MinimumWidthRequest = 50
                };
                // IsNotAssigned is a separate flag from IsAssigned. The item must keep them
                // opposite, or the icon and the member group can both show or both hide.
                assignIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsNotAssigned"));

                // The left stack uses FillAndExpand and takes the leftover width, while the right
                // column keeps its requested width. The bottom margin of 20 spaces the rows apart.
                return new StackLayout()
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0,
                    Margin = new Thickness(0, 0, 0, 20),
                    Children =
                    {
                        new StackLayout()
                        {
                            Orientation = StackOrientation.Horizontal,
                            Spacing = 0,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            Children =
                            {
                                status,
                                description
                            },
                        },
                        new StackLayout()
                        {
                            Spacing = 0,
                            GestureRecognizers = {
                                CreateItemTap("BindingContext.OpenSubtaskAssignMemberPopupCommand")
                            },
                            Children =
                            {
                                assignedMember,
                                assignIcon
                            }
                        }
                    }
                };
            });
        }

        /// <summary>
        /// Static and stateless, so each call returns a fresh recognizer, as a recognizer can
        /// belong to only one view.
        /// </summary>
        static TapGestureRecognizer CreateItemTap(string commandPath)
        {
            var tap = new TapGestureRecognizer();
            // FindAncestor walks up from the view the recognizer is attached to, until it reaches
            // the first element of type ContentView. The path then reads the named command from
            // that ancestor's BindingContext rather than from the row item.
            tap.SetBinding(TapGestureRecognizer.CommandProperty,
                new Binding(commandPath, source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(ContentView))));
            // "." binds to the row's own BindingContext, so the command receives the tapped
            // subtask item itself.
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            return tap;
        }
    }
}
