using Autofac;
using Lanrinex.Clients.Models;
using Lanrinex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lanrinex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TimeEntryPage : ContentPage
    {
    }
}
