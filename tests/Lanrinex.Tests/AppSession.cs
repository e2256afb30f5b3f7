using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Lanrinex.Host;
using LanrinexApi;
using Xamarin.Forms;
using Xunit;

// The app's platform, Application.Current and its container are one per process, as on a phone.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Lanrinex.Tests
{
    /// <summary>
    /// A user's session: the stand-in server in-process on a free loopback port, the host platform pointed at it with an
    /// empty phone store, and the app started as the phone starts it. Pages are worked through their own controls.
    /// </summary>
    public sealed class AppSession : IDisposable
    {
        AppSession()
        {
            Server = ApiServer.Start();
            HostPlatform.DataFolder = Path.Combine(Path.GetTempPath(), "lanrinex-tests", Guid.NewGuid().ToString("N"));
            // A phone starts with no page or view model of an earlier test's app subscribed to the app's messages.
            typeof(MessagingCenter).GetMethod("ClearSubscribers", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Invoke(null, null);
            HostPlatform.Init(Server.BaseAddress);

            // A phone starts with no live connection: the one an earlier test's app left to its server goes first.
            Support.SignalRClient.Disconnect();
            HostPlatform.AlertAnswer = false;
            HostPlatform.ActionSheetAnswer = null;
        }

        /// <summary>
        /// Runs a test on the phone's main thread with a fresh server and an empty phone store; the app is started first
        /// unless the test prepares the store or the server before it starts the app itself.
        /// </summary>
        public static void Run(Func<AppSession, Task> test, bool start = true)
        {
            using var session = new AppSession();
            HostPlatform.Run(() =>
            {
                if (start)
                {
                    session.Start();
                }

                return test(session);
            });
        }

        public ApiServer Server { get; }

        public App App { get; private set; }

        public Page Page => HostPlatform.CurrentPage;

        public string Screen => HostPlatform.Describe(Page);

        public App Start() => App = HostPlatform.Start();

        /// <summary>
        /// The app goes to the background (which stores its Properties) and is started again.
        /// </summary>
        public App Restart()
        {
            App.SendSleep();
            return Start();
        }

        public async Task<T> WaitFor<T>() where T : Page
        {
            await Until(() => Page is T, typeof(T).Name);
            return (T)Page;
        }

        public async Task Until(Func<bool> condition, string what)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed > TimeSpan.FromSeconds(15))
                {
                    throw new Xunit.Sdk.XunitException($"Timed out waiting for {what}. The screen shows:\n{Screen}");
                }

                await Task.Delay(20);
            }
        }

        /// <summary>
        /// Waits for a condition on the stand-in server's store, read under the gate its requests hold.
        /// </summary>
        public Task UntilStored(Func<Store, bool> condition, string what) => Until(() => Server.Read(condition), what);

        public static IEnumerable<T> Find<T>(Element root)
        {
            if (root is T match)
            {
                yield return match;
            }

            foreach (Element child in ((IElementController)root).LogicalChildren.ToList())
            {
                foreach (T found in Find<T>(child))
                {
                    yield return found;
                }
            }
        }

        public void Type(string entryName, string text) => Page.FindByName<InputView>(entryName).Text = text;

        /// <summary>
        /// Taps the button or toolbar item showing this text on the current page.
        /// </summary>
        public void Tap(string text)
        {
            Button button = Find<Button>(Page).FirstOrDefault(b => b.Text == text && b.IsVisible);
            ToolbarItem item = Page.ToolbarItems.FirstOrDefault(t => t.Text == text);
            ICommand command = button?.Command ?? item?.Command ?? throw new Xunit.Sdk.XunitException($"No '{text}' to tap on:\n{Screen}");
            command.Execute(button != null ? button.CommandParameter : item.CommandParameter);
        }

        public async Task SignIn(string userName, string password)
        {
            await WaitFor<Views.LoginPage>();
            Type("entry_username", userName);
            Type("entry_password", password);
            Tap(Resources.AppStrings.Signin);
        }

        public void Dispose()
        {
            Server.Dispose();
            try
            {
                Directory.Delete(HostPlatform.DataFolder, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
