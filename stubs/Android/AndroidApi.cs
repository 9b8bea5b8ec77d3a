// Stand-in for the parts of the Android API (Mono.Android) that the app and the other stand-ins call.
// Each member does its work on the stand-in phone (Phone.cs): system services, dialogs, permissions,
// notifications and intents all go through it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using StandIn;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public Object() { }
        public Object(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) { }
        public void Dispose() { }
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }
}

namespace Android.OS
{
    public enum BuildVersionCodes { O = 26, P = 28, Q = 29, R = 30, S = 31, Tiramisu = 33 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Always reports API 33 in this stub; Android reports the device's own level.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
        }
    }

    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, string> values = new Dictionary<string, string>();
        public ICollection<string> KeySet() => values.Keys;
        public string GetString(string key) => values.TryGetValue(key, out var v) ? v : null;
        public void PutString(string key, string value) => values[key] = value;
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string text;
        Uri(string text) { this.text = text; }
        public static Uri Parse(string uriString) => new Uri(uriString);
        public override string ToString() => text;
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        readonly int argb;
        public Color(int argb) { this.argb = argb; }
        public static Color Red => new Color(unchecked((int)0xFFFF0000));
        public static explicit operator int(Color color) => color.argb;
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges { Orientation = 128, ScreenSize = 1024 }
    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }
    public enum Permission { Denied = -1, Granted = 0 }
}

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";

        public virtual string PackageName => Phone.Current.PackageName;

        /// <summary>Reads values/strings.xml through the app's Resource.String ids.</summary>
        public string GetString(int resId)
        {
            var name = Phone.Current.ResourceName("String", resId);
            var strings = XDocument.Load(Path.Combine(Phone.Current.InstallDir, "Resources", "values", "strings.xml"));
            return strings.Root.Elements("string").First(e => (string)e.Attribute("name") == name).Value;
        }

        /// <summary>
        /// Returns only the notification manager and gives null for any other name; Android also
        /// returns its other system services.
        /// </summary>
        public Java.Lang.Object GetSystemService(string name) =>
            name == NotificationService ? Phone.Current.NotificationManager : null;

        public Java.IO.File GetExternalFilesDir(string type) =>
            new Java.IO.File(Path.Combine(Phone.Current.DataDir, "external", type ?? ""));

        public Android.Content.PM.Permission CheckSelfPermission(string permission) =>
            Phone.Current.IsGranted(permission) ? Android.Content.PM.Permission.Granted : Android.Content.PM.Permission.Denied;

        public virtual void StartActivity(Intent intent) => Phone.Current.StartActivity(intent);
    }

    public class ContextWrapper : Context
    {
        public ContextWrapper() { }
        public ContextWrapper(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) { }
    }

    public static class ContentResolver
    {
        public const string SchemeAndroidResource = "android.resource";
    }

    [Flags]
    public enum ActivityFlags { ClearTop = 0x04000000, NewTask = 0x10000000, ClearTask = 0x00008000, SingleTop = 0x20000000 }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";

        public Intent() { }
        public Intent(Context packageContext, Type type) { Component = type; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public Type Component { get; }
        public ActivityFlags Flags { get; private set; }
        public Android.OS.Bundle Extras { get; private set; }

        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }

        public Intent PutExtra(string name, string value)
        {
            (Extras ?? (Extras = new Android.OS.Bundle())).PutString(name, value);
            return this;
        }

        public string GetStringExtra(string name) => Extras?.GetString(name);
    }

    public class DialogClickEventArgs : EventArgs { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        /// <summary>
        /// Creates the directory on disk; on Android a java.io.File only names a path and creates
        /// nothing.
        /// </summary>
        public File(string path) { AbsolutePath = path; Directory.CreateDirectory(path); }
        public string AbsolutePath { get; }
    }
}

namespace Android.Media
{
    public enum RingtoneType { Ringtone = 1, Notification = 2, Alarm = 4 }
    public enum AudioContentType { Sonification = 4 }
    public enum AudioUsageKind { Alarm = 4, Notification = 5 }

    public static class RingtoneManager
    {
        public static Android.Net.Uri GetDefaultUri(RingtoneType type) =>
            Android.Net.Uri.Parse("content://settings/system/" + type.ToString().ToLowerInvariant() + "_sound");
    }

    public class AudioAttributes : Java.Lang.Object
    {
        public AudioContentType ContentType { get; private set; }
        public AudioUsageKind Usage { get; private set; }

        public class Builder : Java.Lang.Object
        {
            readonly AudioAttributes attributes = new AudioAttributes();
            public Builder SetContentType(AudioContentType type) { attributes.ContentType = type; return this; }
            public Builder SetUsage(AudioUsageKind usage) { attributes.Usage = usage; return this; }
            public AudioAttributes Build() => attributes;
        }
    }

    /// <summary>Plays a file on the phone's speaker (as text) for the file's length.</summary>
    public class MediaPlayer : Java.Lang.Object
    {
        string path;
        System.Threading.Timer timer;

        public event EventHandler Completion;

        /// <summary>
        /// Reads the length from the file whenever asked, even before Prepare; Android's
        /// MediaPlayer gives a duration only once the player is prepared.
        /// </summary>
        public int Duration => (int)(Phone.AudioLength(File.ReadAllBytes(path)) * 1000);
        public bool IsPlaying => timer != null;

        public void SetDataSource(string path) { this.path = path; }
        public void Prepare() => Phone.Current.Event($"media player prepared {Path.GetFileName(path)} ({Duration / 1000.0:0.0} s)");

        public void Start()
        {
            var phone = Phone.Current;
            phone.Event($"playing {Path.GetFileName(path)}");
            timer = new System.Threading.Timer(_ => phone.Post(() =>
            {
                if (timer == null) return;
                Stop();
                Completion?.Invoke(this, EventArgs.Empty);
            }), null, Duration, System.Threading.Timeout.Infinite);
        }

        public void Stop()
        {
            if (timer == null) return;
            timer.Dispose();
            timer = null;
            Phone.Current.Event($"stopped {Path.GetFileName(path)}");
        }

        /// <summary>
        /// Release only stops playback here, and the player can start again; on Android a released
        /// player can't be used.
        /// </summary>
        public void Release() => Stop();
    }
}

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public bool ClipToOutline { get; set; }
        public ViewOutlineProvider OutlineProvider { get; set; }
    }

    public class ViewGroup : View { }

    public abstract class ViewOutlineProvider : Java.Lang.Object
    {
        public abstract void GetOutline(View view, Android.Graphics.Outline outline);
    }
}

namespace Android.Graphics
{
    public class Outline : Java.Lang.Object
    {
        public float Radius { get; private set; }
        /// <summary>
        /// Keeps only the radius and ignores the bounds; Android's Outline stores the rectangle
        /// too.
        /// </summary>
        public void SetRoundRect(int left, int top, int right, int bottom, float radius) { Radius = radius; }
    }
}

namespace Android.App
{
    using Android.Content;

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
        public bool Debuggable { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
        public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
    }

    public class Application : ContextWrapper
    {
        public Application() { }
        public Application(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }
        public static Context Context => Phone.Current.Application;
        public virtual void OnCreate() { }
        public virtual void OnTerminate() { }
    }

    public class Activity : ContextWrapper
    {
        public Intent Intent { get; set; }
        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState) { }
        internal void Create() => OnCreate(null);

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }

        /// <summary>The phone asks the user, then answers through OnRequestPermissionsResult.</summary>
        public void RequestPermissions(string[] permissions, int requestCode) =>
            Phone.Current.RequestPermissions(this, permissions, requestCode);

        public void RunOnUiThread(Action action) => Phone.Current.Run(action);

        /// <summary>
        /// Does nothing in this stub; on Android, Finish closes the activity.
        /// </summary>
        public void Finish() { }
    }

    public enum NotificationImportance { None = 0, Min = 1, Low = 2, Default = 3, High = 4, Max = 5 }
    public enum NotificationVisibility { Secret = -1, Private = 0, Public = 1 }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id; Name = name; Importance = importance;
        }

        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
        public string Description { get; set; }
        public int LightColor { get; set; }
        public NotificationVisibility LockscreenVisibility { get; set; }
        public bool LightsEnabled { get; private set; }
        public bool VibrationEnabled { get; private set; }
        public long[] VibrationPattern { get; private set; }
        public Android.Net.Uri Sound { get; private set; }
        public bool BypassDnd { get; private set; }

        public void EnableLights(bool lights) => LightsEnabled = lights;
        public void EnableVibration(bool vibration) => VibrationEnabled = vibration;
        public void SetVibrationPattern(long[] pattern) => VibrationPattern = pattern;
        public void SetSound(Android.Net.Uri sound, Android.Media.AudioAttributes audioAttributes) => Sound = sound;
        public void SetBypassDnd(bool bypassDnd) => BypassDnd = bypassDnd;

        public override string ToString() =>
            $"{Id} \"{Name}\" ({Description}) importance {Importance}, sound {Sound}, " +
            $"vibration {(VibrationEnabled ? "[" + string.Join(",", VibrationPattern ?? new long[0]) + "]" : "off")}, " +
            $"lights {(LightsEnabled ? $"#{LightColor:X8}" : "off")}, bypass do-not-disturb {BypassDnd}, lock screen {LockscreenVisibility}";
    }

    public class Notification : Java.Lang.Object
    {
        public string ChannelId { get; private set; }
        public string Title { get; private set; }
        public string Text { get; private set; }
        public PendingIntent ContentIntent { get; private set; }
        public bool AutoCancel { get; private set; }

        public class Builder : Java.Lang.Object
        {
            readonly Notification notification = new Notification();
            public Builder(Context context, string channelId) { notification.ChannelId = channelId; }
            public Builder SetContentTitle(string title) { notification.Title = title; return this; }
            public Builder SetContentText(string text) { notification.Text = text; return this; }
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetAutoCancel(bool autoCancel) { notification.AutoCancel = autoCancel; return this; }
            public Builder SetContentIntent(PendingIntent intent) { notification.ContentIntent = intent; return this; }
            public Notification Build() => notification;
        }
    }

    [Flags]
    public enum PendingIntentFlags { OneShot = 0x40000000, UpdateCurrent = 0x08000000, Immutable = 0x04000000 }

    public class PendingIntent : Java.Lang.Object
    {
        public Intent Intent { get; private set; }
        /// <summary>
        /// Ignores requestCode and flags and returns a new object on each call; Android uses them
        /// to match and update existing pending intents.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) =>
            new PendingIntent { Intent = intent };
        public void Send() => Phone.Current.StartActivity(Intent);
    }

    public class NotificationManager : Java.Lang.Object
    {
        public Dictionary<string, NotificationChannel> Channels { get; } = new Dictionary<string, NotificationChannel>();
        public List<Notification> Posted { get; } = new List<Notification>();

        public static NotificationManager FromContext(Context context) => Phone.Current.NotificationManager;

        /// <summary>As on Android, creating an existing channel leaves its settings unchanged.</summary>
        public void CreateNotificationChannel(NotificationChannel channel)
        {
            if (!Channels.ContainsKey(channel.Id))
                Channels[channel.Id] = channel;
        }

        public void Notify(int id, Notification notification)
        {
            // Adds every notification to Posted; Android replaces a posted notification that has
            // the same id.
            lock (Posted) Posted.Add(notification);
            Phone.Current.Event($"notification on {notification.ChannelId}: {notification.Title}: {notification.Text}");
        }
    }

    /// <summary>A window over the activity; the phone shows it on the screen while it is showing.</summary>
    public class Dialog : Java.Lang.Object
    {
        public Dialog(Context context) { }
        public Android.Views.View ContentView { get; private set; }
        public bool IsShowing { get; private set; }
        public void SetContentView(Android.Views.View view) => ContentView = view;
        /// <summary>
        /// Ignores the flag; on Android a non-cancelable dialog can't be closed with the back key
        /// or an outside touch.
        /// </summary>
        public void SetCancelable(bool flag) { }
        public virtual void Show() { IsShowing = true; Phone.Current.ShowDialog(this); }
        /// <summary>
        /// Hide does the same as Dismiss here; on Android, Hide only makes the window invisible and
        /// keeps it.
        /// </summary>
        public void Hide() => Dismiss();
        public void Dismiss() { IsShowing = false; Phone.Current.HideDialog(this); }
    }

    public class AlertDialog : Dialog
    {
        AlertDialog(Context context) : base(context) { }
        public string Title { get; private set; }
        public string Message { get; private set; }
        public string PositiveText { get; private set; }
        EventHandler<DialogClickEventArgs> positive;

        public void ClickPositive()
        {
            Dismiss();
            positive?.Invoke(this, new DialogClickEventArgs());
        }

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog dialog;
            public Builder(Context context) { dialog = new AlertDialog(context); }
            public Builder SetTitle(string title) { dialog.Title = title; return this; }
            public Builder SetMessage(string message) { dialog.Message = message; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.PositiveText = text;
                dialog.positive = handler;
                return this;
            }
            public Builder SetCancelable(bool cancelable) => this;
            public AlertDialog Create() => dialog;
            public AlertDialog Show() { dialog.Show(); return dialog; }
        }
    }
}
