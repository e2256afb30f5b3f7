using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Lanrinex.Host;
using Lanrinex.Resources;
using Lanrinex.ViewModels;
using Lanrinex.ViewModels.Cards;
using Lanrinex.Views;
using Lanrinex.Views.Popups;
using Newtonsoft.Json.Linq;
using Plugin.FilePicker;
using Plugin.Media;
using Syncfusion.SfImageEditor.XForms;
using Syncfusion.XForms.Chat;
using Syncfusion.XForms.Pickers;
using Syncfusion.XForms.TabView;
using Xamarin.Forms;
using Xunit;

namespace Lanrinex.Tests
{
    /// <summary>
    /// The card page's subtasks, checklists, comments, attachments and time, worked on a card opened from alice's workspace.
    /// </summary>
    public class CardDetailTests
    {
        /// <summary>
        /// The title of the seeded card in alice's workspace that most tests open and edit.
        /// </summary>
        const string Fonts = "Choose the fonts";

        /// <summary>
        /// Used in two ways below: the static Tap taps a label with this text inside a popup, while
        /// session.Tap runs the button or toolbar item showing it.
        /// </summary>
        static readonly string Save = AppStrings.Action_Save_Uppercase;

        /// <summary>
        /// Signs in as alice, opens the workspace from the menu, taps the card and selects the tab.
        /// </summary>
        static async Task<CardTabbedPage> OpenCard(AppSession session, string title, int tab)
        {
            // Sign-in is expected to land on TimerTabbedPage; the menu is reached through the
            // MainPage found under the app's main page.
            await session.SignIn("alice", "alice-pass");
            await session.WaitFor<TimerTabbedPage>();
            // The menu view model is the BindingContext of the master page of the single MainPage
            // in the tree.
            var menu = (MenuViewModel)AppSession.Find<MainPage>(session.App.MainPage).Single().Master.BindingContext;
            // Menu items load asynchronously, so selecting before any are listed would find no
            // Workspace item.
            await session.Until(() => menu.MenuItems.Count > 0, "the menu");
            menu.SelectMenuCommand.Execute(menu.MenuItems.First(i => i.Type == MenuItemType.Workspace));
            return await TapCard(session, title, tab);
        }

        static async Task<CardTabbedPage> TapCard(AppSession session, string title, int tab)
        {
            // The card's title is looked for in every group of GroupedWorkspaceCards.
            var workspace = (WorkspaceViewModel)(await session.WaitFor<WorkspacePage>()).BindingContext;
            WorkspaceCardViewModel card = null;
            // The assignment inside the lambda keeps the card found on the last poll, so no second
            // search is needed. Waiting for IsBusy to clear keeps the tap off a list that is still
            // loading.
            await session.Until(() => (card = workspace.GroupedWorkspaceCards.SelectMany(g => g.GroupItems).FirstOrDefault(c => c.CardTitle == title)) != null && !workspace.IsBusy, title);
            await workspace.SelectWorkspaceCardCommand.ExecuteAsync(card);
            var page = await session.WaitFor<CardTabbedPage>();
            // The page can appear before its view model has loaded the card; checking Name makes
            // sure the tab is switched on the right card.
            await session.Until(() => ((CardEditViewModel)page.BindingContext).Name == title, "the card");
            // The tests' own use shows the indexes: 1 shows CardWorkPage, 2 CardTimeEntryPage, 3
            // CardCommentPage and 4 CardAttachmentPage.
            page.FindByName<SfTabView>("TabView").SelectedIndex = tab;
            return page;
        }

        /// <summary>
        /// Back to the workspace and the card opened again, which shows what live updates would otherwise bring.
        /// </summary>
        static async Task<CardTabbedPage> Reopen(AppSession session, string title, int tab)
        {
            // Waiting first ensures a popup has closed, so PopAsync pops the card page and not a
            // popup.
            await session.WaitFor<CardTabbedPage>();
            await session.Page.Navigation.PopAsync();
            return await TapCard(session, title, tab);
        }

        /// <summary>
        /// True when the element and every ancestor that is a VisualElement are visible. It ends at
        /// the null parent above the root, and ancestors that are not VisualElements do not hide
        /// anything. Because &amp;&amp; binds tighter than ||, the null check is the only case that
        /// stops the recursion.
        /// </summary>
        static bool Shown(Element element) => element == null || (!(element is VisualElement v) || v.IsVisible) && Shown(element.Parent);

        /// <summary>
        /// Taps the label with this text once the page on top shows it: the nearest tap gesture around it runs its command.
        /// </summary>
        static async Task Tap(AppSession session, string text)
        {
            Element element = null;
            // Only labels shown on the top page count, so a hidden label with the same text
            // elsewhere in the tree is skipped.
            await session.Until(() => (element = AppSession.Find<Label>(session.Page).FirstOrDefault(l => l.Text == text && Shown(l))) != null, text);
            // Climbs from the label to the nearest view carrying a TapGestureRecognizer. The label
            // must sit inside one, since the climb does not stop at the root.
            while (!(element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any()))
            {
                element = element.Parent;
            }

            TapGestureRecognizer tap = ((View)element).GestureRecognizers.OfType<TapGestureRecognizer>().First();
            // A tap whose command refuses it does nothing, like a disabled control.
            if (tap.Command.CanExecute(tap.CommandParameter))
            {
                tap.Command.Execute(tap.CommandParameter);
            }
        }

        /// <summary>
        /// A file of this size on the device, for the pickers and the camera to hand over.
        /// </summary>
        static string DeviceFile(string name, long size)
        {
            // Device files live under the session's DataFolder in a "device" folder, which is
            // created on demand and deleted with the session.
            string path = Path.Combine(Directory.CreateDirectory(Path.Combine(HostPlatform.DataFolder, "device")).FullName, name);
            using (var file = File.Create(path))
            {
                // Writes at most 1000 bytes counting 0,1,2… with the byte cast wrapping (byte 256
                // is 0), then SetLength brings the file to the full size. For size 300 that is 300
                // counted bytes; for 25,000,000 it is 1000 counted bytes followed by the
                // extension.
                file.Write(Enumerable.Range(0, (int)Math.Min(size, 1000)).Select(i => (byte)i).ToArray());
                file.SetLength(size);
            }

            return path;
        }

        /// <summary>
        /// Taps the entry popup's duration, turns the time picker to this time and saves it.
        /// </summary>
        static async Task PickDuration(AppSession session, TimeSpan duration)
        {
            // The label to tap is found by the text the edit popup currently shows for its
            // duration.
            await Tap(session, ((CardEditTimeEntryViewModel)session.Page.BindingContext).DurationString);
            AppSession.Find<SfTimePicker>(await session.WaitFor<TimePickerPopup>()).Single().Time = duration;
            // Save here is the label on the time picker popup, which returns to the edit popup;
            // the entry itself is saved later with session.Tap.
            await Tap(session, Save);
            await session.WaitFor<CardTimeEntryEditPopup>();
        }

        static bool Shows(Page page, string text) => AppSession.Find<Label>(page).Any(l => l.Text == text && Shown(l));

        /// <summary>
        /// The popup must hold exactly one InputView, or Single throws.
        /// </summary>
        static void Write(Page popup, string text) => AppSession.Find<InputView>(popup).Single().Text = text;

        /// <summary>
        /// Waits until the change is stored and its popup has closed on the card page.
        /// </summary>
        static Task Saved(AppSession session, Func<bool> stored, string what) => session.UntilStored(_ => stored() && session.Page is CardTabbedPage, what);

        static async Task<JObject> Stored(AppSession session, string table, string property, string value)
        {
            JObject row = null;
            // A JToken cast to string also reads numbers, so a numeric column matches a string
            // such as "802". The returned row is the object held in the server's store, and later
            // waits read its fields again instead of searching.
            await session.Until(() => (row = session.Server.Read(store => store[table].FirstOrDefault(r => (string)r[property] == value))) != null, $"{table} {value}");
            return row;
        }

        [Fact]
        public void A_subtask_is_added_edited_given_a_status_and_a_member_and_deleted() => AppSession.Run(async session =>
        {
            // Tab 1 is the work tab with subtasks and checklists.
            await OpenCard(session, Fonts, 1);
            await Tap(session, AppStrings.CardEdit_AddSubtask);
            Write(await session.WaitFor<CardSubtaskDescriptionPopup>(), "Compare fonts");
            await Tap(session, Save);
            // The row is kept so later checks can watch its description, status and member_id
            // change.
            JObject stored = await Stored(session, "subtasks", "description", "Compare fonts");

            // Reopening reloads the card; the work view model of the new page is kept to run its
            // commands directly.
            var work = (CardWorkViewModel)AppSession.Find<CardWorkPage>(await Reopen(session, Fonts, 1)).Single().BindingContext;
            await Tap(session, "Compare fonts");
            Write(await session.WaitFor<CardSubtaskDescriptionPopup>(), "Compare two fonts");
            await Tap(session, Save);
            await Saved(session, () => (string)stored["description"] == "Compare two fonts", "the new description");

            work.OpenSubtaskStatusPopupCommand.Execute(work.Subtasks[0]);
            await session.WaitFor<LookupCardSubtaskStatusPopup>();
            await Tap(session, "Done");
            // Tapping "Done" is expected to store status 2.
            await Saved(session, () => (int)stored["status"] == 2, "the status");

            work.OpenSubtaskAssignMemberPopupCommand.Execute(work.Subtasks[0]);
            await session.WaitFor<LookupCardSubtaskAssignMemberPopup>();
            await Tap(session, "Bob Tremblay");
            // Tapping "Bob Tremblay" is expected to store member_id 101.
            await Saved(session, () => (int?)stored["member_id"] == 101, "the member");

            // Alerts shown from here on are answered yes, so the deletion started by the glyph
            // label below goes through.
            HostPlatform.AlertAnswer = true;
            work.OpenSubtaskDescriptionFromItemPopupCommand.Execute(work.Subtasks[0]);
            await session.WaitFor<CardSubtaskDescriptionPopup>();
            await Tap(session, "\uE872");
            await Saved(session, () => session.Server.Store["subtasks"].Count == 0, "the deletion");
        });

        [Fact]
        public void A_checklist_is_added_renamed_filled_ticked_and_emptied() => AppSession.Run(async session =>
        {
            await OpenCard(session, Fonts, 1);
            await Tap(session, AppStrings.CardEdit_AddChecklist);
            Write(await session.WaitFor<CardChecklistDescriptionPopup>(), "Fonts");
            await Tap(session, Save);
            JObject checklist = await Stored(session, "checklists", "title", "Fonts");

            // Reopening makes the new checklist appear on the page.
            await Reopen(session, Fonts, 1);
            await Tap(session, "Fonts");
            Write(await session.WaitFor<CardChecklistDescriptionPopup>(), "Typefaces");
            await Tap(session, Save);
            await Saved(session, () => (string)checklist["title"] == "Typefaces", "the new title");
            // Before each add, the card page must be on top again, since the previous item's popup
            // has to close before the add label can be found.
            foreach (string title in new[] { "Serif", "Sans" })
            {
                await session.WaitFor<CardTabbedPage>();
                await Tap(session, AppStrings.CardEdit_AddChecklistItem);
                Write(await session.WaitFor<CardChecklistItemDescriptionPopup>(), title);
                await Tap(session, Save);
            }

            JObject serif = await Stored(session, "checklist_items", "title", "Serif"), sans = await Stored(session, "checklist_items", "title", "Sans");
            var page = await Reopen(session, Fonts, 1);
            // "(0/2)" shows that both new items are listed and neither is ticked.
            await session.Until(() => Shows(page, "(0/2)"), "the items");
            ProgressBar progress = AppSession.Find<ProgressBar>(page).Single();
            // The checkbox is picked by its item's title rather than its position, as Serif and
            // Sans may be listed in either order.
            CheckBox box = AppSession.Find<CheckBox>(page).Single(b => ((CardChecklistItemViewModel)b.BindingContext).Title == "Serif");
            var item = (CardChecklistItemViewModel)box.BindingContext;
            int version = item.Version;
            box.IsChecked = true;
            // Waits both for the stored tick and for the item's Version to rise, so the page has
            // taken in the live echo before the counter and progress bar are checked.
            await session.UntilStored(_ => (bool)serif["is_completed"] && item.Version > version, "the tick and its live echo");
            // One of two items ticked: the label reads "(1/2)" and progress is 1/2 = 0.5.
            Assert.Equal((true, 0.5), (Shows(page, "(1/2)"), progress.Progress));
            version = item.Version;
            box.IsChecked = false;
            await session.UntilStored(_ => !(bool)serif["is_completed"] && item.Version > version, "the untick and its live echo");
            Assert.Equal((true, 0.0), (Shows(page, "(0/2)"), progress.Progress));

            await Tap(session, "Sans");
            Write(await session.WaitFor<CardChecklistItemDescriptionPopup>(), "Sans serif");
            await Tap(session, Save);
            await Saved(session, () => (string)sans["title"] == "Sans serif", "the item's new title");
            HostPlatform.AlertAnswer = true;
            await Tap(session, "Serif");
            await session.WaitFor<CardChecklistItemDescriptionPopup>();
            await Tap(session, "\uE872");
            // Deleting Serif leaves one item, Sans, in this checklist.
            await Saved(session, () => session.Server.Store["checklist_items"].Count(i => (int)i["checklist_id"] == (int)checklist["id"]) == 1, "the item's deletion");
            await Tap(session, "Typefaces");
            await session.WaitFor<CardChecklistDescriptionPopup>();
            await Tap(session, "\uE872");
            // Deleting the checklist is expected to take its remaining item with it.
            await Saved(session, () => !session.Server.Store["checklists"].Contains(checklist) && !session.Server.Store["checklist_items"].Contains(sans), "the checklist's deletion");
        });

        [Fact]
        public void A_comment_is_sent_edited_and_deleted_among_the_card_comments() => AppSession.Run(async session =>
        {
            // Tab 3 is the comments tab, where "Two fonts at most" is a seeded comment on the
            // card.
            var page = await OpenCard(session, Fonts, 3);
            await session.Until(() => Shows(page, "Two fonts at most"), "the card's comment");
            var chat = AppSession.Find<SfChat>(page).Single();
            chat.Editor.Text = "Keep Inter";
            // SendCompleted runs the chat's send as the keyboard's send key would.
            chat.Editor.SendCompleted();
            JObject note = await Stored(session, "notes", "raw_content", "Keep Inter");
            // The note is expected to be stored as alice's, with user_company_id 100.
            Assert.Equal(100, (int)note["user_company_id"]);
            // The editor being cleared to null shows the send finished on the page.
            await session.Until(() => chat.Editor.Text == null, "the cleared editor");

            await Reopen(session, Fonts, 3);
            await Tap(session, "Keep Inter");
            Write(await session.WaitFor<CardNoteDescriptionPopup>(), "Keep Inter and Lora");
            await Tap(session, Save);
            await Saved(session, () => (string)note["raw_content"] == "Keep Inter and Lora", "the edited comment");

            HostPlatform.AlertAnswer = true;
            await Tap(session, "Keep Inter and Lora");
            await session.WaitFor<CardNoteDescriptionPopup>();
            await Tap(session, "\uE872");
            await Saved(session, () => !session.Server.Store["notes"].Contains(note), "the deletion");
        });

        [Fact]
        public void Back_from_sleep_the_comments_tab_lists_each_comment_once_with_those_written_meanwhile() => AppSession.Run(async session =>
        {
            var page = await OpenCard(session, Fonts, 3);
            await session.Until(() => Shows(page, "Two fonts at most"), "the card's comment");
            var comments = (CardNoteViewModel)AppSession.Find<CardCommentPage>(page).Single().BindingContext;

            // The note is added while the app sleeps, so only the resume can bring it in.
            session.App.SendSleep();
            session.Server.Store.Add("notes", new JObject
            {
                ["organization_id"] = 10, ["project_board_task_id"] = 802, ["user_company_id"] = 101,
                ["creation_date"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ"), ["content"] = "<p>Lora for headings</p>", ["raw_content"] = "Lora for headings",
            });
            session.App.SendResume();

            await session.Until(() => Shows(page, "Lora for headings"), "the comment written meanwhile");
            // Resume must add the new note without listing the existing ones a second time.
            Assert.Single(comments.Messages.Cast<NoteViewModel>(), note => note.Text == "Two fonts at most");
        });

        [Fact]
        public void Back_from_sleep_a_card_page_left_before_whose_card_is_gone_leaves_the_open_card_alone() => AppSession.Run(async session =>
        {
            // Another card's page is opened and left first, so it is still around when its card is
            // deleted.
            await OpenCard(session, "Set up the API", 0);
            await session.App.MainPage.Navigation.PopAsync();
            var page = await TapCard(session, Fonts, 3);
            await session.Until(() => Shows(page, "Two fonts at most"), "the card's comment");

            session.App.SendSleep();
            // Card 801 is deleted while the app sleeps; the card open in front is Fonts, which the
            // test expects to stay open.
            session.Server.Store.Delete("cards", session.Server.Store.Get("cards", 801));
            session.Server.Store.Add("notes", new JObject { ["organization_id"] = 10, ["project_board_task_id"] = 802, ["user_company_id"] = 101, ["content"] = "Lora", ["raw_content"] = "Lora", ["creation_date"] = "2026-12-02T10:00:00Z" });
            session.App.SendResume();

            await session.Until(() => Shows(page, "Lora"), "the comment written meanwhile");
            // The pause gives any late navigation from the resume time to happen before the page
            // on top is compared.
            await Task.Delay(300);
            Assert.Same(page, session.Page);
        });

        [Fact]
        public void Another_members_comment_does_not_open_for_editing() => AppSession.Run(async session =>
        {
            // The note belongs to user 101, not to alice, and is added before sign-in so the card
            // loads with it.
            session.Server.Store.Add("notes", new JObject { ["organization_id"] = 10, ["project_board_task_id"] = 802, ["user_company_id"] = 101, ["content"] = "Bold headings", ["raw_content"] = "Bold headings", ["creation_date"] = "2026-12-02T10:00:00Z" });
            await OpenCard(session, Fonts, 3);
            await Tap(session, "Bold headings");
            // A popup would open asynchronously, so the test waits before checking that the card
            // page is still on top.
            await Task.Delay(200);
            Assert.IsType<CardTabbedPage>(session.Page);
        });

        [Fact]
        public void Attachments_are_uploaded_refused_over_the_limit_opened_downloaded_renamed_and_deleted() => AppSession.Run(async session =>
        {
            var page = await OpenCard(session, Fonts, 4);
            var attachments = (CardAttachmentViewModel)AppSession.Find<CardAttachmentPage>(page).Single().BindingContext;
            // Each picker or camera hands over the next file set on it once; the three uploads use
            // sizes 300, 200 and 100.
            CrossFilePicker.Current.NextFilePath = DeviceFile("brief.pdf", 300);
            await attachments.AddAttachmentFromFileCommand.ExecuteAsync();
            CrossMedia.Current.NextPickPath = DeviceFile("hero.png", 200);
            await attachments.AddAttachmentFromGalleryCommand.ExecuteAsync();
            CrossMedia.Current.NextPhotoPath = DeviceFile("board.jpg", 100);
            await attachments.AddAttachmentFromCameraCommand.ExecuteAsync();
            // Toasts are counted from here so only those raised by the large file are searched.
            int toasts = HostToast.Messages.Count;
            // This file is expected to be refused with the size-error toast, so the store keeps
            // only the first three files, in upload order.
            CrossFilePicker.Current.NextFilePath = DeviceFile("film.mov", 10485761);
            await attachments.AddAttachmentFromFileCommand.ExecuteAsync();
            await session.Until(() => HostToast.Messages.Skip(toasts).Contains(AppStrings.Attachement_AuthorizedFileSizeError), "the refusal");
            Assert.Equal(new[] { "brief.pdf", "hero.png", "board.jpg" }, session.Server.Store["attachments"].Select(a => (string)a["file_name"]));

            // The uploads' live events come first: one that lands after the refresh's reload lists its file twice.
            await session.Until(() => attachments.Attachments.Count == 3, "the uploads' live events");
            // The refresh view's command reloads the attachment list.
            AppSession.Find<RefreshView>(page).Single().Command.Execute(null);
            await session.Until(() => session.Screen.Contains("[Label] board.jpg"), "the uploads");
            await attachments.OpenAttachmentCommand.ExecuteAsync(attachments.Attachments.Single(a => a.FileName == "hero.png"));
            var image = (UriImageSource)AppSession.Find<SfImageEditor>(await session.WaitFor<CardAttachementImagePopup>()).Single().Source;
            // The image popup's source is fetched over HTTP; its 200 bytes match hero.png.
            Assert.Equal(200, (await new HttpClient().GetByteArrayAsync(image.Uri)).Length);
            // Tapping this glyph's label leaves the image popup, as the wait for the card page
            // below confirms.
            await Tap(session, "\uE5C4");
            await session.WaitFor<CardTabbedPage>();
            toasts = HostToast.Messages.Count;
            await attachments.OpenAttachmentCommand.ExecuteAsync(attachments.Attachments.Single(a => a.FileName == "brief.pdf"));
            // Opening a non-image downloads it to a "Lanrinex" folder under DataFolder; its bytes
            // must equal the device file.
            string downloaded = Path.Combine(HostPlatform.DataFolder, "Lanrinex", "brief.pdf");
            await session.Until(() => HostToast.Messages.Skip(toasts).Contains(AppStrings.CardEdit_DownloadAttachmentEnded), "the download");
            Assert.Equal(File.ReadAllBytes(Path.Combine(HostPlatform.DataFolder, "device", "brief.pdf")), File.ReadAllBytes(downloaded));

            attachments.EditAttachmentCommand.Execute(attachments.Attachments.Single(a => a.FileName == "board.jpg"));
            Write(await session.WaitFor<CardAttachmentDescriptionPopup>(), "Whiteboard");
            await Tap(session, Save);
            await session.Until(() => session.Screen.Contains("[Label] Whiteboard"), "the new name");
            // board.jpg was the third upload, so it is the last stored row.
            Assert.Equal("Whiteboard", (string)session.Server.Store["attachments"].Last()["display_name"]);
            HostPlatform.AlertAnswer = true;
            await attachments.DeleteAttachmentCommand.ExecuteAsync(attachments.Attachments.Single(a => a.FileName == "brief.pdf"));
            // The delete command is awaited, so by now the screen and the store must both have
            // dropped brief.pdf.
            Assert.DoesNotContain("brief.pdf", session.Screen);
            Assert.Equal(2, session.Server.Store["attachments"].Count);
        });

        [Fact]
        public void Files_over_the_hard_cap_or_the_remaining_storage_are_refused_with_their_own_message() => AppSession.Run(async session =>
        {
            // Used storage is set 500 bytes under 104,857,600 before the app loads the
            // organization.
            session.Server.Store.Get("organizations", 10)["attachment_storage_information"]["used_storage_space"] = 104857600 - 500;
            var page = await OpenCard(session, Fonts, 4);
            var attachments = (CardAttachmentViewModel)AppSession.Find<CardAttachmentPage>(page).Single().BindingContext;
            int toasts = HostToast.Messages.Count;
            // This 25,000,000-byte file is expected to be refused with the max-size message.
            CrossFilePicker.Current.NextFilePath = DeviceFile("scan.tif", 25000000);
            await attachments.AddAttachmentFromFileCommand.ExecuteAsync();
            // This 1000-byte file is expected to be refused with the remaining-storage message.
            CrossFilePicker.Current.NextFilePath = DeviceFile("notes.txt", 1000);
            await attachments.AddAttachmentFromFileCommand.ExecuteAsync();

            await session.Until(() => HostToast.Messages.Skip(toasts).Contains(AppStrings.Attachement_RemaningStorageError), "the refusals");
            Assert.Contains(AppStrings.Attachement_MaxFilesizeError, HostToast.Messages.Skip(toasts));
            // Neither refused file reaches the server.
            Assert.Empty(session.Server.Store["attachments"]);
        });

        [Fact]
        public void Card_time_entries_are_added_listed_edited_and_deleted() => AppSession.Run(async session =>
        {
            var page = await OpenCard(session, Fonts, 2);
            // The tab's only ImageButton opens the popup for a new entry.
            AppSession.Find<ImageButton>(page).Single().Command.Execute(null);
            await session.WaitFor<CardTimeEntryEditPopup>();
            // 1 h 30 min is stored as 1×60 + 30 = 90 minutes.
            await PickDuration(session, new TimeSpan(1, 30, 0));
            // Saving the entry uses the popup's button, not a label.
            session.Tap(Save);
            // The entry is found by its card's task id; the cast to string turns the stored number
            // into "802".
            JObject entry = await Stored(session, "time_entries", "project_board_task_id", "802");
            Assert.Equal(90, (int)entry["minutes"]);

            // Reopening shows the saved entry, listed under alice's name.
            var time = (CardTimeEntryViewModel)AppSession.Find<CardTimeEntryPage>(await Reopen(session, Fonts, 2)).Single().BindingContext;
            await session.Until(() => session.Screen.Contains("[Label] Alice Martin"), "the entry");
            await time.SelectTimeEntryCommand.ExecuteAsync(time.TimeEntries.Single());
            await session.WaitFor<CardTimeEntryEditPopup>();
            await PickDuration(session, new TimeSpan(2, 0, 0));
            session.Tap(Save);
            await Saved(session, () => (int)entry["minutes"] == 120, "the edited entry");

            HostPlatform.AlertAnswer = true;
            await time.DeleteTimeEntryCommand.ExecuteAsync(time.TimeEntries.Single());
            Assert.Empty(session.Server.Store["time_entries"]);
        });

        [Fact]
        public void An_earlier_days_entry_keeps_its_day_when_its_start_time_is_changed() => AppSession.Run(async session =>
        {
            // The organization and entry are changed before the app starts, which is why this test
            // passes start: false.
            session.Server.Store.Get("organizations", 10)["time_tracking_type"] = 1;
            // Starts three days ago at 09:00; the entry runs one hour, to 10:00.
            DateTime start = DateTime.Today.AddDays(-3).AddHours(9);
            JObject entry = session.Server.Store.Add("time_entries", new JObject
            {
                ["organization_id"] = 10, ["member_id"] = 100, ["project_id"] = 300, ["project_board_id"] = 600, ["project_board_task_id"] = 802,
                ["minutes"] = 60, ["billable_minutes"] = 60, ["working_date"] = start.Date.ToString("s"),
                ["start_time"] = start.ToString("s"), ["end_time"] = start.AddHours(1).ToString("s"), ["creation_date"] = start.ToString("s"),
            });
            session.Start();
            var time = (CardTimeEntryViewModel)AppSession.Find<CardTimeEntryPage>(await OpenCard(session, Fonts, 2)).Single().BindingContext;
            await session.Until(() => time.TimeEntries.Count == 1 && !time.IsBusy, "the entry");

            await time.SelectTimeEntryCommand.ExecuteAsync(time.TimeEntries.Single());
            var edit = (CardEditTimeEntryViewModel)(await session.WaitFor<CardTimeEntryEditPopup>()).BindingContext;
            // "09:00" is the start time the popup shows.
            await Tap(session, "09:00");
            AppSession.Find<SfTimePicker>(await session.WaitFor<TimePickerPopup>()).Single().Time = new TimeSpan(8, 0, 0);
            await Tap(session, Save);
            await session.WaitFor<CardTimeEntryEditPopup>();
            // The end stays at 10:00, so a start of 08:00 gives 2 h.
            Assert.Equal(TimeSpan.FromHours(2), edit.Duration);
            session.Tap(Save);

            // Expects 120 minutes and a start one hour earlier on the same earlier day, in the "s"
            // format used to seed it.
            await Saved(session, () => (int)entry["minutes"] == 120 && (string)entry["start_time"] == start.AddHours(-1).ToString("s"), "the entry from eight");
        }, start: false);

        [Fact]
        public void A_blank_subtask_description_is_refused_and_the_popup_stays_open() => AppSession.Run(async session =>
        {
            session.Server.Store.Add("subtasks", new JObject { ["organization_id"] = 10, ["project_board_task_id"] = 802, ["description"] = "Compare fonts", ["status"] = 0 });
            await OpenCard(session, Fonts, 1);
            await Tap(session, "Compare fonts");
            // A single space counts as blank.
            Write(await session.WaitFor<CardSubtaskDescriptionPopup>(), " ");
            int toasts = HostToast.Messages.Count;
            await Tap(session, Save);

            // The expected toast is the formatted message with the subtask module name inserted
            // and a newline added.
            string refused = string.Format(AppStrings.Snackbar_Cannot_Update_Description_Message, AppStrings.Label_Module_Subtask) + "\n";
            await session.Until(() => HostToast.Messages.Skip(toasts).Contains(refused), "the refusal");
            Assert.Equal("Compare fonts", (string)session.Server.Store["subtasks"].Single()["description"]);
            // After the refusal, the stored description is unchanged and the popup stays on top.
            Assert.IsType<CardSubtaskDescriptionPopup>(session.Page);
        });
    }
}
