namespace Lanrinex.Views
{
    using Autofac;
    using Lanrinex.Constants;
    using Lanrinex.Models.Cards;
    using Lanrinex.Services.Interfaces;
    using Lanrinex.ViewModels.Base;
    using Lanrinex.ViewModels.Cards;
    using Lanrinex.ViewModels.Cards.DynamicFields;
    using Rg.Plugins.Popup.Contracts;
    using Rg.Plugins.Popup.Services;
    using Syncfusion.SfRichTextEditor.XForms;
    using Syncfusion.SfRichTextEditor.XForms.RichTextEditorCommand;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using static Lanrinex.Constants.Constants;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CardInformationPage : ContentView
    {
        /// <summary>
        /// Each page instance builds its own view model, so card state is not shared between
        /// instances of this view.
        /// </summary>
        public CardInformationPage()
        {
            // InitializeComponent runs before BindingContext is set, so the XAML-declared elements
            // already exist when the bindings attach to the new view model.
            InitializeComponent();

            // Services come from the app container rather than constructor parameters, so XAML can
            // create this view with no arguments.
            var container = App.GetContainer();
            BindingContext = new CardInformationViewModel(container.Resolve<ICardService>(),
                                                          container.Resolve<IProjectBoardCardMemberService>(),
                                                          container.Resolve<INavigationService>());
        }
    }
}
