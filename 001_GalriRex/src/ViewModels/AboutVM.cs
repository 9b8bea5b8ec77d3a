/*
 * Backs an about screen with four async commands: three open fixed web addresses in the
 * system-preferred browser, and one pushes a permissions page onto the navigation passed in. The
 * page and navigation are captured at construction and are the only state. Each command swallows
 * any exception, so a failed launch or push leaves the screen as it was.
 */
using GalriRex.Utils;
using GalriRex.ViewModels.Base;
using GalriRex.Views;
using System;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GalriRex.ViewModels
{
    public class AboutVM : BaseVM
    {
        Page _currentPage;
        INavigation _navigation;
        /// <summary>
        /// Fixed targets of the three browser commands, so none of those commands needs a
        /// parameter.
        /// </summary>
        const string ALLENEX_URL = "http://www.quakevendor.example";
        const string ALLENEX_PRIVACY_URL = "http://quakevendor.example/privacy.php";
        const string FUNCTIONALITY_VIDEO_URL = "https://youtu.be/Cics_8FpEN8";

        public AboutVM(Page currentPage, INavigation navigation)
        {
            _currentPage = currentPage;
            _navigation = navigation;
            PrivacyTapCommand = new AsyncCommand(ExecutePrivacyTapCommand);
            AboutTapCommand = new AsyncCommand(ExecuteAboutTapCommand);
            FunctionalityVideoTapCommand = new AsyncCommand(ExecuteFunctionalityVideoTapCommand);
            OpenPermissionsCommand = new AsyncCommand(ExecuteOpenPermissionsCommand);
        }

        private async Task ExecuteOpenPermissionsCommand()
        {
            try
            {
                // A new page is built on each tap and pushed onto the navigation given to the
                // constructor, so Back returns to this screen.
                PermissionsPage page = new PermissionsPage(null, true);
                await _navigation.PushAsync(page);
            }
            catch (Exception)
            {
            }
        }

        private async Task ExecuteFunctionalityVideoTapCommand()
        {
            try
            {
                // SystemPreferred lets the platform choose how the page opens; any failure is
                // swallowed by the empty catch below.
                await Browser.OpenAsync(FUNCTIONALITY_VIDEO_URL, BrowserLaunchMode.SystemPreferred);
            }
            catch (Exception)
            {
            }
        }

        private async Task ExecuteAboutTapCommand()
        {
            try
            {
                await Browser.OpenAsync(ALLENEX_URL, BrowserLaunchMode.SystemPreferred);
            }
            catch (Exception)
            {
            }
        }

        private async Task ExecutePrivacyTapCommand()
        {
            try
            {
                await Browser.OpenAsync(ALLENEX_PRIVACY_URL, BrowserLaunchMode.SystemPreferred);
            }
            catch (Exception)
            {
            }
        }

        public AsyncCommand PrivacyTapCommand { get; }
        public AsyncCommand AboutTapCommand { get; }
        public AsyncCommand FunctionalityVideoTapCommand { get; }
        public AsyncCommand OpenPermissionsCommand { get; }  
    }
}
