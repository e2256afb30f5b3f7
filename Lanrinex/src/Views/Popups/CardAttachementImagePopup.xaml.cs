/*
 * Builds the XAML view, turns on the navigation bar and binds a view model made from the given
 * attachment details plus services resolved from the app's Autofac container.
 */
using Autofac;
using Lanrinex.Services.Interfaces;
using Lanrinex.ViewModels.Cards;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lanrinex.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CardAttachementImagePopup
    {
        public CardAttachementImagePopup(int attachmentId, string attachmentUrl, string filename, long filesize)
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, true);
            var container = App.GetContainer();
            // Both services are resolved once here, at construction time.
            BindingContext = new CardEditAttachmentImageViewModel(attachmentId, attachmentUrl, filename, filesize, container.Resolve<INavigationService>(), container.Resolve<IAttachmentService>());
        }
    }
}
