// The stand-in phone: one main thread with its own loop and SynchronizationContext, the app's data
// folder, the screen shown as text, and the commands a user types. The Android, Forms-platform and
// plug-in stand-ins do their work on it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using DiagnosticListener = System.Diagnostics.DiagnosticListener;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Xamarin.Forms;

namespace StandIn
{
    public sealed class Phone : IDisposable
    {
        public static Phone Current { get; private set; }

        static int httpInFlight;
        static DateTime lastHttpStop;
        static readonly IDisposable httpWatch = DiagnosticListener.AllListeners.Subscribe(new Watch(listener =>
        {
            if (listener.Name == "HttpHandlerDiagnosticListener")
                listener.Subscribe(new Watch(pair =>
                {
                    if (pair.Key.EndsWith(".Start")) Interlocked.Increment(ref httpInFlight);
                    if (pair.Key.EndsWith(".Stop")) { lastHttpStop = DateTime.UtcNow; Interlocked.Decrement(ref httpInFlight); }
                }), name => name.StartsWith("System.Net.Http.HttpRequestOut"));
        }));

        readonly BlockingCollection<(Action action, bool background)> queue = new BlockingCollection<(Action, bool)>();
        readonly Thread thread;
        readonly List<Dialog> dialogs = new List<Dialog>();
        readonly List<string> events = new List<string>();
        readonly List<object> targets = new List<object>();
        List<Page> shown = new List<Page>();
        (string question, TaskCompletionSource<string> answer)? ask;
        int foregroundWork;
        DateTime lastWork = DateTime.UtcNow;
        Xamarin.Forms.Application formsApp;

        public Phone(string dataDir, bool hasPlayServices = true)
        {
            DataDir = Path.GetFullPath(dataDir);
            Directory.CreateDirectory(DataDir);
            HasPlayServices = hasPlayServices;
            GC.KeepAlive(httpWatch);
            Current = this;
            thread = new Thread(Loop) { Name = "main", IsBackground = true };
            thread.Start();
        }

        public string DataDir { get; }
        public bool HasPlayServices { get; }
        public string InstallDir { get; private set; }
        public string PackageName { get; private set; }
        public string VersionName { get; private set; }
        public HashSet<string> DeclaredPermissions { get; private set; }
        public Assembly AppAssembly { get; private set; }
        public Android.App.Application Application { get; private set; }
        public Activity Activity { get; private set; }
        public NotificationManager NotificationManager { get; } = new NotificationManager();
        public bool IsMainThread => Thread.CurrentThread == thread;
        public SynchronizationContext Context { get; private set; }

        // ---- installing and starting the app ----

        /// <summary>Installs the Android part: its assembly, with the manifest, Resources and Assets beside it.</summary>
        public void Install(Assembly app)
        {
            AppAssembly = app;
            InstallDir = Path.GetDirectoryName(app.Location);
            var manifest = XDocument.Load(Path.Combine(InstallDir, "Properties", "AndroidManifest.xml"));
            XNamespace android = "http://schemas.android.com/apk/res/android";
            PackageName = (string)manifest.Root.Attribute("package");
            VersionName = (string)manifest.Root.Attribute(android + "versionName");
            DeclaredPermissions = new HashSet<string>(manifest.Root.Elements("uses-permission").Select(e => (string)e.Attribute(android + "name")));
        }

        /// <summary>Creates the [Application] class, then starts the launcher activity with the extras.</summary>
        public string Launch(IDictionary<string, string> extras = null)
        {
            var launcher = AppAssembly.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            var intent = new Intent(null, launcher);
            foreach (var extra in extras ?? new Dictionary<string, string>())
                intent.PutExtra(extra.Key, extra.Value);
            Invoke(() =>
            {
                var type = AppAssembly.GetTypes().First(t => t.GetCustomAttribute<ApplicationAttribute>() != null);
                Application = (Android.App.Application)Activator.CreateInstance(type, IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer);
                Application.OnCreate();
            });
            StartActivity(intent);
            return Screen();
        }

        public void StartActivity(Intent intent)
        {
            if (intent.Action == Intent.ActionView)
            {
                Event("browser opened " + intent.Data);
                return;
            }
            // Each activity started here finishes the running one, whatever the intent's flags,
            // whereas Android keeps the running activity on the back stack unless the flags say
            // otherwise.
            Run(() =>
            {
                // The notification intents ask for a new task: the running activity is replaced.
                Activity?.Finish();
                Show(new List<Page>());
                formsApp = null;
                dialogs.Clear();
                Activity = (Activity)Activator.CreateInstance(intent.Component);
                Activity.Intent = intent;
                Activity.Create();
            });
        }

        public void LoadApplication(Xamarin.Forms.Application application)
        {
            formsApp = application;
            UpdateShownPages();
        }

        // ---- the main loop ----

        public void Post(Action action, bool background = false)
        {
            if (queue.IsAddingCompleted) return;
            if (!background) Interlocked.Increment(ref foregroundWork);
            try { queue.Add((action, background)); }
            catch (InvalidOperationException) { }
        }

        /// <summary>Runs the action at once on the main thread, else posts it.</summary>
        public void Run(Action action)
        {
            if (IsMainThread) action();
            else Post(action);
        }

        /// <summary>Runs the action on the main thread and waits for it.</summary>
        public void Invoke(Action action)
        {
            if (IsMainThread) { action(); return; }
            var done = new TaskCompletionSource<bool>();
            Post(() =>
            {
                try { action(); done.SetResult(true); }
                catch (Exception e) { done.SetException(e); }
            });
            done.Task.GetAwaiter().GetResult();
        }

        void Loop()
        {
            Context = new MainThreadContext(this);
            SynchronizationContext.SetSynchronizationContext(Context);
            foreach (var (action, background) in queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                    if (!background) UpdateShownPages();
                }
                catch (Exception e)
                {
                    // Android would end the app on an exception left unhandled on the main thread;
                    // here the message is only recorded for the screen, and the loop goes on with
                    // the next item.
                    Event("unhandled exception in the app: " + e.GetBaseException().Message);
                }
                finally
                {
                    if (!background)
                    {
                        lastWork = DateTime.UtcNow;
                        Interlocked.Decrement(ref foregroundWork);
                    }
                }
            }
        }

        /// <summary>
        /// Waits until the app has settled: no work queued, no request under way, a quiet moment, and the
        /// thread pool has reached a marker queued after the work the app handed to it.
        /// </summary>
        public void WaitSettled(int timeoutMs = 30000)
        {
            var start = DateTime.UtcNow;
            Task poolMarker = null;
            while ((DateTime.UtcNow - start).TotalMilliseconds < timeoutMs)
            {
                Thread.Sleep(25);
                if (foregroundWork > 0) continue;
                if (ask != null) return;
                var last = lastWork > lastHttpStop ? lastWork : lastHttpStop;
                if (httpInFlight > 0 || (DateTime.UtcNow - last).TotalMilliseconds <= 300) continue;
                if (poolMarker?.IsCompleted == true) return;
                poolMarker = poolMarker ?? Task.Run(() => { });
            }
        }

        // ---- what the stand-ins show and ask ----

        public void Event(string text)
        {
            lock (events) events.Add(text);
        }

        public void ShowDialog(Dialog dialog) => Run(() =>
        {
            dialogs.Remove(dialog);
            dialogs.Add(dialog);
            if (dialog.ContentView is Xamarin.Forms.Platform.Android.IVisualElementRenderer view)
            {
                var text = new StringBuilder();
                Render(view.Element, text, false);
                Event("dialog shown:" + text.Replace("  - ", " ").Replace(Environment.NewLine, ""));
            }
        });

        public void HideDialog(Dialog dialog) => Run(() => dialogs.Remove(dialog));

        /// <summary>Asks the user on the console, as a system dialog would; the next line typed answers.</summary>
        public Task<string> Ask(string question)
        {
            var answer = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            ask = (question, answer);
            return answer.Task;
        }

        string GrantsFile => Path.Combine(DataDir, "permissions.txt");

        /// <summary>
        /// Every permission, normal ones included, counts as granted only once it is listed in
        /// permissions.txt in the data folder, whereas Android grants normal permissions at install
        /// without asking.
        /// </summary>
        public bool IsGranted(string permission) =>
            File.Exists(GrantsFile) && File.ReadAllLines(GrantsFile).Contains(permission);

        public async void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            // DeclaredPermissions is not consulted here, so a permission missing from the manifest
            // can still be granted, unlike Android, which denies it without asking. One y/n answer
            // also covers every permission asked, where Android asks for each group separately.
            var asked = permissions.Where(p => !IsGranted(p)).ToArray();
            var granted = asked.Length == 0 || (await Ask($"Allow {PackageName} to use {string.Join(", ", asked)}? (y/n)")).Trim().StartsWith("y");
            if (granted)
                File.AppendAllLines(GrantsFile, asked);
            var results = permissions.Select(p => IsGranted(p) ? Android.Content.PM.Permission.Granted : Android.Content.PM.Permission.Denied).ToArray();
            Post(() => activity.OnRequestPermissionsResult(requestCode, permissions, results));
        }

        /// <summary>The name of a resource id, from the app's Resource class.</summary>
        public string ResourceName(string type, int id) =>
            AppAssembly.GetTypes().First(t => t.Name == "Resource" && t.DeclaringType == null)
                .GetNestedType(type).GetFields().First(f => (int)f.GetValue(null) == id).Name;

        /// <summary>The length in seconds of a WAV or constant-bitrate MP3 file.</summary>
        public static double AudioLength(byte[] data)
        {
            if (data.Length > 44 && Encoding.ASCII.GetString(data, 0, 4) == "RIFF")
            {
                int byteRate = BitConverter.ToInt32(data, 28);
                for (int i = 12; i + 8 <= data.Length; i += 8 + BitConverter.ToInt32(data, i + 4))
                    if (Encoding.ASCII.GetString(data, i, 4) == "data")
                        return BitConverter.ToInt32(data, i + 4) / (double)byteRate;
            }
            if (data.Length > 4 && data[0] == 0xFF && (data[1] & 0xE0) == 0xE0)
            {
                int[] kbps = { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320 };
                return data.Length * 8.0 / (kbps[data[2] >> 4] * 1000);
            }
            return 0;
        }

        // ---- pages coming into view and leaving it, as the renderers send them ----

        IEnumerable<Page> Chain(Page page)
        {
            for (; page != null; page = (page as IPageContainer<Page>)?.CurrentPage)
                yield return page;
        }

        Page TopPage() =>
            formsApp?.MainPage == null ? null : formsApp.MainPage.Navigation.ModalStack.LastOrDefault() ?? formsApp.MainPage;

        void UpdateShownPages()
        {
            for (int i = 0; i < 10; i++)
            {
                var now = Chain(TopPage()).ToList();
                if (now.SequenceEqual(shown)) return;
                Show(now);
            }
        }

        void Show(List<Page> now)
        {
            var old = shown;
            shown = now;
            foreach (var page in Enumerable.Reverse(old).Where(p => !now.Contains(p)).ToList())
                page.SendDisappearing();
            foreach (var page in now.Where(p => !old.Contains(p)).ToList())
                page.SendAppearing();
        }

        // ---- commands ----

        /// <summary>Does what a line typed on the console does, waits for the app to settle and returns the screen.</summary>
        public string Send(string line)
        {
            line = line ?? "";
            var pending = ask;
            if (pending != null)
            {
                ask = null;
                pending.Value.answer.SetResult(line);
            }
            else if (line.StartsWith("push "))
            {
                // The push service hands the message to the app's messaging service off the main thread.
                var service = AppAssembly.GetTypes().First(t => t.IsSubclassOf(typeof(Firebase.Messaging.FirebaseMessagingService)));
                Task.Run(() => ((Firebase.Messaging.FirebaseMessagingService)Activator.CreateInstance(service))
                    .OnMessageReceived(new Firebase.Messaging.RemoteMessage(new Dictionary<string, string> { ["body"] = line.Substring(5).Trim() }))).Wait();
            }
            else if (line.StartsWith("wait "))
            {
                Thread.Sleep(TimeSpan.FromSeconds(double.Parse(line.Substring(5), System.Globalization.CultureInfo.InvariantCulture)));
            }
            else
            {
                Invoke(() => Command(line.Trim()));
            }
            return Screen();
        }

        void Command(string line)
        {
            var words = line.Split(new[] { ' ' }, 3);
            int.TryParse(words.ElementAtOrDefault(1), out int n);
            object target = n > 0 && n <= targets.Count ? targets[n - 1] : null;
            switch (words[0])
            {
                case "":
                    break;
                case "tap" when target is Button button:
                    if (button.IsEnabled) ((IButtonController)button).SendClicked();
                    break;
                case "tap" when target is ValueTuple<TapGestureRecognizer, View> tap:
                    tap.Item1.SendTapped(tap.Item2);
                    break;
                case "type" when target is Entry entry:
                    entry.Text = line.Split(new[] { ' ' }, 3).ElementAtOrDefault(2) ?? "";
                    break;
                case "pick" when target is Picker picker:
                    picker.SelectedIndex = int.Parse(words[2]);
                    break;
                case "tab":
                    var tabbed = shown.OfType<TabbedPage>().LastOrDefault();
                    if (tabbed != null && n > 0 && n <= tabbed.Children.Count) tabbed.CurrentPage = tabbed.Children[n - 1];
                    break;
                case "back":
                    var top = TopPage();
                    // A back press at the main page that the page does not handle does nothing
                    // here, while Android would close the activity.
                    if (top != null && !top.SendBackButtonPressed() && top != formsApp.MainPage)
                        top.Navigation.PopModalAsync();
                    break;
                case "ok":
                    dialogs.OfType<AlertDialog>().LastOrDefault()?.ClickPositive();
                    break;
                case "notifications":
                    lock (NotificationManager.Posted)
                        Event(string.Concat(NotificationManager.Posted.Select((p, i) => $"\n  {i + 1}. [{p.ChannelId}] {p.Title}: {p.Text}")));
                    break;
                case "open":
                    Notification notification;
                    lock (NotificationManager.Posted)
                    {
                        notification = NotificationManager.Posted.ElementAtOrDefault(n - 1);
                        if (notification?.AutoCancel == true) NotificationManager.Posted.Remove(notification);
                    }
                    notification?.ContentIntent?.Send();
                    break;
                case "channels":
                    Event(string.Concat(NotificationManager.Channels.Values.Select(c => "\n  " + c)));
                    break;
                default:
                    Event("nothing to do for: " + line);
                    break;
            }
        }

        // ---- the screen ----

        public string Screen()
        {
            WaitSettled();
            var text = new StringBuilder();
            Invoke(() =>
            {
                targets.Clear();
                var page = shown.LastOrDefault();
                var tabbed = shown.OfType<TabbedPage>().LastOrDefault();
                text.AppendLine($"==== {page?.Title ?? page?.GetType().Name ?? "(no app on screen)"} ====");
                if (tabbed != null)
                    text.AppendLine("tabs: " + string.Join("  ", tabbed.Children.Select((c, i) => $"[{i + 1}] {c.Title}{(c == tabbed.CurrentPage ? "*" : "")}")));
                if (page != null) Render(page, text, true);
                lock (events)
                {
                    foreach (var e in events) text.AppendLine(">> " + e);
                    events.Clear();
                }
                foreach (var dialog in dialogs)
                {
                    if (dialog is AlertDialog alert)
                        text.AppendLine($"---- alert{(string.IsNullOrEmpty(alert.Title) ? "" : ": " + alert.Title)}\n  {alert.Message}\n  [{alert.PositiveText ?? "OK"}] (type ok)");
                    else if (dialog.ContentView is Xamarin.Forms.Platform.Android.IVisualElementRenderer view)
                    {
                        text.AppendLine("---- dialog");
                        Render(view.Element, text, false);
                    }
                }
            });
            if (ask != null) text.AppendLine("???? " + ask.Value.question);
            return text.ToString();
        }

        void Render(Element element, StringBuilder text, bool numbered)
        {
            if (element is VisualElement visual && !visual.IsVisible) return;
            string Number(object target)
            {
                if (!numbered) return "  -";
                targets.Add(target);
                return $"{targets.Count,3}";
            }
            string Taps(View view) =>
                view.GestureRecognizers.OfType<TapGestureRecognizer>().Any() ? " (tap)" : "";
            object Target(View view) =>
                view.GestureRecognizers.OfType<TapGestureRecognizer>().Select(t => (object)(t, view)).FirstOrDefault() ?? view;

            switch (element)
            {
                case Label label when label.FormattedText != null:
                    text.AppendLine($"{Number(label)} Label \"{string.Concat(label.FormattedText.Spans.Select(s => s.Text))}\"");
                    foreach (var span in label.FormattedText.Spans.Where(s => s.GestureRecognizers.OfType<TapGestureRecognizer>().Any()))
                        text.AppendLine($"{Number((span.GestureRecognizers.OfType<TapGestureRecognizer>().First(), (View)label))} Link \"{span.Text}\" (tap)");
                    return;
                case Label label:
                    text.AppendLine($"{Number(label)} Label \"{label.Text}\"{Taps(label)}");
                    return;
                case Entry entry:
                    var shownText = entry.IsPassword && !string.IsNullOrEmpty(entry.Text) ? new string('*', entry.Text.Length) : entry.Text;
                    text.AppendLine($"{Number(entry)} Entry \"{shownText}\" (hint: {entry.Placeholder})");
                    return;
                case Button button:
                    text.AppendLine($"{Number(button)} Button \"{button.Text}\"{(button.IsEnabled ? "" : " (disabled)")}");
                    return;
                case Picker picker:
                    var items = (picker.ItemsSource?.Cast<object>() ?? picker.Items).Select((item, i) => $"{i}:{item}");
                    text.AppendLine($"{Number(picker)} Picker \"{picker.Title}\" selected: {(picker.SelectedIndex >= 0 ? picker.SelectedItem : "none")} [{string.Join(", ", items)}]");
                    return;
                case Image image:
                    text.AppendLine($"{Number(Target(image))} Image {Describe(image.Source)}{Taps(image)}");
                    return;
                case ProgressBar bar:
                    text.AppendLine($"{Number(bar)} ProgressBar {bar.Progress:P0}");
                    return;
                case ActivityIndicator indicator:
                    text.AppendLine($"{Number(indicator)} ActivityIndicator{(indicator.IsRunning ? " (running)" : "")}");
                    return;
                case View view when view.GetType().Name == "AnimationView":
                    var animation = view.GetType().GetProperty("Animation").GetValue(view);
                    var found = File.Exists(Path.Combine(InstallDir, "Assets", $"{animation}"));
                    text.AppendLine($"{Number(view)} Animation {animation}{(found ? "" : " (missing)")}");
                    return;
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
                Render(child, text, numbered);
        }

        string Describe(ImageSource source)
        {
            switch (source)
            {
                case null: return "(none)";
                case FileImageSource file:
                    return file.File + (File.Exists(file.File) || File.Exists(Path.Combine(InstallDir, "Resources", "drawable", file.File)) ? "" : " (missing)");
                case StreamImageSource stream:
                    var bytes = new MemoryStream();
                    using (var s = stream.Stream(CancellationToken.None).Result) s?.CopyTo(bytes);
                    var data = bytes.ToArray();
                    // Names the embedded resource with these bytes, as a picture shows which art it is.
                    foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
                        foreach (var name in assembly.GetManifestResourceNames().Where(n => n.EndsWith(".png") || n.EndsWith(".jpg")))
                            using (var r = assembly.GetManifestResourceStream(name))
                            {
                                var m = new MemoryStream();
                                r.CopyTo(m);
                                if (m.ToArray().SequenceEqual(data)) return "resource " + name;
                            }
                    return $"picture ({data.Length} bytes)";
                default: return source.ToString();
            }
        }

        // ---- the console ----

        public void RunConsole(TextReader input, TextWriter output)
        {
            string line;
            while ((line = input.ReadLine()) != null && (ask != null || line.Trim() != "quit"))
                output.Write(Send(line));
        }

        public void Dispose()
        {
            Invoke(() => { Show(new List<Page>()); formsApp = null; });
            queue.CompleteAdding();
            thread.Join();
            if (Current == this) Current = null;
        }

        class MainThreadContext : SynchronizationContext
        {
            readonly Phone phone;
            public MainThreadContext(Phone phone) { this.phone = phone; }
            public override void Post(SendOrPostCallback d, object state) => phone.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => phone.Invoke(() => d(state));
            public override SynchronizationContext CreateCopy() => this;
        }

        class Watch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
        {
            readonly Action<DiagnosticListener> onListener;
            readonly Action<KeyValuePair<string, object>> onEvent;
            public Watch(Action<DiagnosticListener> onListener) { this.onListener = onListener; }
            public Watch(Action<KeyValuePair<string, object>> onEvent) { this.onEvent = onEvent; }
            public void OnNext(DiagnosticListener value) => onListener(value);
            public void OnNext(KeyValuePair<string, object> value) => onEvent(value);
            public void OnCompleted() { }
            public void OnError(Exception error) { }
        }
    }
}
