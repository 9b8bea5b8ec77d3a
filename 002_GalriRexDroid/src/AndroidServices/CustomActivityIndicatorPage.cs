/*
 * Renders a Forms page into a native view and shows it in a non-cancelable dialog over the current
 * activity. InitActivityPage must run before ShowActivityPage, and each call to it replaces the
 * dialog.
 */
using Android.App;
using GalriRex.Droid.AndroidServices;
using GalriRex.Interfaces;
using Plugin.CurrentActivity;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Dependency(typeof(CustomActivityIndicatorPage))]
namespace GalriRex.Droid.AndroidServices
{
    /// <summary>
    /// Shows a Forms page in a dialog over the current activity while work runs.
    /// </summary>
    public class CustomActivityIndicatorPage : ICustomActivityIndicatorPage
    {
        Dialog _dialog;

        public void InitActivityPage(Page page)
        {
            var activity = CrossCurrentActivity.Current.Activity;
            // Gives the page a parent in the app's element tree before it is rendered.
            page.Parent = Xamarin.Forms.Application.Current.MainPage;
            _dialog = new Dialog(activity);
            _dialog.SetCancelable(false);
            _dialog.SetContentView(Platform.CreateRendererWithContext(page, activity).View);
        }

        public void ShowActivityPage()
        {
            _dialog.Show();
        }

        public void HideActivityPage()
        {
            // Hiding before any dialog has been built does nothing.
            _dialog?.Hide();
        }
    }
}
