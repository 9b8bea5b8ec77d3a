using Android.App;
using Android.Gms.Common;

namespace GalriRex.Droid.AndroidServices
{
    /// <summary>
    /// Asks Google Play services whether they are available; where they are not and the user can fix
    /// it, shows their error dialog.
    /// </summary>
    public class GooglePlayServiceAvailability
    {
        const int PLAY_SERVICES_RESOLUTION_REQUEST = 9000;

        public bool isPlayServiceAvailable(Activity activity)
        {
            int resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(activity);
            if (resultCode != ConnectionResult.Success)
            {
                if (GoogleApiAvailability.Instance.IsUserResolvableError(resultCode))
                {
                    GoogleApiAvailability.Instance.GetErrorDialog(activity, resultCode, PLAY_SERVICES_RESOLUTION_REQUEST).Show();
                }
                return false;
            }
            return true;
        }
    }
}
