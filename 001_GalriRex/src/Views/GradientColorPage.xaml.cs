/*
 * Code-behind that adds no logic, because the page's layout lives in its XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace GalriRex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GradientColorPage : ContentPage
    {
        public GradientColorPage()
        {
            // Instantiates the declared elements.
            InitializeComponent();
        }
    }
}
