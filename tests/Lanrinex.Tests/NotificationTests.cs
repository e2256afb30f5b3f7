/*
 * Xunit tests for the side menu, the notifications page and opening a card from a push
 * notification, all run through an AppSession against the test server's store. Notify stores
 * notifications straight into the server. AssignAliceAsBob instead creates one through the app
 * itself, as member 101, and then signs out. SignIn and OpenNotifications bring member 100 to the
 * main page or to a loaded notifications list. The tests check the screen text, the view models
 * and the stored read, view and delete changes.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Lanrinex.Host;
using Lanrinex.Models;
using Lanrinex.Resources;
using Lanrinex.Services;
using Lanrinex.Services.Interfaces;
using Lanrinex.ViewModels;
using Lanrinex.ViewModels.Cards;
using Lanrinex.Views;
using Lanrinex.Views.Popups;
using Newtonsoft.Json.Linq;
using Rg.Plugins.Popup.Services;
using Syncfusion.XForms.TabView;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace Lanrinex.Tests
{
    /// <summary>
    /// The side menu, the notifications page and a push notification tap, signed in as alice (member 100) of Acme Studio.
    /// </summary>
    public class NotificationTests
    {
        /// <summary>
        /// A notification about a card, from bob (member 101) to alice unless told, as the server stores one.
        /// </summary>
        static JObject Notify(AppSession session, NotificationCenterType type, int cardId, int sender = 101, int receiver = 100) =>
            session.Server.Store.Add("notifications", new JObject
            {
                ["organization_id"] = 10, ["creation_date"] = DateTime.Now.ToString("s"), ["entity_id"] = cardId, ["read_date"] = null, ["view_date"] = null,
                ["notification_type"] = (int)type, ["previous_value"] = receiver.ToString(), ["notification_target"] = 0,
                ["notification_receiver_id"] = receiver, ["notification_sender_id"] = sender,
            });

        /// <summary>
        /// Bob assigns alice to the card through its members popup and signs out; the server notifies alice.
        /// </summary>
        static async Task AssignAliceAsBob(AppSession session, int cardId)
        {
            // Signs in as member 101, so the notification comes from a real assignment and not a
            // hand-made record.
            await session.SignIn("bob", "bob-pass");
            await session.WaitFor<TimerTabbedPage>();
            // Pushes the card's members popup directly with the card id, without opening the card.
            await PopupNavigation.Instance.PushAsync(new LookupCardMembersPopup(cardId));
            var members = (CardAssignMemberViewModel)session.Page.BindingContext;
            await session.Until(() => members.Members != null, "the card's members");
            // Assigns member 100, which makes the server store a notification for that member.
            await members.MemberAssignedCommand.ExecuteAsync(members.Members.Single(m => m.ID == 100));
            await PopupNavigation.Instance.PopAsync();
            // Navigating to the login page ends member 101's session, so the next SignIn can start
            // member 100's.
            await App.GetContainer().Resolve<INavigationService>().NavigateToPage(TargetPage.Login, false);
        }

        static async Task<MainPage> SignIn(AppSession session)
        {
            await session.SignIn("alice", "alice-pass");
            await session.WaitFor<TimerTabbedPage>();
            // After sign-in the app's root is a NavigationPage whose current page is the MainPage
            // holding the side menu.
            return (MainPage)((NavigationPage)Application.Current.MainPage).CurrentPage;
        }

        static async Task<NotificationsViewModel> OpenNotifications(AppSession session, int count)
        {
            MainPage main = await SignIn(session);
            // The side menu's view model is the master page's binding context.
            var menu = (MenuViewModel)main.Master.BindingContext;
            await session.Until(() => menu.MenuItems.Count > 0, "the menu");
            menu.SelectMenuCommand.Execute(menu.MenuItems.Single(i => i.Type == MenuItemType.Notifications));
            var notifications = (NotificationsViewModel)(await session.WaitFor<NotificationsPage>()).BindingContext;
            // Waits for the expected count and for IsBusy to clear, so the first page has finished
            // loading.
            await session.Until(() => notifications.Notifications.Count == count && !notifications.IsBusy, "the notifications");
            return notifications;
        }

        /// <summary>
        /// Returns the card page's card id and its selected tab index, so one tuple can check both.
        /// </summary>
        static (int Card, int Tab) ShownCard(Page page) =>
            (((CardEditViewModel)page.BindingContext).ID, page.FindByName<SfTabView>("TabView").SelectedIndex);

        [Fact]
        public void The_side_menu_shows_the_profile_counts_the_unread_and_opens_each_page() => AppSession.Run(async session =>
        {
            // Two unread notifications and one marked read, so the menu counts 2.
            Notify(session, NotificationCenterType.AssignedToTask, 800);
            Notify(session, NotificationCenterType.CommentMention, 801);
            Notify(session, NotificationCenterType.CommentMention, 801)["read_date"] = DateTime.Now.ToString("s");
            MainPage main = await SignIn(session);
            var menu = (MenuViewModel)main.Master.BindingContext;
            await session.Until(() => menu.ActiveNotificationCount == 2, "the unread count");

            // Opens the side menu, so its profile and counter labels appear in the screen text.
            main.IsPresented = true;
            Assert.Contains("[Label] Alice Martin\n  [Label] alice@example.com\n  [Label] Acme Studio", session.Screen);
            Assert.Contains($"[Label] {AppStrings.Menu_Notifications}\n  [Label] 2", session.Screen);
            // Selects each menu item that opens an in-app page and waits for that page type.
            foreach ((MenuItemType item, Type page) in new[] { (MenuItemType.Workspace, typeof(WorkspacePage)), (MenuItemType.Projects, typeof(ProjectsPage)),
                (MenuItemType.Notifications, typeof(NotificationsPage)), (MenuItemType.Search, typeof(SearchPage)), (MenuItemType.Settings, typeof(SettingPage)) })
            {
                menu.SelectMenuCommand.Execute(menu.MenuItems.Single(i => i.Type == item));
                await session.Until(() => session.Page.GetType() == page, page.Name);
            }

            menu.SelectMenuCommand.Execute(menu.MenuItems.Single(i => i.Type == MenuItemType.HelpCenter));
            // The help centre item opens the help URL outside the app rather than navigating.
            Assert.Equal(AppStrings.HelpCenterURL, Launcher.OpenedUris.Last());
            // Time tracking leads back to the timer tabs.
            menu.SelectMenuCommand.Execute(menu.MenuItems.Single(i => i.Type == MenuItemType.TimeTracking));
            await session.WaitFor<TimerTabbedPage>();
        });

        [Fact]
        public void The_notifications_page_lists_mine_from_others_of_its_two_kinds_and_marks_them_viewed() => AppSession.Run(async session =>
        {
            // Only this notification should be listed; the three below are excluded.
            JObject mention = Notify(session, NotificationCenterType.CommentMention, 801);
            // Member 100 is the sender here, so it does not appear to that member.
            Notify(session, NotificationCenterType.AssignedToTask, 800, sender: 100);
            // This one is addressed to member 101.
            Notify(session, NotificationCenterType.AssignedToTask, 800, receiver: 101);
            // A type other than the two shown kinds.
            Notify(session, (NotificationCenterType)1, 800);

            NotificationsViewModel notifications = await OpenNotifications(session, 1);

            // The message is the mention text filled in with the sender's display name.
            Assert.Equal(string.Format(AppStrings.Notification_Comment_Mention_Message, "Bob Tremblay"), notifications.Notifications.Single().Message);
            Assert.Contains("[Label] Set up the API", session.Screen);
            // Listing the notification stores a view date on it.
            Assert.NotNull((string)mention["view_date"]);
        });

        [Fact]
        public void Scrolling_past_a_full_page_of_notifications_adds_the_next_page() => AppSession.Run(async session =>
        {
            // Forty notifications make two full pages of 20.
            for (int i = 0; i < 40; i++)
            {
                Notify(session, NotificationCenterType.CommentMention, 801);
            }

            NotificationsViewModel notifications = await OpenNotifications(session, 20);
            // The first call adds the second page of 20.
            await notifications.ThresholdReachedCommand.ExecuteAsync();
            // The second call finds nothing new and disables loading more.
            await notifications.ThresholdReachedCommand.ExecuteAsync();

            // Forty distinct ids against forty items means no notification was added twice.
            Assert.Equal(40, notifications.Notifications.Select(n => n.ID).Distinct().Count());
            Assert.Equal(40, notifications.Notifications.Count);
            Assert.False(notifications.DisplayNoData);
            Assert.False(notifications.ThresholdReachedCommand.CanExecute());
        });

        [Fact]
        public void Opening_a_notification_shows_its_card_on_the_matching_tab_and_marks_it_read() => AppSession.Run(async session =>
        {
            // A stored mention on card 801 and, further down, an assignment on card 800 made
            // through the app.
            JObject mention = Notify(session, NotificationCenterType.CommentMention, 801);
            await AssignAliceAsBob(session, 800);
            // The assignment is the newest stored notification.
            JObject assignment = session.Server.Store["notifications"].Last();
            NotificationsViewModel notifications = await OpenNotifications(session, 2);

            await notifications.SelectNotificationCommand.ExecuteAsync(notifications.Notifications.Single(n => n.ID == (int)mention["id"]));
            // A mention opens its card on tab 3, the comments tab, and stores a read date.
            Assert.Equal((801, 3), ShownCard(await session.WaitFor<CardTabbedPage>()));
            Assert.NotNull((string)mention["read_date"]);

            await Application.Current.MainPage.Navigation.PopAsync();
            await notifications.SelectNotificationCommand.ExecuteAsync(notifications.Notifications.Single(n => n.ID == (int)assignment["id"]));
            // An assignment opens its card on tab 0.
            Assert.Equal((800, 0), ShownCard(await session.WaitFor<CardTabbedPage>()));
            Assert.NotNull((string)assignment["read_date"]);
        });

        [Fact]
        public void A_notification_is_deleted_only_once_the_user_confirms() => AppSession.Run(async session =>
        {
            Notify(session, NotificationCenterType.CommentMention, 801);
            NotificationsViewModel notifications = await OpenNotifications(session, 1);

            // The confirmation is declined by default, so the stored notification remains.
            await notifications.DeleteNotificationCommand.ExecuteAsync(notifications.Notifications[0]);
            Assert.Single(session.Server.Store["notifications"]);

            HostPlatform.AlertAnswer = true;
            await notifications.DeleteNotificationCommand.ExecuteAsync(notifications.Notifications[0]);
            Assert.Empty(session.Server.Store["notifications"]);
            // With the list empty, the page shows its no-data message.
            Assert.Contains($"[Label] {AppStrings.Notifications_No_Data_Message}", session.Screen);
        });

        [Fact]
        public void Mark_all_as_read_then_delete_all_from_the_page_menu() => AppSession.Run(async session =>
        {
            Notify(session, NotificationCenterType.CommentMention, 801);
            Notify(session, NotificationCenterType.AssignedToTask, 800);
            // A notification for member 101, which neither action below may touch.
            JObject others = Notify(session, NotificationCenterType.AssignedToTask, 800, receiver: 101);
            NotificationsViewModel notifications = await OpenNotifications(session, 2);
            // Answers yes to the delete-all confirmation below.
            HostPlatform.AlertAnswer = true;

            session.Tap(AppStrings.Notifications_MarkAllAsRead);
            await session.Until(() => notifications.Notifications.All(n => n.IsRead), "all read");
            // Every one of member 100's notifications now has a read date; member 101's is left
            // out of the check.
            Assert.All(session.Server.Store["notifications"].Where(n => n != others), n => Assert.NotNull((string)n["read_date"]));

            session.Tap(AppStrings.Notifications_DeleteAll);
            await session.Until(() => notifications.Notifications.Count == 0, "none left");
            // Delete all removes only member 100's notifications.
            Assert.Equal(new[] { others }, session.Server.Store["notifications"]);
        });

        [Fact]
        public void A_push_notification_tap_starts_the_app_on_the_card_it_names() => AppSession.Run(async session =>
        {
            await SignIn(session);
            // Sends the app to sleep before the push tap arrives.
            session.App.SendSleep();

            // Starts the app from a push message, which carries the notification type and the card
            // id.
            HostPlatform.Start(new NotificationMessageData { NotificationType = NotificationCenterType.CommentMention, EntityId = 801 });

            // The mention opens card 801 on its comments tab.
            Assert.Equal((801, 3), ShownCard(await session.WaitFor<CardTabbedPage>()));
        });
    }
}
