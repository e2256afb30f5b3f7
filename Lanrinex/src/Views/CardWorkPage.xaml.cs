using Autofac;
using Lanrinex.Services.Interfaces;
using Lanrinex.ViewModels.Cards;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lanrinex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CardWorkPage : ContentView
    {
        /// <summary>
        /// Construction needs the App container to be built beforehand, because Resolve throws if
        /// any of the four service types isn't registered.
        /// </summary>
        public CardWorkPage()
        {
            var container = App.GetContainer();
            // The page is built in code first; the XAML then adds its row template to the same
            // Resources and names the page CardWork.
            InitializeContent();
            InitializeComponent();
            // The view model gets its four services from the Autofac container, and setting it as
            // BindingContext after InitializeComponent lets the XAML bindings resolve against it.
            BindingContext = new CardWorkViewModel(container.Resolve<ISubtaskService>(),
                                                   container.Resolve<IChecklistService>(),
                                                   container.Resolve<IChecklistItemService>(),
                                                   container.Resolve<INavigationService>());
        }

        /// <summary>
        /// The checklist-item row of CardWorkPage.xaml; it is compiled with this page as its root,
        /// so its {Reference CardWork} finds the page and its view model.
        /// </summary>
        private DataTemplate CreateChecklistItemTemplate()
        {
            return (DataTemplate)Resources["ChecklistItemTemplate"];
        }
    }
}
