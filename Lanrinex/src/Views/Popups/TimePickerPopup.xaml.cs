/*
 * Shows a time-choosing popup. After loading its XAML, it binds to a new TimePickerViewModel built
 * from the caller's field number, starting time and listener, plus a navigation service resolved
 * from the app's Autofac container.
 */
using Autofac;
using Lanrinex.Support.Localization;
using Lanrinex.ViewModels;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;

namespace Lanrinex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TimePickerPopup : PopupPage
    {
        public TimePickerPopup(TimePickerViewModel.ILookupTimePickerListener sender, System.TimeSpan date, int fieldOfOrigin)
        {
            InitializeComponent();

            var container = App.GetContainer();

            BindingContext = new TimePickerViewModel(fieldOfOrigin,
                                                     date,
                                                     sender,
                                                     container.Resolve<Services.Interfaces.INavigationService>());
        }
    }
}
