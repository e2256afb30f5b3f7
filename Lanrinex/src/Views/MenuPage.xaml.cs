/*
 * Builds the menu page's view model from services resolved out of the app container, then swaps
 * the page icon whenever a "ReloadMenu" message arrives from the menu view model, the
 * notifications view model or the app. The icon follows the shared LanrinexHelper.Notifications
 * flag as read when each message arrives.
 */
using Autofac;
using Lanrinex.Support;
using Lanrinex.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Lanrinex.Services.Interfaces;

namespace Lanrinex.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuPage : ContentPage {
        public MenuPage() {
            var container = App.GetContainer();
            InitializeComponent();
            
            BindingContext = new MenuViewModel(
                                            container.Resolve<IAccountService>(),
                                            container.Resolve<INotificationService>(),
                                            container.Resolve<INavigationService>());

            // MessagingCenter matches on sender type as well as message name, so each sender needs
            // its own subscription.
            MessagingCenter.Subscribe<MenuViewModel>(this, "ReloadMenu", ManageNotificationIcon);
            MessagingCenter.Subscribe<NotificationsViewModel>(this, "ReloadMenu", ManageNotificationIcon);
            MessagingCenter.Subscribe<App>(this, "ReloadMenu", ManageNotificationIcon);
        }

        /// <summary>
        /// obj is unused; the icon depends only on LanrinexHelper.Notifications. The default lets
        /// it match the MessagingCenter callback signature.
        /// </summary>
        private void ManageNotificationIcon(object obj = null) {
            // The constructor never calls this, so the icon tracks the flag only after the first
            // message.
            if (LanrinexHelper.Notifications) {
                Icon = "menu_new_black_24dp.png";
            } else {
                Icon = "menu_black_24dp.png";
            }
        }
    }
}
