/*
 * Shows a popup page bound to a members view model for one project, with the project and
 * navigation services taken from the app container when the page is built.
 */
using Rg.Plugins.Popup.Pages;
using Lanrinex.Services.Interfaces;
using Lanrinex.ViewModels;
using Autofac;
using Xamarin.Forms.Xaml;

namespace Lanrinex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LookupProjectMembersPopup : PopupPage
    {
        public LookupProjectMembersPopup(int projectId)
        {
            InitializeComponent();

            // Services come from the container instead of constructor parameters, so callers pass
            // only the project id.
            var container = App.GetContainer();
            BindingContext = new ProjectAssignMembersViewModel(projectId,
                container.Resolve<IProjectService>(), container.Resolve<INavigationService>());
        }
    }
}
