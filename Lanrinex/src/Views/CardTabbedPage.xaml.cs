/*
 * Builds the card page, adding toolbar items whose commands and visibility bind by property name
 * to a CardEditViewModel. iOS gets primary items and an icon item, while other platforms get
 * secondary menu items. The view model is created afterwards from services resolved out of the app
 * container, so the bindings only take effect once BindingContext is assigned. The view model's
 * messages are stopped when the page loses its parent.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Lanrinex.CustomControls;
using Lanrinex.ViewModels.Cards;
using Autofac;
using Lanrinex.Services.Interfaces;

namespace Lanrinex.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CardTabbedPage : ContentPage
    {
		/// <summary>
		/// tabIndex defaults to 0, which selects the first tab; it is applied only after the view
		/// model exists.
		/// </summary>
		public CardTabbedPage(int cardId, int tabIndex = 0)
		{
			// This must run first, because TabView used at the end of the constructor comes from
			// the XAML.
			InitializeComponent();

			// On iOS the items are Primary; elsewhere they are Secondary and grouped by Priority.
			if (Device.RuntimePlatform == Device.iOS)
			{
				var addTimeEntryItem = new BindableToolbarItem()
				{
					Order = ToolbarItemOrder.Primary,
					Priority = 0,
					Text = Lanrinex.Resources.AppStrings.Action_AddTimeEntry,
				};
				// Until BindingContext is set below, this binding has no source, so the item has
				// no command.
				addTimeEntryItem.SetBinding(MenuItem.CommandProperty, nameof(CardEditViewModel.AddTimeEntryCommand));
				addTimeEntryItem.SetBinding(BindableToolbarItem.IsVisibleProperty, nameof(CardEditViewModel.DisplayAddTimeEntry));
				ToolbarItems.Add(addTimeEntryItem);

				var addAttachementItem = new BindableToolbarItem()
				{
					Order = ToolbarItemOrder.Primary,
					Priority = 0,
					Text = Lanrinex.Resources.AppStrings.CardEdit_AttachmentUpload,
				};
				addAttachementItem.SetBinding(MenuItem.CommandProperty, nameof(CardEditViewModel.AddAttachementCommand));
				addAttachementItem.SetBinding(BindableToolbarItem.IsVisibleProperty, nameof(CardEditViewModel.DisplayAddAttachement));
				ToolbarItems.Add(addAttachementItem);

				// The resource is cast with "as", so the result depends on the entry under this
				// key being an OnPlatform<string>.
				var materialFont = Application.Current.Resources["MaterialFontFamily"] as OnPlatform<string>;
				// Priority 1 places this icon-only item after the two priority-0 text items.
				var actionSheetItem = new ToolbarItem()
				{
					Order = ToolbarItemOrder.Primary,
					Priority = 1,
					IconImageSource = new FontImageSource()
					{
						FontFamily = materialFont,
						Glyph = "\ue5d3",
					},
				};
				actionSheetItem.SetBinding(MenuItem.CommandProperty, nameof(CardEditViewModel.ActionSheetCommand));
				ToolbarItems.Add(actionSheetItem);
			}
			else
			{
				// Each item starts hidden and only appears when its bound Display property
				// supplies a value.
				var markAsDoneItem = new BindableToolbarItem()
				{
					Order = ToolbarItemOrder.Secondary,
					Priority = 0,
					IsVisible = false,
					Text = Lanrinex.Resources.AppStrings.MarkAsDone_Action,
				};
				markAsDoneItem.SetBinding(MenuItem.CommandProperty, nameof(CardEditViewModel.MarkAsDoneCommand));
				markAsDoneItem.SetBinding(BindableToolbarItem.IsVisibleProperty, nameof(CardEditViewModel.DisplayMarkAsDone));
				ToolbarItems.Add(markAsDoneItem);

				var markAsNotDoneItem = new BindableToolbarItem()
				{
					Order = ToolbarItemOrder.Secondary,
					Priority = 0,
					IsVisible = false,
					Text = Lanrinex.Resources.AppStrings.MarkAsNotDone_Action,
				};
				markAsNotDoneItem.SetBinding(MenuItem.CommandProperty, nameof(CardEditViewModel.MarkAsNotDoneCommand));
				markAsNotDoneItem.SetBinding(BindableToolbarItem.IsVisibleProperty, nameof(CardEditViewModel.DisplayMarkAsNotDone));
				ToolbarItems.Add(markAsNotDoneItem);

				// Timer items use priority 1, so they sort after the done items and before delete.
				var startTimerItem = new BindableToolbarItem()
				{
					Order = ToolbarItemOrder.Secondary,
					Priority = 1,
					IsVisible = false,
					Text = Lanrinex.Resources.AppStrings.StartTimer_Action,
				};
				startTimerItem.SetBinding(MenuItem.CommandProperty, nameof(CardEditViewModel.StartTimerCommand));
				startTimerItem.SetBinding(BindableToolbarItem.IsVisibleProperty, nameof(CardEditViewModel.DisplayStartTimer));
				ToolbarItems.Add(startTimerItem);

				var stopTimerItem = new BindableToolbarItem()
				{
					Order = ToolbarItemOrder.Secondary,
					Priority = 1,
					IsVisible = false,
					Text = Lanrinex.Resources.AppStrings.StopTimer_Action,
				};
				stopTimerItem.SetBinding(MenuItem.CommandProperty, nameof(CardEditViewModel.StopTimerCommand));
				stopTimerItem.SetBinding(BindableToolbarItem.IsVisibleProperty, nameof(CardEditViewModel.DisplayStopTimer));
				ToolbarItems.Add(stopTimerItem);

				// Delete has no visibility binding, so it stays visible in every card state.
				var deleteItem = new BindableToolbarItem()
				{
					Order = ToolbarItemOrder.Secondary,
					Priority = 2,
					IsVisible = true,
					Text = Lanrinex.Resources.AppStrings.Delete_Action
				};
				deleteItem.SetBinding(MenuItem.CommandProperty, nameof(CardEditViewModel.DeleteCommand));
				ToolbarItems.Add(deleteItem);
			}

			// Each service the view model needs is resolved here from the application's container.
			var container = App.GetContainer();
			BindingContext = new CardEditViewModel(cardId,
												   container.Resolve<ICardService>(),
				                                   container.Resolve<ITimerService>(),
				                                   container.Resolve<IAttachmentService>(),
				                                   container.Resolve<INavigationService>());

			// Setting the index here overrides whatever tab the XAML selects by default.
			TabView.SelectedIndex = tabIndex;
		}

		/// <summary>
		/// A page popped off the navigation stack is not shown again, so its view model stops
		/// answering the app's messages.
		/// </summary>
		protected override void OnParentSet()
		{
			// The base call comes first so that Parent holds its new value before it is tested.
			base.OnParentSet();
			// A null Parent means the page was detached from the navigation stack.
			if (Parent == null)
			{
				((CardEditViewModel)BindingContext).StopMessages();
			}
		}
	}
}
