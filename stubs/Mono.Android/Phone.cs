// Stand-in for the Android phone itself (no Android package has this): its main looper, its state
// (storage, Wi-Fi, internet, permissions, wake locks), its activity stack and the commands its user gives.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;

namespace Android.StandIn
{
    /// <summary>The main thread: one queue of work run in order, installed as the SynchronizationContext.</summary>
    public sealed class Looper : SynchronizationContext
    {
        readonly Queue<(SendOrPostCallback, object)> queue = new Queue<(SendOrPostCallback, object)>();
        readonly object gate = new object();
        readonly Thread thread;
        readonly Action<Exception> crash;
        readonly Action afterEach;
        int operations; bool busy, stopped;

        internal Looper(Action<Exception> crash, Action afterEach)
        {
            this.crash = crash;
            this.afterEach = afterEach;
            thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        public bool IsMainThread => Thread.CurrentThread == thread;
        public override SynchronizationContext CreateCopy() => this;
        public override void Post(SendOrPostCallback d, object state) { lock (gate) { queue.Enqueue((d, state)); Monitor.PulseAll(gate); } }
        public void Post(Action action) => Post(_ => action(), null);
        public override void OperationStarted() { lock (gate) operations++; }
        public override void OperationCompleted() { lock (gate) { operations--; Monitor.PulseAll(gate); } }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsMainThread) { d(state); return; }
            Exception error = null;
            using var done = new ManualResetEventSlim();
            Post(_ => { try { d(state); } catch (Exception e) { error = e; } finally { done.Set(); } }, null);
            done.Wait();
            if (error != null) throw error;
        }

        public T Run<T>(Func<T> f) { T r = default; Send(_ => r = f(), null); return r; }

        /// <summary>True when nothing is queued or running and settled(outstanding async operations) holds.</summary>
        public bool WaitForIdle(TimeSpan timeout, Func<int, bool> settled)
        {
            var end = DateTime.UtcNow + timeout;
            lock (gate)
                while (!(queue.Count == 0 && !busy && settled(operations)))
                {
                    var left = end - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero) return false;
                    Monitor.Wait(gate, left < TimeSpan.FromMilliseconds(50) ? left : TimeSpan.FromMilliseconds(50));
                }
            return true;
        }

        internal void Stop() { lock (gate) { stopped = true; Monitor.PulseAll(gate); } }

        void Loop()
        {
            SetSynchronizationContext(this);
            while (true)
            {
                (SendOrPostCallback d, object s) item;
                lock (gate)
                {
                    while (queue.Count == 0 && !stopped) Monitor.Wait(gate);
                    if (stopped) return;
                    item = queue.Dequeue();
                    busy = true;
                }
                try { item.d(item.s); afterEach(); }
                catch (Exception e) { crash(e); }
                finally { lock (gate) { busy = false; Monitor.PulseAll(gate); } }
            }
        }
    }

    /// <summary>The phone: state, activities, screen. One at a time (Current), as on a real device.</summary>
    public sealed class Phone : IDisposable
    {
        public static Phone Current { get; private set; }

        public Looper Looper { get; }
        public Screen Screen { get; }
        public string Storage { get; }
        public string ExternalStorage => Directory.CreateDirectory(Path.Combine(Storage, "sdcard")).FullName;
        public string AppDataFolder => Directory.CreateDirectory(Path.Combine(Storage, "data", PackageName)).FullName;
        /// <summary>SSID of the joined Wi-Fi network, null when none.</summary>
        public string Wifi { get; set; }
        /// <summary>Mobile data (3G/4G).</summary>
        public bool Internet { get; set; }
        public List<string> Networks { get; }
        public HashSet<string> GrantedPermissions { get; } = new HashSet<string>();
        internal readonly HashSet<string> DeniedOnce = new HashSet<string>();
        public bool GrantAll { get; }
        public int WakeLocksHeld { get; internal set; }
        public List<Exception> Errors { get; } = new List<Exception>();
        /// <summary>Every dialog, toast and sheet shown, as text, in order.</summary>
        public List<string> Shown { get; } = new List<string>();

        public string PackageName { get; private set; } = "app";
        public string VersionName { get; private set; } = "1.0";
        public List<string> DeclaredPermissions { get; } = new List<string>();
        /// <summary>uses-sdk targetSdkVersion: from 24 (Android 7) a file:// uri in an intent that leaves the app throws.</summary>
        public int TargetSdkVersion { get; private set; } = 1;
        /// <summary>The manifest's FileProviders: authority, and the paths resource that its meta-data names.</summary>
        internal readonly Dictionary<string, XElement> FileProviderPaths = new Dictionary<string, XElement>();
        public Assembly AppAssembly { get; private set; }
        public Android.App.Application Application { get; } = new Android.App.Application();

        internal readonly List<Activity> Stack = new List<Activity>();
        public bool InBackground { get; private set; }
        public Activity ForegroundActivity => InBackground ? null : Stack.LastOrDefault();
        public Activity TopAppActivity => Stack.LastOrDefault(a => !(a is SystemActivity));

        /// <summary>Starts a phone. Null arguments take the SOLVORO_PHONE_* settings, then the defaults.</summary>
        public Phone(string storage = null, string wifi = null, bool? internet = null, IEnumerable<string> networks = null, bool? grantPermissions = null)
        {
            string Env(string n) => Environment.GetEnvironmentVariable(n) is string v && v.Trim().Length > 0 ? v.Trim() : null;
            Storage = Directory.CreateDirectory(storage ?? Env("SOLVORO_PHONE_STORAGE")
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) is string h && h.Length > 0 ? h : Path.GetTempPath(), ".solvoro-phone")).FullName;
            Wifi = wifi ?? Env("SOLVORO_PHONE_WIFI");
            Internet = internet ?? !new[] { "off", "0", "false", "no" }.Contains(Env("SOLVORO_PHONE_INTERNET")?.ToLowerInvariant());
            Networks = (networks ?? (Env("SOLVORO_PHONE_NETWORKS") ?? "FLEX_AP_B7_ColdRoom1,ColdRoom-Office").Split(',')).Select(n => n.Trim()).Where(n => n.Length > 0).ToList();
            if (Wifi != null && !Networks.Contains(Wifi)) Networks.Insert(0, Wifi);
            GrantAll = grantPermissions ?? Env("SOLVORO_PHONE_PERMISSIONS")?.ToLowerInvariant() == "granted";
            Current?.Dispose();
            Current = this;
            Screen = new Screen(this);
            Looper = new Looper(Crash, Screen.Update);
        }

        void Crash(Exception e)
        {
            if (e is TargetInvocationException t && t.InnerException != null) e = t.InnerException;
            lock (Errors) Errors.Add(e);
            Console.Error.WriteLine("app error: " + e);
            Screen.ShowToast("app error: " + e.GetType().Name + ": " + e.Message, TimeSpan.FromSeconds(5), false);
        }

        /// <summary>Reads the app's AndroidManifest.xml (embedded in its assembly) and starts its MainLauncher activity, or the given one.</summary>
        public void Launch(Assembly app = null, Type activity = null)
        {
            app ??= activity?.Assembly ?? AppDomain.CurrentDomain.GetAssemblies().First(a => !a.IsDynamic && LauncherIn(a) != null);
            activity ??= LauncherIn(app) ?? throw new InvalidOperationException("no [Activity(MainLauncher = true)] in " + app.GetName().Name);
            AppAssembly = app;
            PackageName = app.GetName().Name;
            var name = app.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith("AndroidManifest.xml"));
            if (name != null)
            {
                XNamespace android = "http://schemas.android.com/apk/res/android";
                var manifest = XDocument.Load(app.GetManifestResourceStream(name)).Root;
                PackageName = (string)manifest.Attribute("package") ?? PackageName;
                VersionName = (string)manifest.Attribute(android + "versionName") ?? VersionName;
                DeclaredPermissions.AddRange(manifest.Elements("uses-permission").Select(e => (string)e.Attribute(android + "name")));
                TargetSdkVersion = (int?)manifest.Element("uses-sdk")?.Attribute(android + "targetSdkVersion") ?? TargetSdkVersion;
                foreach (var provider in manifest.Descendants("provider"))
                {
                    var res = ((string)provider.Element("meta-data")?.Attribute(android + "resource"))?.TrimStart('@');
                    var paths = app.GetManifestResourceNames().FirstOrDefault(n => n == "res/" + res + ".xml");
                    if (paths != null) FileProviderPaths[(string)provider.Attribute(android + "authorities")] = XDocument.Load(app.GetManifestResourceStream(paths)).Root;
                }
            }
            if (File.Exists(PermissionsFile)) GrantedPermissions.UnionWith(File.ReadAllLines(PermissionsFile));
            if (GrantAll) GrantedPermissions.UnionWith(DeclaredPermissions);
            Looper.Post(() => { InBackground = false; Start(activity, null, null); });
        }

        static Type LauncherIn(Assembly a)
        {
            try { return a.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true); }
            catch (ReflectionTypeLoadException) { return null; }
        }

        /// <summary>As startActivity on Android, returns at once: the system's switch comes back later, after the main-thread work
        /// that the caller queues meanwhile.</summary>
        internal void Start(Type type, Intent intent, Activity from, bool queued = false)
        {
            if (!queued) { Looper.Post(() => Looper.Post(() => Start(type, intent, from, true))); return; }
            var previous = ForegroundActivity;
            var activity = (Activity)Activator.CreateInstance(type, true);
            activity.Intent = intent;
            Stack.Add(activity);
            previous?.Call(Lifecycle.Pause);
            activity.Call(Lifecycle.Create);
            activity.Call(Lifecycle.Start);
            activity.Call(Lifecycle.Resume);
            if (previous != null)
            {
                previous.Call(Lifecycle.Stop);
                if (previous.Attribute?.NoHistory == true) Remove(previous);
            }
        }

        internal void Start(Intent intent, Activity from)
        {
            if (intent.ComponentType != null) Start(intent.ComponentType, intent, from);
            else if (intent.Data?.Scheme == "file" && TargetSdkVersion >= 24) throw new Android.OS.FileUriExposedException(intent.Data + " exposed beyond app through Intent.getData()");
            else if (intent.Action == Android.Provider.Settings.ActionWifiSettings) Start(typeof(WifiSettingsActivity), intent, from);
            else if (intent.Action == Intent.ActionView && intent.Type == "application/pdf") Start(typeof(PdfViewerActivity), intent, from);
            else throw new ActivityNotFoundException("No Activity found to handle " + intent.Action);
        }

        /// <summary>The folders a FileProvider serves: name and absolute path of each external-files-path of its paths resource.</summary>
        internal IEnumerable<(string name, string folder)> FileProviderRoots(string authority) =>
            (FileProviderPaths.TryGetValue(authority ?? "", out var paths) ? paths.Elements("external-files-path") : Enumerable.Empty<XElement>())
                .Select(e => ((string)e.Attribute("name"), Path.GetFullPath(Path.Combine(Application.GetExternalFilesDir(null).AbsolutePath, (string)e.Attribute("path") ?? "."))));

        /// <summary>The file an intent's uri stands for, as the opened app reads it: file:// as is, content:// through the
        /// FileProvider when the intent grants read permission; null when it can't be read.</summary>
        internal string FileOf(Intent intent)
        {
            var uri = new System.Uri(intent.Data.ToString());
            if (uri.Scheme == "file") return uri.LocalPath;
            if (uri.Scheme != "content" || !intent.Flags.HasFlag(ActivityFlags.GrantReadUriPermission)) return null;
            var segments = uri.AbsolutePath.TrimStart('/').Split('/', 2);
            // Only the external-files-path entries of the paths resource resolve here. On Android
            // a FileProvider also maps files-path, cache-path, external-path and its other path
            // elements.
            var root = FileProviderRoots(uri.Authority).FirstOrDefault(r => r.name == System.Uri.UnescapeDataString(segments[0]));
            return root.folder != null && segments.Length == 2 ? Path.Combine(root.folder, System.Uri.UnescapeDataString(segments[1])) : null;
        }

        internal void Finish(Activity activity)
        {
            if (!Looper.IsMainThread) { Looper.Post(() => Finish(activity)); return; }
            if (!Stack.Contains(activity)) return;
            bool top = activity == ForegroundActivity;
            if (top) activity.Call(Lifecycle.Pause);
            Stack.Remove(activity);
            if (top && Stack.Count > 0) { var next = Stack.Last(); next.Call(Lifecycle.Start); next.Call(Lifecycle.Resume); }
            if (top) activity.Call(Lifecycle.Stop);
            activity.Call(Lifecycle.Destroy);
            if (Stack.Count == 0) InBackground = true;
        }

        void Remove(Activity activity) { Stack.Remove(activity); activity.Call(Lifecycle.Destroy); }

        /// <summary>The home key: the app goes to the background.</summary>
        public void Home()
        {
            var top = ForegroundActivity;
            if (top == null) return;
            top.Call(Lifecycle.Pause);
            top.Call(Lifecycle.Stop);
            InBackground = true;
        }

        /// <summary>Back to the app from the home screen or the recent apps; a finished app starts again from its launcher.</summary>
        public void ReturnToApp()
        {
            if (InBackground && Stack.Count == 0 && AppAssembly != null) { Looper.Post(() => { InBackground = false; Start(LauncherIn(AppAssembly), null, null); }); return; }
            if (!InBackground || Stack.Count == 0) return;
            InBackground = false;
            // Coming back from Home goes straight to Start here, whereas Android calls onRestart
            // on the stopped activity first.
            Stack.Last().Call(Lifecycle.Start);
            Stack.Last().Call(Lifecycle.Resume);
        }

        public bool IsGranted(string permission) => GrantedPermissions.Contains(permission);
        /// <summary>The phone remembers what the user granted to the app.</summary>
        string PermissionsFile => Path.Combine(Directory.CreateDirectory(Path.Combine(Storage, "data")).FullName, PackageName + ".permissions");

        /// <summary>Shows the system permission prompt for each permission not yet granted, then reports all answers.
        /// The prompt is another activity on top: the app's activity is paused meanwhile and resumed after the answers.</summary>
        internal void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            var results = new Android.Content.PM.Permission[permissions.Length];
            bool paused = false;
            void Ask(int i)
            {
                if (i == permissions.Length)
                {
                    Looper.Post(() =>
                    {
                        activity.OnRequestPermissionsResult(requestCode, permissions, results);
                        if (paused && activity == ForegroundActivity) activity.Call(Lifecycle.Resume);
                    });
                    return;
                }
                var p = permissions[i];
                void Answer(bool allow)
                {
                    if (allow) { GrantedPermissions.Add(p); DeniedOnce.Remove(p); File.WriteAllLines(PermissionsFile, GrantedPermissions); }
                    else DeniedOnce.Add(p);
                    results[i] = allow ? Android.Content.PM.Permission.Granted : Android.Content.PM.Permission.Denied;
                    Ask(i + 1);
                }
                if (IsGranted(p) || !DeclaredPermissions.Contains(p)) { results[i] = IsGranted(p) ? Android.Content.PM.Permission.Granted : Android.Content.PM.Permission.Denied; Ask(i + 1); return; }
                if (!paused && activity == ForegroundActivity) { paused = true; activity.Call(Lifecycle.Pause); }
                var what = p switch { Manifest.Permission.AccessFineLocation => "access this device's location", Manifest.Permission.Camera => "take pictures and record video", _ => p };
                Screen.Show(new Dialog(activity, null, $"Allow {activity.Attribute?.Label ?? PackageName} to {what}?", true,
                    ("Allow", true, () => Answer(true)), ("Deny", false, () => Answer(false))) { Cancelled = () => Answer(false) });
            }
            Looper.Post(() => Ask(0));
        }

        // ---- the user's side ----

        /// <summary>Runs one command as typed at the console; returns a message when it could not be done, else "".</summary>
        public string Send(string command)
        {
            var line = (command ?? "").Trim();
            var verb = line.Split(' ')[0].ToLowerInvariant();
            var rest = line.Length > verb.Length ? line.Substring(verb.Length).Trim() : "";
            switch (verb)
            {
                case "": return "";
                case "wait":
                    if (!double.TryParse(rest, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var s)) return "wait N: N seconds";
                    Thread.Sleep(TimeSpan.FromSeconds(s));
                    return "";
                case "quit": Dispose(); return "";
                case "pause": Looper.Run(() => { Home(); return 0; }); return "";
                case "resume": return Looper.Run(() => { if (!InBackground) return "the app is already in front"; ReturnToApp(); return ""; });
                default: return Looper.Run(() => Screen.Handle(verb, rest));
            }
        }

        /// <summary>Waits until the main thread has nothing to do and the app's async work is done and no loading is shown,
        /// or until what is shown waits on the user (a dialog, a picker, the scanner, another app's screen).</summary>
        public bool WaitForIdle(TimeSpan? timeout = null) =>
            Looper.WaitForIdle(timeout ?? TimeSpan.FromSeconds(60), operations => (operations <= 0 && Screen.Loading == null) || Screen.WaitsForUser);

        /// <summary>Waits until the condition (checked on the main thread) holds, then for idle; e.g. for the splash screen to hand over.</summary>
        public bool WaitUntil(Func<bool> condition, TimeSpan? timeout = null)
        {
            var end = DateTime.UtcNow + (timeout ?? TimeSpan.FromSeconds(60));
            while (!Looper.Run(condition))
            {
                if (DateTime.UtcNow > end) return false;
                Thread.Sleep(50);
            }
            return WaitForIdle(end > DateTime.UtcNow ? end - DateTime.UtcNow : TimeSpan.Zero);
        }

        /// <summary>What the screen shows now, as printed after each command.</summary>
        public string ScreenText => Looper.Run(() => Screen.Render().Text.ToString());

        public bool Disposed { get; private set; }
        public void Dispose()
        {
            if (Disposed) return;
            Disposed = true;
            Looper.Stop();
            if (Current == this) Current = null;
        }
    }

    internal enum Lifecycle { Create, Start, Resume, Pause, Stop, Destroy }
}
