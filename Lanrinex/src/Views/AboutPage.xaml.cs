/*
 * Builds the About page from its compiled XAML and binds it to a new AboutViewModel, after first
 * calling App.GetContainer.
 */
using Lanrinex.ViewModels;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using Lanrinex.Services;
using Lanrinex.Services.Interfaces;

namespace Lanrinex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutPage
    {
        public AboutPage()
        {
            App.GetContainer();

            InitializeComponent();
            BindingContext = new AboutViewModel();
        }
    }
}
