/*
 * Shows a popup for editing one project, backed by a view model built from the project id and
 * services resolved from the app's Autofac container.
 */
using Lanrinex.ViewModels;
using Autofac;
using Lanrinex.Services.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Rg.Plugins.Popup.Pages;

namespace Lanrinex.Views
{
    public partial class ProjectEditPage : PopupPage
    {
        public ProjectEditPage(int projectId)
        {
            InitializeComponent();
            var container = App.GetContainer();
            // The bindings declared in the XAML resolve against this view model once it is
            // assigned.
            BindingContext = new ProjectEditViewModel(
                projectId,
                container.Resolve<IProjectService>(),
                container.Resolve<INavigationService>()
            );
        }
    }
}
