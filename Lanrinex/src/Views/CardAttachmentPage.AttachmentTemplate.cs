/*
 * Builds in code the row template for an attachment list. Each row is a SwipeView: swiping from
 * the left runs a delete command and swiping from the right runs an edit command, both bound
 * through the element named "ColAttachments". Tapping the row runs an open command bound through
 * "CardAttachement". The row shows either an image thumbnail or a file glyph, then the description
 * and converted creation date, then the uploader's avatar or coloured initial, each picked by
 * boolean properties on the item. Colours, fonts and the date converter come from LookupResource.
 */
using System.Collections.Generic;
using ImageCircle.Forms.Plugin.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Lanrinex.Views
{
    public partial class CardAttachmentPage : ContentView
    {
        private DataTemplate CreateAttachmentTemplate()
        {
            // The factory delegate runs once for every row the list creates, so each row gets its
            // own controls and name scope instead of sharing one tree.
            return new DataTemplate(CreateAttachmentItem);
        }

        private object CreateAttachmentItem()
        {
            var swipeView = new SwipeView();
            // Each row gets a separate name scope, so registering "AttachmentFrame" in every row
            // never collides with the same name in another row.
            var nameScope = new NameScope();
            NameScope.SetNameScope(swipeView, nameScope);

            var attachmentFrame = new Frame
            {
                HasShadow = false,
                Padding = new Thickness(0),
                CornerRadius = 0
            };
            ((INameScope)nameScope).RegisterName("AttachmentFrame", attachmentFrame);
            // The StyleId is filled in only when nothing has set one, giving the frame the same
            // identifier as its registered name.
            if (attachmentFrame.StyleId == null)
            {
                attachmentFrame.StyleId = "AttachmentFrame";
            }

            // The same two page handlers are attached to the SwipeView of every row this method
            // builds.
            swipeView.SwipeStarted += SwipeView_SwipeStarted;
            swipeView.SwipeEnded += SwipeView_SwipeEnded;

            // Execute mode makes a full swipe invoke the item's command directly instead of
            // leaving the item revealed for a second tap.
            var leftItems = new SwipeItems { Mode = SwipeMode.Execute };
            leftItems.Add(CreateSwipeItem("BindingContext.DeleteAttachmentCommand", FlexJustify.Start, "\uE872"));
            swipeView.LeftItems = leftItems;

            var rightItems = new SwipeItems { Mode = SwipeMode.Execute };
            rightItems.Add(CreateSwipeItem("BindingContext.EditAttachmentCommand", FlexJustify.End, "\uE3C9"));
            swipeView.RightItems = rightItems;

            var content = new StackLayout { Spacing = 0 };
            var tap = new TapGestureRecognizer();
            // The row's own binding context is the attachment item, so the command is read from
            // the binding context of the element FindByName returns. That lookup happens once,
            // when this row is built.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.OpenAttachmentCommand", source: FindByName("CardAttachement")));
            // The path "." passes the attachment item itself to the open command.
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            content.GestureRecognizers.Add(tap);

            var row = new StackLayout
            {
                Spacing = 0,
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(25, 15, 25, 15)
            };

            // Preview: image thumbnail or generic file icon
            var preview = new StackLayout
            {
                Spacing = 0,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 40,
                HeightRequest = 40
            };
            var previewImage = new Image
            {
                WidthRequest = 40,
                HeightRequest = 40,
                Aspect = Aspect.AspectFill
            };
            previewImage.SetBinding(Image.SourceProperty, new Binding("PreviewUrl"));
            // IsImageType and IsNotImageType decide which of the two previews is visible inside
            // the same 40 by 40 box.
            previewImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsImageType"));
            preview.Children.Add(previewImage);

            var fileIcon = new Label
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                StyleClass = new List<string> { "nc-label" },
                FontSize = 30,
                FontFamily = (OnPlatform<string>)LookupResource("MaterialFontFamily"),
                Text = "\uE226"
            };
            fileIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsNotImageType"));
            preview.Children.Add(fileIcon);
            row.Children.Add(preview);

            // Description and creation date
            var details = new StackLayout
            {
                Spacing = 0,
                Margin = new Thickness(25, 0, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            var description = new Label
            {
                TextColor = (Color)LookupResource("TextColor"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = 16
            };
            description.SetBinding(Label.TextProperty, new Binding("Description"));
            details.Children.Add(description);

            var creationDate = new Label
            {
                StyleClass = new List<string> { "nc-label" },
                FontSize = 16
            };
            // The converter turns the raw CreationDate into display text; the cast requires the
            // "DateConverter" resource to be an IValueConverter.
            creationDate.SetBinding(Label.TextProperty, new Binding("CreationDate", converter: (IValueConverter)LookupResource("DateConverter")));
            details.Children.Add(creationDate);
            row.Children.Add(details);

            // Uploader avatar or initial
            var member = new StackLayout
            {
                Spacing = 0,
                Margin = new Thickness(15, 0, 0, 0),
                VerticalOptions = LayoutOptions.Center
            };
            var avatar = new CircleImage
            {
                BorderThickness = 0,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 24,
                HeightRequest = 24,
                Aspect = Aspect.Fill,
                MinimumWidthRequest = 24
            };
            avatar.SetBinding(Image.SourceProperty, new Binding("Member.AvatarUrl"));
            avatar.SetBinding(VisualElement.IsVisibleProperty, new Binding("Member.ShowAvatar"));
            member.Children.Add(avatar);

            // A corner radius of 12 on a 24 by 24 frame rounds it into a circle. Member.ShowLetter
            // and Member.ShowAvatar choose between this initial and the avatar image.
            var letterFrame = new Frame
            {
                WidthRequest = 24,
                HeightRequest = 24,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(0),
                CornerRadius = 12,
                HasShadow = false,
                MinimumWidthRequest = 100
            };
            letterFrame.SetBinding(VisualElement.BackgroundColorProperty, new Binding("Member.DisplayColor"));
            letterFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding("Member.ShowLetter"));

            var letter = new Label
            {
                FontSize = 14,
                TextColor = (Color)LookupResource("DarkThemeTextColor"),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(1, 0, 0, 0)
            };
            letter.SetBinding(Label.TextProperty, new Binding("Member.FirstLetter"));
            letterFrame.Content = letter;
            member.Children.Add(letterFrame);
            row.Children.Add(member);

            content.Children.Add(row);

            // This one-unit line closes every row and acts as the divider between consecutive
            // attachments.
            var separator = new BoxView
            {
                HeightRequest = 1,
                BackgroundColor = (Color)LookupResource("InactiveItemColor")
            };
            content.Children.Add(separator);

            attachmentFrame.Content = content;
            swipeView.Content = attachmentFrame;
            return swipeView;
        }

        /// <summary>
        /// Builds one accent-coloured swipe action holding a single glyph icon, placed at the start
        /// or end according to justify. Its command is read through commandPath from the element
        /// named "ColAttachments", and its parameter is the row's attachment item. For example, the
        /// delete action passes FlexJustify.Start, so its icon sits at the left edge.
        /// </summary>
        private SwipeItemView CreateSwipeItem(string commandPath, FlexJustify justify, string glyph)
        {
            var icon = new Image
            {
                Source = new FontImageSource
                {
                    FontFamily = (OnPlatform<string>)LookupResource("MaterialFontFamily"),
                    Glyph = glyph
                }
            };

            var layout = new FlexLayout
            {
                JustifyContent = justify,
                AlignItems = FlexAlignItems.Center,
                Padding = new Thickness(25, 0),
                WidthRequest = 1000,
                BackgroundColor = (Color)LookupResource("AccentColor")
            };
            layout.Children.Add(icon);

            var item = new SwipeItemView
            {
                BackgroundColor = (Color)LookupResource("AccentColor"),
                Content = layout
            };
            item.SetBinding(SwipeItemView.CommandProperty, new Binding(commandPath, source: FindByName("ColAttachments")));
            item.SetBinding(SwipeItemView.CommandParameterProperty, new Binding("."));
            return item;
        }

        /// <summary>
        /// Looks in this view's own Resources first and falls back to the application dictionary.
        /// Callers cast the returned object to Color, OnPlatform&lt;string&gt; or IValueConverter,
        /// so a resource of another type makes that cast throw.
        /// </summary>
        private object LookupResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }
            // A key found in neither dictionary makes this indexer throw KeyNotFoundException
            // while the row is being built.
            return Application.Current.Resources[key];
        }
    }
}
