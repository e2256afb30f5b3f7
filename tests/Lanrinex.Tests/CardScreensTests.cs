using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Lanrinex.DataTransferObjects;
using Lanrinex.Host;
using Lanrinex.Resources;
using Lanrinex.Services;
using Lanrinex.Services.Interfaces;
using Lanrinex.ViewModels;
using Lanrinex.ViewModels.Cards;
using Lanrinex.Views;
using LanrinexApi;
using Newtonsoft.Json.Linq;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using SelectionChangedEventArgs = Syncfusion.XForms.TabView.SelectionChangedEventArgs;
using Xamarin.Forms;
using Xunit;

namespace Lanrinex.Tests
{
    /// <summary>
    /// The card tabs, their subtask popups and the time entry page, worked as a user would against
    /// the stand-in server, signed in as alice of Acme Studio. Card 800 has the checklist
    /// "Sections" with "Hero" done and "Pricing" open.
    /// </summary>
    public class CardScreensTests
    {
        static T Resolve<T>() => App.GetContainer().Resolve<T>();

        static PopupPage TopPopup => PopupNavigation.Instance.PopupStack.LastOrDefault();

        static IEnumerable<Element> Descendants(Element element) =>
            ((IElementController)element).LogicalChildren.SelectMany(child => new[] { child }.Concat(Descendants(child)));

        /// <summary>
        /// The work tab of card 800 once the card page has selected it, as the tab view does.
        /// </summary>
        static async Task<CardWorkPage> OpenWorkTab(AppSession session)
        {
            var card = new CardEditViewModel(800, Resolve<ICardService>(), Resolve<ITimerService>(), Resolve<IAttachmentService>(), Resolve<INavigationService>());
            var work = new CardWorkPage();
            card.TabSelectionChangedCommand.Execute(new SelectionChangedEventArgs { Index = 1 });
            await session.Until(() => ((CardWorkViewModel)work.BindingContext).Checklists.Count > 0, "the checklists");
            return work;
        }

        static JObject Stored(AppSession session, string table, string property, string value) =>
            session.Server.Store[table].FirstOrDefault(row => (string)row[property] == value);

        [Fact]
        public void Card_tabs_and_time_entry_page_open_with_their_view_models() => AppSession.Run(async session =>
        {
            await session.SignIn("alice", "alice-pass");
            await session.WaitFor<TimerTabbedPage>();
            await Resolve<INavigationService>().NavigateToPage(TargetPage.TimeEntry, true, new TimeEntryDTO());

            Assert.IsType<TimeEntryEditViewModel>(((TimeEntryPage)HostPlatform.CurrentPage).BindingContext);
            Assert.IsType<CardInformationViewModel>(new CardInformationPage().BindingContext);
            Assert.IsType<CardWorkViewModel>(new CardWorkPage().BindingContext);
            Assert.IsType<CardAttachmentViewModel>(new CardAttachmentPage().BindingContext);
        });

        [Fact]
        public void Ticking_a_checklist_item_on_the_work_tab_saves_it() => AppSession.Run(async session =>
        {
            await session.SignIn("alice", "alice-pass");
            await session.WaitFor<TimerTabbedPage>();
            var work = await OpenWorkTab(session);

            var pricing = Descendants(work).OfType<CheckBox>().Single(box => ((CardChecklistItemViewModel)box.BindingContext).Title == "Pricing");
            pricing.IsChecked = true;

            await session.Until(() => (bool)Stored(session, "checklist_items", "title", "Pricing")["is_completed"], "the saved tick");
        });

        [Fact]
        public void Adding_a_subtask_saves_it_and_closes_its_popup() => AppSession.Run(async session =>
        {
            await session.SignIn("alice", "alice-pass");
            await session.WaitFor<TimerTabbedPage>();
            var work = (CardWorkViewModel)(await OpenWorkTab(session)).BindingContext;
            int popups = PopupNavigation.Instance.PopupStack.Count;

            work.OpenSubtaskDescriptionPopupCommand.Execute(null);
            var subtask = (CardEditSubtaskDescriptionViewModel)TopPopup.BindingContext;
            Assert.True(subtask.IsNewSubtask);
            subtask.Description = "<p>Pick the hero image</p>";
            await subtask.SaveNewSubtaskPopupCommand.ExecuteAsync();

            Assert.Equal(800, (int)Stored(session, "subtasks", "description", "<p>Pick the hero image</p>")["project_board_task_id"]);
            Assert.Equal(popups, PopupNavigation.Instance.PopupStack.Count);
        });

        [Fact]
        public void Picking_a_status_saves_it_on_the_subtask() => AppSession.Run(async session =>
        {
            await session.SignIn("alice", "alice-pass");
            await session.WaitFor<TimerTabbedPage>();
            await Resolve<ISubtaskService>().Create(800, "Compare fonts", "Compare fonts");
            var work = (CardWorkViewModel)(await OpenWorkTab(session)).BindingContext;
            await session.Until(() => work.Subtasks.Count == 1, "the subtask");
            int popups = PopupNavigation.Instance.PopupStack.Count;

            work.OpenSubtaskStatusPopupCommand.Execute(work.Subtasks[0]);
            var status = (CardEditSubtaskStatusViewModel)TopPopup.BindingContext;
            await status.SubtaskStatusSelectedCommand.ExecuteAsync(status.SubtaskStatus.Single(s => s.Name == "Done"));

            Assert.Equal(2, (int)Stored(session, "subtasks", "description", "Compare fonts")["status"]);
            Assert.Equal(popups, PopupNavigation.Instance.PopupStack.Count);
        });

        [Fact]
        public void A_blank_subtask_description_is_refused_and_the_popup_stays_open() => AppSession.Run(async session =>
        {
            await session.SignIn("alice", "alice-pass");
            await session.WaitFor<TimerTabbedPage>();
            var subtask = (await Resolve<ISubtaskService>().Create(800, "Compare fonts", "Compare fonts")).Value;
            int toasts = HostToast.Messages.Count;
            await Resolve<INavigationService>().DisplayPopup(TargetPopup.CardSubtaskDescription, new CardSubtaskViewModel(800) { ID = subtask.ID, Description = subtask.Description });

            var edit = (CardEditSubtaskDescriptionViewModel)TopPopup.BindingContext;
            edit.Description = " ";
            await edit.SaveEditSubtaskPopupCommand.ExecuteAsync();

            Assert.Contains(string.Format(AppStrings.Snackbar_Cannot_Update_Description_Message, AppStrings.Label_Module_Subtask) + "\n", HostToast.Messages.Skip(toasts));
            Assert.Equal("Compare fonts", (string)Stored(session, "subtasks", "id", subtask.ID.ToString())["description"]);
            Assert.Same(edit, TopPopup.BindingContext);
        });
    }
}
