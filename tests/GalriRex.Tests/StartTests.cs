/*
 * Covers the first launch: the location permissions page, the notification channels created at
 * start, the error dialog when play services are missing, and where each answer to the permission
 * request leads. Each test uses a new phone, so nothing is granted unless Grant writes it to the
 * data folder's permissions file.
 */
using System.Collections.Generic;
using System.IO;
using Xamarin.Essentials;
using Xunit;

namespace GalriRex.Tests
{
    public class StartTests
    {
        [Fact]
        public void FreshInstallShowsLocationPermissionPageAndCreatesTheThreeChannels()
        {
            using var phone = new TestPhone();
            var screen = phone.Launch();
            Assert.Contains("==== PermissionsPage", screen);
            Assert.Contains("Button \"Allow location always permission\"", screen);
            // With play services present, no error dialog about them appears.
            Assert.DoesNotContain("Google Play services", screen);

            // The channels command dumps each notification channel with its id, name, description,
            // importance, sound and vibration, which are matched here by fixed text.
            var channels = phone.Do("channels");
            Assert.Contains("com.pelriza.galrirex.urgent \"Earthquake alerts\" (Urgent earthquake early warnings for your region) importance High, sound android.resource://com.pelriza.galrirex/2131034113", channels);
            Assert.Contains("com.pelriza.galrirex.info \"Drills and tests\" (Test events and ShakeOut drills) importance Default, sound android.resource://com.pelriza.galrirex/2131034112, vibration [100,200,300,400,500,400,300,200,400]", channels);
            // At least one channel in the dump reports its do-not-disturb bypass as off.
            Assert.Contains("bypass do-not-disturb False", channels);
            Assert.Contains("com.pelriza.galrirex.default \"General\" (Other notifications from the app) importance High", channels);
        }

        [Fact]
        public void PhoneWithoutPlayServicesShowsTheirErrorDialog()
        {
            using var phone = new TestPhone(playServices: false);
            var screen = phone.Launch();
            Assert.Contains("---- alert: Get Google Play services", screen);
            Assert.Contains("==== PermissionsPage", screen);
        }

        [Fact]
        public void GrantingLocationDisablesTheButtonAndOkGoesToSignIn()
        {
            using var phone = new TestPhone();
            phone.Launch();
            // The request starts with coarse location, and y grants it.
            Assert.Contains("???? Allow com.pelriza.galrirex to use android.permission.ACCESS_COARSE_LOCATION", phone.Do("tap", "Allow location always permission"));
            var screen = phone.Do("y");
            // Once the permission is granted, the button changes its text and is disabled, and Ok
            // appears to continue.
            Assert.Contains("Button \"Location permission always granted\" (disabled)", screen);
            Assert.Contains("Button \"Ok\"", screen);

            Assert.Contains("==== LoginPage", phone.Do("tap", "Button \"Ok\""));
        }

        [Fact]
        public void RefusingLocationKeepsThePageAndNoThanksGoesToTheDetectionPageOnceSignedIn()
        {
            using var phone = new TestPhone();
            phone.Launch();
            phone.Do("tap", "Allow location always permission");
            var screen = phone.Do("n");
            Assert.Contains("==== PermissionsPage", screen);
            Assert.Contains("Button \"Allow location always permission\"", screen);
            // A refusal leaves the button enabled for another try.
            Assert.DoesNotContain("(disabled)", screen);
            Assert.Contains("Button \"No thanks\"", screen);
            // Passes when the permissions file is absent or holds no location entry, so the
            // refusal saved nothing.
            Assert.False(File.Exists(Path.Combine(phone.DataDir, "permissions.txt")) && File.ReadAllText(Path.Combine(phone.DataDir, "permissions.txt")).Contains("LOCATION"));

            // With registration already saved, No thanks skips sign-in and opens the detection
            // page.
            Preferences.Set("registration_key", true);
            Assert.Contains("==== QuakeDetectionPage", phone.Do("tap", "No thanks"));
        }

        [Fact]
        public void LaterStartWithPermissionGrantedSkipsThePage()
        {
            using var phone = new TestPhone();
            phone.Grant(TestPhone.Location);
            // Permissions granted before launch are read from the data folder, so start-up goes
            // straight to sign-in.
            Assert.Contains("==== LoginPage", phone.Launch());
        }

        [Fact]
        public void PermissionAnswerReachesEssentialsOnlyThroughTheActivity()
        {
            using var phone = new TestPhone();
            phone.Launch();
            // An activity that does not pass the result on, as MainActivity's override does, leaves the request open.
            phone.Phone.Invoke(() => Platform.Init(new Android.App.Activity(), null));
            phone.Do("tap", "Allow location always permission");
            var screen = phone.Do("y");
            // The button is disabled but keeps its request text instead of turning into the
            // granted text, and No thanks stays, so the request is still pending.
            Assert.Contains("Button \"Allow location always permission\" (disabled)", screen);
            Assert.Contains("Button \"No thanks\"", screen);
        }
    }
}
