/*
 * Serves as the app's master-detail root page, choosing its detail content from the current
 * company's subscription. When built with notification data, it waits until it appears, then
 * pushes a fresh copy of itself and opens the notified card.
 */
using Autofac;
using System.ComponentModel;
using Lanrinex.Models;
using Lanrinex.Services;
using Lanrinex.Services.Interfaces;
using Lanrinex.Support;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using NavigationPage = Xamarin.Forms.NavigationPage;
using MasterDetailPage = Xamarin.Forms.MasterDetailPage;
using Application = Xamarin.Forms.Application;

namespace Lanrinex.Views
{
    [DesignTimeVisible(true)]
    public partial class MainPage : MasterDetailPage
    {
        public MainPage(NotificationMessageData notificationData = null)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetBackButtonTitle(this, "");
            InitializeComponent();

            // Kept until OnAppearing, which uses it once and then clears it.
            _action = notificationData;

            var currentCompany = LanrinexHelper.GetCurrentCompany();

            // Free subscriptions get the workspace as the detail page, and all others get the
            // timer tabs.
            if (currentCompany.SubscriptionInformation.IsFree)
            {
                Detail = new NavigationPage(new WorkspacePage());
            }
            else
            {
                Detail = new NavigationPage(new TimerTabbedPage());
            }
        }

        NotificationMessageData _action = null;

        protected override void OnAppearing()
        {
            if (_action != null)
            {
                var container = App.GetContainer();

                // Built without notification data, so its own OnAppearing does no navigation. Its
                // detail is set to the workspace whatever the subscription.
                MainPage page = new MainPage();
                page.Detail = new NavigationPage(new WorkspacePage());
                Application.Current.MainPage.Navigation.PushAsync(page, true);

                // A comment mention opens the card's discussion tab, and every other notification
                // type opens the card info.
                container.Resolve<INavigationService>().NavigateToPage(TargetPage.CardEdit, true, _action.EntityId, _action.NotificationType==NotificationCenterType.CommentMention? CardEditSelectIndex.Discussion:CardEditSelectIndex.CardInfo);
                // Cleared so that later appearances of this page do not repeat the navigation.
                _action = null;
            }
        }

    }
}
