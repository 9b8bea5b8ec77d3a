/*
 * Builds one login view model per page, makes it the binding context, and passes each appearance
 * of the page to it.
 */
using GalriRex.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalriRex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        LoginViewModel LoginVM;
        public LoginPage()
        {
            InitializeComponent();
            LoginVM = new LoginViewModel();
            BindingContext = LoginVM;
        }
        protected override void OnAppearing()
        {
            // This runs on every appearance of the page, while the constructor runs only once.
            LoginVM.ExecuteOnAppearing();
        }
    }
}
