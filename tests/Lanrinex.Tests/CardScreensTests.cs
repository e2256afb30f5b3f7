/*
 * Signs in through the login page and waits for the timer tabs. It then checks that four pages get
 * the expected view model as their binding context: the time entry page, reached through the
 * navigation service, and three card pages.
 */
using Autofac;
using Lanrinex.DataTransferObjects;
using Lanrinex.Host;
using Lanrinex.Services;
using Lanrinex.Services.Interfaces;
using Lanrinex.ViewModels;
using Lanrinex.ViewModels.Cards;
using Lanrinex.Views;
using Xunit;

namespace Lanrinex.Tests
{
    /// <summary>
    /// The card tabs and the time entry page open with their view models, signed in as alice of Acme Studio.
    /// </summary>
    public class CardScreensTests
    {
        /// <summary>
        /// The container is one per process, so this is only used after the session has started the
        /// app and signed in.
        /// </summary>
        static T Resolve<T>() => App.GetContainer().Resolve<T>();

        [Fact]
        public void Card_tabs_and_time_entry_page_open_with_their_view_models() => AppSession.Run(async session =>
        {
            await session.SignIn("alice", "alice-pass");
            await session.WaitFor<TimerTabbedPage>();
            await Resolve<INavigationService>().NavigateToPage(TargetPage.TimeEntry, true, new TimeEntryDTO());

            Assert.IsType<TimeEntryEditViewModel>(((TimeEntryPage)HostPlatform.CurrentPage).BindingContext);
            // These three pages are only constructed, not navigated to, so each check rests on the
            // page's constructor setting its own binding context.
            Assert.IsType<CardInformationViewModel>(new CardInformationPage().BindingContext);
            Assert.IsType<CardWorkViewModel>(new CardWorkPage().BindingContext);
            Assert.IsType<CardAttachmentViewModel>(new CardAttachmentPage().BindingContext);
        });
    }
}
