/*
 * Each time the page appears, shows a busy overlay while the region settings view model loads its
 * data, then binds the page to that model and hides the overlay.
 */
namespace GalriRex.Views {
    using System;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegionSettingsPage : ContentPage {

        /// <summary>
        /// Created once in the constructor, so every appearance reloads this same instance.
        /// </summary>
        private GalriRex.ViewModels.RegionSettingsViewModel regionVM;
        public RegionSettingsPage() {
            this.InitializeComponent();
            this.regionVM = new GalriRex.ViewModels.RegionSettingsViewModel();
        }
        
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            DependencyService.Get<GalriRex.Interfaces.ICustomActivityIndicatorPage>().InitActivityPage(new CustomActivityIndicatorPage3());
            DependencyService.Get<GalriRex.Interfaces.ICustomActivityIndicatorPage>().ShowActivityPage();
            await regionVM.GetData();
            // Set only after the load is awaited, so the view binds to the model once its data has
            // loaded.
            this.BindingContext = regionVM;
            DependencyService.Get<GalriRex.Interfaces.ICustomActivityIndicatorPage>().HideActivityPage();
        }
    }
}
