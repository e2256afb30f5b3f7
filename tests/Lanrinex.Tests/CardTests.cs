/*
 * Xunit tests that drive the workspace, new-card and card pages end to end through an AppSession,
 * acting through view-model commands, toolbar taps and popups the way a user would. The checks
 * read the session's screen text and the JSON the test server stores. The helpers build on each
 * other: OpenWorkspace signs in and selects the workspace from the side menu, OpenCard reuses it
 * to reach a card, and PickProject and PickDate stand in for the lookup page and the date picker.
 * Most waits poll with Until or UntilStored, because pages and server writes finish
 * asynchronously.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Lanrinex.Host;
using Lanrinex.Resources;
using Lanrinex.ViewModels;
using Lanrinex.ViewModels.Cards;
using Lanrinex.ViewModels.Lookups;
using Lanrinex.Views;
using Lanrinex.Views.Popups;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;

namespace Lanrinex.Tests
{
    /// <summary>
    /// The workspace and the card pages, worked as alice of Acme Studio (member 100): her open cards are
    /// 801 (no due date) and 802 (overdue) of project 300; 800 is bob's and 803 is done.
    /// </summary>
    public class CardTests
    {
        /// <summary>
        /// Signs in as member 100, goes to the workspace through the side menu and returns the
        /// workspace page's view model.
        /// </summary>
        static async Task<WorkspaceViewModel> OpenWorkspace(AppSession session)
        {
            await session.SignIn("alice", "alice-pass");
            // The timer tabs are the first page after sign-in; the menu is only reachable once
            // they are shown.
            await session.WaitFor<TimerTabbedPage>();
            var menu = (MenuViewModel)AppSession.Find<MenuPage>(session.App.MainPage).Single().BindingContext;
            // The menu items load asynchronously, so selecting before they arrive would make the
            // Single below throw.
            await session.Until(() => menu.MenuItems.Count > 0, "the menu");
            menu.SelectMenuCommand.Execute(menu.MenuItems.Single(item => item.Type == MenuItemType.Workspace));
            return (WorkspaceViewModel)(await session.WaitFor<WorkspacePage>()).BindingContext;
        }

        /// <summary>
        /// Opens one of alice's cards from the workspace, as a tap on it does.
        /// </summary>
        static async Task<CardEditViewModel> OpenCard(AppSession session, string title, WorkspaceViewModel workspace = null)
        {
            // A workspace passed in is reused, so a test that has navigated back to it does not
            // sign in a second time.
            workspace ??= await OpenWorkspace(session);
            // Waits until the card has loaded into some group. Selecting earlier would make First
            // below throw.
            await session.Until(() => workspace.GroupedWorkspaceCards.Any(g => g.GroupItems.Any(c => c.CardTitle == title)), title);
            // Searches every group, because the card sits under a date group or a project group
            // depending on the view.
            await workspace.SelectWorkspaceCardCommand.ExecuteAsync(workspace.GroupedWorkspaceCards.SelectMany(g => g.GroupItems).First(c => c.CardTitle == title));
            var card = (CardEditViewModel)(await session.WaitFor<CardTabbedPage>()).BindingContext;
            // The card page opens before its data arrives, so this waits until the view model
            // carries the title.
            await session.Until(() => card.Name == title, "the card");
            return card;
        }

        /// <summary>
        /// The user picks a date and closes the picker, which unfocuses it.
        /// </summary>
        static void PickDate(DatePicker picker, DateTime date)
        {
            // The date is set first. The focus goes true and then false through the renderer-only
            // key, so the page sees a focus loss just as it would when a real picker closes.
            picker.Date = date;
            ((IElementController)picker).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
            ((IElementController)picker).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
        }

        /// <summary>
        /// Taps a toolbar item once it exists. Items such as mark as done and mark as not done
        /// replace each other only after the server answers.
        /// </summary>
        static async Task TapWhenShown(AppSession session, string text)
        {
            await session.Until(() => session.Page.ToolbarItems.Any(t => t.Text == text), text);
            session.Tap(text);
        }

        /// <summary>
        /// Turns each group into "name: titles", with the titles sorted and the groups sorted, so
        /// the assertions do not depend on the order the server returns. For example, the date view
        /// gives the overdue group with "Choose the fonts" and the unplanned group with "Set up the
        /// API".
        /// </summary>
        static string[] Groups(WorkspaceViewModel workspace) =>
            workspace.GroupedWorkspaceCards.Select(g => g.Name + ": " + string.Join(", ", g.GroupItems.Select(c => c.CardTitle).OrderBy(t => t))).OrderBy(g => g).ToArray();

        /// <summary>
        /// Opens the new card's project lookup and picks one of alice's two projects.
        /// </summary>
        static async Task PickProject(AppSession session, CardCreateViewModel create, string name)
        {
            // Opens the project lookup page from the new-card page.
            await create.DisplayProjectsCommand.ExecuteAsync();
            var projects = (LookupProjectsViewModel)(await session.WaitFor<LookupProjectsPage>()).BindingContext;
            // Waits for both of member 100's projects, so Single below finds the name.
            await session.Until(() => projects.ProjectViewModels.Count == 2, "the projects");
            projects.SelectProjectCommand.Execute(projects.ProjectViewModels.Single(p => p.Name == name));
        }

        /// <summary>
        /// Stores an open card in list 700 of organization 10, assigned to member 100, with no due
        /// date and no done date. Store.Add returns the stored object.
        /// </summary>
        static JObject AddCard(AppSession session, string title) =>
            session.Server.Store.Add("cards", new JObject
            {
                ["title"] = title, ["board_list_id"] = 700, ["organization_id"] = 10, ["member_ids"] = new JArray(100), ["label_ids"] = new JArray(),
                ["due_date"] = null, ["done_date"] = null, ["Priority"] = 0, ["order"] = 9,
            });

        [Fact]
        public void Workspace_shows_open_cards_by_date_or_project_keeps_the_choice_pages_and_opens_a_card() => AppSession.Run(async session =>
        {
            // By default the date view is shown. Card 802 is overdue and 801 has no due date,
            // which gives two groups.
            var workspace = await OpenWorkspace(session);
            await session.Until(() => workspace.GroupedWorkspaceCards.Count == 2, "the date groups");
            // Cards 800 and 803 do not appear, because only member 100's open cards are listed.
            Assert.Equal(new[] { AppStrings.Workspace_Grouping_Title_Overdue + ": Choose the fonts", AppStrings.Workspace_Grouping_Title_Unplanned + ": Set up the API" }, Groups(workspace));

            // Switching to the project view merges both cards into the single group of project
            // 300.
            session.Tap(AppStrings.Workspace_Project_View);
            await session.Until(() => workspace.GroupedWorkspaceCards.Count == 1, "the project group");
            Assert.Equal(new[] { "Website Redesign: Choose the fonts, Set up the API" }, Groups(workspace));
            // The chosen view is kept in the server's preference record 900, and 1 is the project
            // view.
            await session.UntilStored(store => (int)store.Get("preferences", 900)["workspace_view_display_type"] == 1, "the saved preference");

            // Twenty more open cards make 22 in all, two more than a full page.
            for (int i = 1; i <= 20; i++)
            {
                AddCard(session, $"Page card {i:00}");
            }

            workspace.RefreshWorkspaceCardsCommand.Execute(null);
            // The refresh reloads only the first page, 20 cards.
            await session.Until(() => workspace.GroupedWorkspaceCards.Sum(g => g.GroupItems.Count) == 20, "the first page");
            await workspace.ThresholdReachedCommand.ExecuteAsync();
            // Reaching the list's end loads the second page, which holds the 2 cards left: 20 + 2
            // = 22.
            await session.Until(() => workspace.GroupedWorkspaceCards.Sum(g => g.GroupItems.Count) == 22, "the second page");

            // The project view is still on, so group 0 is the single project group.
            await workspace.SelectWorkspaceCardCommand.ExecuteAsync(workspace.GroupedWorkspaceCards[0].GroupItems.First(c => c.CardTitle == "Choose the fonts"));
            await session.WaitFor<CardTabbedPage>();
            // The opened card page shows the title as a label.
            await session.Until(() => session.Screen.Contains("[Label] Choose the fonts"), "the card");
        });

        [Fact]
        public void A_new_card_needs_a_list_and_a_title_then_opens() => AppSession.Run(async session =>
        {
            // Goes through the whole new-card form: project, board, list and title.
            var workspace = await OpenWorkspace(session);
            workspace.AddCardCommand.Execute(null);
            var create = (CardCreateViewModel)(await session.WaitFor<CardCreatePage>()).BindingContext;
            create.Name = "Write the FAQ";

            await PickProject(session, create, "Website Redesign");
            await create.DisplayBoardsCommand.ExecuteAsync();
            var boards = (LookupBoardsViewModel)(await session.WaitFor<LookupBoardsPage>()).BindingContext;
            await session.Until(() => boards.BoardViewModels.Count == 1, "the board");
            boards.SelectBoardCommand.Execute(boards.BoardViewModels[0]);
            // A board alone is not enough: Save stays disabled until a list is chosen.
            Assert.False(create.SaveCommand.CanExecute(null));

            create.DisplayBoardListsCommand.Execute(null);
            var lists = (CardEditBoardListViewModel)(await session.WaitFor<LookupBoardListsPopup>()).BindingContext;
            // BoardLists is null until the popup has loaded, hence the null-conditional check.
            await session.Until(() => lists.BoardLists?.Count == 3, "the lists");
            await lists.BoardListSelectedCommand.ExecuteAsync(lists.BoardLists.Single(l => l.Name == "In progress"));
            // Clearing the title disables Save again, even with a list chosen.
            create.Name = "";
            Assert.False(create.SaveCommand.CanExecute(null));
            create.Name = "Write the FAQ";
            // Save is the button in the navigation bar's title view, so it is found there and its
            // command run.
            AppSession.Find<Button>(NavigationPage.GetTitleView(session.Page)).Single(b => b.Text == AppStrings.Action_Save).Command.Execute(null);

            await session.WaitFor<CardTabbedPage>();
            await session.Until(() => session.Screen.Contains("[Label] Write the FAQ"), "the new card");
            // The card lands in the picked list, which is list 701 ("In progress").
            Assert.Equal(701, (int)session.Server.Store["cards"].Single(c => (string)c["title"] == "Write the FAQ")["board_list_id"]);
        });

        [Fact]
        public void A_new_card_asks_for_its_list_again_once_another_project_is_picked() => AppSession.Run(async session =>
        {
            // Fills the form up to a chosen list, then changes the project.
            var workspace = await OpenWorkspace(session);
            workspace.AddCardCommand.Execute(null);
            var create = (CardCreateViewModel)(await session.WaitFor<CardCreatePage>()).BindingContext;
            create.Name = "Admin page";
            await PickProject(session, create, "Website Redesign");
            await create.DisplayBoardsCommand.ExecuteAsync();
            var boards = (LookupBoardsViewModel)(await session.WaitFor<LookupBoardsPage>()).BindingContext;
            await session.Until(() => boards.BoardViewModels.Count == 1, "the board");
            boards.SelectBoardCommand.Execute(boards.BoardViewModels[0]);
            create.DisplayBoardListsCommand.Execute(null);
            var lists = (CardEditBoardListViewModel)(await session.WaitFor<LookupBoardListsPopup>()).BindingContext;
            await session.Until(() => lists.BoardLists?.Count == 3, "the lists");
            await lists.BoardListSelectedCommand.ExecuteAsync(lists.BoardLists.Single(l => l.Name == "In progress"));

            // A list from the first project does not belong to the new one.
            await PickProject(session, create, "Internal Tools");

            // The list field goes back to its placeholder text and Save is disabled until a list
            // is chosen again.
            Assert.Equal(AppStrings.DefaultBoardListDDLText, create.BoardListName);
            Assert.False(create.SaveCommand.CanExecute(null));
        });

        [Fact]
        public void An_open_card_shows_its_tabs_is_marked_done_and_not_done_and_is_deleted_once_confirmed() => AppSession.Run(async session =>
        {
            // Card 802 is the overdue one.
            await OpenCard(session, "Choose the fonts");
            var page = (CardTabbedPage)session.Page;
            // Tab index 3 is the comments tab. The screen then shows the card's stored comment.
            page.FindByName<Syncfusion.XForms.TabView.SfTabView>("TabView").SelectedIndex = 3;
            await session.Until(() => session.Screen.Contains("Two fonts at most"), "the comments tab");

            await TapWhenShown(session, AppStrings.MarkAsDone_Action);
            // Marking done stores a done date as a string, and marking not done sets it back to
            // null.
            await session.UntilStored(store => store.Get("cards", 802)["done_date"].Type == JTokenType.String, "the card done");
            await TapWhenShown(session, AppStrings.MarkAsNotDone_Action);
            await session.UntilStored(store => store.Get("cards", 802)["done_date"].Type == JTokenType.Null, "the card not done");

            // The confirmation alert is declined here, since AlertAnswer is only set to true
            // further down.
            session.Tap(AppStrings.Delete_Action);
            // The short pause gives a delete time to reach the server if one were sent, so the
            // check below means something.
            await Task.Delay(200);
            Assert.NotNull(session.Server.Store.Get("cards", 802));
            // With the alert answered yes, the card is deleted and the app goes back to the
            // workspace.
            HostPlatform.AlertAnswer = true;
            session.Tap(AppStrings.Delete_Action);
            await session.WaitFor<WorkspacePage>();
            Assert.Null(session.Server.Store.Get("cards", 802));
        });

        [Fact]
        public void Card_information_edits_description_members_labels_dates_and_list() => AppSession.Run(async session =>
        {
            // Card 801 has no due date, so both date pickers start empty.
            await OpenCard(session, "Set up the API");
            var page = AppSession.Find<CardInformationPage>(session.Page).Single();
            var info = (CardInformationViewModel)page.BindingContext;
            // The stored object is held on to, so each UntilStored below reads the server's
            // current values for card 801.
            JObject stored = session.Server.Store.Get("cards", 801);

            info.OpenDescriptionPopupCommand.Execute(null);
            var description = (CardEditDescriptionViewModel)(await session.WaitFor<CardDescriptionPopup>()).BindingContext;
            description.Description = "<p>REST first</p>";
            description.SaveDescriptionPopupCommand.Execute(null);
            // The description is stored as the HTML text entered.
            await session.UntilStored(_ => (string)stored["description"] == "<p>REST first</p>", "the description");

            info.OpenAssignMembersPopupCommand.Execute(null);
            var members = (CardAssignMemberViewModel)(await session.WaitFor<LookupCardMembersPopup>()).BindingContext;
            // Card 801's project has two members, 100 and 101.
            await session.Until(() => members.Members?.Count == 2, "the project members");
            // Assigning member 101 adds the id and stores a notification from 100 to 101 about
            // card 801.
            await members.MemberAssignedCommand.ExecuteAsync(members.Members.Single(m => m.ID == 101));
            Assert.Equal(new[] { 100, 101 }, stored["member_ids"].Values<int>());
            var notice = session.Server.Store["notifications"].Single(n => (int)n["entity_id"] == 801);
            Assert.Equal((101, 57, 100), ((int)notice["notification_receiver_id"], (int)notice["notification_type"], (int)notice["notification_sender_id"]));
            // Running the command again for the same member removes the id, leaving only 100.
            await members.MemberAssignedCommand.ExecuteAsync(members.Members.Single(m => m.ID == 101));
            Assert.Equal(new[] { 100 }, stored["member_ids"].Values<int>());
            members.DoneCommand.Execute(null);

            info.OpenAssignLabelsPopupCommand.Execute(null);
            var labels = (CardAssignLabelViewModel)(await session.WaitFor<LookupCardLabelsPopup>()).BindingContext;
            // The project has three labels. Each one picked is added to label_ids.
            await session.Until(() => labels.Labels?.Count == 3, "the project labels");
            await labels.LabelAssignedCommand.ExecuteAsync(labels.Labels.Single(l => l.Label.Name == "Frontend"));
            await labels.LabelAssignedCommand.ExecuteAsync(labels.Labels.Single(l => l.Label.Name == "Urgent"));
            Assert.Equal(new[] { 501, 502 }, stored["label_ids"].Values<int>());
            labels.DoneCommand.Execute(null);

            // A phone set to French writes its dates day first; the server still gets the days picked.
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("fr-FR");
            PickDate(page.FindByName<DatePicker>("StartDatePicker"), new DateTime(2026, 12, 5));
            PickDate(page.FindByName<DatePicker>("DueDatePicker"), new DateTime(2026, 12, 31));
            // Under the French culture, the stored dates are still ISO day values, 5 and 31
            // December.
            await session.UntilStored(_ => (string)stored["planned_start_date"] == "2026-12-05T00:00:00" && (string)stored["due_date"] == "2026-12-31T00:00:00", "the dates");
            // The culture is put back before the further checks, which do not depend on the French
            // format.
            System.Globalization.CultureInfo.CurrentCulture = culture;
            await session.Until(() => info.IsStartDate && info.IsDueDate, "the dates shown");
            // The "clear" parameter empties a date rather than opening its picker, and the server
            // then stores null for both.
            info.SaveStartDatePopupCommand.Execute("clear");
            info.SaveDueDatePopupCommand.Execute("clear");
            await session.UntilStored(_ => (string)stored["planned_start_date"] == null && (string)stored["due_date"] == null, "the dates cleared");

            info.OpenLookupBoardListsPopupCommand.Execute(null);
            var lists = (CardEditBoardListViewModel)(await session.WaitFor<LookupBoardListsPopup>()).BindingContext;
            await session.Until(() => lists.BoardLists?.Count == 3, "the lists");
            await lists.BoardListSelectedCommand.ExecuteAsync(lists.BoardLists.Single(l => l.Name == "In progress"));
            // Moving to "In progress" stores list 701 on the card and shows the list's name.
            Assert.Equal(701, (int)stored["board_list_id"]);
            Assert.Equal("In progress", info.BoardListName);
        });

        [Fact]
        public void A_list_move_the_server_refuses_is_told_and_the_card_keeps_its_list() => AppSession.Run(async session =>
        {
            // Starts from card 801 in the "To do" list.
            await OpenCard(session, "Set up the API");
            var info = (CardInformationViewModel)AppSession.Find<CardInformationPage>(session.Page).Single().BindingContext;
            info.OpenLookupBoardListsPopupCommand.Execute(null);
            var lists = (CardEditBoardListViewModel)(await session.WaitFor<LookupBoardListsPopup>()).BindingContext;
            await session.Until(() => lists.BoardLists?.Count == 3, "the lists");
            // Moving list 701 to organization 11 makes the server refuse a move into it.
            session.Server.Store.Get("lists", 701)["organization_id"] = 11;
            // Counts the toasts shown so far, so only those raised by the move are checked.
            int toasts = HostToast.Messages.Count;

            await lists.BoardListSelectedCommand.ExecuteAsync(lists.BoardLists.Single(l => l.Name == "In progress"));

            Assert.NotEmpty(HostToast.Messages.Skip(toasts));
            // After the refusal the list popup stays open and the card still shows "To do".
            Assert.IsType<LookupBoardListsPopup>(session.Page);
            Assert.Equal("To do", info.BoardListName);
        });

        [Fact]
        public void A_picked_priority_flag_is_saved_and_shown_on_the_card() => AppSession.Run(async session =>
        {
            var card = await OpenCard(session, "Choose the fonts");
            // The flag colour of card 802 before any priority is picked.
            Assert.Equal("#17a2b8", card.FlagColor);

            card.PriorityFlagTappedCommand.Execute(null);
            var flags = (CardEditPriorityFlagViewModel)(await session.WaitFor<LookupCardPriorityFlag>()).BindingContext;
            // The status-named command is the one that picks a priority flag.
            await flags.SubtaskStatusSelectedCommand.ExecuteAsync(flags.CardPriorityFlags.Single(f => f.Name == AppStrings.PriorityFlag_High));
            await session.WaitFor<CardTabbedPage>();
            // The High flag is stored as Priority 4 on card 802.
            Assert.Equal(4, (int)session.Server.Store.Get("cards", 802)["Priority"]);

            // Goes back to the workspace and reopens the card, so the colour is read from the card
            // as loaded again.
            await session.App.MainPage.Navigation.PopAsync();
            card = await OpenCard(session, "Choose the fonts", (WorkspaceViewModel)(await session.WaitFor<WorkspacePage>()).BindingContext);
            // After the reload the flag shows the High colour.
            Assert.Equal("#dc3545", card.FlagColor);
        });

        [Fact]
        public void A_timer_started_on_a_card_runs_until_it_is_stopped() => AppSession.Run(async session =>
        {
            await OpenCard(session, "Set up the API");

            await TapWhenShown(session, AppStrings.StartTimer_Action);
            // Starting the timer stores a running timer for card 801 and member 100.
            await session.UntilStored(store => store["timers"].Any(t => (int?)t["project_board_task_id"] == 801 && (int)t["member_id"] == 100), "the running timer");
            await TapWhenShown(session, AppStrings.StopTimer_Action);

            // Stopping removes the running timer and stores exactly one time entry for the card.
            await session.UntilStored(store => store["timers"].Count == 0, "the stopped timer");
            Assert.Equal(801, (int)session.Server.Store["time_entries"].Single()["project_board_task_id"]);
        });

        [Fact]
        public void A_company_that_requires_an_item_starts_the_card_timer_on_the_timer_page() => AppSession.Run(async session =>
        {
            // The organization is changed before the app starts, since start: false holds the
            // launch until session.Start().
            session.Server.Store.Get("organizations", 10)["is_service_required"] = true;
            session.Start();
            await OpenCard(session, "Set up the API");

            // With an item required, starting the timer opens the timer page instead of storing a
            // timer.
            await TapWhenShown(session, AppStrings.StartTimer_Action);

            var timer = (TimerEditViewModel)(await session.WaitFor<TimerPage>()).BindingContext;
            // The timer page is filled in with the card's id, its title and project 300, and
            // nothing is stored until it is saved.
            Assert.Equal((801, "Set up the API", 300), (timer.CardId, timer.CardName, timer.ProjectId));
            Assert.Empty(session.Server.Store["timers"]);
        }, start: false);
    }
}
