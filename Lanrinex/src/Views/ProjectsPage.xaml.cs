/*
 * Builds the projects screen: loads its XAML, gives it a ProjectsViewModel with services resolved
 * from the app's Autofac container, and on iOS adds a toolbar button bound to that view model.
 */
using Autofac;
using Lanrinex.CustomControls;
using Lanrinex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Lanrinex.Services.Interfaces;
using Lanrinex.Resources;

namespace Lanrinex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProjectsPage : ContentPage
    {
        public ProjectsPage()
        {
            InitializeComponent();

            var container = App.GetContainer();
            BindingContext = new ProjectsViewModel(container.Resolve<IProjectService>(), container.Resolve<INavigationService>());

            // Only iOS gets this add-project toolbar item; other platforms get none from this
            // constructor.
            if (Device.RuntimePlatform == Device.iOS)
            {
                var addTaskButton = new BindableToolbarItem
                {
                    Order = ToolbarItemOrder.Primary,
                    Priority = 0,
                    Text = AppStrings.Action_AddProject
                };

                // Binding paths are plain strings, so renaming AddProjectCommand or
                // IsAddButtonVisible in the view model leaves this button unbound without a
                // compile error.
                addTaskButton.SetBinding(BindableToolbarItem.CommandProperty, "AddProjectCommand");
                addTaskButton.SetBinding(BindableToolbarItem.IsVisibleProperty, "IsAddButtonVisible");
                ToolbarItems.Add(addTaskButton);
            }
        }
    }
}
