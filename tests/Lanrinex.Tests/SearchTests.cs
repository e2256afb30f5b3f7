/*
 * Drives the search page as a signed-in user would. OpenSearch signs in, picks the Search entry
 * through the side menu's view model and waits for the recent searches; Search types a term and
 * awaits the search command itself, so results are in place when it returns. Recent reads the
 * saved terms straight from the server's store. The tests cover result grouping, saving a typed
 * term, rerunning a recent term without saving it, the no-data view, and opening a project or a
 * task from the results.
 */
using System.Linq;
using System.Threading.Tasks;
using Lanrinex.Resources;
using Lanrinex.ViewModels;
using Lanrinex.ViewModels.Cards;
using Lanrinex.Views;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;

namespace Lanrinex.Tests
{
    /// <summary>
    /// The search page, opened from the side menu, signed in as alice (member 100) of Acme Studio: project 300
    /// "Website Redesign" and card 800 "Design the landing page" both match "design".
    /// </summary>
    public class SearchTests
    {
        static async Task<SearchViewModel> OpenSearch(AppSession session)
        {
            await session.SignIn("alice", "alice-pass");
            await session.WaitFor<TimerTabbedPage>();
            // The menu's view model is reached through the master page inside the navigation page.
            // Its items are filled in asynchronously, hence the wait below.
            var menu = (MenuViewModel)((MainPage)((NavigationPage)Application.Current.MainPage).CurrentPage).Master.BindingContext;
            await session.Until(() => menu.MenuItems.Count > 0, "the menu");
            menu.SelectMenuCommand.Execute(menu.MenuItems.Single(i => i.Type == MenuItemType.Search));
            var search = (SearchViewModel)(await session.WaitFor<SearchPage>()).BindingContext;
            // A null RecentSearches counts as not yet loaded, so tests read the screen only after
            // the recent list is set.
            await session.Until(() => search.RecentSearches != null, "the recent searches");
            return search;
        }

        static async Task Search(AppSession session, string term)
        {
            session.Type("search", term);
            // Awaiting the command instead of tapping a button means the grouped results exist
            // before any assertion runs.
            await ((SearchViewModel)session.Page.BindingContext).SearchCommand.ExecuteAsync();
        }

        static JObject[] Recent(AppSession session) => session.Server.Store["recent_search_terms"].ToArray();

        [Fact]
        public void A_typed_search_finds_projects_and_tasks_and_saves_the_term() => AppSession.Run(async session =>
        {
            SearchViewModel search = await OpenSearch(session);
            Assert.Contains($"[Label] {AppStrings.GlobalSearch_DefaultMessage}", session.Screen);

            await Search(session, "design");

            Assert.Equal(new[] { AppStrings.Projects, AppStrings.Tasks }, search.GroupedItems.Select(g => g.Name));
            Assert.Contains("[Label] Website Redesign", session.Screen);
            Assert.Contains("[Label] Design the landing page", session.Screen);
            Assert.Equal(("design", 100), ((string)Recent(session).Single()["search_term"], (int)Recent(session).Single()["member_id"]));
        });

        [Fact]
        public void A_recent_term_is_listed_and_searched_again_without_being_saved_again() => AppSession.Run(async session =>
        {
            // The term is seeded before the app starts and is stored for member 100, alice, so it
            // appears in her recent list.
            session.Server.Store.Add("recent_search_terms", new JObject { ["organization_id"] = 10, ["member_id"] = 100, ["search_term"] = "landing", ["search_date"] = "2026-12-01T09:00:00" });
            SearchViewModel search = await OpenSearch(session);
            Assert.Contains($"[Label] {AppStrings.GlobalSearch_Recent}\n  [Label] landing", session.Screen);
            // Emptying the stored terms here lets the last assertion show that choosing a recent
            // term saves nothing new.
            session.Server.Store["recent_search_terms"].Clear();

            await search.SelectRecentSearchCommand.ExecuteAsync("landing");

            Assert.Equal("Design the landing page", search.GroupedItems.Single().Tasks.Single().Title);
            Assert.Empty(Recent(session));
        });

        [Fact]
        public void A_term_that_matches_nothing_shows_the_no_data_view() => AppSession.Run(async session =>
        {
            await OpenSearch(session);

            await Search(session, "zebra");

            Assert.Contains($"[Label] {AppStrings.GlobalSearch_No_Data_Message}", session.Screen);
        });

        [Fact]
        public void Tapping_a_result_opens_the_project_or_the_task() => AppSession.Run(async session =>
        {
            SearchViewModel search = await OpenSearch(session);
            await Search(session, "design");

            // Group 0 holds projects and group 1 tasks, the order the first test asserts.
            await search.SelectProjectCommand.ExecuteAsync(search.GroupedItems[0].Projects.Single());
            Assert.Equal(300, ((ProjectDetailViewModel)(await session.WaitFor<ProjectTabbedPage>()).BindingContext).ID);

            // Popping returns to the search page, so the same view model and its results open the
            // task.
            await Application.Current.MainPage.Navigation.PopAsync();
            await search.SelectTaskCommand.ExecuteAsync(search.GroupedItems[1].Tasks.Single());
            Assert.Equal(800, ((CardEditViewModel)(await session.WaitFor<CardTabbedPage>()).BindingContext).ID);
        });
    }
}
