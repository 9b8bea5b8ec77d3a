    using GalriRex.ViewModels;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    namespace GalriRex.Views
    {
        [XamlCompilation(XamlCompilationOptions.Compile)]
        public partial class AboutPage : ContentPage
        {
            /// <summary>
            /// The view model gets this page and its Navigation, and is set as BindingContext
            /// before InitializeComponent, so the XAML command bindings resolve on first load.
            /// </summary>
            public AboutPage()
            {
                // this stuff just does stuff for the page to work
                ViewModel = new AboutVM(this, Navigation);
                InitializeComponent();
            }
            // There is a binding context here, without it the won't be any bindable drawables on the page
            public AboutVM ViewModel
            {
                set => BindingContext = value;
                // Returns null when BindingContext is not an AboutVM.
                get => BindingContext as AboutVM;
            }

        }
}
