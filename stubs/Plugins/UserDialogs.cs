// Stand-in for Acr.UserDialogs: Alert shows an Android alert dialog on the activity given to Init.
using Android.App;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        void Alert(string message, string title = null, string okText = null);
    }

    public class UserDialogs : IUserDialogs
    {
        static Activity activity;

        public static IUserDialogs Instance { get; } = new UserDialogs();

        public static void Init(Activity currentActivity) => activity = currentActivity;

        /// <summary>
        /// This returns nothing, whereas the Acr.UserDialogs Alert returns an IDisposable that can
        /// close the dialog.
        /// </summary>
        public void Alert(string message, string title = null, string okText = null) =>
            activity.RunOnUiThread(() => new AlertDialog.Builder(activity)
                .SetTitle(title)
                .SetMessage(message)
                .SetPositiveButton(okText ?? "OK", null)
                .Show());
    }
}
