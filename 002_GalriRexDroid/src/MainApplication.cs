/*
 * Registers the app's notification channels when the process starts. On Android 8.0 (API 26) and
 * later it creates three channels. The urgent one has a bundled alarm sound, a long vibration
 * pattern and Do Not Disturb bypass. The informational one has a softer sound and a shorter
 * pattern, and the default one is configured like the urgent one. The internal ID constants let
 * other code post to these channels, and the current-activity plugin is also initialised here for
 * the whole application.
 */
using System;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.OS;
using Android.Media;
using Android.Net;
using Android.Graphics;
using Plugin.CurrentActivity;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace GalriRex.Droid
{
    [Application(Debuggable = false)]
    public class MainApplication : Android.App.Application
    {
        /// <summary>
        /// Android stores each channel's settings under its ID, so other code must use these exact
        /// strings to target a channel.
        /// </summary>
        internal static readonly string PRIMARY_CHANNEL_ID = "com.pelriza.galrirex.urgent";
        internal static readonly string SECONDARY_CHANNEL_ID = "com.pelriza.galrirex.info";
        internal static readonly string DEFAULT_CHANNEL_ID = "com.pelriza.galrirex.default";

        public MainApplication(IntPtr handle, JniHandleOwnership transer) : base(handle, transer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();
            // NotificationChannel exists only from API 26, so older versions skip channel setup
            // entirely.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                createNotificationChannel();

            }
            CrossCurrentActivity.Current.Init(this);

        }

        /// <summary>
        /// Android calls this only in emulated processes, never on production devices, so cleanup
        /// must not depend on it.
        /// </summary>
        public override void OnTerminate()
        {
            base.OnTerminate();
        }

        void createNotificationChannel()
        {
            try
            {
                // Names and descriptions come from string resources, so the labels the user sees
                // in system settings can be localised.
                var primaryChannelName = GetString(Resource.String.main_channel_name);
                var primaryChannelDes = GetString(Resource.String.main_channel_description);
                var secondaryChannelName = GetString(Resource.String.info_channel_name);
                var secondaryChannelDes = GetString(Resource.String.info_channel_description);

                var defaultChannelName = GetString(Resource.String.default_channel_name);
                var defaultChannelDes = GetString(Resource.String.default_channel_description);


                // Android reads a vibration pattern as alternating off and on durations in
                // milliseconds, starting with an off delay. This pattern has 34 entries, so it
                // starts with a 100 ms wait, then vibrates for 30 ms, then waits 100 ms.
                long[] primaryPattern = { 100, 30, 100, 30, 100, 200, 200, 30, 200, 30, 200, 200, 100, 30, 100, 30, 100, 100, 30, 100, 30, 100, 200, 200, 30, 200, 30, 200, 200, 100, 30, 100, 30, 100 };


                long[] secondaryPattern = { 100, 200, 300, 400, 500, 400, 300, 200, 400 };

                Android.Net.Uri primarySoundUri = Android.Net.Uri.Parse(string.Format("{0}://{1}/{2}", ContentResolver.SchemeAndroidResource, Android.App.Application.Context.PackageName, Resource.Raw.mixkit_facility_alarm_sound_999));

                Android.Net.Uri secondarySoundUri = Android.Net.Uri.Parse(string.Format("{0}://{1}/{2}", ContentResolver.SchemeAndroidResource, Android.App.Application.Context.PackageName, Resource.Raw.just_maybe));

                Android.Net.Uri defaultSoundUri = RingtoneManager.GetDefaultUri(Android.Media.RingtoneType.Notification);



                // Marks the sounds as notification audio, which the system uses to pick the volume
                // stream and apply its notification policies.
                var attributes = new AudioAttributes.Builder()
                        .SetContentType(AudioContentType.Sonification)
                        .SetUsage(AudioUsageKind.Notification)
                        .Build();


                // High importance lets notifications on this channel make a sound and appear as
                // heads-up alerts.
                var primaryChannel = new NotificationChannel(PRIMARY_CHANNEL_ID, primaryChannelName,
                                                           NotificationImportance.High)
                {
                    Description = primaryChannelDes
                };

                // Default importance plays the sound but does not pop up as a heads-up alert.
                var secondaryChannel = new NotificationChannel(SECONDARY_CHANNEL_ID,
                                                             secondaryChannelName, NotificationImportance.Default)
                {
                    Description = secondaryChannelDes
                };


                var defaultChannel = new NotificationChannel(DEFAULT_CHANNEL_ID, defaultChannelName,
                                                       NotificationImportance.High)
                {
                    Description = defaultChannelDes
                };

                primaryChannel.EnableLights(true);
                primaryChannel.LightColor = (int)Android.Graphics.Color.Red;
                primaryChannel.SetSound(primarySoundUri, attributes);
                primaryChannel.EnableVibration(true);
                primaryChannel.SetVibrationPattern(primaryPattern);
                // The urgent channel asks to sound even under Do Not Disturb, while the
                // informational channel below does not.
                primaryChannel.SetBypassDnd(true);
                // Public visibility shows the full notification content on the lock screen.
                primaryChannel.LockscreenVisibility = NotificationVisibility.Public;

                secondaryChannel.EnableLights(true);
                secondaryChannel.LightColor = (int)Android.Graphics.Color.Red;
                secondaryChannel.SetSound(secondarySoundUri, attributes);
                secondaryChannel.EnableVibration(true);
                secondaryChannel.SetVibrationPattern(secondaryPattern);
                secondaryChannel.SetBypassDnd(false);
                secondaryChannel.LockscreenVisibility = NotificationVisibility.Public;





                defaultChannel.EnableLights(true);
                defaultChannel.LightColor = (int)Android.Graphics.Color.Red;
                // The default channel reuses the urgent sound and vibration pattern and differs
                // only in its ID, name and description.
                defaultChannel.SetSound(primarySoundUri, attributes);
                defaultChannel.EnableVibration(true);
                defaultChannel.SetVibrationPattern(primaryPattern);
                defaultChannel.SetBypassDnd(true);
                defaultChannel.LockscreenVisibility = NotificationVisibility.Public;


                // Calling CreateNotificationChannel with an existing ID updates only its name and
                // description, so changing a sound or pattern here needs a new ID or a reinstall.
                var notificationManager = (Android.App.NotificationManager)GetSystemService(Android.Content.Context.NotificationService);
                notificationManager.CreateNotificationChannel(primaryChannel);
                notificationManager.CreateNotificationChannel(secondaryChannel);

                notificationManager.CreateNotificationChannel(defaultChannel);
            }
            catch(Exception e)
            {
                // A failure is only written to the console, so startup continues with whatever
                // channels were registered before it.
                System.Console.WriteLine(e.Message);
            }
        }


    }
}
