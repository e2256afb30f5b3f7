// Stand-in for the phone's Xamarin.Forms platform (what Forms.Init sets up in the Android head): no screen, the
// caller's thread is the main thread, timers run on System.Threading.Timer, Properties are kept in a file.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Lanrinex.Support;
using Lanrinex.Support.Localization;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using XFDownloadManager;

namespace Lanrinex.Host
{
    /// <summary>
    /// Starts the app as the phone does and tells what its screen shows.
    /// </summary>
    public static class HostPlatform
    {
        static readonly string[] TextProperties = { "Text", "FormattedText", "Placeholder", "Hint", "Detail" };

        /// <summary>
        /// Folder of the stored Properties and of downloads: LANRINEX_HOST_DATA, else one under the user's local app data.
        /// </summary>
        public static string DataFolder { get; set; } = Environment.GetEnvironmentVariable("LANRINEX_HOST_DATA")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Lanrinex.Host");

        /// <summary>
        /// Points the app at the server, sets up the platform and registers the phone's services; may be called again.
        /// </summary>
        public static void Init(string apiUrl)
        {
            LanrinexConfiguration.API_URL = apiUrl;
            LanrinexConfiguration.SIGNALR_URL = Environment.GetEnvironmentVariable("LANRINEX_SIGNALR_URL") ?? apiUrl + "signalR/";

            Device.PlatformServices = new HostPlatformServices();
            Device.Info = new HostDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, HostSystemResources>();
            DependencyService.Register<IDeserializer, HostDeserializer>();

            DependencyService.Register<ILanrinexToast, HostToast>();
            DependencyService.Register<ILocalize, HostLocalize>();
            DependencyService.Register<IDownloader, HostDownloader>();
            Bootstrap.Begin(() => new HostDeviceInstallationService());

            // The user's tap on a dialog: the answers below, printed as the phone would show the dialog.
            MessagingCenter.Unsubscribe<Page, AlertArguments>(Dialogs, "Xamarin.SendAlert");
            MessagingCenter.Subscribe<Page, AlertArguments>(Dialogs, "Xamarin.SendAlert", (page, alert) =>
            {
                Console.WriteLine($"alert: {alert.Title}: {alert.Message} -> {(AlertAnswer ? alert.Accept : alert.Cancel)}");
                alert.SetResult(AlertAnswer);
            });
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(Dialogs, "Xamarin.ShowActionSheet");
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(Dialogs, "Xamarin.ShowActionSheet", (page, sheet) =>
            {
                Console.WriteLine($"action sheet: {string.Join(", ", sheet.Buttons)} -> {ActionSheetAnswer ?? sheet.Cancel}");
                sheet.SetResult(ActionSheetAnswer ?? sheet.Cancel);
            });
        }

        static readonly object Dialogs = new object();

        /// <summary>
        /// Runs the work on the calling thread as the phone's main thread: the app's continuations and main-thread calls
        /// come back to it, one at a time, until the work is done.
        /// </summary>
        public static void Run(Func<Task> work) => MainThread.Run(work);

        /// <summary>
        /// What the user taps on an alert: its accept button (true) or its cancel button (false, the default).
        /// </summary>
        public static bool AlertAnswer { get; set; }

        /// <summary>
        /// The button the user taps on an action sheet; null taps its cancel button.
        /// </summary>
        public static string ActionSheetAnswer { get; set; }

        /// <summary>
        /// Creates the app, with the payload of a tapped push notification if any, and sends it start, as the phone does on launch;
        /// then each main page it shows is shown as the page renderers do: enabled on the platform (its dialogs show) and sent Appearing.
        /// </summary>
        public static App Start(Lanrinex.Models.NotificationMessageData notificationData = null)
        {
            var app = new App(notificationData);
            app.SendStart();
            app.PropertyChanged += (sender, e) => Show(e.PropertyName == nameof(Application.MainPage) ? app.MainPage : null);
            Show(app.MainPage);
            return app;
        }

        static void Show(Page page)
        {
            if (page != null)
            {
                page.IsPlatformEnabled = true;
                page.SendAppearing();
            }
        }

        /// <summary>
        /// The page on top: the last modal (a popup), else the main page, down through navigation, tabs and master-detail.
        /// </summary>
        public static Page CurrentPage => Top(Application.Current.MainPage.Navigation.ModalStack.LastOrDefault() ?? Application.Current.MainPage);

        /// <summary>
        /// The page's type and title, then one line per visible text: toolbar items, title view, labels, buttons, hints, placeholders and list items.
        /// </summary>
        public static string Describe(Page page)
        {
            var text = new StringBuilder($"{page.GetType().Name} \"{page.Title}\"");

            for (Element element = page; element is Page owner; element = element.Parent)
            {
                foreach (ToolbarItem item in owner.ToolbarItems)
                {
                    text.AppendLine().Append($"  [ToolbarItem] {item.Text}");
                }
            }

            Walk(NavigationPage.GetTitleView(page), text);
            Walk(page, text);
            return text.ToString();
        }

        static Page Top(Page page)
        {
            switch (page)
            {
                case MasterDetailPage masterDetail:
                    return Top(masterDetail.IsPresented ? masterDetail.Master : masterDetail.Detail);
                case IPageContainer<Page> container:
                    return Top(container.CurrentPage);
                default:
                    return page;
            }
        }

        static void Walk(Element element, StringBuilder text)
        {
            if (element == null || (element is VisualElement visual && !visual.IsVisible))
            {
                return;
            }

            // Icon glyphs (private-use characters of the icon font) are no text.
            foreach (string value in element.GetType().GetProperties().Where(p => TextProperties.Contains(p.Name))
                .Select(p => p.GetValue(element)?.ToString()).Distinct()
                .Where(v => !string.IsNullOrEmpty(v) && !v.All(c => char.GetUnicodeCategory(c) == UnicodeCategory.PrivateUse)))
            {
                text.AppendLine().Append($"  [{element.GetType().Name}] {value}");
            }

            foreach (Element child in Children(element))
            {
                Walk(child, text);
            }
        }

        /// <summary>
        /// List items are made here from their templates, as a list's renderer would.
        /// </summary>
        static IEnumerable<Element> Children(Element element)
        {
            switch (element)
            {
                case ListView list:
                    return ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                case ItemsView items:
                    var source = items.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
                    if (source.Count == 0 && items.EmptyView is View emptyView)
                    {
                        emptyView.Parent = items;
                        return new[] { emptyView };
                    }

                    if (source.Count == 0)
                    {
                        return new[] { ItemView(items, items.EmptyViewTemplate, items.EmptyView) };
                    }

                    if (items is GroupableItemsView groups && groups.IsGrouped)
                    {
                        return source.SelectMany(group => new[] { ItemView(items, groups.GroupHeaderTemplate, group) }
                            .Concat(((IEnumerable)group).Cast<object>().Select(item => ItemView(items, items.ItemTemplate, item))));
                    }

                    return source.Select(item => ItemView(items, items.ItemTemplate, item));
                default:
                    return ((IElementController)element).LogicalChildren;
            }
        }

        static View ItemView(ItemsView items, DataTemplate template, object item)
        {
            if (item == null)
            {
                return null;
            }

            if (template is DataTemplateSelector selector)
            {
                template = selector.SelectTemplate(item, items);
            }

            // With no template a list shows the item's string.
            View view = template?.CreateContent() as View ?? new Label { Text = item.ToString() };
            view.BindingContext = item;
            view.Parent = items;
            return view;
        }
    }

    /// <summary>
    /// The phone's main thread: one thread that runs every callback posted to it, in order.
    /// </summary>
    sealed class MainThread : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback, object)> _queue = new BlockingCollection<(SendOrPostCallback, object)>();

        public static new MainThread Current { get; private set; }

        /// <summary>
        /// Once the work is done the app is gone, as a closed app is: what is posted after that never runs.
        /// </summary>
        public override void Post(SendOrPostCallback callback, object state)
        {
            try
            {
                _queue.Add((callback, state));
            }
            catch (InvalidOperationException)
            {
            }
        }

        public static void Run(Func<Task> work)
        {
            SynchronizationContext previous = SynchronizationContext.Current;
            var thread = Current = new MainThread();
            SetSynchronizationContext(thread);
            try
            {
                Task run = work();
                run.ContinueWith(_ => thread._queue.CompleteAdding(), TaskScheduler.Default);
                foreach ((SendOrPostCallback callback, object state) in thread._queue.GetConsumingEnumerable())
                {
                    callback(state);
                }

                run.GetAwaiter().GetResult();
            }
            finally
            {
                Current = null;
                SetSynchronizationContext(previous);
            }
        }
    }

    /// <summary>
    /// Xamarin.Forms' platform services with no screen.
    /// </summary>
    class HostPlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => MainThread.Current != null && SynchronizationContext.Current != MainThread.Current;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Posted to the main thread's queue even from the main thread, as the phone's handler does.
        /// </summary>
        public void BeginInvokeOnMainThread(Action action)
        {
            if (MainThread.Current != null)
            {
                MainThread.Current.Post(_ => action(), null);
            }
            else
            {
                action();
            }
        }

        public Ticker CreateTicker() => new HostTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies().Union(new[] { typeof(Xamarin.Forms.Xaml.Extensions).Assembly }).ToArray();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (MD5 md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
            }
        }

        /// <summary>
        /// The phone's sizes of the named font sizes, in device-independent units.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        /// <summary>
        /// Runs the callback after each interval, on the timer's thread, until it returns false.
        /// </summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ =>
            {
                if (callback())
                {
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                }
                else
                {
                    timer.Dispose();
                }
            });
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        /// <summary>
        /// There are no native views, so none has a size.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();

        public IIsolatedStorageFile GetUserStoreForApplication() => new HostStorage();

        public void OpenUriAction(Uri uri) => throw new NotSupportedException();

        public void QuitApplication() => throw new NotSupportedException();
    }

    /// <summary>
    /// The app's own storage (image cache), a folder of the phone store.
    /// </summary>
    class HostStorage : IIsolatedStorageFile
    {
        static string Full(string path) => Path.Combine(HostPlatform.DataFolder, "store", path);

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTime(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
            Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }

    /// <summary>
    /// A phone screen of 360 x 640 units at three pixels a unit.
    /// </summary>
    class HostDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);

        public override Size ScaledScreenSize => new Size(360, 640);

        public override double ScalingFactor => 3;
    }

    /// <summary>
    /// Animation frames every 16 ms on a System.Threading.Timer.
    /// </summary>
    class HostTicker : Ticker
    {
        Timer _timer;

        protected override void EnableTimer() => _timer = new Timer(_ => SendSignals(), null, 16, 16);

        protected override void DisableTimer() => _timer?.Dispose();
    }

    class HostSystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>
    /// Keeps Application.Properties in DataFolder/PropertyStore.forms, so a second start finds what the first saved; deleting the file clears it.
    /// </summary>
    class HostDeserializer : IDeserializer
    {
        static string FilePath => Path.Combine(HostPlatform.DataFolder, "PropertyStore.forms");

        static readonly DataContractSerializer Serializer = new DataContractSerializer(typeof(Dictionary<string, object>));

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            if (!File.Exists(FilePath))
            {
                return Task.FromResult<IDictionary<string, object>>(null);
            }

            using (FileStream stream = File.OpenRead(FilePath))
            {
                return Task.FromResult((IDictionary<string, object>)Serializer.ReadObject(stream));
            }
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            Directory.CreateDirectory(HostPlatform.DataFolder);
            using (FileStream stream = File.Create(FilePath))
            {
                Serializer.WriteObject(stream, new Dictionary<string, object>(properties));
            }

            return Task.CompletedTask;
        }
    }
}
