/*
 * Code-behind for a page built entirely from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace GalriRex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomActivityIndicatorPage4 : ContentPage
    {
        public CustomActivityIndicatorPage4()
        {
            // Creates the XAML-declared elements before anything uses them.
            InitializeComponent();
        }
    }
}
