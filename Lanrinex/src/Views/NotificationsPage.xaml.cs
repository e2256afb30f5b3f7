/*
 * Builds the notifications page. It resolves the notification and navigation services from the app
 * container to create its view model, then adds toolbar items for each platform that bind to the
 * view model's commands by name. While a notification row is being swiped, the corners of that
 * row's frame are rounded.
 */
using Autofac;
using Lanrinex.Resources;
using Lanrinex.Services.Interfaces;
using Lanrinex.ViewModels;


using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lanrinex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationsPage : ContentPage
    {
        public NotificationsPage()
        {
            InitializeComponent();
            IContainer container = App.GetContainer();
            // The toolbar bindings below use command names as paths, and they resolve against this
            // BindingContext.
            BindingContext = new NotificationsViewModel(container.Resolve<INotificationService>(), container.Resolve<INavigationService>());
            // The cast gives null if the resource is not an OnPlatform<string>.
            var fontFamily = Application.Current.Resources["MaterialFontFamily"] as OnPlatform<string>;
            // On iOS, only one primary icon item is added, and it is bound to ActionSheetCommand.
            if (Device.RuntimePlatform == "iOS")
            {
                var closeSheetMenuItem = new ToolbarItem
                {
                    IconImageSource = new FontImageSource() { FontFamily = fontFamily, Glyph = "\uE5D3" },
                    Order = ToolbarItemOrder.Primary,
                    Priority = 1,
                };
                closeSheetMenuItem.SetBinding(ToolbarItem.CommandProperty, "ActionSheetCommand");
                this.ToolbarItems.Add(closeSheetMenuItem);
            }

            // On Android, two secondary overflow items are added, ordered by Priority 0 and then
            // 1.
            if (Device.RuntimePlatform == "Android")
            {
                var markAllAsReadMenuItem = new ToolbarItem
                {
                    Text = AppStrings.Notifications_MarkAllAsRead,
                    Order = ToolbarItemOrder.Secondary,
                    Priority = 0,
                };
                markAllAsReadMenuItem.SetBinding(ToolbarItem.CommandProperty, "MarkAllAsReadCommand");
                this.ToolbarItems.Add(markAllAsReadMenuItem);

                var deleteAllMenuItem = new ToolbarItem
                {
                    Text = AppStrings.Notifications_DeleteAll,
                    Order = ToolbarItemOrder.Secondary,
                    Priority = 1,
                };
                deleteAllMenuItem.SetBinding(ToolbarItem.CommandProperty, "DeleteAllCommand");
                this.ToolbarItems.Add(deleteAllMenuItem);
            }
        }
        void SwipeView_SwipeStarted(object sender, SwipeStartedEventArgs e)
        {
            // The frame is looked up by name within the SwipeView that raised the event.
            Frame NotificationSwipeView = ((SwipeView)sender).FindByName<Frame>("NotificationFrame");
            NotificationSwipeView.CornerRadius = 5;
        }

        void SwipeView_SwipeEnded(object sender, SwipeEndedEventArgs e)
        {
            Frame NotificationSwipeView = ((SwipeView)sender).FindByName<Frame>("NotificationFrame");
            // Resetting the radius to 0 here means rounded corners show only while a swipe is in
            // progress.
            NotificationSwipeView.CornerRadius = 0;
        }
    }
}
