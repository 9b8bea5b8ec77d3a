/*
 * Sets up the Xamarin.Forms app with one shared backend client and a static database path, then
 * opens a login page or, when started with a database location and notification body, a
 * permissions page.
 */
using Microsoft.WindowsAzure.MobileServices;
using GalriRex.Views;
using Xamarin.Forms;

namespace GalriRex
{
    public partial class App : Application
    {
        /// <summary>
        /// The backend URL comes from GALRIREX_BACKEND_URL, or the built-in address when that
        /// variable is unset.
        /// </summary>
        public static MobileServiceClient MobileService = new MobileServiceClient(System.Environment.GetEnvironmentVariable("GALRIREX_BACKEND_URL") ?? "https://mobile-backend.example");
        public const string NotificationReceivedKey = "NotificationReceived";

        /// <summary>
        /// Stays empty unless the two-argument constructor runs.
        /// </summary>
        public static string DatabaseLocation = string.Empty;
        public App()
        {
            InitializeComponent();

            MainPage = new NavigationPage(new LoginPage());
        }

        public App(string databaseLocation, string notificationBody)
        {
            InitializeComponent();

            DatabaseLocation = databaseLocation;

            MainPage = new NavigationPage(new PermissionsPage(notificationBody, false));
        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }

    }
}
