/*
 * Runs the main alert screen. On each appearance it first shows a one-time disclaimer, or
 * otherwise may compare the store version with the installed one. It then copies a default alarm
 * photo on iOS, loads the saved region, and subscribes to "NotificationReceived" messages. Alert
 * text can arrive through the constructor (held in a static field) or through MessagingCenter.
 * Matching text opens AlarmDisplayPage modally. OnDisappearing undoes the subscription, clears the
 * pending text and turns the update check off again.
 */
using System;
using GalriRex.Interfaces;
using GalriRex.Services;
using GalriRex.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalriRex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuakeDetectionPage : ContentPage
    {
        /// <summary>
        /// Static, so one flag is shared by every instance of this page. A second instance that
        /// appears while another is subscribed will not subscribe itself.
        /// </summary>
        static bool isSubscribed;
        string appStoreVersion { get; set; }
        bool hasUpdatedVersion { get; set; }
        static string incomingMessage;

        /// <summary>
        /// Starts true and only the parameterless constructor clears it. OnDisappearing sets it
        /// back to true, so the version check runs at most on the first appearance after that
        /// constructor.
        /// </summary>
        bool skipUpdateCheck = true; 

        const string DISCLAIMER_TEXT = "AlleNex® is a highly accurate and reliable system but it cannot replace all other forms of emergency preparedness on its own. Users are encouraged to discuss their overall plans with family, friends, and colleagues, and ensure contingency plans are in place. AlleNex® cannot guarantee the availability of the wireless data network, the electrical power grid, or other force majeure factors which might impact system performance.\n\nFor privacy related questions please visit our website: www.alert-app.example/privacy";

        public QuakeDetectionPage()
		{
			InitializeComponent();
            skipUpdateCheck = false;
            DoPageSetup();
        }

        public QuakeDetectionPage(string incomingNotificationBody)
        {
            InitializeComponent();
            DoPageSetup();

            if (!string.IsNullOrEmpty(incomingNotificationBody))
            {
                incomingMessage = incomingNotificationBody;
            }
        }

        /// <summary>
        /// Stays null until a saved region exists. While it is null, only "TEST" or "Shakeout"
        /// messages open an alarm.
        /// </summary>
        string activeUserRegion { get; set; }

        protected override async void OnAppearing()
        {
            bool isDisclaimerSet = Preferences.Get("disclaimer_key", false);
            string userRegion = Preferences.Get("region_key", "error");

            // Display disclaimer
            if (!isDisclaimerSet)
            {
                // The alert is not awaited and the flag is saved at once. On this first run the
                // update check is skipped, since it sits in the else branch.
                Acr.UserDialogs.UserDialogs.Instance.Alert(DISCLAIMER_TEXT, "Disclaimer & Privacy Notice", "Ok");
                Preferences.Set("disclaimer_key", true);
            }
            else if (!skipUpdateCheck)
            {
                // Check app version to see if user needs to update
                DependencyService.Get<ICustomActivityIndicatorPage>().InitActivityPage(new CustomActivityIndicatorPage4());
                DependencyService.Get<ICustomActivityIndicatorPage>().ShowActivityPage();

                // The iOS lookup is synchronous, while the Android lookup is awaited. The activity
                // page covers both cases.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    appStoreVersion = AppVersionServices.GetIosStoreAppVersion();
                }
                else
                {
                    appStoreVersion = await AppVersionServices.GetAndroidStoreAppVersion();
                }

                DependencyService.Get<ICustomActivityIndicatorPage>().HideActivityPage();

                // A null or empty store version means no comparison and no prompt.
                if (!string.IsNullOrEmpty(appStoreVersion))
                {
                    hasUpdatedVersion = CompareVersions(appStoreVersion, AppInfo.VersionString);
                    if (!hasUpdatedVersion)
                    {
                        Acr.UserDialogs.UserDialogs.Instance.Alert("Please visit the app store and download the newest version of the AlleNex app to ensure best functionality.", "Update Available", "Ok");
                    }
                }
            }

            if(Device.RuntimePlatform == Device.iOS)
            {
                // The flag is set only when the copy reports success. A failed copy is retried on
                // every later appearance.
                bool firstTimePhotoSetup = Preferences.Get("defaultphoto_key", false);

                if(!firstTimePhotoSetup)
                {
                    if (DependencyService.Get<IPhotoService>().CopiedBundledDefaultAlarmPhotoToAppGroupContainer())
                    {
                        Preferences.Set("defaultphoto_key", true);
                    }
                }                
            }

            // "error" is the default passed to Preferences.Get and marks a missing region, so it
            // is never stored as the active region.
            if(userRegion != "error")
            {
                activeUserRegion = userRegion;
            }

            if (!isSubscribed)
            {
                MessagingCenter.Subscribe<object, string>(this, "NotificationReceived", OnMessageReceived);
                isSubscribed = true;
            }

            if (!String.IsNullOrEmpty(incomingMessage))
            {
                // Contains is a case-sensitive ordinal match. With region "North", the text "Quake
                // North zone" opens the alarm, but "quake north" does not.
                if (activeUserRegion != null && incomingMessage.Contains(activeUserRegion))
                {
                    await Navigation.PushModalAsync(new AlarmDisplayPage(incomingMessage));
                }
            }
		}

        void OnMessageReceived(object sender, string incomingNotificationBody)
        {
            if (!String.IsNullOrEmpty(incomingNotificationBody))
            {
                // Test and Shakeout messages open the alarm even when no region has been saved.
                if ((activeUserRegion != null && incomingNotificationBody.Contains(activeUserRegion)) || incomingNotificationBody.Contains("TEST") || incomingNotificationBody.Contains("Shakeout"))
                {
                    // Navigation is marshalled to the main thread because the callback is raised
                    // by whatever thread sends the message.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Navigation.PushModalAsync(new AlarmDisplayPage(incomingNotificationBody));
                    });
                }
            }
        }

        protected override bool OnBackButtonPressed()
        {
            
            // Returning true consumes the hardware back press, so the page stays on screen.
            return true;
        }

        void ShowProgress()
        {
            // The work is queued on the main thread so the indicator can be shown from any thread.
            // CustomActivityIndicatorPage1 is set up before each show.
            MainThread.BeginInvokeOnMainThread(() =>
            {                
                DependencyService.Get<ICustomActivityIndicatorPage>().InitActivityPage(new CustomActivityIndicatorPage1());
                DependencyService.Get<ICustomActivityIndicatorPage>().ShowActivityPage();

            });
        }

        void HideProgress()
        {
			MainThread.BeginInvokeOnMainThread(() =>
			{
                DependencyService.Get<ICustomActivityIndicatorPage>().HideActivityPage();
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            if (isSubscribed)
            {
                // Unsubscribing here pairs with the static flag, which lets the next appearance
                // subscribe again.
                MessagingCenter.Unsubscribe<object, string>(this, "NotificationReceived");
                isSubscribed = false;
            }

            // Clearing the static text stops an old notification from reopening the alarm on a
            // later appearance.
            incomingMessage = null;
            skipUpdateCheck = true;
        }

        /// <summary>
        /// Versions are compared part by part. Store "1.10" against installed "1.9" gives false.
        /// A version that does not parse, such as "1", returns true and no prompt is shown.
        /// </summary>
        bool CompareVersions(string storeVersionAsString, string currentVersionAsString)
        {
            bool hasUpdatedVersion = true;
            Version storeVersion;
            bool validStoreVersion = Version.TryParse(storeVersionAsString, out storeVersion);

            Version installedVersion;
            bool validInstallVersion = Version.TryParse(currentVersionAsString, out installedVersion);

            if(validStoreVersion && validInstallVersion)
            {
                // Version compares major, minor, build and revision in order. For example, store
                // "2.0.1" is greater than installed "2.0", because an undefined build of -1 counts
                // as less than 1, so the method returns false.
                if(storeVersion > installedVersion)
                {
                    hasUpdatedVersion = false;
                }
            }

            return hasUpdatedVersion;
        }

        private void DoPageSetup()
        {
            TapGestureRecognizer toSettingsTap = new TapGestureRecognizer();
            // Each call adds another recognizer to imageSettings. Both constructors call this
            // once, and each tap pushes a new SettingsPage.
            toSettingsTap.Tapped += async (s, e) =>
            {
                await Navigation.PushAsync(new SettingsPage());
            };
            imageSettings.GestureRecognizers.Add(toSettingsTap);
        }
    }
}
