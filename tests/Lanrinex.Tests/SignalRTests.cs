/*
 * Tests live updates: alice's app is driven through AppSession while AsBob sends bob's changes
 * straight to the server's HTTP API with his own token, and each test waits for alice's open page
 * to show the change without a refresh. OpenWorkspace and OpenCard are the shared ways in, and
 * CardAction builds the card-action request bodies that bob's calls send. The last four tests
 * point the static LanrinexConfiguration.SIGNALR_URL at a loopback port with no server or a silent
 * one. They pass start: false and call session.Start only after setting it. They check that the
 * app reports the failure, keeps responding, and connects once the address works.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Lanrinex.Host;
using Lanrinex.Models;
using Lanrinex.Support;
using Lanrinex.ViewModels;
using Lanrinex.ViewModels.Cards;
using Lanrinex.Views;
using Newtonsoft.Json.Linq;
using Syncfusion.XForms.TabView;
using Xamarin.Forms;
using Xunit;

namespace Lanrinex.Tests
{
    /// <summary>
    /// Live updates: alice's app has a page open while bob's app changes something through the stand-in server
    /// with bob's own token, and the page shows it without a refresh.
    /// </summary>
    public class SignalRTests
    {
        /// <summary>
        /// The getter reads Application.Current each time, so it follows the app's current root
        /// page instead of a copy taken earlier.
        /// </summary>
        static MenuViewModel Menu => (MenuViewModel)((MasterDetailPage)((NavigationPage)Application.Current.MainPage).CurrentPage).Master.BindingContext;

        /// <summary>
        /// signIn: false lets a test sign in on its own first, for example to change the live
        /// address between sign-in and opening the workspace.
        /// </summary>
        static async Task<WorkspaceViewModel> OpenWorkspace(AppSession session, bool signIn = true)
        {
            if (signIn)
            {
                await session.SignIn("alice", "alice-pass");
            }

            await session.WaitFor<TimerTabbedPage>();
            await session.Until(() => Menu.MenuItems.Any(), "the menu");
            Menu.SelectMenuCommand.Execute(Menu.MenuItems.Single(item => item.Type == MenuItemType.Workspace));
            var workspace = (WorkspaceViewModel)(await session.WaitFor<WorkspacePage>()).BindingContext;
            // Returns only once alice's cards are shown, so callers can pick a card right away.
            await session.Until(() => Cards(workspace).Any(), "alice's cards");
            return workspace;
        }

        /// <summary>
        /// Flattens the grouped workspace into a single sequence of cards.
        /// </summary>
        static IEnumerable<WorkspaceCardViewModel> Cards(WorkspaceViewModel workspace) => workspace.GroupedWorkspaceCards.SelectMany(group => group.GroupItems);

        static async Task<CardTabbedPage> OpenCard(AppSession session, int cardId)
        {
            var workspace = await OpenWorkspace(session);
            await workspace.SelectWorkspaceCardCommand.ExecuteAsync(Cards(workspace).Single(card => card.ID == cardId));
            var page = await session.WaitFor<CardTabbedPage>();
            // A Version above 0 shows that the card has loaded.
            await session.Until(() => ((CardEditViewModel)page.BindingContext).Version > 0, "the card");
            return page;
        }

        /// <summary>
        /// What bob's app sends: a token for his user name and password, then the call with the organization picked.
        /// </summary>
        static async Task AsBob(AppSession session, HttpMethod method, string path, string json)
        {
            // A new client for each call, disposed at the end, sharing nothing with the app's own
            // connection.
            using var http = new HttpClient { BaseAddress = new Uri(session.Server.BaseAddress) };
            // Gets a token with the password grant for bob.
            var token = await http.PostAsync("Token", new FormUrlEncodedContent(new Dictionary<string, string> { ["grant_type"] = "password", ["username"] = "bob", ["password"] = "bob-pass" }));
            var request = new HttpRequestMessage(method, path) { Content = new StringContent(json, Encoding.UTF8, "application/json") };
            // Sends the access_token from the token response as a bearer token.
            request.Headers.Authorization = new AuthenticationHeaderValue("bearer", (string)JObject.Parse(await token.Content.ReadAsStringAsync())["access_token"]);
            // The OrganizationGuid header picks organization 10 by the guid stored for it.
            request.Headers.Add("OrganizationGuid", (string)session.Server.Store.Get("organizations", 10)["guid"]);
            // Fails the test at this call if the server rejects bob's request.
            Assert.Equal(HttpStatusCode.OK, (await http.SendAsync(request)).StatusCode);
        }

        /// <summary>
        /// Builds a card-action body with the project's own LanrinexHelper.GetActionPayload.
        /// </summary>
        static string CardAction(string action, JObject card) => LanrinexHelper.GetActionPayload("board_task_actions", action, "board_tasks", card);

        [Fact]
        public void A_priority_bob_sets_shows_on_the_open_card_page() => AppSession.Run(async session =>
        {
            var card = (CardEditViewModel)(await OpenCard(session, 801)).BindingContext;

            await AsBob(session, HttpMethod.Put, "project_board_tasks/801", CardAction("task_action_edit_priority", new JObject { ["priority"] = 1 }));

            // Priority 1 is expected to show as the colour of ProjectBoardCardPriority.Low.
            await session.Until(() => card.FlagColor == ProjectBoardCardPriority.Low.GetColor(), "the low priority flag");
        });

        [Fact]
        public void A_label_bob_takes_off_another_card_stays_on_the_open_card() => AppSession.Run(async session =>
        {
            var page = await OpenCard(session, 801);
            var info = (CardInformationViewModel)AppSession.Find<CardInformationPage>(page).Single().BindingContext;
            // Card 801 starts with two labels.
            await session.Until(() => info.Labels.Count == 2, "the card's labels");

            string label(int card, int id, bool assign) => CardAction("task_action_manage_label", new JObject { ["id"] = card, ["label_id"] = id, ["assign"] = assign });
            // Adding and then removing label 500 on card 800 must not change card 801's labels,
            // even though 801 also carries label 500.
            await AsBob(session, HttpMethod.Put, "project_board_tasks/800", label(800, 500, true));
            await AsBob(session, HttpMethod.Put, "project_board_tasks/800", label(800, 500, false));
            // Only this change is on card 801: it takes label 501 off.
            await AsBob(session, HttpMethod.Put, "project_board_tasks/801", label(801, 501, false));

            await session.Until(() => info.Labels.All(l => l.ID != 501), "the label bob took off this card");
            // Only label 500 remains, so the removal of 500 from card 800 did not reach this card.
            Assert.Equal(new[] { 500 }, info.Labels.Select(l => l.ID));
        });

        [Fact]
        public void A_card_bob_marks_done_is_marked_not_done_from_alices_open_card() => AppSession.Run(async session =>
        {
            await OpenCard(session, 801);

            // This action body is built from the string "true", not from a card object.
            await AsBob(session, HttpMethod.Put, "project_board_tasks/801", LanrinexHelper.GetActionPayload("board_task_actions", "task_action_done", "true"));
            // The toolbar offering "mark as not done" shows that the page picked up the done
            // state.
            await session.Until(() => session.Page.ToolbarItems.Any(t => t.Text == Resources.AppStrings.MarkAsNotDone_Action), "the card shown as done");
            session.Tap(Resources.AppStrings.MarkAsNotDone_Action);

            // UntilStored polls the server's store until done_date on card 801 is null.
            await session.UntilStored(store => store.Get("cards", 801)["done_date"].Type == JTokenType.Null, "the card not done");
        });

        [Fact]
        public void A_time_entry_bob_logs_on_another_card_stays_off_the_open_cards_time_tab() => AppSession.Run(async session =>
        {
            // A body template with %CARD% replaced by the card id. The working date is today in
            // the sortable "s" format.
            string entry = "{\"time_entries\":[{\"project_id\":300,\"project_board_id\":600,\"project_board_task_id\":%CARD%,\"minutes\":30,\"working_date\":\"" + DateTime.Today.ToString("s") + "\"}]}";
            // One entry on card 801 exists before the card is opened, so the tab starts with 1.
            await AsBob(session, HttpMethod.Post, "time_entries", entry.Replace("%CARD%", "801"));
            var page = await OpenCard(session, 801);
            // Tab index 2 is the time tab.
            page.FindByName<SfTabView>("TabView").SelectedIndex = 2;
            var time = (CardTimeEntryViewModel)AppSession.Find<CardTimeEntryPage>(page).Single().BindingContext;
            await session.Until(() => time.TimeEntries.Count == 1, "the time tab");

            // An entry on card 800, which must be ignored, is followed by one on 801, which gives
            // a change to wait for.
            await AsBob(session, HttpMethod.Post, "time_entries", entry.Replace("%CARD%", "800"));
            await AsBob(session, HttpMethod.Post, "time_entries", entry.Replace("%CARD%", "801"));

            await session.Until(() => time.TimeEntries.Count(e => e.CardId == 801) == 2, "bob's new entry on this card");
            // After a short pause, every row must still belong to card 801.
            await Task.Delay(300);
            Assert.All(time.TimeEntries, e => Assert.Equal(801, e.CardId));
        });

        [Fact]
        public void A_card_bob_creates_for_alice_shows_on_her_workspace() => AppSession.Run(async session =>
        {
            var workspace = await OpenWorkspace(session);

            // bob creates a card in list 700 that is not yet assigned to alice.
            await AsBob(session, HttpMethod.Post, "project_board_tasks", "{\"board_tasks\":[{\"title\":\"Logo sketches\",\"board_list_id\":700}]}");
            // The new card's id comes from the store, found by its title.
            int id = (int)session.Server.Store["cards"].Single(card => (string)card["title"] == "Logo sketches")["id"];
            // Assigning member 100 is what puts the card on alice's workspace.
            await AsBob(session, HttpMethod.Put, $"project_board_tasks/{id}", CardAction("task_action_manage_member", new JObject { ["member_id"] = 100, ["assign"] = true }));

            await session.Until(() => Cards(workspace).Any(card => card.CardTitle == "Logo sketches"), "the new card");

            // Adding another member to the same card must not add a second row for it.
            await AsBob(session, HttpMethod.Put, $"project_board_tasks/{id}", CardAction("task_action_manage_member", new JObject { ["member_id"] = 101, ["assign"] = true }));
            // Assigning alice to card 800 afterwards gives a later change to wait for, so the
            // check below runs after the earlier update has arrived.
            await AsBob(session, HttpMethod.Put, "project_board_tasks/800", CardAction("task_action_manage_member", new JObject { ["member_id"] = 100, ["assign"] = true }));
            await session.Until(() => Cards(workspace).Any(card => card.ID == 800), "the card bob gave alice next");
            await Task.Delay(300);
            // Exactly one row for the new card.
            Assert.Single(Cards(workspace), card => card.CardTitle == "Logo sketches");
        });

        [Fact]
        public void A_comment_bob_writes_shows_on_the_open_comments_tab() => AppSession.Run(async session =>
        {
            var page = await OpenCard(session, 801);
            // Tab index 3 is the comments tab.
            page.FindByName<SfTabView>("TabView").SelectedIndex = 3;
            var comments = (CardNoteViewModel)AppSession.Find<CardCommentPage>(page).Single().BindingContext;
            // Waits until the comments are loaded for card 801 before bob writes.
            await session.Until(() => comments.CardId == 801 && !comments.IsBusy, "the comments");

            await AsBob(session, HttpMethod.Post, "card_notes", "{\"card_notes\":[{\"project_board_task_id\":801,\"content\":\"Ready for review\",\"raw_content\":\"Ready for review\"}]}");

            // Messages is cast to NoteViewModel to reach each note's text.
            await session.Until(() => comments.Messages.Cast<NoteViewModel>().Any(note => note.Text == "Ready for review"), "bob's comment");
        });

        [Fact]
        public void A_notification_for_alice_raises_her_menu_badge() => AppSession.Run(async session =>
        {
            await session.SignIn("alice", "alice-pass");
            await session.WaitFor<TimerTabbedPage>();
            // Counts notifications for receiver 100 that are neither read nor viewed, the number
            // the menu badge is expected to show.
            int unread = session.Server.Store["notifications"].Count(n => (int)n["notification_receiver_id"] == 100 && n["read_date"].Type == JTokenType.Null && n["view_date"].Type == JTokenType.Null);
            await session.Until(() => Menu.ActiveNotificationCount == unread, "the menu's count");

            // Assigning member 100 to card 800 is expected to create one new notification for her.
            await AsBob(session, HttpMethod.Put, "project_board_tasks/800", CardAction("task_action_manage_member", new JObject { ["member_id"] = 100, ["assign"] = true }));

            await session.Until(() => Menu.ActiveNotificationCount == unread + 1, "the new notification on the badge");
        });

        /// <summary>
        /// Points the app at a loopback port where no server listens, and gives that address.
        /// </summary>
        static string LiveServerDown()
        {
            // Port 0 lets the system pick a free port. Stopping the listener right away leaves
            // nothing listening there.
            var closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            string address = $"127.0.0.1:{((IPEndPoint)closed.LocalEndpoint).Port}";
            closed.Stop();
            // SIGNALR_URL is static, so it stays set until another line changes it.
            LanrinexConfiguration.SIGNALR_URL = $"http://{address}/signalR/";
            return address;
        }

        [Fact]
        public void With_the_live_server_down_the_app_says_so_and_keeps_working() => AppSession.Run(async session =>
        {
            string address = LiveServerDown();
            // Only toasts added after this count are checked.
            int toasts = HostToast.Messages.Count;
            // Starts the app only after the live address has been changed.
            session.Start();

            var workspace = await OpenWorkspace(session);

            // One of the new toasts must name the address that could not be reached.
            Assert.Contains(HostToast.Messages.Skip(toasts), message => message.Contains(address));
            // Cards still load through the regular API while the live server is down.
            Assert.Contains(Cards(workspace), card => card.ID == 801);
        }, start: false);

        [Fact]
        public void After_a_failed_live_start_the_next_page_connects_and_gets_live_changes() => AppSession.Run(async session =>
        {
            LiveServerDown();
            session.Start();
            await session.SignIn("alice", "alice-pass");
            await session.WaitFor<TimerTabbedPage>();
            // Sets a working live address only after sign-in, so opening the workspace must try to
            // connect again.
            LanrinexConfiguration.SIGNALR_URL = session.Server.BaseAddress + "signalR/";
            var workspace = await OpenWorkspace(session, signIn: false);

            await AsBob(session, HttpMethod.Post, "project_board_tasks", "{\"board_tasks\":[{\"title\":\"Logo sketches\",\"board_list_id\":700}]}");
            int id = (int)session.Server.Store["cards"].Single(card => (string)card["title"] == "Logo sketches")["id"];
            await AsBob(session, HttpMethod.Put, $"project_board_tasks/{id}", CardAction("task_action_manage_member", new JObject { ["member_id"] = 100, ["assign"] = true }));

            await session.Until(() => Cards(workspace).Any(card => card.CardTitle == "Logo sketches"), "the new card");
        }, start: false);

        [Fact]
        public void Signing_in_while_the_live_server_does_not_answer_keeps_the_app_responsive() => AppSession.Run(async session =>
        {
            LiveServerDown();
            session.Start();
            // This listener accepts connections but never answers them.
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            var held = new List<Socket>();
            // The accept loop keeps every socket, so connections stay open without a reply.
            _ = Task.Run(async () => { while (true) { var socket = await silent.AcceptSocketAsync(); lock (held) held.Add(socket); } });
            LanrinexConfiguration.SIGNALR_URL = $"http://{silent.LocalEndpoint}/signalR/";
            // After 3 seconds the listener stops and the held sockets close, so the app's connect
            // attempt ends.
            _ = Task.Delay(3000).ContinueWith(_ => { silent.Stop(); lock (held) held.ForEach(socket => socket.Close()); });

            await session.SignIn("alice", "alice-pass");
            // Measures the longest gap between 20 ms delays while the app signs in. A long gap
            // means the loop's continuation could not run.
            var watch = System.Diagnostics.Stopwatch.StartNew();
            var longest = TimeSpan.Zero;
            // Gives up polling after 15 seconds.
            while (!(session.Page is TimerTabbedPage) && watch.Elapsed < TimeSpan.FromSeconds(15))
            {
                var before = watch.Elapsed;
                await Task.Delay(20);
                longest = watch.Elapsed - before > longest ? watch.Elapsed - before : longest;
            }

            // The timer page must still arrive.
            await session.WaitFor<TimerTabbedPage>();
            // A gap of one second or more fails the test.
            Assert.True(longest < TimeSpan.FromSeconds(1), $"The app stood still for {longest}.");
        }, start: false);

        [Fact]
        public void Back_from_sleep_the_app_connects_afresh_without_replaying_calls_of_the_old_connection() => AppSession.Run(async session =>
        {
            LiveServerDown();
            session.Start();
            await session.SignIn("alice", "alice-pass");
            await session.WaitFor<TimerTabbedPage>();
            await session.Until(() => Menu.MenuItems.Any(), "the menu");
            LanrinexConfiguration.SIGNALR_URL = session.Server.BaseAddress + "signalR/";
            // Baselines for toasts and for the badge count, taken after the menu has loaded.
            int toasts = HostToast.Messages.Count, unread = Menu.ActiveNotificationCount;

            // Sleep followed by resume is expected to make the app open a fresh live connection.
            session.App.SendSleep();
            session.App.SendResume();
            await AsBob(session, HttpMethod.Put, "project_board_tasks/800", CardAction("task_action_manage_member", new JObject { ["member_id"] = 100, ["assign"] = true }));

            // The notification must reach the badge through the new connection.
            await session.Until(() => Menu.ActiveNotificationCount == unread + 1, "the new notification on the badge");
            // No new toasts means nothing from the failed earlier connection was reported after
            // resume.
            Assert.Empty(HostToast.Messages.Skip(toasts));
        }, start: false);
    }
}
