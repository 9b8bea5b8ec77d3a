/*
 * Code-behind for a Xamarin.Forms page whose XAML is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalriRex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomActivityIndicatorPage1 : ContentPage
    {
        public CustomActivityIndicatorPage1()
        {
			// Builds the page's controls from its XAML markup.
			InitializeComponent();
		}
    }
}
