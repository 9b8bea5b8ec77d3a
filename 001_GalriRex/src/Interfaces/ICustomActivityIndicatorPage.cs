using Xamarin.Forms;

namespace GalriRex.Interfaces
{
    /// <summary>
    /// Shows a page as a platform overlay while work runs ("Signing in...", "Please wait...").
    /// </summary>
    public interface ICustomActivityIndicatorPage
    {
        void InitActivityPage(Page page);
        void ShowActivityPage();
        void HideActivityPage();
    }
}
