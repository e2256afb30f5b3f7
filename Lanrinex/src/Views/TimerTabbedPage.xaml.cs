/*
 * Builds a page whose view model receives the container's navigation service and any notification
 * data passed in, and on iOS adds a toolbar button bound to that view model. When the page appears
 * with a stored notification action, it opens card editing for that action's entity.
 */
using Autofac;
using Lanrinex.CustomControls;
using Lanrinex.Services;
using Lanrinex.Services.Interfaces;
using Lanrinex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lanrinex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TimerTabbedPage : ContentPage
    {
        public TimerTabbedPage(Models.NotificationMessageData notificationData = null)
        {
            IContainer container = App.GetContainer();

            InitializeComponent();
            BindingContext = new TimerTabbedViewModel(container.Resolve<INavigationService>(), notificationData);
            // Only iOS gets this button, built in code; its command and visibility follow the view
            // model's AddTimeEntryCommand and DisplayAddTimeEntry.
            if(Device.RuntimePlatform == Device.iOS)
            {
                var addTimeEntryItem = new BindableToolbarItem();
                addTimeEntryItem.Order = ToolbarItemOrder.Primary;
                addTimeEntryItem.Priority = 1;
                addTimeEntryItem.SetBinding(MenuItem.CommandProperty, new Binding("AddTimeEntryCommand"));
                addTimeEntryItem.SetBinding(BindableToolbarItem.IsVisibleProperty, new Binding("DisplayAddTimeEntry"));
                addTimeEntryItem.Text = Lanrinex.Resources.AppStrings.Action_AddTimeEntry;

                ToolbarItems.Add(addTimeEntryItem);
            }
        }

        protected override void OnAppearing()
        {
            if(_action != null)
            {       
                // Comment mentions open the card on its Discussion tab; every other notification
                // type opens it on CardInfo.
                App.GetContainer().Resolve<INavigationService>().NavigateToPage(TargetPage.CardEdit, true, _action.EntityId, _action.NotificationType == Models.NotificationCenterType.CommentMention ? Support.CardEditSelectIndex.Discussion : Support.CardEditSelectIndex.CardInfo);
            }
        }

        private Models.NotificationMessageData _action;
    }
}
