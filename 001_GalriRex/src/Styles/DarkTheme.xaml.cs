namespace GalriRex.Styles {
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class DarkTheme : global::Xamarin.Forms.ResourceDictionary {
        
        public DarkTheme() {
            // Loads the keyed colours and styles; without it the dictionary stays empty.
            this.InitializeComponent();
        }
    }
}
