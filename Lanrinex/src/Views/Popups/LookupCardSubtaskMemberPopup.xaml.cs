/*
 * Wires a popup page to a view model built from the card id, subtask id and optional assigned
 * member id, with its services resolved from the app's Autofac container.
 */
using Autofac;
using Lanrinex.Services.Interfaces;
using Lanrinex.ViewModels.Cards;
using Rg.Plugins.Popup.Pages;

namespace Lanrinex.Views.Popups {
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class LookupCardSubtaskAssignMemberPopup : global::Rg.Plugins.Popup.Pages.PopupPage {
        
        public LookupCardSubtaskAssignMemberPopup(int cardId, int subtaskId, int? assignedMemberId) {
            // Loads the XAML first so its bindings exist before the binding context is assigned.
            this.InitializeComponent();
            var _container = App.GetContainer();
            this.BindingContext = new CardEditSubtaskAssignMemberViewModel(cardId, subtaskId, assignedMemberId, _container.Resolve<ISubtaskService>(), _container.Resolve<IProjectMemberService>(), _container.Resolve<INavigationService>());
        }
    }
}
