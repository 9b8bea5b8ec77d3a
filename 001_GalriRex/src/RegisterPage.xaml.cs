/*
 * Registration page that creates its view model once and, each time it appears, covers itself with
 * an activity overlay while the view model loads data, then binds it and removes the overlay.
 */
using GalriRex.Interfaces;
using GalriRex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalriRex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegisterPage : ContentPage
    {
        RegisterViewModel registerVM;
        public RegisterPage()
        {
            InitializeComponent();

            registerVM = new RegisterViewModel();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // The overlay is set up again and shown on every appearance, not only the first.
            DependencyService.Get<ICustomActivityIndicatorPage>().InitActivityPage(new Views.CustomActivityIndicatorPage3());
            DependencyService.Get<ICustomActivityIndicatorPage>().ShowActivityPage();

            await registerVM.GetData();
            // The binding context is assigned only after the load finishes, so bindings first read
            // the model with its data already loaded.
            BindingContext = registerVM;

            DependencyService.Get<ICustomActivityIndicatorPage>().HideActivityPage();
        }
    }
}
