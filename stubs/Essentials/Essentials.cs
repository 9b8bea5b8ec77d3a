// Stand-in for the Android half of Xamarin.Essentials: preferences, files and permission grants live in
// the stand-in phone's data folder; permission requests go through the activity, as on Android.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using StandIn;
using AndroidPermission = Android.Content.PM.Permission;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        static string FilePath => Path.Combine(Phone.Current.DataDir, "shared_prefs.txt");

        static Dictionary<string, string> Load() =>
            File.Exists(FilePath)
                ? File.ReadAllLines(FilePath).Select(l => l.Split(new[] { '\t' }, 2)).ToDictionary(p => p[0], p => p[1])
                : new Dictionary<string, string>();

        static void Save(string key, string value)
        {
            lock (typeof(Preferences))
            {
                var all = Load();
                if (value == null) all.Remove(key);
                else all[key] = value;
                File.WriteAllLines(FilePath, all.Select(p => p.Key + "\t" + p.Value));
            }
        }

        static string Read(string key) { lock (typeof(Preferences)) return Load().TryGetValue(key, out var v) ? v : null; }

        public static string Get(string key, string defaultValue) => Read(key) ?? defaultValue;
        public static bool Get(string key, bool defaultValue) => Read(key) is string v ? bool.Parse(v) : defaultValue;
        public static void Set(string key, string value) => Save(key, value);
        public static void Set(string key, bool value) => Save(key, value.ToString());
    }

    public static class MainThread
    {
        public static void BeginInvokeOnMainThread(Action action) => Phone.Current.Run(action);
    }

    public static class FileSystem
    {
        public static string AppDataDirectory => Directory.CreateDirectory(Path.Combine(Phone.Current.DataDir, "files")).FullName;
    }

    public static class AppInfo
    {
        public static string PackageName => Phone.Current.PackageName;
        public static string VersionString => Phone.Current.VersionName;
    }

    public enum BrowserLaunchMode { SystemPreferred = 0, External = 1 }

    public static class Browser
    {
        /// <summary>
        /// The launch mode is ignored in this stub, and every call starts an ActionView intent on
        /// the current activity; Xamarin.Essentials opens SystemPreferred links in a custom tab
        /// instead.
        /// </summary>
        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            Platform.CurrentActivity.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(uri)));
            return Task.CompletedTask;
        }
    }

    public enum PermissionStatus { Unknown = 0, Denied = 1, Disabled = 2, Granted = 3, Restricted = 4 }

    public class PermissionException : UnauthorizedAccessException
    {
        public PermissionException(string message) : base(message) { }
    }

    public static class Platform
    {
        static readonly Dictionary<int, TaskCompletionSource<bool>> requests = new Dictionary<int, TaskCompletionSource<bool>>();
        static int nextRequestCode = 1100;

        public static Activity CurrentActivity { get; private set; }

        /// <summary>
        /// This stub only stores the activity given here, whereas Xamarin.Essentials also registers
        /// lifecycle callbacks so CurrentActivity follows whichever activity is in front.
        /// </summary>
        public static void Init(Activity activity, Bundle bundle) => CurrentActivity = activity;

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, AndroidPermission[] grantResults)
        {
            if (requests.TryGetValue(requestCode, out var request))
            {
                requests.Remove(requestCode);
                request.TrySetResult(grantResults.All(r => r == AndroidPermission.Granted));
            }
        }

        internal static Task<bool> RequestPermissions(string[] permissions)
        {
            var request = new TaskCompletionSource<bool>();
            int code = nextRequestCode++;
            requests[code] = request;
            CurrentActivity.RequestPermissions(permissions, code);
            return request.Task;
        }
    }

    public static class Permissions
    {
        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new() =>
            new TPermission().CheckStatusAsync();

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new() =>
            new TPermission().RequestAsync();

        public abstract class BasePermission
        {
            public abstract Task<PermissionStatus> CheckStatusAsync();
            public abstract Task<PermissionStatus> RequestAsync();
        }

        public abstract class BasePlatformPermission : BasePermission
        {
            protected abstract string[] RequiredPermissions { get; }

            public override Task<PermissionStatus> CheckStatusAsync()
            {
                EnsureDeclared();
                return Task.FromResult(Status());
            }

            public override async Task<PermissionStatus> RequestAsync()
            {
                EnsureDeclared();
                if (Status() == PermissionStatus.Granted)
                    return PermissionStatus.Granted;
                return await Platform.RequestPermissions(RequiredPermissions) ? PermissionStatus.Granted : PermissionStatus.Denied;
            }

            PermissionStatus Status() =>
                RequiredPermissions.All(p => Platform.CurrentActivity.CheckSelfPermission(p) == AndroidPermission.Granted)
                    ? PermissionStatus.Granted : PermissionStatus.Denied;

            void EnsureDeclared()
            {
                foreach (var permission in RequiredPermissions.Where(p => !Phone.Current.DeclaredPermissions.Contains(p)))
                    throw new PermissionException($"You need to declare using the permission: `{permission}` in your AndroidManifest.xml");
            }
        }

        public class LocationAlways : BasePlatformPermission
        {
            /// <summary>
            /// This stub always requires background location; Xamarin.Essentials adds
            /// ACCESS_BACKGROUND_LOCATION only on Android 10 and later.
            /// </summary>
            protected override string[] RequiredPermissions => new[]
            {
                "android.permission.ACCESS_COARSE_LOCATION", "android.permission.ACCESS_FINE_LOCATION", "android.permission.ACCESS_BACKGROUND_LOCATION"
            };
        }

        public class Microphone : BasePlatformPermission
        {
            protected override string[] RequiredPermissions => new[] { "android.permission.RECORD_AUDIO" };
        }

        public class Camera : BasePlatformPermission
        {
            protected override string[] RequiredPermissions => new[] { "android.permission.CAMERA" };
        }

        public class StorageRead : BasePlatformPermission
        {
            protected override string[] RequiredPermissions => new[] { "android.permission.READ_EXTERNAL_STORAGE" };
        }

        public class StorageWrite : BasePlatformPermission
        {
            protected override string[] RequiredPermissions => new[] { "android.permission.WRITE_EXTERNAL_STORAGE" };
        }
    }
}
