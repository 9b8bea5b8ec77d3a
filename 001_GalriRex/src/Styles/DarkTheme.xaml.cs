/*
 * Resource dictionary whose entries come from its XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalriRex.Styles {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DarkTheme : ResourceDictionary {
        
        public DarkTheme() {
            // Loads the entries defined in XAML; without this call the dictionary stays empty.
            this.InitializeComponent();
        }
    }
}
