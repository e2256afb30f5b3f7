using Autofac;
using Lanrinex.DataTransferObjects;
using Lanrinex.Services;
using Lanrinex.Services.Interfaces;
using Lanrinex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lanrinex.Views
{
	/// <summary>
	/// Represents a view to create and update TimeEntries.
	/// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TimeEntryPage : ContentPage
	{
		/// <summary>
		/// Called to initialize the TimeEntryPage instance, sets binding conntext
		/// and initializes all view components.
		/// </summary>
		/// <param name="timeEntryDTO">Specified TimeEntry</param>
		public TimeEntryPage(TimeEntryDTO timeEntryDTO)
		{
			// Resolve throws if either service is not registered in the container.
			var container = App.GetContainer();
			// The binding context is set before InitializeComponent, so the bindings declared in
			// XAML attach to this view model as soon as they are created.
			BindingContext =
				new TimeEntryEditViewModel(timeEntryDTO, container.Resolve<ITimeEntryService>(), container.Resolve<INavigationService>());
			InitializeComponent();
		}
	}
}
