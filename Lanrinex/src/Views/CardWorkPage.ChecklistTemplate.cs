/*
 * Builds in code the data template that renders each checklist on the card work page: a bold title
 * with an item counter, a progress bar, the checklist's items, an "add item" label and a separator
 * line. Each instance binds to one checklist object through its Title, ChecklistItemsCounter,
 * ChecklistItemsProgress and ChecklistItems properties. The two tap gestures call commands found
 * on an ancestor's binding context and pass that checklist as the parameter.
 */
using System.Collections.Generic;
using Autofac;
using Lanrinex.Support.Localization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lanrinex.Views
{
    public partial class CardWorkPage : ContentView
    {
        private DataTemplate CreateChecklistTemplate ()
        {
            // The factory runs once for each rendered checklist, so every checklist gets its own
            // views and gesture recognizers.
            return new DataTemplate (() => {
                var titleLabel = new Label {
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 17,
                    HorizontalOptions = LayoutOptions.StartAndExpand
                };
                titleLabel.SetBinding (Label.TextProperty, "Title");

                var openChecklistTap = new TapGestureRecognizer ();
                // The template's binding context is the checklist, so the command is reached
                // through the binding context of the nearest ancestor of type ContentView.
                openChecklistTap.SetBinding (TapGestureRecognizer.CommandProperty,
                    new Binding ("BindingContext.OpenChecklistDescriptionFromItemPopupCommand",
                        source: new RelativeBindingSource (RelativeBindingSourceMode.FindAncestor, typeof (ContentView))));
                // The "." path passes the whole checklist object to the command.
                openChecklistTap.SetBinding (TapGestureRecognizer.CommandParameterProperty, new Binding ("."));
                titleLabel.GestureRecognizers.Add (openChecklistTap);

                var counterLabel = new Label {
                    Margin = new Thickness (10, 0, 0, 0),
                    MinimumWidthRequest = 35,
                    VerticalOptions = LayoutOptions.End,
                    StyleClass = new List<string> { "nc-label" },
                    FontSize = 16
                };
                counterLabel.SetBinding (Label.TextProperty, "ChecklistItemsCounter");

                var header = new StackLayout {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0,
                    Margin = new Thickness (0, 0, 0, 5),
                    Children = { titleLabel, counterLabel }
                };

                var progressBar = new ProgressBar ();
                progressBar.SetBinding (ProgressBar.ProgressProperty, "ChecklistItemsProgress");

                var itemsLayout = new StackLayout {
                    Spacing = 0,
                    Margin = new Thickness (0, 15, 0, 0)
                };
                itemsLayout.SetBinding (BindableLayout.ItemsSourceProperty, "ChecklistItems");
                // Each checklist's item rows use the template from CreateChecklistItemTemplate.
                BindableLayout.SetItemTemplate (itemsLayout, CreateChecklistItemTemplate ());

                // The translation is resolved once, when the view is created, with no service
                // provider.
                var addItemLabel = new Label {
                    Text = (string)new TranslateExtension { Text = "CardEdit_AddChecklistItem" }.ProvideValue (null),
                    Margin = new Thickness (38, 0, 0, 25)
                };
                // The view's own resources are checked first, then the application's; if neither
                // has AccentColor, the label keeps its default text color.
                if (Resources.TryGetValue ("AccentColor", out var accentColor)
                    || (Application.Current != null && Application.Current.Resources.TryGetValue ("AccentColor", out accentColor)))
                    addItemLabel.TextColor = (Color)accentColor;

                var addItemTap = new TapGestureRecognizer ();
                addItemTap.SetBinding (TapGestureRecognizer.CommandProperty,
                    new Binding ("BindingContext.OpenChecklistItemDescriptionPopupCommand",
                        source: new RelativeBindingSource (RelativeBindingSourceMode.FindAncestor, typeof (ContentView))));
                // The parameter is the checklist that the new item will belong to.
                addItemTap.SetBinding (TapGestureRecognizer.CommandParameterProperty, new Binding ("."));
                addItemLabel.GestureRecognizers.Add (addItemTap);

                var separator = new BoxView {
                    HeightRequest = 1,
                    BackgroundColor = Color.FromHex ("#E2E2E2")
                };

                // The bottom margin of 25 spaces successive checklists apart.
                return new StackLayout {
                    Spacing = 0,
                    Margin = new Thickness (0, 0, 0, 25),
                    Children = { header, progressBar, itemsLayout, addItemLabel, separator }
                };
            });
        }
    }
}
