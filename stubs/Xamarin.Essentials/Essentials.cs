// Stand-in for the device part of the Xamarin.Essentials package (the served build throws on this platform): only what the app calls.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        /// <summary>
        /// The app assembly's version stands for the package's version name.
        /// </summary>
        public static string VersionString => Application.Current.GetType().Assembly.GetName().Version.ToString(2);
    }

    public enum NetworkAccess
    {
        None,
        Internet
    }

    public static class Connectivity
    {
        /// <summary>
        /// Internet unless a test takes the device offline.
        /// </summary>
        public static NetworkAccess NetworkAccess { get; set; } = NetworkAccess.Internet;
    }

    public static class Launcher
    {
        /// <summary>
        /// The URIs handed to the device's browser, in order.
        /// </summary>
        public static List<string> OpenedUris { get; } = new List<string>();

        public static Task OpenAsync(string uri)
        {
            OpenedUris.Add(uri);
            return Task.CompletedTask;
        }
    }

    public static class MainThread
    {
        /// <summary>
        /// On the main thread the action runs at once; from another thread it is queued to the main thread.
        /// </summary>
        public static void BeginInvokeOnMainThread(Action action)
        {
            if (Device.IsInvokeRequired)
                Device.BeginInvokeOnMainThread(action);
            else
                action();
        }

        public static Task InvokeOnMainThreadAsync(Action action)
        {
            if (Device.IsInvokeRequired)
                return Device.InvokeOnMainThreadAsync(action);
            action();
            return Task.CompletedTask;
        }
    }
}
