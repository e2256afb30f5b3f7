// Stand-in for the Syncfusion.Licensing package (not served here): keeps the key it is given; nothing is checked or unlocked with it.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        public static string LicenseKey { get; private set; }

        public static void RegisterLicense(string licenseKey)
        {
            LicenseKey = licenseKey;
        }
    }
}
