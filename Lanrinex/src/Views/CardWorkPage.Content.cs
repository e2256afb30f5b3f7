/*
 * Builds the card work view entirely in code: a scrollable column with a collapsible subtasks
 * section and a collapsible checklists section, separated by a one-pixel rule. Each header row is
 * tappable and fires a toggle command. The header icons and the section body take their visibility
 * from expanded and collapsed flags on the binding context, so whether a section is open is
 * decided by the view model, not by the view. Lists are filled through BindableLayout from item
 * templates, and the add links open description popups through commands. Text comes from
 * Translate, and colours and fonts come from application resources.
 */
using System.Collections.Generic;

using Lanrinex.Converters;
using Lanrinex.Support.Localization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lanrinex.Views
{
	public partial class CardWorkPage : ContentView
	{
		private void InitializeContent()
		{
			CardWork = this;
			// Assigning a new dictionary drops any resources set on this view before this call.
			// DateConverter is then registered here so it can be looked up by that key.
			Resources = new ResourceDictionary();
			Resources.Add("DateConverter", new DateConverter());

			var rootLayout = new StackLayout { Spacing = 0 };
			var pageLayout = new StackLayout { Orientation = StackOrientation.Vertical, Spacing = 0 };
			var scrollView = new ScrollView();
			var contentLayout = new StackLayout { Spacing = 0 };

			// Subtasks section
			var subtasksSection = new StackLayout { Spacing = 0, Padding = new Thickness(25, 12, 25, 15) };

			var subtasksHeader = new StackLayout { Spacing = 0, Orientation = StackOrientation.Horizontal };
			var subtasksHeaderTap = new TapGestureRecognizer();
			// Binding paths here are plain strings resolved against the BindingContext at runtime,
			// so renaming a view model property breaks them silently. The tap sits on the whole
			// header row, so the title, icons and counter all trigger the toggle.
			subtasksHeaderTap.SetBinding(TapGestureRecognizer.CommandProperty, "ToggleSubtasksCollapseCommand");
			subtasksHeader.GestureRecognizers.Add(subtasksHeaderTap);
			subtasksHeader.Children.Add(new Label
			{
				Text = Translate("CardEdit_Subtasks"),
				FontSize = 20,
				LineBreakMode = LineBreakMode.TailTruncation,
				VerticalOptions = LayoutOptions.Center
			});
			// Both glyphs always stay in the row, and each is visible only while its own flag is
			// true. The view model must keep IsSubtasksExpanded and IsSubtasksCollapsed opposite
			// for exactly one icon to show.
			subtasksHeader.Children.Add(CreateToggleIcon("\uE316", "IsSubtasksExpanded"));
			subtasksHeader.Children.Add(CreateToggleIcon("\uE313", "IsSubtasksCollapsed"));
			var subtaskCounterLabel = new Label
			{
				Margin = new Thickness(10, 1, 0, 0),
				StyleClass = new List<string> { "nc-label" },
				FontSize = 16,
				VerticalOptions = LayoutOptions.Center
			};
			subtaskCounterLabel.SetBinding(Label.TextProperty, "SubtaskCounter");
			subtasksHeader.Children.Add(subtaskCounterLabel);
			subtasksSection.Children.Add(subtasksHeader);

			var subtasksBody = new StackLayout { Spacing = 0 };
			// The body follows the same flag as the first icon, so the list and the add link hide
			// together.
			subtasksBody.SetBinding(VisualElement.IsVisibleProperty, "IsSubtasksExpanded");

			var subtasksList = new StackLayout { Spacing = 0, Margin = new Thickness(0, 20, 0, 0) };
			// BindableLayout creates one child per item of Subtasks from the template. A
			// StackLayout builds them all at once inside the ScrollView, with no virtualization.
			subtasksList.SetBinding(BindableLayout.ItemsSourceProperty, "Subtasks");
			var subtaskTemplate = CreateSubtaskTemplate();
			BindableLayout.SetItemTemplate(subtasksList, subtaskTemplate);
			subtasksBody.Children.Add(subtasksList);

			var addSubtaskLabel = new Label
			{
				Text = Translate("CardEdit_AddSubtask"),
				TextColor = (Color)GetApplicationResource("AccentColor"),
				Margin = new Thickness(0, 5, 0, 0)
			};
			var addSubtaskTap = new TapGestureRecognizer();
			addSubtaskTap.SetBinding(TapGestureRecognizer.CommandProperty, "OpenSubtaskDescriptionPopupCommand");
			addSubtaskLabel.GestureRecognizers.Add(addSubtaskTap);
			subtasksBody.Children.Add(addSubtaskLabel);
			subtasksSection.Children.Add(subtasksBody);
			contentLayout.Children.Add(subtasksSection);

			contentLayout.Children.Add(new BoxView
			{
				HeightRequest = 1,
				BackgroundColor = Color.FromRgb(226, 226, 226)
			});

			// Checklists section
			var checklistsSection = new StackLayout { Spacing = 0, Padding = new Thickness(25, 15, 25, 20) };

			var checklistsHeader = new StackLayout { Spacing = 0, Orientation = StackOrientation.Horizontal };
			var checklistsHeaderTap = new TapGestureRecognizer();
			checklistsHeaderTap.SetBinding(TapGestureRecognizer.CommandProperty, "ToggleChecklistsCollapseCommand");
			checklistsHeader.GestureRecognizers.Add(checklistsHeaderTap);
			checklistsHeader.Children.Add(new Label
			{
				Text = Translate("CardEdit_Checklists"),
				FontSize = 20,
				LineBreakMode = LineBreakMode.TailTruncation,
				VerticalOptions = LayoutOptions.Center
			});
			checklistsHeader.Children.Add(CreateToggleIcon("\uE316", "IsChecklistsExpanded"));
			checklistsHeader.Children.Add(CreateToggleIcon("\uE313", "IsChecklistsCollapsed"));
			checklistsSection.Children.Add(checklistsHeader);

			var checklistsBody = new StackLayout { Spacing = 0 };
			checklistsBody.SetBinding(VisualElement.IsVisibleProperty, "IsChecklistsExpanded");

			var checklistsList = new StackLayout { Spacing = 0, Margin = new Thickness(0, 20, 0, 0) };
			checklistsList.SetBinding(BindableLayout.ItemsSourceProperty, "Checklists");
			var checklistTemplate = CreateChecklistTemplate();
			BindableLayout.SetItemTemplate(checklistsList, checklistTemplate);
			checklistsBody.Children.Add(checklistsList);

			var addChecklistLabel = new Label
			{
				Text = Translate("CardEdit_AddChecklist"),
				TextColor = (Color)GetApplicationResource("AccentColor")
			};
			var addChecklistTap = new TapGestureRecognizer();
			// Unlike the subtask link, this command is read from the BindingContext of the nearest
			// ancestor ContentView rather than from the label's own BindingContext.
			addChecklistTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(
				"BindingContext.OpenChecklistDescriptionPopupCommand",
				source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(ContentView))));
			addChecklistLabel.GestureRecognizers.Add(addChecklistTap);
			checklistsBody.Children.Add(addChecklistLabel);
			checklistsSection.Children.Add(checklistsBody);
			contentLayout.Children.Add(checklistsSection);

			// The tree is assembled from the inside out, and Content is assigned last, so the view
			// receives it only once it is fully built.
			scrollView.Content = contentLayout;
			pageLayout.Children.Add(scrollView);
			rootLayout.Children.Add(pageLayout);
			Content = rootLayout;
		}

		/// <summary>
		/// Returns a label that shows the glyph in the application's MaterialFontFamily. It is
		/// visible while the property at visibilityPath on the binding context is true.
		/// </summary>
		private static Label CreateToggleIcon(string glyph, string visibilityPath)
		{
			var icon = new Label
			{
				StyleClass = new List<string> { "nc-label" },
				FontSize = 22,
				FontFamily = (OnPlatform<string>)GetApplicationResource("MaterialFontFamily"),
				Text = glyph,
				Margin = new Thickness(10, 3, 0, 0),
				VerticalOptions = LayoutOptions.Center
			};
			icon.SetBinding(VisualElement.IsVisibleProperty, visibilityPath);
			return icon;
		}

		private static string Translate(string key)
		{
			// Runs TranslateExtension outside XAML by calling ProvideValue with a null service
			// provider and casting the result to string.
			return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
		}

		private static object GetApplicationResource(string key)
		{
			// Reads from the application-wide dictionary, so Application.Current must already be
			// set. A missing key throws from the indexer, and the callers' casts throw if the
			// stored value has a different type.
			return Application.Current.Resources[key];
		}
	}
}
