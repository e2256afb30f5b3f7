using System;
using System.Windows.Input;
using Lanrinex.Resources;
using Lanrinex.Support;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Lanrinex.ViewModels
{
    public class AboutViewModel : BaseViewModel
    {
        private string _copyright;
        private string _version;

        public string Copyright
        {
            get => _copyright;
            set => SetProperty(ref _copyright, value);
        }

        public string AppVersion
        {
            get => _version;
            set => SetProperty(ref _version, value);
        }

        /// <summary>
        /// The getter builds a new Command on every read. The tapped link arrives as the string
        /// command parameter and is opened through the platform launcher.
        /// </summary>
        public ICommand PrivacyPolicyTapCommand =>
            new Command<string>(async (url) => await Launcher.OpenAsync(url));

        public AboutViewModel()
        {
            Copyright = string.Format(AppStrings.Copyright, DateTime.Now.Year) ?? "";
            AppVersion = string.Format(AppStrings.Version, AppInfo.VersionString) ?? "";
        }
    }
}
