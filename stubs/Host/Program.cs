// Stand-in for the Android head's launch: sets up the platform, starts App and prints the page that shows.
using System;
using System.Threading.Tasks;

namespace Lanrinex.Host
{
    public static class Program
    {
        /// <summary>
        /// Argument: the web API's address, e.g. http://127.0.0.1:5080/ (else LANRINEX_API_URL).
        /// </summary>
        public static int Main(string[] args)
        {
            string apiUrl = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("LANRINEX_API_URL");
            if (string.IsNullOrEmpty(apiUrl))
            {
                Console.Error.WriteLine("usage: dotnet run --project stubs/Host -- <api url>   (or set LANRINEX_API_URL)");
                return 2;
            }

            HostPlatform.Init(apiUrl);
            HostPlatform.Run(async () =>
            {
                App app = HostPlatform.Start();

                // The start's reloads run on; the screen is read once they have had their time.
                await Task.Delay(TimeSpan.FromSeconds(2));
                Console.WriteLine(HostPlatform.Describe(HostPlatform.CurrentPage));

                // Leaving sends sleep, as the phone does when the app goes to the background; that saves Properties.
                app.SendSleep();
            });
            return 0;
        }
    }
}
