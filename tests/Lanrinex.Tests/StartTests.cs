/*
 * Starts the app with an empty phone store and checks that the login page shows its sign-in button
 * and password field with resource texts, and no raw key names.
 */
using Lanrinex.Resources;
using Lanrinex.Views;
using Xunit;

namespace Lanrinex.Tests
{
    public class StartTests
    {
        [Fact]
        public void With_no_stored_session_the_app_starts_on_the_login_page_with_its_own_texts() => AppSession.Run(async session =>
        {
            await session.WaitFor<LoginPage>();

            string screen = session.Screen;
            Assert.Contains("[Button] " + AppStrings.Signin, screen);
            Assert.Contains("[SfTextInputLayout] " + AppStrings.Password, screen);
            Assert.DoesNotContain("Signin", screen);
            Assert.DoesNotContain("UseGoogleAccount", screen);
        });
    }
}
