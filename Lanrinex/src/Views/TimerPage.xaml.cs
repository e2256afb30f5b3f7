/*
 * Builds a timer page bound to an edit view model for the given timer id, with timer and
 * navigation services resolved from the app's Autofac container.
 */
using Autofac;
using Lanrinex.Services.Interfaces;
using Lanrinex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lanrinex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TimerPage : ContentPage
    {
        public TimerPage(int timerId)
        {
            IContainer container = App.GetContainer();
            BindingContext = new TimerEditViewModel(
                timerId,
                container.Resolve<ITimerService>(),
                container.Resolve<INavigationService>()
            );
            // The binding context is already set here, so the XAML elements this creates inherit
            // the view model as they are added.
            InitializeComponent();
        }
    }
}
