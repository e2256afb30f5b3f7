using Lanrinex.Converters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lanrinex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CardAttachmentPage : ContentView
    {
        public CardAttachmentPage()
        {
            // Builds the XAML tree; bindings resolve against the BindingContext inherited from the
            // parent.
            this.InitializeComponent();
        }
    }
}
