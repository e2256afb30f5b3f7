/*
 * Shows timers as a Xamarin.Forms view whose bindings target a TimersViewModel built from services
 * resolved from the app's Autofac container.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Lanrinex.Services.Interfaces;
using Autofac;
using Lanrinex.ViewModels;

namespace Lanrinex.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TimersPage : ContentView
	{
		public TimersPage()
		{
			IContainer container = App.GetContainer();
			InitializeComponent();

			// Each new TimersPage gets its own view model.
			BindingContext = new TimersViewModel(container.Resolve<ITimerService>(),
											  container.Resolve<ITimeEntryService>(),
											  container.Resolve<INavigationService>());
		}
	}
}
