/*
 * Exercises the settings tabs of a signed-in phone: the custom alarm sound on tab 1, the custom
 * photo on tab 2 and the about links on tab 4. The sound and photo tests follow the permission
 * prompts, saved files and Preferences, then push an alert to see whether the alarm uses the saved
 * item. OnSettingsTab gives each test a new phone already on the chosen tab. A screen line with a
 * newline right after the button name marks an enabled button, since a disabled one carries a
 * suffix.
 */
using System.IO;
using Xamarin.Essentials;
using Xunit;

namespace GalriRex.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// The region matches the NewYork prefix of the push commands below.
        /// </summary>
        static TestPhone OnSettingsTab(int tab)
        {
            var phone = TestPhone.SignedIn("NewYork");
            phone.Do("tap", "Image settings.png");
            phone.Do($"tab {tab}");
            return phone;
        }

        [Fact]
        public void RecordedSoundIsPlayedSavedAndUsedByTheAlarmUntilReset()
        {
            using var phone = OnSettingsTab(1);
            // The first Record asks for the microphone permission, and answering y starts
            // recording.
            Assert.Contains("???? Allow com.pelriza.galrirex to use android.permission.RECORD_AUDIO? (y/n)", phone.Do("tap", "Button \"Record\""));
            var screen = phone.Do("y");
            Assert.Contains(">> microphone recording", screen);
            Assert.Contains("Button \"Stop\"", screen);
            // Play stays disabled while recording.
            Assert.Contains("Button \"Play\" (disabled)", screen);

            screen = phone.Do("tap", "Button \"Stop\"");
            Assert.Contains(">> microphone stopped after", screen);
            Assert.Contains("Button \"Record\"", screen);
            // The recording is written to the app data folder; Save later copies it into the data
            // folder's external subfolder.
            var recording = Path.Combine(FileSystem.AppDataDirectory, "customalert.wav");
            Assert.True(File.Exists(recording));

            screen = phone.Do("tap", "Button \"Play\"");
            Assert.Contains(">> playing customalert.wav", screen);
            Assert.Contains("Button \"Play\" (disabled)", screen);
            // Waiting lets playback finish, after which both buttons are enabled again, shown by
            // the newline right after each name.
            screen = phone.Do("wait 1.5");
            Assert.Contains("Button \"Play\"\n", screen);
            Assert.Contains("Button \"Record\"\n", screen);

            screen = phone.Do("tap", "Button \"Save\"");
            Assert.Contains("Button \"Saved!\" (disabled)", screen);
            Assert.True(File.Exists(Path.Combine(phone.DataDir, "external", "customalert.wav")));

            // With the sound saved, a pushed alert plays the recording, and stopping the alarm
            // returns to the Sound tab.
            Assert.Contains(">> playing customalert.wav", phone.Do("push NewYork,6.1"));
            Assert.Contains("==== Sound", phone.Do("tap", "Button \"Stop Alarm\""));

            phone.Do("tap", "Button \"RESET\"");
            // With a default of true, a false result proves that RESET wrote false and did not
            // just leave the key missing.
            Assert.False(Preferences.Get("custom_recording_exists_key", true));
            // After reset the alert falls back to the speaker sound.
            Assert.Contains(">> speaker playing", phone.Do("push NewYork,6.1"));
        }

        [Fact]
        public void RecordingLeftRunningStopsAtTheTwentyFiveSecondLimit()
        {
            using var phone = OnSettingsTab(1);
            phone.Do("tap", "Button \"Record\"");
            phone.Do("y");
            // Waiting past the limit shows the recording is cut at 25.0 s, and Save becomes
            // enabled with the recording kept.
            var screen = phone.Do("wait 26");
            Assert.Contains(">> microphone stopped after 25.0 s", screen);
            Assert.Contains("Button \"Record\"", screen);
            Assert.Contains("Button \"Save\"\n", screen);
        }

        [Fact]
        public void PhotoTakenAndSavedIsShownByTheAlarmUntilReset()
        {
            var picture = Path.Combine(Path.GetTempPath(), "galrirex-tests", "picture.jpg");
            Directory.CreateDirectory(Path.GetDirectoryName(picture));
            // Seven bytes, matched by the size the screen reports after the picture is taken.
            File.WriteAllBytes(picture, new byte[] { 0xFF, 0xD8, 1, 2, 3, 0xFF, 0xD9 });
            using var phone = OnSettingsTab(2);
            // Each y answers the prompt named in the previous screen and shows the next one,
            // camera then read then write storage, before the camera asks for a file path.
            Assert.Contains("android.permission.CAMERA", phone.Do("tap", "Button \"Take Photo\""));
            Assert.Contains("android.permission.READ_EXTERNAL_STORAGE", phone.Do("y"));
            Assert.Contains("android.permission.WRITE_EXTERNAL_STORAGE", phone.Do("y"));
            Assert.Contains("???? Camera: path of a picture to take (empty to cancel)", phone.Do("y"));
            var screen = phone.Do(picture);
            Assert.Contains("Image picture (7 bytes)", screen);

            screen = phone.Do("tap", "Button \"Save\"");
            Assert.Contains("Button \"Saved!\" (disabled)", screen);
            // Saving stores the picture under the data folder's Pictures folder and keeps that
            // path in Preferences, and the alarm then shows it.
            var taken = Path.Combine(phone.DataDir, "Pictures", "test.jpg");
            Assert.Equal(taken, Preferences.Get("customPictureFilePath_key", null));
            Assert.Contains("Image " + taken, phone.Do("push NewYork,6.1"));
            phone.Do("tap", "Button \"Stop Alarm\"");

            phone.Do("tap", "Button \"RESET\"");
            // RESET clears the photo, so Save refuses and the alarm goes back to its default
            // header image.
            Assert.Contains("Photo is empty. First take a photo.", phone.Do("tap", "Button \"Save\""));
            phone.Do("ok");
            Assert.Contains("live-event-header.png", phone.Do("push NewYork,6.1"));
        }

        [Fact]
        public void CancelledPhotoLeavesNothingToSave()
        {
            using var phone = OnSettingsTab(2);
            // Granting the permissions up front skips every prompt, so the tap goes straight to
            // the camera, where an empty answer cancels.
            phone.Grant("android.permission.CAMERA", "android.permission.READ_EXTERNAL_STORAGE", "android.permission.WRITE_EXTERNAL_STORAGE");
            phone.Do("tap", "Button \"Take Photo\"");
            var screen = phone.Do("");
            Assert.Contains("Image (none)", screen);
            Assert.Contains("Button \"Take Photo\"\n", screen);
            Assert.Contains("Button \"Save\" (disabled)", screen);
        }

        [Fact]
        public void RefusedCameraPermissionShowsTheAlert()
        {
            using var phone = OnSettingsTab(2);
            phone.Do("tap", "Button \"Take Photo\"");
            // Refusing only the camera still ends with the alert once the other two prompts are
            // answered.
            phone.Do("n");
            phone.Do("y");
            Assert.Contains("Permissions not granted.", phone.Do("y"));
        }

        [Fact]
        public void AboutLinksOpenTheBrowserAndThePermissionPageReturnsToSettings()
        {
            using var phone = OnSettingsTab(4);
            // Each link opens the browser with its own address, and the link label and the opened
            // address need not match.
            Assert.Contains(">> browser opened http://quakevendor.example/privacy.php", phone.Do("tap", "Link \"here\""));
            Assert.Contains(">> browser opened http://www.quakevendor.example", phone.Do("tap", "Link \"www.quakewarning.example\""));
            Assert.Contains(">> browser opened https://youtu.be/Cics_8FpEN8", phone.Do("tap", "Link \"https://youtu.be/Cics_8FpEN8\""));

            var screen = phone.Do("tap", "Open permissions settings");
            Assert.Contains("==== PermissionsPage", screen);
            Assert.Contains("Button \"Ok\"", screen);
            // Ok on the permissions page returns to the Info tab and not to the start flow.
            Assert.Contains("==== Info", phone.Do("tap", "Button \"Ok\""));
        }
    }
}
