/*
 * Hosts a PermissionsVM as the page's binding context, hands each appearance to it, and blocks the
 * back button.
 */
using GalriRex.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalriRex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PermissionsPage : ContentPage
    {
        public PermissionsPage(string notificationBody, bool isLaunchedFromSettings = false)
        {
            // The view model is set before InitializeComponent, so the XAML elements inherit it as
            // their binding context when they are built.
            ViewModel = new PermissionsVM(this, Navigation, notificationBody, isLaunchedFromSettings);
            InitializeComponent();
            spanAlleNexText.FontAttributes = (FontAttributes.Bold | FontAttributes.Italic);
        }
        public PermissionsVM ViewModel
        {
            get { return BindingContext as PermissionsVM; }
            set { BindingContext = value; }
        }

        protected override async void OnAppearing()
        {
            await ViewModel.ExecuteOnAppearing();
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so the hardware back button never
            // leaves this page.
            return true;
        }
    }
}
