/*
 * Popup page whose constructor loads its compiled XAML, then binds a view model built from the
 * given task id and two services resolved from the app's Autofac container.
 */
using Lanrinex.ViewModels.Cards;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Autofac;
using Lanrinex.Services.Interfaces;

namespace Lanrinex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LookupCardPriorityFlag : PopupPage
    {
        public LookupCardPriorityFlag(int taskId)
        {
            InitializeComponent();

            var container = App.GetContainer();

            // Assigned after InitializeComponent, so the bindings declared in the XAML resolve
            // against this view model once the page has been built.
            BindingContext = new CardEditPriorityFlagViewModel(taskId,
                                                               container.Resolve<ICardService>(),
                                                               container.Resolve<INavigationService>());
        }
    }
}
