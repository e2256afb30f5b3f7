/*
 * Drives the whole app through AppSession.Run, which gives each test a session holding the running
 * app, its current page and a server whose store the tests edit directly between steps. Each test
 * signs in or taps controls by their visible text, then waits with WaitFor or Until for the page
 * or state the start routing should reach. Fixed delays appear only where a test checks that
 * nothing changes. Push registration is read back from the server's installation record for the
 * host device; the tests expect its single tag to be the current user company id, or "-1" after
 * logout, with pushes off, or for a member of an expired account. Restart starts the app again,
 * and the tests expect both the signed-in session and the server's store to survive it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Lanrinex.Host;
using Lanrinex.Models;
using Lanrinex.Resources;
using Lanrinex.Support;
using Lanrinex.ViewModels;
using Lanrinex.Views;
using LanrinexApi;
using Newtonsoft.Json.Linq;
using Xamarin.Auth.Presenters;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace Lanrinex.Tests
{
    /// <summary>
    /// Start routing, sign-in, organizations, expired plans, logout, settings and the app link, worked from the app's
    /// start against the stand-in server.
    /// </summary>
    public class AccountTests
    {
        /// <summary>
        /// Reads the tags of the installation stored under "lanrinex-host" inside a server read; it
        /// gives null before the device has registered, so callers can keep polling.
        /// </summary>
        static JToken Tags(AppSession session) =>
            session.Server.Read(store => store.Installations.TryGetValue("lanrinex-host", out JObject installation) ? installation["tags"] : null);

        /// <summary>
        /// With no installation yet the null-conditional gives null and the comparison is false, so
        /// Until keeps waiting instead of failing; Single expects exactly one tag.
        /// </summary>
        static Task Registered(AppSession session, string tag) =>
            session.Until(() => (string)Tags(session)?.Single() == tag, "the device registered with tag " + tag);

        /// <summary>
        /// The casts assume the app's main page is a NavigationPage currently showing MainPage;
        /// either cast throws otherwise.
        /// </summary>
        static MainPage Main(AppSession session) => (MainPage)((NavigationPage)session.App.MainPage).CurrentPage;

        /// <summary>
        /// Waits for the timer page, then for the menu to have items, because Single over an empty
        /// list would throw; selecting the Settings entry should then navigate to SettingPage.
        /// </summary>
        static async Task<SettingPage> OpenSettings(AppSession session)
        {
            await session.WaitFor<TimerTabbedPage>();
            var menu = (MenuViewModel)Main(session).Master.BindingContext;
            await session.Until(() => menu.MenuItems.Count > 0, "the menu");
            menu.SelectMenuCommand.Execute(menu.MenuItems.Single(item => item.Type == MenuItemType.Settings));
            return await session.WaitFor<SettingPage>();
        }

        [Fact]
        public void A_stored_session_reloads_its_organization_and_a_changed_plan_goes_back_to_login() => AppSession.Run(async session =>
        {
            await session.SignIn("alice", "alice-pass");
            await session.WaitFor<TimerTabbedPage>();
            // The test relies on Store.Get returning the stored object itself, so the rename and
            // the preference change here, and the plan change below, reach the server without any
            // write-back.
            JObject acme = session.Server.Store.Get("organizations", 10);
            acme["name"] = "Acme Studio Ltd";
            session.Server.Store.Get("preferences", 900)["workspace_view_display_type"] = 1;

            // The restart must reuse the stored session without a new sign-in, yet reload the
            // renamed organization and the changed preference (1 is expected to come back as
            // WorkspaceViewType.Project).
            session.Restart();
            await session.WaitFor<TimerTabbedPage>();
            Assert.Equal("Acme Studio Ltd", LanrinexHelper.GetCurrentCompany().Name);
            Assert.Equal(UserCompanyPreference.WorkspaceViewType.Project, LanrinexHelper.GetCurrentUserCompanyPreferences().WorkspaceView);

            // With subscription_plan set to 3, the next restart is expected to route the stored
            // session to LoginPage rather than the timer page.
            acme["subscription_information"]["subscription_plan"] = 3;
            session.Restart();
            await session.WaitFor<LoginPage>();

            // The second restart checks that Carol's stored session is routed to TrialExpiredPage
            // again, not only right after sign-in.
            await session.SignIn("carol", "carol-pass");
            await session.WaitFor<TrialExpiredPage>();
            session.Restart();
            await session.WaitFor<TrialExpiredPage>();
        });

        [Fact]
        public void Password_login_shows_a_wrong_password_and_opens_the_last_used_organization() => AppSession.Run(async session =>
        {
            // HostToast.Messages is static, so it is cleared first so that only this test's toasts
            // can satisfy the wait.
            HostToast.Messages.Clear();
            await session.SignIn("alice", "wrong");
            await session.Until(() => HostToast.Messages.Any(m => m.Contains("The user name or password is incorrect.")), "the error");
            Assert.IsType<LoginPage>(session.Page);

            // Only the password is retyped, so the retry relies on the user name still being in
            // its entry after the failed attempt.
            session.Type("entry_password", "alice-pass");
            session.Tap(AppStrings.Signin);
            await session.WaitFor<TimerTabbedPage>();
            // Alice is expected to skip the organization list: her last used membership, user
            // company 100, opens directly and its id becomes the push tag.
            Assert.Equal(100, LanrinexHelper.GetCurrentUser().UserCompanyId);
            await Registered(session, "100");
        });

        [Fact]
        public void A_member_of_an_expired_account_stays_off_pushes_and_can_only_switch_account() => AppSession.Run(async session =>
        {
            // Alice's session, with push on, is sent back to login by a changed plan and stays stored.
            await session.SignIn("alice", "alice-pass");
            await session.WaitFor<TimerTabbedPage>();
            session.Server.Store.Get("organizations", 10)["subscription_information"]["subscription_plan"] = 3;
            session.Restart();

            await session.SignIn("dave", "dave-pass");
            await session.WaitFor<AccountExpiredMemberPage>();
            // There is no event to wait for here, so 500 ms gives registration time to settle
            // before the tag is read.
            await Task.Delay(500);
            Assert.Equal("-1", (string)Tags(session).Single());
            Assert.DoesNotContain(AppStrings.AccountExpired_SwitchOrganization, session.Screen);

            session.Tap(AppStrings.AccountExpired_SignInDifferentAccount);
            await session.WaitFor<LoginPage>();
            // Choosing another account must also clear the stored login, not only navigate.
            Assert.False(LanrinexHelper.IsLogged());
        });

        [Fact]
        public void Google_login_cancelled_stays_and_a_known_id_token_signs_in() => AppSession.Run(async session =>
        {
            // With NextIdToken unset, the presenter completes as cancelled, so after 200 ms the
            // app must still be on LoginPage.
            await session.WaitFor<LoginPage>();
            session.Tap(AppStrings.UseGoogleAccount);
            await Task.Delay(200);
            Assert.IsType<LoginPage>(session.Page);

            // The presenter uses the token once, so only this second tap signs in, as the user the
            // server links to this token.
            OAuthLoginPresenter.NextIdToken = "google-id-token-alice";
            session.Tap(AppStrings.UseGoogleAccount);
            await session.WaitFor<TimerTabbedPage>();
            Assert.Equal("alice", LanrinexHelper.GetCurrentUser().Username);
        });

        [Fact]
        public void The_organizations_page_pages_refreshes_and_opens_only_an_active_organization() => AppSession.Run(async session =>
        {
            Store store = session.Server.Store;
            // With no last activity date on user 1's memberships, sign-in is expected to stop at
            // CompaniesPage instead of opening an organization directly.
            store["members"].Where(m => (int)m["user_id"] == 1).ToList().ForEach(m => m["last_activity_date"] = null);
            for (int i = 0; i < 20; i++)
            {
                // Adds 20 active branches that copy organization 10's subscription and storage
                // blocks; together with the existing memberships this gives 22 organizations, of
                // which the first page loads 20.
                JObject branch = store.Add("organizations", new JObject { ["guid"] = Guid.NewGuid().ToString(), ["name"] = $"Branch {i:00}", ["status"] = 0 });
                branch["subscription_information"] = store.Get("organizations", 10)["subscription_information"].DeepClone();
                branch["attachment_storage_information"] = store.Get("organizations", 10)["attachment_storage_information"].DeepClone();
                store.Add("members", new JObject { ["organization_id"] = branch["id"], ["user_id"] = 1 });
            }

            await session.SignIn("alice", "alice-pass");
            var companies = (CompaniesViewModel)(await session.WaitFor<CompaniesPage>()).BindingContext;
            await session.Until(() => companies.Companies.Count == 20, "the first page");
            ((System.Windows.Input.ICommand)companies.ThresholdReachedCommand).Execute(null);
            await session.Until(() => companies.Companies.Count == 22, "the second page");
            // Old Account Inc is listed but must not be selectable.
            Assert.False(companies.SelectCompanyCommand.CanExecute(companies.Companies.Single(c => c.Name == "Old Account Inc")));
            // Refreshing drops back to the first page, so 22 loaded items become 20 again.
            companies.RefreshCompaniesCommand.Execute(null);
            await session.Until(() => companies.Companies.Count == 20, "the first page again");

            companies.SelectCompanyCommand.Execute(companies.Companies.Single(c => c.Name == "Acme Studio"));
            await session.WaitFor<TimerTabbedPage>();
            await Registered(session, "100");
            Company acme = LanrinexHelper.GetCurrentCompany();
            // Opening Acme Studio is expected to give the current user every role flag, as owner
            // and admin.
            Assert.True(acme.IsOwned && acme.IsAdmin && acme.IsAtLeastRegularMember && acme.IsAtLeastProjectManager);
        });

        [Fact]
        public void Trial_expired_switches_to_the_free_plan_once_confirmed() => AppSession.Run(async session =>
        {
            await session.SignIn("carol", "carol-pass");
            await session.WaitFor<TrialExpiredPage>();
            // The first tap is expected to be declined at the confirmation alert, leaving the page
            // and organization 11's is_free flag unchanged.
            session.Tap(AppStrings.AccountExpired_SwitchToFree);
            await Task.Delay(300);
            Assert.IsType<TrialExpiredPage>(session.Page);
            Assert.False((bool)session.Server.Store.Get("organizations", 11)["subscription_information"]["is_free"]);

            // With the alert answered yes, the switch writes is_free on organization 11 and the
            // app moves on to the workspace.
            HostPlatform.AlertAnswer = true;
            session.Tap(AppStrings.AccountExpired_SwitchToFree);
            await session.WaitFor<WorkspacePage>();
            Assert.True((bool)session.Server.Store.Get("organizations", 11)["subscription_information"]["is_free"]);
        });

        [Fact]
        public void Trial_expired_signs_in_with_another_account() => AppSession.Run(async session =>
        {
            await session.SignIn("carol", "carol-pass");
            await session.WaitFor<TrialExpiredPage>();
            session.Tap(AppStrings.AccountExpired_SignInDifferentAccount);
            await session.WaitFor<LoginPage>();
            Assert.False(LanrinexHelper.IsLogged());
        });

        [Fact]
        public void Account_expired_admin_switches_organization() => AppSession.Run(async session =>
        {
            // A later last activity date makes membership 103 the most recent one, so sign-in is
            // expected to open its organization, where Alice is an admin of an expired account.
            session.Server.Store.Get("members", 103)["last_activity_date"] = "2030-01-01T00:00:00";
            await session.SignIn("alice", "alice-pass");
            await session.WaitFor<AccountExpiredAdminPage>();
            session.Tap(AppStrings.AccountExpired_SwitchOrganization);
            await session.WaitFor<CompaniesPage>();
        });

        [Fact]
        public void Logout_from_settings_clears_the_session_and_the_device_tag() => AppSession.Run(async session =>
        {
            await session.SignIn("alice", "alice-pass");
            var settings = (SettingViewModel)(await OpenSettings(session)).BindingContext;
            // Waiting for the "100" tag first means the change to "-1" after logout can really be
            // observed.
            await Registered(session, "100");
            settings.GoToLogoutOptionCommand.Execute(null);
            await session.WaitFor<LoginPage>();
            await Registered(session, "-1");
            Assert.False(LanrinexHelper.IsLogged());
            // A restart after logout must not restore the session.
            session.Restart();
            await session.WaitFor<LoginPage>();
        });

        [Fact]
        public void Settings_save_the_push_preference_and_open_company_links_and_about() => AppSession.Run(async session =>
        {
            await session.SignIn("alice", "alice-pass");
            SettingPage page = await OpenSettings(session);
            var settings = (SettingViewModel)page.BindingContext;
            await Registered(session, "100");
            // Turning the page's only switch off must both drop the tag to "-1" and save
            // is_push_notification_active as false on preference 900.
            AppSession.Find<Switch>(page).Single().IsToggled = false;
            await Registered(session, "-1");
            Assert.False((bool)session.Server.Store.Get("preferences", 900)["is_push_notification_active"]);

            settings.GoToPrivacyPolicyOptionCommand.Execute(null);
            // OpenedUris keeps every call, so Last checks only the link just opened.
            Assert.Equal(AppStrings.PrivacyPolicyURL, Launcher.OpenedUris.Last());
            var menu = (MenuViewModel)Main(session).Master.BindingContext;
            menu.SelectMenuCommand.Execute(menu.MenuItems.Single(item => item.Type == MenuItemType.HelpCenter));
            Assert.Equal(AppStrings.HelpCenterURL, Launcher.OpenedUris.Last());

            settings.GoToAboutOptionCommand.Execute(null);
            await session.WaitFor<AboutPage>();
            // The about page must show the version text built from AppInfo.VersionString.
            Assert.Contains(string.Format(AppStrings.Version, AppInfo.VersionString), session.Screen);
            // Pops the about page before running the switch-company command from settings.
            await session.App.MainPage.Navigation.PopAsync();
            settings.GoToSwitchCompanyOptionCommand.Execute(null);
            await session.WaitFor<CompaniesPage>();
        });

        [Fact]
        public void The_activate_app_link_runs_the_start_routing_again() => AppSession.Run(async session =>
        {
            await session.SignIn("alice", "alice-pass");
            await session.WaitFor<TimerTabbedPage>();
            session.Server.Store.Get("organizations", 10)["subscription_information"]["subscription_plan"] = 3;
            // Raising the activate link while the plan is expired must rerun the start routing and
            // reach LoginPage without a restart.
            session.App.SendOnAppLinkRequestReceived(new Uri("https://apps.lanrinex.com/x/y/Activate"));
            await session.WaitFor<LoginPage>();
        });
    }
}
