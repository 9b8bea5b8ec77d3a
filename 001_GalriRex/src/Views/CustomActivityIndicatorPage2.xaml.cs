/*
 * Code-behind for a Xamarin.Forms page whose XAML is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalriRex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomActivityIndicatorPage2 : ContentPage
    {
        public CustomActivityIndicatorPage2()
        {
			// Builds the page's controls from its XAML markup.
			InitializeComponent();
		}
    }
}
