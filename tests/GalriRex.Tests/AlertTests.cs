using System;
using System.Globalization;
using Xamarin.Essentials;
using Xunit;

namespace GalriRex.Tests
{
    public class AlertTests
    {
        [Fact]
        public void DetectionPageShowsTheDisclaimerOnceThenChecksForUpdates()
        {
            string dataDir;
            using (var phone = new TestPhone())
            {
                dataDir = phone.DataDir;
                phone.Grant(TestPhone.Location);
                Preferences.Set("registration_key", true);
                // The store version is set before launch because the update check reads it at
                // start-up. It has to compare as newer than the installed version for the prompt
                // to appear.
                TestBackend.Data.Store["com.pelriza.galrirex"] = "1.0.1";
                var screen = phone.Launch();
                Assert.Contains("---- alert: Disclaimer & Privacy Notice", screen);
                Assert.DoesNotContain("Checking updates...", screen);
                phone.Do("ok");

                screen = phone.Do("tap", "Image settings.png");
                Assert.Contains("tabs: [1] Sound*  [2] Photo  [3] Region  [4] Info", screen);
                // Returning from settings in the same run must not bring the disclaimer back.
                Assert.DoesNotContain("Disclaimer", phone.Do("back"));
            }
            // Accepting the disclaimer persists in the shared data directory, so this restart goes
            // straight to the update check.
            using var again = new TestPhone(dataDir: dataDir);
            var later = again.Launch();
            Assert.DoesNotContain("Disclaimer", later);
            Assert.Contains("Label \"Checking updates...\"", later);
            Assert.Contains("---- alert: Update Available", later);
            again.Do("ok");
            Assert.Contains("==== QuakeDetectionPage", again.Do("back"));
        }

        [Theory]
        [InlineData("1.0")]
        [InlineData("0.9.5")]
        [InlineData("latest")]
        [InlineData(null)]
        public void NoUpdatePromptForTheSameOrAnUnreadableStoreVersion(string storeVersion)
        {
            using var phone = new TestPhone();
            phone.Grant(TestPhone.Location);
            Preferences.Set("registration_key", true);
            // With the disclaimer already accepted, launch reaches the update check at once.
            Preferences.Set("disclaimer_key", true);
            if (storeVersion == null)
                Environment.SetEnvironmentVariable("GALRIREX_STORE_URL", "http://127.0.0.1:9");
            TestBackend.Data.Store["com.pelriza.galrirex"] = storeVersion ?? "9.0";
            var screen = phone.Launch();
            Assert.Contains("==== QuakeDetectionPage", screen);
            Assert.DoesNotContain("Update Available", screen);
        }

        [Fact]
        public void RegionAlertOpensTheAlarmAndPlaysTheEmbeddedSoundUntilStopped()
        {
            using var phone = TestPhone.SignedIn("NewYork");
            var screen = phone.Do("push NewYork,6.1");
            Assert.Contains(">> notification on com.pelriza.galrirex.urgent: Earthquake alert: NewYork,6.1", screen);
            Assert.Contains("==== AlarmDisplayPage", screen);
            Assert.Contains("Label \"EARTHQUAKE DETECTED!\"", screen);
            Assert.Contains("Image resource GalriRex.Assets.Images.live-event-header.png", screen);
            Assert.Contains("Label \"6.1\"", screen);
            // The body carries the key "NewYork", while the label shows the display name "New
            // York".
            Assert.Contains("Label \"New York\"", screen);
            Assert.Contains(">> speaker loaded a sound of 2.0 s", screen);
            Assert.Contains(">> speaker playing", screen);

            screen = phone.Do("tap", "Button \"Stop Alarm\"");
            Assert.Contains("==== QuakeDetectionPage", screen);
            Assert.Contains(">> speaker stopped", screen);

            // Stopping the alarm does not mute later alerts; any intensity for the region reopens
            // it.
            Assert.Contains("==== AlarmDisplayPage", phone.Do("push NewYork,4.2"));
        }

        [Fact]
        public void DrillOpensTheTestAlarmOnTheInfoChannel()
        {
            using var phone = TestPhone.SignedIn("Seattle");
            var screen = phone.Do("push TEST");
            Assert.Contains(">> notification on com.pelriza.galrirex.info: Earthquake drill: TEST", screen);
            Assert.Contains("Label \"TEST EVENT!\"", screen);
            Assert.Contains("Image resource GalriRex.Assets.Images.test-event-header.png", screen);
            // Splitting on "Intensity" checks that "TEST" is the intensity value and not just part
            // of the title.
            Assert.Contains("Label \"TEST\"", screen.Split("Intensity")[1]);
        }

        /// <summary>
        /// The region match is case-sensitive, so "newyork" is another region. The notification is
        /// still posted.
        /// </summary>
        [Theory]
        [InlineData("Seattle,5.0")]
        [InlineData("newyork,6.1")]
        public void AlertForAnotherRegionOpensNothing(string body)
        {
            using var phone = TestPhone.SignedIn("NewYork");
            var screen = phone.Do("push " + body);
            Assert.Contains(">> notification on com.pelriza.galrirex.urgent", screen);
            Assert.Contains("==== QuakeDetectionPage", screen);
        }

        /// <summary>
        /// A missing or non-numeric intensity still opens the alarm; only the value becomes
        /// "unknown".
        /// </summary>
        [Theory]
        [InlineData("NewYork,strong")]
        [InlineData("NewYork")]
        public void AlertWithoutAnIntensityNumberShowsUnknown(string body)
        {
            using var phone = TestPhone.SignedIn("NewYork");
            var screen = phone.Do("push " + body);
            Assert.Contains("Label \"unknown\"", screen);
            Assert.Contains("Label \"New York\"", screen);
        }

        [Fact]
        public void DottedIntensityIsReadTheSameOnACommaDecimalPhone()
        {
            var culture = CultureInfo.CurrentCulture;
            // The default thread culture is set too, so threads the phone starts also parse and
            // format under de-DE.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                using var phone = TestPhone.SignedIn("NewYork");
                // The dotted "6.1" is parsed regardless of culture but displayed with the phone's
                // comma.
                Assert.Contains("Label \"6,1\"", phone.Do("push NewYork,6.1"));
            }
            finally
            {
                // Both settings are restored so later tests do not inherit the comma culture.
                CultureInfo.DefaultThreadCurrentCulture = null;
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void SoundAndPhotoSettingsOpenTheAlarmForTheRegion()
        {
            using var phone = TestPhone.SignedIn("NewYork");
            phone.Do("tap", "Image settings.png");
            Assert.Contains("==== AlarmDisplayPage", phone.Do("push NewYork,6.1"));
            phone.Do("tap", "Button \"Stop Alarm\"");
            Assert.Contains("==== Photo", phone.Do("tab 2"));
            Assert.Contains("==== AlarmDisplayPage", phone.Do("push NewYork,6.1"));
            phone.Do("tap", "Button \"Stop Alarm\"");

            // Without a region, a region alert leaves the Photo tab in place, while a drill still
            // opens the alarm.
            Preferences.Set("region_key", null);
            phone.Do("back");
            phone.Do("tap", "Image settings.png");
            phone.Do("tab 2");
            Assert.Contains("==== Photo", phone.Do("push NewYork,6.1"));
            Assert.Contains("==== AlarmDisplayPage", phone.Do("push TEST"));
        }

        [Fact]
        public void OpeningANotificationStartsTheAppOnTheAlarm()
        {
            using var phone = TestPhone.SignedIn("NewYork");
            phone.Do("tap", "Image settings.png");
            phone.Do("tab 3");
            phone.Do("push NewYork,7.0");
            var screen = phone.Do("notifications");
            Assert.Contains("1. [com.pelriza.galrirex.urgent] Earthquake alert: NewYork,7.0", screen);

            screen = phone.Do("open 1");
            Assert.Contains("==== AlarmDisplayPage", screen);
            // An intensity of 7.0 is displayed as "7".
            Assert.Contains("Label \"7\"", screen);
            // The body reaches the alarm through this intent extra when the app starts from the
            // notification.
            Assert.Equal("NewYork,7.0", phone.Phone.Activity.Intent.GetStringExtra("messageBodyKey"));
            Assert.Contains("==== QuakeDetectionPage", phone.Do("tap", "Button \"Stop Alarm\""));
        }
    }
}
