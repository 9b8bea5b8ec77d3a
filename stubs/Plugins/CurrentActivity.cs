// Stand-in for Plugin.CurrentActivity: keeps the activity the app started last.
using Android.App;
using Android.OS;

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; }
        void Init(Application application);
        void Init(Activity activity, Bundle bundle);
    }

    public class CrossCurrentActivity : ICurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CrossCurrentActivity();

        public Activity Activity { get; private set; }

        /// <summary>
        /// This body is empty here; Plugin.CurrentActivity registers lifecycle callbacks to track
        /// activities.
        /// </summary>
        public void Init(Application application) { }

        public void Init(Activity activity, Bundle bundle) => Activity = activity;
    }
}
