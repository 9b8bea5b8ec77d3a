// Stand-in for Google Play services (Android.Gms.Common) and Firebase messaging (Firebase.Messaging).
// Play services are there unless the phone was started with --no-play-services; pushes come from the
// phone's `push` command.
using System.Collections.Generic;
using Android.App;
using Android.Content;
using StandIn;

namespace Android.Gms.Common
{
    public static class ConnectionResult
    {
        public const int Success = 0;
        public const int ServiceMissing = 1;
    }

    public class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        public int IsGooglePlayServicesAvailable(Context context) =>
            Phone.Current.HasPlayServices ? ConnectionResult.Success : ConnectionResult.ServiceMissing;

        /// <summary>
        /// Only ServiceMissing counts as resolvable in this stub, whereas Google Play services also
        /// lets the user resolve other codes, such as an outdated or disabled version.
        /// </summary>
        public bool IsUserResolvableError(int errorCode) => errorCode == ConnectionResult.ServiceMissing;

        public Dialog GetErrorDialog(Activity activity, int errorCode, int requestCode) =>
            new AlertDialog.Builder(activity)
                .SetTitle("Get Google Play services")
                .SetMessage("This app won't run without Google Play services, which are missing from your phone.")
                .SetPositiveButton("Install", null)
                .Create();
    }
}

namespace Firebase.Messaging
{
    public class RemoteMessage : Java.Lang.Object
    {
        public RemoteMessage(IDictionary<string, string> data) { Data = data; }
        public IDictionary<string, string> Data { get; }
    }

    public class FirebaseMessagingService : ContextWrapper
    {
        public virtual void OnMessageReceived(RemoteMessage message) { }
        public virtual void OnNewToken(string token) { }
    }
}
