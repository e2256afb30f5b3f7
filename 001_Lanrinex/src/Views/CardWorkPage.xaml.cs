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
            InitializeComponent();
            // The view model gets its four services from the Autofac container, and setting it as
            // BindingContext after InitializeComponent lets the XAML bindings resolve against it.
            BindingContext = new CardWorkViewModel(container.Resolve<ISubtaskService>(),
                                                   container.Resolve<IChecklistService>(),
                                                   container.Resolve<IChecklistItemService>(),
                                                   container.Resolve<INavigationService>());
        }
    }
}
