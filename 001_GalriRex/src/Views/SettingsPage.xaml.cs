/*
 * Code-behind for a TabbedPage whose content comes from XAML compiled at build.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalriRex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : TabbedPage
    {
        public SettingsPage()
        {
            // Builds the XAML-declared children and assigns any named element fields.
            InitializeComponent();
        }
    }
}
