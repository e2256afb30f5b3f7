/*
 * Shows a popup page bound to a view model built from a task id, a subtask id and two services
 * resolved from the app's Autofac container.
 */
using Autofac;
using Lanrinex.ViewModels.Cards;
using Rg.Plugins.Popup.Pages;
using Lanrinex.Services.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace Lanrinex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LookupCardSubtaskStatusPopup : PopupPage
    {
        public LookupCardSubtaskStatusPopup(int taskId, int subtaskId)
        {
            // Builds the XAML-defined layout first, so its bindings resolve once the view model is
            // set below.
            InitializeComponent();
            var container = App.GetContainer();
            // Services come from the shared container, so callers only pass the two ids.
            BindingContext = new CardEditSubtaskStatusViewModel(taskId, subtaskId, container.Resolve<ISubtaskService>(), container.Resolve<INavigationService>());
        }
    }
}
