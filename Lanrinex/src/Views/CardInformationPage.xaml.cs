/*
 * Sets up a card-information view: the XAML loads, the member and label lists get code-built item
 * templates, and a view model built from container-resolved services becomes the binding context.
 */
namespace Lanrinex.Views
{
    using Autofac;
    using Lanrinex.Services.Interfaces;
    using Lanrinex.ViewModels.Cards;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CardInformationPage : ContentView
    {
        public CardInformationPage()
        {
            // Must run first, since it creates MembersLayout and LabelsLayout used below.
            InitializeComponent();
            // Member and label rows come from the code-built templates of CardInformationPage.2.
            BindableLayout.SetItemTemplate(MembersLayout, CreateMemberTemplate());
            BindableLayout.SetItemTemplate(LabelsLayout, CreateLabelTemplate());

            var container = App.GetContainer();
            // Each service must be registered in the container, or Resolve throws.
            BindingContext = new CardInformationViewModel(container.Resolve<ICardService>(),
                                                          container.Resolve<IProjectBoardCardMemberService>(),
                                                          container.Resolve<INavigationService>());
        }
    }
}
