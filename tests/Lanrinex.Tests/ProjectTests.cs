/*
 * Drives the app through AppSession as a user would: sign in, go from the menu to the projects
 * list, open a project, and use its edit, assign-members, delete, tasks and time features. Each
 * test runs inside AppSession.Run, and its session.Server.Store holds the records the app reads.
 * Tests change that store directly with Add, Touch or Delete to act as changes made elsewhere,
 * then poll with Until until the view models catch up. OpenProject builds on OpenProjects, so each
 * test that uses it has the projects page beneath the project page in the navigation stack.
 * Assertions check both view-model state and the records the store ended up with.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Lanrinex.Host;
using Lanrinex.Resources;
using Lanrinex.ViewModels;
using Lanrinex.ViewModels.Lookups;
using Lanrinex.Views;
using Lanrinex.Views.Popups;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;

namespace Lanrinex.Tests
{
    /// <summary>
    /// The projects page, a project's page with its tabs, and the project popups, worked as a user would
    /// against the stand-in server. Alice of Acme Studio is on projects 300 "Website Redesign" and 301 "Internal Tools".
    /// </summary>
    public class ProjectTests
    {
        /// <summary>
        /// Signs in and picks Projects in the menu, then waits for the first page of projects.
        /// </summary>
        static async Task<ProjectsViewModel> OpenProjects(AppSession session, string user = "alice", int count = 2)
        {
            // The password is the user name plus "-pass", so this helper can only sign in users
            // whose password follows that pattern.
            await session.SignIn(user, user + "-pass");
            // Waiting for the timer page first makes sure sign-in has finished before the menu is
            // reached through the page tree.
            await session.WaitFor<TimerTabbedPage>();
            // Walks from the NavigationPage root to MainPage and then to its Master's binding
            // context; a change to that shell layout breaks this cast chain.
            var menu = (MenuViewModel)((MainPage)((NavigationPage)session.App.MainPage).RootPage).Master.BindingContext;
            // Menu items arrive asynchronously, and Single on the next line would throw if the
            // Projects item were not there yet.
            await session.Until(() => menu.MenuItems.Any(i => i.Type == MenuItemType.Projects), "the menu");
            menu.SelectMenuCommand.Execute(menu.MenuItems.Single(i => i.Type == MenuItemType.Projects));
            var projects = (ProjectsViewModel)(await session.WaitFor<ProjectsPage>()).BindingContext;
            // count is the expected size of the first load. The default of 2 matches alice's two
            // projects, and callers that seed more projects pass the page size instead.
            await session.Until(() => projects.Projects.Count == count, "the projects");
            return projects;
        }

        /// <summary>
        /// Seeds a project in organization 10 whose only member is 100. Status defaults to 0, and a
        /// caller can pass another status to check that the list filters it out.
        /// </summary>
        static JObject AddProject(AppSession session, string name, int status = 0) =>
            session.Server.Store.Add("projects", new JObject { ["name"] = name, ["status"] = status, ["organization_id"] = 10, ["member_ids"] = new JArray(100), ["display_color"] = "#607d8b" });

        [Fact]
        public void The_projects_page_lists_the_members_open_projects_by_pages_and_refreshes() => AppSession.Run(async session =>
        {
            // Adds 21 projects, numbered 10 to 30. With alice's two, that makes 23 open projects:
            // 20 on the first page and 3 on the second.
            for (int i = 10; i < 31; i++)
            {
                AddProject(session, "Project " + i);
            }
            // This project has status 4, and the assertions expect it never to reach the list.
            AddProject(session, "Archived", status: 4);
            var projects = await OpenProjects(session, count: 20);

            Assert.Equal(20, projects.Projects.Count);
            // The expected first row is "Internal Tools", ahead of every "Project NN" and "Website
            // Redesign", which matches ordering by name.
            Assert.Equal("Internal Tools", projects.Projects[0].Name);
            // Runs the command the list fires at its scroll threshold. It loads the second page:
            // 20 + 3 = 23 rows.
            await projects.ThresholdReachedCommand.ExecuteAsync();
            Assert.Equal(23, projects.Projects.Count);
            Assert.DoesNotContain(projects.Projects, p => p.Name == "Archived");
            // The row for project 300 must carry its customer's name, not only a customer id.
            Assert.Equal("Globex Corporation", projects.Projects.Single(p => p.ID == 300).CustomerName);
            // "Project 30" only arrived with the second page load, so this checks that live
            // updates also reach rows loaded after the first page.
            JObject onSecondPage = session.Server.Store["projects"].Single(p => (string)p["name"] == "Project 30");
            onSecondPage["name"] = "Project 30 renamed";
            // Touch marks the stored record as changed, which is what the open list is expected to
            // react to.
            session.Server.Store.Touch("projects", onSecondPage);
            await session.Until(() => projects.Projects.Any(p => p.Name == "Project 30 renamed"), "the second page's project renamed live");

            // A 24th open project whose name sorts first. The live reload shows only the first 20
            // again, so the count drops from 23 to 20 with "Analytics" at the top.
            AddProject(session, "Analytics");
            await session.Until(() => projects.Projects.FirstOrDefault()?.Name == "Analytics" && projects.Projects.Count == 20, "the list reloaded live");
            // A manual refresh must give the same first page as the live reload.
            projects.RefreshProjectsCommand.Execute(null);
            await session.Until(() => projects.Projects.FirstOrDefault()?.Name == "Analytics" && projects.Projects.Count == 20, "the refreshed list");
        });

        [Fact]
        public void Opening_a_project_from_the_list_shows_its_page_on_the_tasks_tab() => AppSession.Run(async session =>
        {
            var projects = await OpenProjects(session);

            // ExecuteAsync lets the test await the command before it waits for the new page.
            await projects.SelectProjectCommand.ExecuteAsync(projects.Projects.Single(p => p.ID == 300));

            var page = await session.WaitFor<ProjectTabbedPage>();
            var project = (ProjectDetailViewModel)page.BindingContext;
            // Also waits for the board count, so the check covers the project's single board and
            // not just its name.
            await session.Until(() => project.Name == "Website Redesign" && project.Boards.Count == 1, "the project");
            Assert.Contains("Website Redesign", session.Screen);
            // alice is expected to be allowed to edit this project.
            Assert.True(project.CanEdit);
        });

        /// <summary>
        /// Opens project 300 from the projects page and waits until it is loaded.
        /// </summary>
        static async Task<ProjectDetailViewModel> OpenProject(AppSession session, string user = "alice")
        {
            // bob is expected to see only one project on his first page, so the count passed on
            // depends on the user.
            var projects = await OpenProjects(session, user, user == "bob" ? 1 : 2);
            await projects.SelectProjectCommand.ExecuteAsync(projects.Projects.Single(p => p.ID == 300));
            var project = (ProjectDetailViewModel)(await session.WaitFor<ProjectTabbedPage>()).BindingContext;
            await session.Until(() => project.Name == "Website Redesign", "the project");
            return project;
        }

        [Fact]
        public void Adding_a_project_with_a_customer_picked_in_the_lookup_saves_it() => AppSession.Run(async session =>
        {
            var projects = await OpenProjects(session);

            // Single assumes the projects page has exactly one ImageButton, the add button; a
            // second one would make this throw.
            AppSession.Find<ImageButton>(session.Page).Single().Command.Execute(null);
            var edit = (ProjectEditViewModel)(await session.WaitFor<ProjectEditPage>()).BindingContext;
            // Fills the entries named "projectName" and "projectDescription" as typing would.
            session.Type("projectName", "Mobile App");
            session.Type("projectDescription", "Phone client");
            ((ICommand)edit.DisplayCustomersCommand).Execute(null);
            var customers = (LookupCustomersViewModel)(await session.WaitFor<LookupCustomersPage>()).BindingContext;
            // The lookup is expected to list the two active customers.
            await session.Until(() => customers.CustomerViewModels.Count == 2, "the active customers");
            // Picks customer 201, which the save below must store as customer_id.
            customers.SelectCustomerCommand.Execute(customers.CustomerViewModels.Single(c => c.Name == "Initech"));
            // Picking a customer returns to the edit page; waiting here makes sure Save is tapped
            // on that page.
            await session.WaitFor<ProjectEditPage>();
            session.Tap(AppStrings.Action_Save_Uppercase);

            // A successful save returns to the projects page.
            await session.WaitFor<ProjectsPage>();
            var saved = session.Server.Store["projects"].Single(p => (string)p["name"] == "Mobile App");
            Assert.Equal(201, (int)saved["customer_id"]);
            Assert.Equal("Phone client", (string)saved["description"]);
            // Refreshes the list, then waits for the new row with its customer name filled in.
            projects.RefreshProjectsCommand.Execute(null);
            await session.Until(() => projects.Projects.Any(p => p.Name == "Mobile App" && p.CustomerName == "Initech"), "the new project in the list");
        });

        [Fact]
        public void Editing_a_project_from_its_page_loads_and_saves_its_fields() => AppSession.Run(async session =>
        {
            var project = await OpenProject(session);

            project.ProjectEditCommand.Execute(null);
            var edit = (ProjectEditViewModel)(await session.WaitFor<ProjectEditPage>()).BindingContext;
            // Waits until the edit page has loaded the project, so the name typed next replaces
            // the loaded one instead of racing the load.
            await session.Until(() => edit.Name == "Website Redesign", "the loaded project");
            // The loaded customer name shows that the edit page resolves the project's customer.
            Assert.Equal("Globex Corporation", edit.CustomerName);
            session.Type("projectName", "Website Relaunch");
            session.Tap(AppStrings.Action_Save_Uppercase);

            await session.WaitFor<ProjectTabbedPage>();
            var saved = session.Server.Store.Get("projects", 300);
            // Only the name was changed. The next two checks show that customer_id and description
            // are kept when saving.
            Assert.Equal("Website Relaunch", (string)saved["name"]);
            Assert.Equal(200, (int)saved["customer_id"]);
            Assert.Equal("New public site", (string)saved["description"]);
            // The projects page is still in the stack under the project page, so it is found by
            // searching from MainPage.
            var projects = (ProjectsViewModel)AppSession.Find<ProjectsPage>(session.App.MainPage).Single().BindingContext;
            // Both the open project page and the list beneath it must show the new name without a
            // refresh.
            await session.Until(() => project.Name == "Website Relaunch" && projects.Projects.Any(p => p.Name == "Website Relaunch"), "the new name live");
            // Changes the colour in the store only, as another client would, and Touch announces
            // the change.
            saved["display_color"] = "#e91e63";
            session.Server.Store.Touch("projects", saved);
            // The colour must reach both the detail view model's ProjectColor and the list row's
            // DisplayColor.
            await session.Until(() => project.ProjectColor == "#e91e63" && projects.Projects.Single(p => p.ID == 300).DisplayColor == "#e91e63", "the new colour live");
        });

        [Fact]
        public void A_project_without_a_name_or_a_customer_cannot_be_saved() => AppSession.Run(async session =>
        {
            await OpenProjects(session);
            // Records the number of stored projects, so the end of the test can show nothing was
            // added.
            int count = session.Server.Store["projects"].Count;

            AppSession.Find<ImageButton>(session.Page).Single().Command.Execute(null);
            var edit = (ProjectEditViewModel)(await session.WaitFor<ProjectEditPage>()).BindingContext;
            session.Type("projectName", "Mobile App");
            // A name alone is not enough: Save stays disabled while no customer is chosen.
            Assert.False(((ICommand)edit.SaveCommand).CanExecute(null));
            // Calling OnCustomerSelected directly has the same effect as picking this customer in
            // the lookup.
            edit.OnCustomerSelected(new LookupCustomerViewModel { ID = 201, Name = "Initech" });
            Assert.True(((ICommand)edit.SaveCommand).CanExecute(null));
            // A name of only a space counts as empty and disables Save again.
            session.Type("projectName", " ");
            Assert.False(((ICommand)edit.SaveCommand).CanExecute(null));
            session.Type("projectName", "Mobile App");
            // Clearing the customer disables Save again, even though the name is valid.
            edit.ClearCustomerCommand.Execute(null);
            // Tapping the disabled Save must neither leave the page nor store anything, as the
            // three checks below show.
            session.Tap(AppStrings.Action_Save_Uppercase);

            Assert.False(((ICommand)edit.SaveCommand).CanExecute(null));
            // The edit view model is still bound to the current page, so no navigation happened.
            Assert.Same(edit, session.Page.BindingContext);
            Assert.Equal(count, session.Server.Store["projects"].Count);
        });

        [Fact]
        public void Tapping_members_in_the_assign_popup_unassigns_and_assigns_them() => AppSession.Run(async session =>
        {
            var project = await OpenProject(session);

            project.ProjectAssignMembersCommand.Execute(null);
            var assign = (ProjectAssignMembersViewModel)(await session.WaitFor<LookupProjectMembersPopup>()).BindingContext;
            // Members is compared with ?. because it can still be null before the popup has
            // loaded.
            await session.Until(() => assign.Members?.Count == 2, "the members");
            var bob = assign.Members.Single(m => m.Member.Fullname == "Bob Tremblay");
            // bob starts out assigned to project 300.
            Assert.True(bob.IsAssigned);

            // Tapping an assigned member unassigns him, which leaves only member 100. A second tap
            // assigns him again, giving 100 and 101.
            await assign.MemberAssignedCommand.ExecuteAsync(bob);
            Assert.Equal(new[] { 100 }, session.Server.Store.Get("projects", 300)["member_ids"].Values<int>());
            await assign.MemberAssignedCommand.ExecuteAsync(bob);
            Assert.Equal(new[] { 100, 101 }, session.Server.Store.Get("projects", 300)["member_ids"].Values<int>());
            // Done closes the popup and returns to the project page.
            assign.DoneCommand.Execute(null);
            await session.WaitFor<ProjectTabbedPage>();
        });

        [Fact]
        public void Deleting_a_project_asks_first_then_deletes_it_and_goes_back() => AppSession.Run(async session =>
        {
            var project = await OpenProject(session);

            // HostPlatform.AlertAnswer has not been set to true yet, and the checks below expect
            // the confirmation to be declined. Nothing marks the end of a declined delete, so a
            // fixed 200 ms wait gives a wrong delete time to show.
            project.ProjectDeleteCommand.Execute(null);
            await Task.Delay(200);
            Assert.NotNull(session.Server.Store.Get("projects", 300));
            Assert.IsType<ProjectTabbedPage>(session.Page);

            // From here on, confirmation alerts are answered yes.
            HostPlatform.AlertAnswer = true;
            project.ProjectDeleteCommand.Execute(null);
            await session.WaitFor<ProjectsPage>();
            Assert.Null(session.Server.Store.Get("projects", 300));
            // Deleting the project also removes every board that belonged to it.
            Assert.DoesNotContain(session.Server.Store["boards"], b => (int)b["project_id"] == 300);
        });

        [Fact]
        public void A_project_page_left_before_keeps_still_when_its_project_is_deleted() => AppSession.Run(async session =>
        {
            // Opens project 300 and then leaves its page, so an earlier detail view model for 300
            // exists while project 301 is shown.
            await OpenProject(session);
            await session.App.MainPage.Navigation.PopAsync();
            var projects = (ProjectsViewModel)(await session.WaitFor<ProjectsPage>()).BindingContext;
            await projects.SelectProjectCommand.ExecuteAsync(projects.Projects.Single(p => p.ID == 301));
            var other = (ProjectDetailViewModel)(await session.WaitFor<ProjectTabbedPage>()).BindingContext;
            await session.Until(() => other.Name == "Internal Tools", "the other project");

            // Deleting 300 in the store must take it off the list but must not move the page
            // showing 301.
            session.Server.Store.Delete("projects", session.Server.Store.Get("projects", 300));
            await session.Until(() => projects.Projects.All(p => p.ID != 300), "the deleted project off the list");
            // No event marks the absence of navigation, so a 300 ms pause gives any stray page
            // change time to happen.
            await Task.Delay(300);
            // The same binding context on the current page means the 301 page was not replaced.
            Assert.Same(other, session.Page.BindingContext);
        });

        [Fact]
        public void A_regular_member_gets_no_edit_assign_or_delete_on_a_project() => AppSession.Run(async session =>
        {
            // bob opens the same project as a regular member.
            var project = await OpenProject(session, "bob");

            Assert.False(project.CanEdit);
            // Waits until the toolbar has no items, meaning no edit, assign or delete actions are
            // offered.
            await session.Until(() => session.Page.ToolbarItems.Count == 0, "a toolbar without project actions");
        });

        [Fact]
        public void The_tasks_tab_shows_the_first_boards_lists_changes_board_collapses_opens_and_adds_cards() => AppSession.Run(async session =>
        {
            var store = session.Server.Store;
            // Adds a second board, "Sprint 2", to project 300, with one list, "Backlog". The tasks
            // tab is expected to open on the existing "Sprint 1".
            var board = store.Add("boards", new JObject { ["organization_id"] = 10, ["project_id"] = 300, ["title"] = "Sprint 2", ["status"] = 0 });
            store.Add("lists", new JObject { ["organization_id"] = 10, ["board_id"] = board["id"], ["title"] = "Backlog", ["order"] = 1, ["board_list_status"] = 0 });
            await OpenProject(session);
            var tasks = (ProjectTasksViewModel)AppSession.Find<ProjectTasksPage>(session.Page).Single().BindingContext;
            // Sprint 1 has three lists, so three groups make up the loaded tab.
            await session.Until(() => tasks.GroupedProjectTasks.Count == 3, "the lists of Sprint 1");
            Assert.Equal("Sprint 1", tasks.BoardName);
            Assert.Equal(new[] { "To do", "In progress", "Done" }, tasks.GroupedProjectTasks.Select(g => g.Name));
            // The "To do" group holds two cards.
            Assert.Equal(2, tasks.GroupedProjectTasks[0].Count);

            // Collapsing the first group hides its cards from the screen, while cards in the other
            // groups stay visible.
            tasks.GroupedProjectTasks[0].ToggleCollapseCommand.Execute(null);
            Assert.DoesNotContain("Design the landing page", session.Screen);
            Assert.Contains("Choose the fonts", session.Screen);

            // Opens the first card of the "In progress" group, which is expected to be card 802.
            await tasks.SelectWorkspaceCardCommand.ExecuteAsync(tasks.GroupedProjectTasks[1].GroupItems[0]);
            Assert.Equal(802, ((Lanrinex.ViewModels.Cards.CardEditViewModel)(await session.WaitFor<CardTabbedPage>()).BindingContext).ID);
            // Goes back to the project page before switching boards.
            await session.App.MainPage.Navigation.PopAsync();

            ((ICommand)tasks.DisplayBoardsCommand).Execute(null);
            var boards = (LookupBoardsViewModel)(await session.WaitFor<LookupBoardsPage>()).BindingContext;
            // The lookup lists both of the project's boards.
            await session.Until(() => boards.BoardViewModels.Count == 2, "the boards");
            boards.SelectBoardCommand.Execute(boards.BoardViewModels.Single(b => b.Name == "Sprint 2"));
            // Choosing Sprint 2 reloads the groups to that board's single list.
            await session.Until(() => tasks.GroupedProjectTasks.Count == 1 && tasks.GroupedProjectTasks[0].Name == "Backlog", "the lists of Sprint 2");

            // A new card started from the tab must be prefilled with the current board, its
            // project and its name.
            tasks.AddTaskCommand.Execute(null);
            var card = (Lanrinex.ViewModels.Cards.CardCreateViewModel)(await session.WaitFor<CardCreatePage>()).BindingContext;
            await session.Until(() => card.BoardId == (int)board["id"], "the board of the new card");
            Assert.Equal(300, card.ProjectId);
            Assert.Equal("Sprint 2", card.BoardName);
        });

        [Fact]
        public void The_time_tab_pages_the_projects_entries_opens_one_and_deletes_one() => AppSession.Run(async session =>
        {
            // Seeds 21 entries for member 101 on project 300, one per day with minutes equal to
            // the day number. Only the day 1 entry is linked to card 800.
            for (int day = 1; day <= 21; day++)
            {
                session.Server.Store.Add("time_entries", new JObject { ["organization_id"] = 10, ["member_id"] = 101, ["project_id"] = 300, ["minutes"] = day, ["working_date"] = $"2026-11-{day:00}T00:00:00", ["project_board_task_id"] = day == 1 ? 800 : null });
            }
            // An entry on project 301 that must never show on this project's time tab.
            session.Server.Store.Add("time_entries", new JObject { ["organization_id"] = 10, ["member_id"] = 100, ["project_id"] = 301, ["minutes"] = 5, ["working_date"] = "2026-11-30T00:00:00" });
            await OpenProject(session);

            // Tab index 1 is the time tab.
            AppSession.Find<Syncfusion.XForms.TabView.SfTabView>(session.Page).Single().SelectedIndex = 1;
            var time = (ProjectTimeEntriesViewModel)AppSession.Find<ProjectTimeEntriesPage>(session.Page).Single().BindingContext;
            // The first page holds 20 entries; waiting for !IsBusy makes sure that load has
            // finished.
            await session.Until(() => time.TimeEntries.Count == 20 && !time.IsBusy, "the first page of entries");
            // Newest first: the day 21 entry leads the list.
            Assert.Equal(new DateTime(2026, 11, 21), time.TimeEntries[0].WorkingDate);
            // Two threshold calls at the same time must load the remaining page only once, giving
            // 21 entries and no duplicates.
            await Task.WhenAll(time.ThresholdReachedCommand.ExecuteAsync(), time.ThresholdReachedCommand.ExecuteAsync());
            Assert.Equal(21, time.TimeEntries.Count);

            // The last row is the oldest, the day 1 entry.
            var last = time.TimeEntries.Last();
            await time.SelectTimeEntryCommand.ExecuteAsync(last);
            var popup = await session.WaitFor<CardTimeEntryEditPopup>();
            Assert.Equal(last.ID, ((CardEditTimeEntryViewModel)popup.BindingContext).ID);
            // Closes the popup through Rg.Plugins.Popup's navigation.
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();

            HostPlatform.AlertAnswer = true;
            // With the alert answered yes, the delete removes the entry from the store first, and
            // then its row leaves the list.
            await time.DeleteTimeEntryCommand.ExecuteAsync(last);
            Assert.Null(session.Server.Store.Get("time_entries", last.ID));
            await session.Until(() => time.TimeEntries.All(e => e.ID != last.ID), "the deleted entry's row to go");
        });
    }
}
