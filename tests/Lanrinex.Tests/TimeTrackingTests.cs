/*
 * Drives the time tracking screens end to end against the session's server store. Each test seeds
 * organization, timer and time entry rows and signs in. It then works the pages through view model
 * commands or through helpers that touch labels, pick lookup rows, set the time picker and tap the
 * title button. Finally it checks both the stored rows and what the view models and screen show.
 * Loading and navigation finish asynchronously, so every check waits through Until or WaitFor.
 * Most tests pass start: false and seed first.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Lanrinex.Host;
using Lanrinex.Resources;
using Lanrinex.ViewModels;
using Lanrinex.ViewModels.Lookups;
using Lanrinex.Views;
using Newtonsoft.Json.Linq;
using Syncfusion.XForms.Pickers;
using Xamarin.Forms;
using Xunit;

namespace Lanrinex.Tests
{
    /// <summary>
    /// The time tracking tabs, the timer page with its lookups and the time entry page, worked by alice of Acme Studio
    /// (project 300 "Website Redesign": service 400 DEV, 401 DES, board 600 "Sprint 1" with card 800).
    /// </summary>
    public class TimeTrackingTests
    {
        /// <summary>
        /// Formats without an offset, the local wall-clock form written to the store's local time
        /// fields.
        /// </summary>
        static string Local(DateTime time) => time.ToString("yyyy-MM-ddTHH:mm:ss");

        /// <summary>
        /// Adds one finished, fully billable entry for member 100 of organization 10, starting at
        /// 09:00 local on the day daysAgo back. For example, daysAgo 2 with minutes 30 gives 09:00
        /// to 09:30 two days ago. Null ids are stored as JSON nulls, and the edit test reads the
        /// returned row again after saving.
        /// </summary>
        static JObject AddEntry(AppSession session, int daysAgo, int minutes, int project = 300, int? service = null, int? board = null, int? card = null)
        {
            DateTime start = DateTime.Today.AddDays(-daysAgo).AddHours(9);
            return session.Server.Store.Add("time_entries", new JObject
            {
                ["organization_id"] = 10, ["member_id"] = 100, ["project_id"] = project, ["project_service_id"] = service, ["project_board_id"] = board,
                ["project_board_task_id"] = card, ["minutes"] = minutes, ["billable_minutes"] = minutes, ["working_date"] = Local(start.Date),
                ["start_time"] = Local(start), ["end_time"] = Local(start.AddMinutes(minutes)), ["creation_date"] = Local(start),
            });
        }

        /// <summary>
        /// Adds a running timer on project 300, service 400, board 600 and card 800, started
        /// minutesAgo earlier. The start is written both as local wall-clock time and as UTC with a
        /// Z suffix.
        /// </summary>
        static JObject AddTimer(AppSession session, int minutesAgo) => session.Server.Store.Add("timers", new JObject
        {
            ["organization_id"] = 10, ["member_id"] = 100, ["project_id"] = 300, ["project_service_id"] = 400, ["project_board_id"] = 600,
            ["project_board_task_id"] = 800, ["time_start_local"] = Local(DateTime.Now.AddMinutes(-minutesAgo)),
            ["time_start_utc"] = DateTime.UtcNow.AddMinutes(-minutesAgo).ToString("yyyy-MM-ddTHH:mm:ssZ"),
        });

        /// <summary>
        /// Tests change flags on this organization row before signing in, so the app reads them
        /// when it loads.
        /// </summary>
        static JObject Org(AppSession session) => session.Server.Store.Get("organizations", 10);

        static async Task<TimerTabbedPage> SignIn(AppSession session)
        {
            // Starts the app only when the session has none yet, so rows seeded beforehand are
            // present from the first load.
            if (session.App == null)
            {
                session.Start();
            }

            await session.SignIn("alice", "alice-pass");
            return await session.WaitFor<TimerTabbedPage>();
        }

        static async Task<TimersViewModel> OpenTimers(AppSession session) =>
            (TimersViewModel)AppSession.Find<TimersPage>(await SignIn(session)).Single().BindingContext;

        static async Task<TimeEntriesViewModel> OpenTimeEntries(AppSession session) =>
            (TimeEntriesViewModel)AppSession.Find<TimeEntriesPage>(await SignIn(session)).Single().BindingContext;

        /// <summary>
        /// An element counts as shown when it and every VisualElement above it are visible.
        /// Non-visual elements pass through, and stepping past the root (null) ends the walk as
        /// shown.
        /// </summary>
        static bool Shown(Element element) => element == null || (!(element is VisualElement v) || v.IsVisible) && Shown(element.Parent);

        /// <summary>
        /// Taps the shown label with this text on the current page through its tap gesture.
        /// </summary>
        static void Touch(AppSession session, string text)
        {
            // Hidden labels with the same text are skipped. When nothing matches, the failure
            // message carries the current screen dump.
            Label label = AppSession.Find<Label>(session.Page).FirstOrDefault(l => l.Text == text && Shown(l))
                ?? throw new Xunit.Sdk.XunitException($"No '{text}' to touch on:\n{session.Screen}");
            TapGestureRecognizer tap = label.GestureRecognizers.OfType<TapGestureRecognizer>().First();
            // As with a real tap, the command runs only when it reports it can.
            if (tap.Command.CanExecute(tap.CommandParameter))
            {
                tap.Command.Execute(tap.CommandParameter);
            }
        }

        /// <summary>
        /// Taps the button of the page's title view (Start or Save).
        /// </summary>
        static void TapTitle(AppSession session)
        {
            // The title view must be a layout with exactly one Button child. Its command runs
            // without a CanExecute check, so a refused save is reported by the page itself, as the
            // duration and end-time tests expect.
            var button = (Button)((Layout<View>)NavigationPage.GetTitleView(session.Page)).Children.Single();
            button.Command.Execute(button.CommandParameter);
        }

        /// <summary>
        /// Opens a lookup by touching its field, waits for its rows and picks the one the test names.
        /// </summary>
        static async Task Pick<TPage, TRow>(AppSession session, string field, Func<TRow, bool> row) where TPage : Page
        {
            Touch(session, field);
            TPage lookup = await session.WaitFor<TPage>();
            var list = AppSession.Find<CollectionView>(lookup).Single();
            // Rows load asynchronously, so the helper waits until the list holds a matching row
            // before choosing it.
            await session.Until(() => list.ItemsSource?.Cast<TRow>().Any(row) == true, "the row to pick");
            // Selection goes through the lookup's view model command, not through the
            // CollectionView's own selection.
            Select(lookup.BindingContext, list.ItemsSource.Cast<TRow>().First(row));
            await session.Until(() => !(session.Page is TPage), "the lookup to close");
        }

        static void Select(object model, object row)
        {
            // Maps each lookup view model to its select command. Any other binding context does
            // nothing, so Pick's wait for the lookup to close would not be met.
            switch (model)
            {
                case LookupProjectsViewModel m: m.SelectProjectCommand.Execute(row); break;
                case LookupProjectItemsViewModel m: m.SelectProjectItemCommand.Execute(row); break;
                case LookupBoardsViewModel m: m.SelectBoardCommand.Execute(row); break;
                case LookupCardsViewModel m: m.SelectCardCommand.Execute(row); break;
            }
        }

        /// <summary>
        /// Opens the time picker by touching the field showing this time, turns the wheel to the new time and saves.
        /// </summary>
        static async Task PickTime(AppSession session, string shown, TimeSpan time)
        {
            Touch(session, shown);
            await session.WaitFor<Views.Popups.TimePickerPopup>();
            // Sets the picker's Time directly, then touches the uppercase Save label; the next
            // wait expects that to close the popup.
            AppSession.Find<SfTimePicker>(session.Page).Single().Time = time;
            Touch(session, AppStrings.Action_Save_Uppercase);
            await session.Until(() => !(session.Page is Views.Popups.TimePickerPopup), "the time picker to close");
        }

        static async Task<TimeEntryPage> NewTimeEntry(AppSession session)
        {
            await (await OpenTimeEntries(session)).AddTimeEntryCommand.ExecuteAsync();
            return await session.WaitFor<TimeEntryPage>();
        }

        [Fact]
        public void Time_tracking_page_shows_the_running_timer_and_the_last_five_days_of_work() => AppSession.Run(async session =>
        {
            // Seeds a timer running for 30 minutes and two entries today on the same project,
            // service, board and card (50 and 25 minutes). It also seeds one entry two days ago
            // and one seven days ago on project 301; the seven-day-old entry is expected to stay
            // out of the list.
            AddTimer(session, 30);
            AddEntry(session, 0, 50, service: 400, board: 600, card: 800);
            AddEntry(session, 0, 25, service: 400, board: 600, card: 800);
            AddEntry(session, 2, 30, 301);
            AddEntry(session, 7, 45, 301);
            var timers = await OpenTimers(session);

            await session.Until(() => timers.GroupedTimeEntries.Count == 2, "today and two days ago");
            Assert.Equal("Website Redesign", timers.CurrentTimer.ProjectName);
            // 01:45 is the 50 + 25 recorded minutes plus the 30 running minutes.
            await session.Until(() => timers.CurrentTimer.DisplayTotalTimeEntriesDuration == "01:45", "the day's total with the running half hour");
            var today = timers.GroupedTimeEntries[0];
            Assert.True(today.IsToday);
            // Today's two matching entries collapse into one row that counts 2 entries.
            Assert.Equal(2, today.Single().TimeEntriesCount);
            // The screen shows 01:15, the 50 + 25 recorded minutes without the running timer.
            Assert.Contains("[Label] 01:15", session.Screen);
            Assert.Equal("Internal Tools", timers.GroupedTimeEntries[1].Single().ProjectName);
        }, start: false);

        [Fact]
        public void A_timer_running_past_an_hour_counts_all_its_minutes() => AppSession.Run(async session =>
        {
            // With 90 minutes running the expected total is 90, not the 30 left over after whole
            // hours. The 10-minute entry must not be added to it.
            AddTimer(session, 90);
            AddEntry(session, 0, 10);
            var timers = await OpenTimers(session);

            await session.Until(() => timers.CurrentTimer?.TimerTotalMinutes == 90, "the timer's ninety minutes");
        }, start: false);

        [Fact]
        public void Starting_a_timer_takes_its_project_item_board_and_card_from_the_lookups() => AppSession.Run(async session =>
        {
            // Twenty-one extra projects for member 100 push the project lookup past one page.
            for (int i = 1; i <= 21; i++)
            {
                session.Server.Store.Add("projects", new JObject { ["organization_id"] = 10, ["name"] = $"Campaign {i:D2}", ["status"] = 0, ["member_ids"] = new JArray(100) });
            }

            var timers = await OpenTimers(session);
            await session.Until(() => timers.StartTimerCommand.CanExecute(), "the page to load");
            await timers.StartTimerCommand.ExecuteAsync();
            await session.WaitFor<TimerPage>();

            Touch(session, AppStrings.DefaultProjectDDLText);
            var projects = (LookupProjectsViewModel)(await session.WaitFor<LookupProjectsPage>()).BindingContext;
            // The lookup's first load is expected to hold 20 rows.
            await session.Until(() => projects.ProjectViewModels.Count == 20, "the first page");
            Assert.True(projects.ThresholdReachedCommand.CanExecute());
            await projects.ThresholdReachedCommand.ExecuteAsync();
            // 23 rows: the 21 added projects plus two more that the seeded data already gives this
            // member.
            Assert.Equal(23, projects.ProjectViewModels.Count);
            // The search text plus the filter command leaves one project; the stored timer later
            // shows it is project 300.
            session.Type("search", "globex");
            projects.FilterProjectsCommand.Execute(null);
            await session.Until(() => projects.ProjectViewModels.Count == 1, "the filtered list");
            projects.SelectProjectCommand.Execute(projects.ProjectViewModels[0]);
            await session.WaitFor<TimerPage>();

            await Pick<LookupProjectItemsPage, LookupProjectItemViewModel>(session, AppStrings.DefaultProjectItemDDLText, i => i.Code == "DES");
            await Pick<LookupBoardsPage, LookupBoardViewModel>(session, AppStrings.DefaultBoardDDLText, b => b.Name == "Sprint 1");
            await Pick<LookupCardsPage, LookupCardViewModel>(session, AppStrings.DefaultCardDDLText, c => c.ID == 801);
            var timer = (TimerEditViewModel)session.Page.BindingContext;
            Assert.Equal(801, timer.CardId);
            // Clearing the card brings back the default card text, and the stored timer then has a
            // null card. The stored service 401 is the DES service picked above.
            timer.ClearCardCommand.Execute(null);
            Assert.Contains("[Label] " + AppStrings.DefaultCardDDLText, session.Screen);
            TapTitle(session);

            await session.WaitFor<TimerTabbedPage>();
            var stored = session.Server.Store["timers"].Single();
            Assert.Equal(new int?[] { 300, 401, 600, null }, new[] { "project_id", "project_service_id", "project_board_id", "project_board_task_id" }.Select(k => (int?)stored[k]));
            await session.Until(() => timers.CurrentTimer?.ProjectItemName == "DES", "the running timer");
        });

        [Fact]
        public void A_company_that_requires_a_service_refuses_to_start_a_timer_without_one() => AppSession.Run(async session =>
        {
            // Set before sign-in so the timer page requires a service.
            Org(session)["is_service_required"] = true;
            var timers = await OpenTimers(session);
            await session.Until(() => timers.StartTimerCommand.CanExecute(), "the page to load");
            await timers.StartTimerCommand.ExecuteAsync();
            await session.WaitFor<TimerPage>();
            await Pick<LookupProjectsPage, LookupProjectViewModel>(session, AppStrings.DefaultProjectDDLText, p => p.ID == 300);
            var timer = (TimerEditViewModel)session.Page.BindingContext;

            // A project alone is not enough while a service is required, and picking DEV enables
            // start. Nothing is stored because start is never tapped.
            Assert.False(timer.StartTimerCommand.CanExecute());
            await Pick<LookupProjectItemsPage, LookupProjectItemViewModel>(session, AppStrings.DefaultProjectItemDDLText, i => i.Code == "DEV");
            Assert.True(timer.StartTimerCommand.CanExecute());
            Assert.Empty(session.Server.Store["timers"]);
        }, start: false);

        [Fact]
        public void Stopping_a_timer_records_its_entry_and_deleting_one_asks_first() => AppSession.Run(async session =>
        {
            AddTimer(session, 30);
            var timers = await OpenTimers(session);
            await session.Until(() => timers.CurrentTimer != null && timers.StopTimerCommand.CanExecute(), "the running timer");

            await timers.StopTimerCommand.ExecuteAsync();
            await session.Until(() => timers.GroupedTimeEntries.Count == 1, "the new entry");
            Assert.Null(timers.CurrentTimer);
            // Stopping records the running time as an entry: 30 minutes, shown as 00:30.
            Assert.Equal(30, (int)session.Server.Store["time_entries"].Single()["minutes"]);
            Assert.Equal("00:30", timers.GroupedTimeEntries[0].Single().SubTotalMinutesString);

            AddTimer(session, 5);
            // The refresh makes the page load the timer added straight to the store.
            timers.RefreshPageCommand.Execute(null);
            await session.Until(() => timers.CurrentTimer != null && timers.DeleteTimerCommand.CanExecute(), "the other timer");
            // AlertAnswer has not been set to true yet, so the confirmation is not given and this
            // first delete must leave the timer in place.
            await timers.DeleteTimerCommand.ExecuteAsync();
            Assert.Single(session.Server.Store["timers"]);
            HostPlatform.AlertAnswer = true;
            await timers.DeleteTimerCommand.ExecuteAsync();
            Assert.Empty(session.Server.Store["timers"]);
            Assert.Null(timers.CurrentTimer);
            // Deleting a timer, unlike stopping it, records no entry.
            Assert.Single(session.Server.Store["time_entries"]);
        }, start: false);

        [Fact]
        public void Restarting_a_past_entry_starts_a_timer_on_its_project_service_board_and_card() => AppSession.Run(async session =>
        {
            // Yesterday's 40-minute entry on service 401, board 600 and card 800.
            AddEntry(session, 1, 40, service: 401, board: 600, card: 800);
            var timers = await OpenTimers(session);
            await session.Until(() => timers.GroupedTimeEntries.Count == 1, "yesterday's work");

            // Restarting is expected to store a new timer with the entry's project, service, board
            // and card. In the seeded data, card 800 is named Design the landing page.
            await timers.GroupedTimeEntries[0].Single().StartTimerFromTimeEntryCommand.ExecuteAsync();

            var stored = session.Server.Store["timers"].Single();
            Assert.Equal(new int?[] { 300, 401, 600, 800 }, new[] { "project_id", "project_service_id", "project_board_id", "project_board_task_id" }.Select(k => (int?)stored[k]));
            await session.Until(() => timers.CurrentTimer?.CardName == "Design the landing page", "the running timer");
        }, start: false);

        [Fact]
        public void Restarting_an_entry_without_a_required_service_opens_the_timer_page_with_its_project() => AppSession.Run(async session =>
        {
            Org(session)["is_service_required"] = true;
            // The entry has a board but no service, which the organization now requires.
            AddEntry(session, 1, 40, board: 600);
            var timers = await OpenTimers(session);
            await session.Until(() => timers.GroupedTimeEntries.Count == 1, "yesterday's work");

            await timers.GroupedTimeEntries[0].Single().StartTimerFromTimeEntryCommand.ExecuteAsync();

            // No timer is stored here. The restart instead opens the timer page prefilled with the
            // entry's project and board, with start still disabled.
            var timer = (TimerEditViewModel)(await session.WaitFor<TimerPage>()).BindingContext;
            Assert.Equal((300, 600), (timer.ProjectId, timer.BoardId));
            Assert.False(timer.StartTimerCommand.CanExecute());
            Assert.Empty(session.Server.Store["timers"]);
        }, start: false);

        [Fact]
        public void Time_entries_list_pages_and_refreshes() => AppSession.Run(async session =>
        {
            // Twenty-five entries, one a day for today and the 24 days before.
            for (int i = 0; i < 25; i++)
            {
                AddEntry(session, i, 30);
            }

            var entries = await OpenTimeEntries(session);
            // The first page holds 20. The threshold command loads the last 5 and then reports
            // that nothing more can load.
            await session.Until(() => entries.TimeEntries.Count == 20 && !entries.IsBusy, "the first page");
            Assert.True(entries.ThresholdReachedCommand.CanExecute());
            await entries.ThresholdReachedCommand.ExecuteAsync();
            Assert.Equal(25, entries.TimeEntries.Count);
            Assert.False(entries.ThresholdReachedCommand.CanExecute());

            // A refresh goes back to one page of 20, led by the new entry on project 301.
            AddEntry(session, 0, 15, 301);
            entries.RefreshTimeEntriesCommand.Execute(null);
            await session.Until(() => entries.TimeEntries.Count == 20 && entries.TimeEntries[0].ProjectName == "Internal Tools", "the refreshed list");
        }, start: false);

        [Fact]
        public void An_empty_page_after_a_full_one_ends_paging_and_keeps_the_entries_shown() => AppSession.Run(async session =>
        {
            // Exactly one full page of 20 entries, so the next page comes back empty.
            for (int i = 0; i < 20; i++)
            {
                AddEntry(session, i, 30);
            }

            var entries = await OpenTimeEntries(session);
            await session.Until(() => entries.TimeEntries.Count == 20 && !entries.IsBusy, "the first page");
            await entries.ThresholdReachedCommand.ExecuteAsync();

            // The empty page must neither switch to the no-data state nor leave paging enabled.
            Assert.False(entries.DisplayNoData);
            Assert.False(entries.ThresholdReachedCommand.CanExecute());
        }, start: false);

        [Fact]
        public void Creating_a_time_entry_stores_its_date_duration_project_service_board_card_and_note() => AppSession.Run(async session =>
        {
            // A 20-minute entry already exists today, so after saving, the timers tab should still
            // show a single group for today.
            AddEntry(session, 0, 20);
            var page = await NewTimeEntry(session);
            // A new entry's duration field shows 00:00; picking 1:30 should store 90 minutes.
            await PickTime(session, "00:00", new TimeSpan(1, 30, 0));
            await Pick<LookupProjectsPage, LookupProjectViewModel>(session, AppStrings.DefaultProjectDDLText, p => p.ID == 300);
            await Pick<LookupProjectItemsPage, LookupProjectItemViewModel>(session, AppStrings.DefaultProjectItemDDLText, i => i.Code == "DES");
            await Pick<LookupBoardsPage, LookupBoardViewModel>(session, AppStrings.DefaultBoardDDLText, b => b.ID == 600);
            await Pick<LookupCardsPage, LookupCardViewModel>(session, AppStrings.DefaultCardDDLText, c => c.ID == 800);
            AppSession.Find<Editor>(page).Single().Text = "Hero copy";
            TapTitle(session);

            await session.WaitFor<TimerTabbedPage>();
            var saved = session.Server.Store["time_entries"].Last();
            // 401 is the DES service and 90 is the picked duration in minutes.
            Assert.Equal(new int?[] { 300, 401, 600, 800, 90 }, new[] { "project_id", "project_service_id", "project_board_id", "project_board_task_id", "minutes" }.Select(k => (int?)saved[k]));
            Assert.Equal(DateTime.Today, (DateTime)saved["working_date"]);
            Assert.Equal("Hero copy", (string)saved["note"]);
            Assert.Contains(AppStrings.TimeEntryCreatedSuccessfully, HostToast.Messages);
            var timers = (TimersViewModel)AppSession.Find<TimersPage>(session.Page).Single().BindingContext;
            timers.RefreshPageCommand.Execute(null);
            await session.Until(() => !timers.IsBusy && timers.GroupedTimeEntries.Count == 1 && timers.GroupedTimeEntries[0].IsToday, "one group for today");
        }, start: false);

        [Fact]
        public void Editing_a_time_entry_saves_its_new_duration_and_note() => AppSession.Run(async session =>
        {
            var stored = AddEntry(session, 1, 30, service: 400);
            var entries = await OpenTimeEntries(session);
            await session.Until(() => entries.TimeEntries.Count == 1 && !entries.IsBusy, "the entry");

            await entries.SelectTimeEntryCommand.ExecuteAsync(entries.TimeEntries[0]);
            var page = await session.WaitFor<TimeEntryPage>();
            // The duration field shows the entry's current 00:30. It changes to 45 minutes, while
            // the service must stay 400.
            await PickTime(session, "00:30", new TimeSpan(0, 45, 0));
            AppSession.Find<Editor>(page).Single().Text = "Reviewed";
            TapTitle(session);

            await session.WaitFor<TimerTabbedPage>();
            Assert.Equal((45, "Reviewed", 400), ((int)stored["minutes"], (string)stored["note"], (int)stored["project_service_id"]));
            await session.Until(() => entries.TimeEntries.Count == 1 && entries.TimeEntries[0].Duration == TimeSpan.FromMinutes(45), "the edited row");
        }, start: false);

        [Fact]
        public void Deleting_a_time_entry_after_confirming_removes_it() => AppSession.Run(async session =>
        {
            AddEntry(session, 1, 30);
            var entries = await OpenTimeEntries(session);
            await session.Until(() => entries.TimeEntries.Count == 1 && !entries.IsBusy, "the entry");

            HostPlatform.AlertAnswer = true;
            await entries.DeleteTimeEntryCommand.ExecuteAsync(entries.TimeEntries[0]);

            Assert.Empty(entries.TimeEntries);
            Assert.Empty(session.Server.Store["time_entries"]);
        }, start: false);

        [Fact]
        public void A_zero_duration_is_refused_with_its_message() => AppSession.Run(async session =>
        {
            await NewTimeEntry(session);
            // Only a project is picked and the duration stays zero. Saving is refused with a toast
            // whose text ends in a newline, the page stays open and nothing is stored.
            await Pick<LookupProjectsPage, LookupProjectViewModel>(session, AppStrings.DefaultProjectDDLText, p => p.ID == 300);
            TapTitle(session);

            await session.Until(() => HostToast.Messages.Contains(AppStrings.Time_Entry_Duration_Min_Value_Validation_Message + "\n"), "the message");
            Assert.IsType<TimeEntryPage>(session.Page);
            Assert.Empty(session.Server.Store["time_entries"]);
        }, start: false);

        [Fact]
        public void An_end_before_the_start_is_refused_with_its_message() => AppSession.Run(async session =>
        {
            // With time tracking type 1, the page is worked through its start and end time fields,
            // each touched by the text it currently shows.
            Org(session)["time_tracking_type"] = 1;
            var entry = (TimeEntryEditViewModel)(await NewTimeEntry(session)).BindingContext;
            await Pick<LookupProjectsPage, LookupProjectViewModel>(session, AppStrings.DefaultProjectDDLText, p => p.ID == 300);
            await PickTime(session, entry.StartTimeString, new TimeSpan(10, 0, 0));
            // An end of 09:00, before the 10:00 start, must be refused on save.
            await PickTime(session, entry.EndTimeString, new TimeSpan(9, 0, 0));
            TapTitle(session);

            await session.Until(() => HostToast.Messages.Contains(AppStrings.Time_Entry_End_Time_Min_Value_Validation_Message + "\n"), "the message");
            Assert.IsType<TimeEntryPage>(session.Page);
            Assert.Empty(session.Server.Store["time_entries"]);
        }, start: false);

        [Fact]
        public void Coming_back_to_the_app_reloads_the_time_entries() => AppSession.Run(async session =>
        {
            var entries = await OpenTimeEntries(session);
            await session.Until(() => entries.DisplayNoData && !entries.IsBusy, "the empty list");

            AddEntry(session, 0, 20);
            // Sleep followed by resume is expected to reload the list and pick up the entry added
            // while the page was open.
            session.App.SendSleep();
            session.App.SendResume();

            await session.Until(() => entries.TimeEntries.Count == 1, "the reloaded list");
        }, start: false);
    }
}
