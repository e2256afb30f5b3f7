// Stand-in for the platform services the Android head registers for the shared code: toast, locale, downloader and
// the device installation for push notifications.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
using Lanrinex.Models;
using Lanrinex.Services.Interfaces;
using Lanrinex.Support;
using Lanrinex.Support.Localization;
using XFDownloadManager;

namespace Lanrinex.Host
{
    /// <summary>
    /// Writes each toast to standard output and keeps it, in order, for a test to read.
    /// </summary>
    public class HostToast : ILanrinexToast
    {
        public static ConcurrentQueue<string> Messages { get; } = new ConcurrentQueue<string>();

        public void LongAlert(string message) => Show(message);

        public void ShortAlert(string message) => Show(message);

        static void Show(string message)
        {
            Console.WriteLine("toast: " + message);
            Messages.Enqueue(message);
        }
    }

    /// <summary>
    /// The device's culture is the process's current culture.
    /// </summary>
    public class HostLocalize : ILocalize
    {
        public CultureInfo GetCurrentCultureInfo() => CultureInfo.CurrentUICulture;

        public void SetLocale(CultureInfo ci)
        {
            CultureInfo.CurrentCulture = ci;
            CultureInfo.CurrentUICulture = ci;
        }
    }

    /// <summary>
    /// Downloads into the named folder under HostPlatform.DataFolder and then raises OnFileDownloaded.
    /// </summary>
    public class HostDownloader : IDownloader
    {
        static readonly HttpClient Client = new HttpClient();

        public event EventHandler<DownloadEventArgs> OnFileDownloaded;

        public async void DownloadFile(string url, string folder, string filename)
        {
            bool saved;
            try
            {
                string path = Path.Combine(HostPlatform.DataFolder, folder);
                Directory.CreateDirectory(path);
                File.WriteAllBytes(Path.Combine(path, filename), await Client.GetByteArrayAsync(url));
                saved = true;
            }
            catch (Exception)
            {
                saved = false;
            }

            OnFileDownloaded?.Invoke(this, new DownloadEventArgs(saved));
        }
    }

    /// <summary>
    /// A fixed device id and a push token made when the service is created, on platform "fcm".
    /// </summary>
    public class HostDeviceInstallationService : IDeviceInstallationService
    {
        public string Token { get; set; } = Guid.NewGuid().ToString("N");

        public bool NotificationsSupported => true;

        public string GetDeviceId() => "lanrinex-host";

        public DeviceInstallation GetDeviceInstallation(params string[] tags) => new DeviceInstallation
        {
            InstallationId = GetDeviceId(),
            Platform = "fcm",
            PushChannel = Token,
            Tags = new List<string>(tags)
        };
    }
}
