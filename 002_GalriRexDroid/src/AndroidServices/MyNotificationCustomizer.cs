/*
 * Handles Firebase data messages that carry alert text in a "body" entry. The text goes first to
 * open pages through MessagingCenter under App.NotificationReceivedKey, then into a system
 * notification. The text decides whether it is a drill, which sets the channel and title. Tapping
 * the notification starts MainActivity afresh with the text under "messageBodyKey".
 */
using Android.App;
using Android.Content;
using Firebase.Messaging;
using Xamarin.Forms;

namespace GalriRex.Droid.AndroidServices
{
    /// <summary>
    /// Receives the alert pushes: tells the open pages through MessagingCenter and posts a notification
    /// whose intent starts MainActivity with the alert text.
    /// </summary>
    [Service(Exported = false)]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class MyNotificationCustomizer : FirebaseMessagingService
    {
        // This counter is incremented before each post, so ids start at 1 and are unique only
        // within one process lifetime.
        static int notificationId;

        public override void OnMessageReceived(RemoteMessage message)
        {
            base.OnMessageReceived(message);

            // A message with no "body" entry, or an empty one, reaches neither the pages nor the
            // tray.
            if (!message.Data.TryGetValue("body", out var body) || string.IsNullOrEmpty(body))
                return;

            MessagingCenter.Send<object, string>(this, App.NotificationReceivedKey, body);
            SendNotification(body);
        }

        void SendNotification(string body)
        {
            // Drills go on the info channel; every other alert on the urgent one.
            bool isDrill = body.Contains("TEST") || body.Contains("Shakeout");
            string channelId = isDrill ? MainApplication.SECONDARY_CHANNEL_ID : MainApplication.PRIMARY_CHANNEL_ID;

            var intent = new Intent(this, typeof(MainActivity));
            intent.AddFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
            intent.PutExtra("messageBodyKey", body);

            // Using the id as the request code keeps each PendingIntent distinct. Otherwise
            // Android could hand back an earlier one whose extras hold an older body.
            int id = ++notificationId;
            var pendingIntent = PendingIntent.GetActivity(this, id, intent, PendingIntentFlags.OneShot | PendingIntentFlags.Immutable);

            var notification = new Notification.Builder(this, channelId)
                .SetContentTitle(isDrill ? "Earthquake drill" : "Earthquake alert")
                .SetContentText(body)
                .SetSmallIcon(Resource.Mipmap.ic_launcher)
                .SetAutoCancel(true)
                .SetContentIntent(pendingIntent)
                .Build();

            NotificationManager.FromContext(this).Notify(id, notification);
        }
    }
}
