// Stand-in for Mono.Android and AndroidX.Core (Xamarin.Android): contexts, activities, intents, permissions,
// package info, power and Wi-Fi services, resources and assets, views, and alert dialogs, all running on the phone stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content.PM;
using Android.StandIn;

namespace Android
{
    public sealed class Manifest
    {
        public sealed class Permission
        {
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string Camera = "android.permission.CAMERA";
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    public static class ResourceIdManager
    {
        /// <summary>Library resource ids would be renumbered here; an app without libraries has none to update.</summary>
        public static void UpdateIdValues() { }
    }
}

namespace Android.OS
{
    public sealed class Bundle { }

    /// <summary>Thrown by startActivity when an app targeting Android 7 or later passes a file:// uri to another app.</summary>
    public sealed class FileUriExposedException : Exception { public FileUriExposedException(string message) : base(message) { } }

    public enum WakeLockFlags { Partial = 1, ScreenDim = 6, ScreenBright = 10, Full = 26 }

    public sealed class PowerManager
    {
        /// <summary>
        /// The flags are ignored, and every lock from this stub keeps the screen on while held,
        /// whereas on Android a Partial lock keeps only the CPU running and leaves the screen free
        /// to turn off.
        /// </summary>
        public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag) => new WakeLock(tag);

        /// <summary>A reference-counted wake lock: while held, the phone's screen stays on.</summary>
        public sealed class WakeLock
        {
            int count;
            public string Tag { get; }
            internal WakeLock(string tag) { Tag = tag; }
            public bool IsHeld => count > 0;
            public void Acquire() { if (count++ == 0) Phone.Current.WakeLocksHeld++; }
            public void Release()
            {
                if (count == 0) throw new InvalidOperationException("WakeLock under-locked " + Tag);
                if (--count == 0) Phone.Current.WakeLocksHeld--;
            }
        }
    }
}

namespace Android.Net
{
    public sealed class Uri
    {
        readonly string text;
        Uri(string text) { this.text = text; }
        public static Uri Parse(string uriString) => new Uri(uriString);
        /// <summary>
        /// Path and Scheme parse the text again with System.Uri on each read, so a relative or
        /// malformed string throws here, while Android's Uri.Parse accepts any string and its
        /// getters do not throw for it.
        /// </summary>
        public string Path => new System.Uri(text).LocalPath;
        public string Scheme => new System.Uri(text).Scheme;
        public override string ToString() => text;
    }
}

namespace Android.Net.Wifi
{
    public sealed class WifiManager
    {
        public WifiInfo ConnectionInfo => new WifiInfo();
        /// <summary>
        /// Always true in this stub, unlike Android, which reports whether Wi-Fi is actually
        /// switched on.
        /// </summary>
        public bool IsWifiEnabled => true;
    }

    public sealed class WifiInfo
    {
        /// <summary>As Android gives it: the name in double quotes, or "&lt;unknown ssid&gt;" when not joined or without the location permission.</summary>
        public string MacAddress => "02:00:00:00:00:00";
        public string SSID
        {
            get
            {
                var p = Phone.Current;
                return p.Wifi != null && p.IsGranted(Manifest.Permission.AccessFineLocation) ? "\"" + p.Wifi + "\"" : "<unknown ssid>";
            }
        }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionWifiSettings = "android.settings.WIFI_SETTINGS";
    }
}

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }
    [Flags] public enum PackageInfoFlags { MetaData = 128 }
    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }
    [Flags] public enum ConfigChanges { Orientation = 128, ScreenSize = 1024 }

    public sealed class PackageInfo
    {
        public string PackageName { get; internal set; }
        public string VersionName { get; internal set; }
    }

    public sealed class PackageManager
    {
        /// <summary>From the app's AndroidManifest.xml.</summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            var p = Phone.Current;
            // Only the app's own package is known here, and the flags are ignored. Any other name
            // throws InvalidOperationException, where Android throws
            // PackageManager.NameNotFoundException.
            if (packageName != p.PackageName) throw new InvalidOperationException("NameNotFoundException: " + packageName);
            return new PackageInfo { PackageName = p.PackageName, VersionName = p.VersionName };
        }
    }
}

namespace Android.Content.Res
{
    public sealed class AssetManager
    {
        /// <summary>Opens a file of the app's Assets folder (embedded in the app's assembly as Assets/...).</summary>
        public Stream Open(string fileName)
        {
            var app = Phone.Current.AppAssembly;
            var name = app?.GetManifestResourceNames().FirstOrDefault(n => n == "Assets/" + fileName);
            return name != null ? app.GetManifestResourceStream(name) : throw new FileNotFoundException(fileName);
        }
    }
}

namespace Android.Content
{
    [Flags] public enum ActivityFlags { GrantReadUriPermission = 1, NewTask = 0x10000000 }

    public class DialogClickEventArgs : EventArgs
    {
        public int Which { get; }
        public DialogClickEventArgs(int which) { Which = which; }
    }

    public sealed class ActivityNotFoundException : Exception { public ActivityNotFoundException(string message) : base(message) { } }

    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW";
        public string Action { get; set; }
        public string Type { get; private set; }
        public Android.Net.Uri Data { get; private set; }
        public ActivityFlags Flags { get; private set; }
        internal Type ComponentType;
        public Intent(string action) { Action = action; }
        public Intent(Context packageContext, Type type) { ComponentType = type; }
        public Intent SetDataAndType(Android.Net.Uri data, string type) { Data = data; Type = type; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
    }

    public class Context
    {
        public const string PowerService = "power";
        public const string WifiService = "wifi";

        public virtual object GetSystemService(string name) => name switch
        {
            PowerService => new Android.OS.PowerManager(),
            WifiService => new Android.Net.Wifi.WifiManager(),
            _ => null,
        };
        public virtual void StartActivity(Type type) => StartActivity(new Intent(this, type));
        public virtual void StartActivity(Intent intent) => Phone.Current.Start(intent, this as Android.App.Activity);
        public PackageManager PackageManager => new PackageManager();
        public string PackageName => Phone.Current.PackageName;
        public Android.Content.Res.AssetManager Assets => new Android.Content.Res.AssetManager();
        /// <summary>The app's own folder on the phone's shared storage (no permission needed).</summary>
        public Java.IO.File GetExternalFilesDir(string type) =>
            new Java.IO.File(Directory.CreateDirectory(Path.Combine(Phone.Current.ExternalStorage, "Android", "data", PackageName, "files", type ?? "")).FullName);
    }
}

namespace Java.IO
{
    public class File
    {
        public File(string path) { AbsolutePath = path; }
        public string AbsolutePath { get; }
    }
}

namespace Android.Text
{
    [Flags] public enum InputTypes { ClassText = 1, TextVariationPassword = 0x80, TextVariationVisiblePassword = 0x90 }
}

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    public class View
    {
        public int Id { get; set; }
        public ViewStates Visibility { get; set; }
        public Android.Content.Context Context { get; }
        public View(Android.Content.Context context) { Context = context; }
        public event EventHandler Click;
        public bool HasOnClickListeners => Click != null;
        public bool PerformClick() { Click?.Invoke(this, EventArgs.Empty); return Click != null; }
        /// <summary>Draws the view on the phone's text screen.</summary>
        public virtual void Render(ScreenWriter w) { }
        internal virtual IEnumerable<View> Descendants() { yield return this; }
    }

    public class ViewGroup : View
    {
        readonly List<View> children = new List<View>();
        public ViewGroup(Android.Content.Context context) : base(context) { }
        public IReadOnlyList<View> Children => children;
        public void AddView(View child) => children.Add(child);
        public void RemoveView(View child) => children.Remove(child);
        public override void Render(ScreenWriter w) { foreach (var c in children) if (c.Visibility == ViewStates.Visible) c.Render(w); }
        internal override IEnumerable<View> Descendants() => base.Descendants().Concat(children.SelectMany(c => c.Descendants()));
    }
}

namespace Android.Widget
{
    using Android.Views;

    public class LinearLayout : ViewGroup { public LinearLayout(Android.Content.Context context) : base(context) { } }

    public class TextView : View
    {
        public TextView(Android.Content.Context context) : base(context) { }
        public string Text { get; set; } = "";
        public string Hint { get; set; }
        public override void Render(ScreenWriter w)
        {
            if (HasOnClickListeners) w.Add(Text, new Control { Tap = () => PerformClick() });
            else if (!string.IsNullOrEmpty(Text)) w.Line(Text);
        }
    }

    public class EditText : TextView
    {
        public EditText(Android.Content.Context context) : base(context) { }
        public Android.Text.InputTypes InputType { get; set; } = Android.Text.InputTypes.ClassText;
        public bool IsPasswordShown => (InputType & Android.Text.InputTypes.TextVariationVisiblePassword) != Android.Text.InputTypes.TextVariationPassword;
        public override void Render(ScreenWriter w) =>
            w.Add($"{Hint}: [{(IsPasswordShown ? Text : new string('*', Text.Length))}]", new Control { Type = t => Text = t });
    }

    public class CheckBox : TextView
    {
        public CheckBox(Android.Content.Context context) : base(context) { }
        bool isChecked;
        public bool Checked { get => isChecked; set { if (isChecked == value) return; isChecked = value; CheckedChange?.Invoke(this, new CompoundButton.CheckedChangeEventArgs(value)); } }
        public event EventHandler<CompoundButton.CheckedChangeEventArgs> CheckedChange;
        public override void Render(ScreenWriter w) => w.Add($"[{(Checked ? "x" : " ")}] {Text}", new Control { Toggle = () => Checked = !Checked });
    }

    public static class CompoundButton
    {
        public class CheckedChangeEventArgs : EventArgs
        {
            public bool IsChecked { get; }
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
        }
    }

    public class NumberPicker : LinearLayout
    {
        string[] displayed;
        public NumberPicker(Android.Content.Context context) : base(context) { }
        public int MinValue { get; set; }
        public int MaxValue { get; set; }
        /// <summary>
        /// The value is stored as given, with no clamping to MinValue through MaxValue, and
        /// WrapSelectorWheel changes nothing. Android's NumberPicker keeps its value inside that
        /// range.
        /// </summary>
        public int Value { get; set; }
        public bool WrapSelectorWheel { get; set; }
        public void SetDisplayedValues(string[] values) { displayed = values; }
        string Shown(int i) => displayed != null && i - MinValue < displayed.Length ? displayed[i - MinValue] : i.ToString();
        public override void Render(ScreenWriter w)
        {
            var options = Enumerable.Range(MinValue, MaxValue - MinValue + 1).Select(Shown).ToList();
            w.Add($"< {Shown(Value)} >   (from {Shown(MinValue)} to {Shown(MaxValue)}: pick N <value>)", new Control { Options = options, Pick = i => Value = MinValue + i });
        }
    }
}

namespace Android.App
{
    using Android.Content;
    using Android.Views;

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public string Icon { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    public class Application : Context
    {
        public static Context Context => Phone.Current.Application;
    }

    public class Activity : Context
    {
        View contentView;
        internal ActivityAttribute Attribute => GetType().GetCustomAttribute<ActivityAttribute>();
        public Intent Intent { get; set; }
        public string Title => Attribute?.Label;
        public int ThemeId { get; private set; }
        public Application Application => Phone.Current.Application;
        public bool IsFinishing { get; private set; }
        /// <summary>What this activity shows on the phone's screen.</summary>
        public ScreenPart Content { get; protected set; }

        internal void Call(Lifecycle step)
        {
            switch (step)
            {
                case Lifecycle.Create: OnCreate(null); break;
                case Lifecycle.Start: OnStart(); break;
                case Lifecycle.Resume: OnResume(); break;
                case Lifecycle.Pause: OnPause(); break;
                case Lifecycle.Stop: OnStop(); break;
                case Lifecycle.Destroy: OnDestroy(); break;
            }
        }

        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        public virtual void OnBackPressed() => Finish();
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Permission[] grantResults) { }

        public void Finish() { IsFinishing = true; Phone.Current.Finish(this); }
        public void RunOnUiThread(Action action) => Phone.Current.Looper.Post(action);
        /// <summary>
        /// Only records the id and applies no theme to anything, unlike Android, where the theme
        /// styles the activity's views.
        /// </summary>
        public void SetTheme(int resid) { ThemeId = resid; }

        /// <summary>Inflates res/layout/NAME.xml of the app (the name found from Resource.Layout's constant).</summary>
        public void SetContentView(int layoutResID)
        {
            contentView = LayoutInflater.Inflate(this, layoutResID);
            Content = new ViewPart(contentView);
        }

        public T FindViewById<T>(int id) where T : View => contentView?.Descendants().FirstOrDefault(v => v.Id == id) as T;

        sealed class ViewPart : ScreenPart
        {
            readonly View root;
            public ViewPart(View root) { this.root = root; }
            public override void Draw(ScreenWriter w) => root.Render(w);
        }
    }

    /// <summary>Reads the app's layout resources (embedded as Resources/layout/NAME.xml) into views.</summary>
    static class LayoutInflater
    {
        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";

        /// <summary>Finds a constant of the app's generated Resource class (Resource.Layout, Resource.Id, ...) by value or by name.</summary>
        internal static FieldInfo Field(string kind, Func<FieldInfo, bool> match) =>
            Phone.Current.AppAssembly.GetTypes().Where(t => t.Name == kind && t.DeclaringType?.Name == "Resource")
                .SelectMany(t => t.GetFields(BindingFlags.Public | BindingFlags.Static)).FirstOrDefault(match);

        internal static View Inflate(Context context, int layoutId)
        {
            var name = Field("Layout", f => f.GetRawConstantValue() is int v && v == layoutId)?.Name
                ?? throw new InvalidOperationException($"Resources$NotFoundException: layout 0x{layoutId:x}");
            var app = Phone.Current.AppAssembly;
            var res = app.GetManifestResourceNames().FirstOrDefault(n => n.Replace('\\', '/').EndsWith("layout/" + name + ".xml"))
                ?? throw new InvalidOperationException("Resources$NotFoundException: res/layout/" + name + ".xml");
            return Build(context, XDocument.Load(app.GetManifestResourceStream(res)).Root);
        }

        static View Build(Context context, XElement e)
        {
            // Only TextView and EditText are built as themselves. Any other element becomes a
            // LinearLayout when it has children and a bare View otherwise, and all its attributes
            // except android:id are dropped. Android's inflater builds the element's own class
            // with its attributes.
            View v = e.Name.LocalName switch
            {
                "TextView" => new Android.Widget.TextView(context) { Text = (string)e.Attribute(android + "text") ?? "" },
                "EditText" => new Android.Widget.EditText(context) { Hint = (string)e.Attribute(android + "hint") },
                _ when e.HasElements => new Android.Widget.LinearLayout(context),
                _ => new View(context),
            };
            var id = ((string)e.Attribute(android + "id"))?.Split('/').Last();
            // An id with no matching Resource.Id constant gets 0 here, so FindViewById cannot find
            // that view by its id.
            if (id != null) v.Id = (int)(Field("Id", f => f.Name == id)?.GetRawConstantValue() ?? 0);
            if (v is ViewGroup g) foreach (var c in e.Elements()) g.AddView(Build(context, c));
            return v;
        }
    }

    public class Dialog
    {
        internal Android.StandIn.Dialog Part;
        public void Show() => Phone.Current.Screen.Show(Part);
        public void Dismiss() => Phone.Current.Screen.Close(Part);
    }

    public class AlertDialog : Dialog
    {
        public class Builder
        {
            readonly Context context;
            string title, message;
            View view;
            bool cancelable = true;
            readonly List<(string, bool?, EventHandler<DialogClickEventArgs>)> buttons = new List<(string, bool?, EventHandler<DialogClickEventArgs>)>();
            public Builder(Context context) { this.context = context; }
            public Builder SetTitle(string title) { this.title = title; return this; }
            public Builder SetMessage(string message) { this.message = message; return this; }
            public Builder SetView(View view) { this.view = view; return this; }
            public Builder SetCancelable(bool cancelable) { this.cancelable = cancelable; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { buttons.Add((text, true, handler)); return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { buttons.Add((text, false, handler)); return this; }

            public AlertDialog Create()
            {
                var dialog = new AlertDialog();
                dialog.Part = new Android.StandIn.Dialog(context as Activity ?? Phone.Current.TopAppActivity, title, message, cancelable,
                    buttons.Select(b => (b.Item1, b.Item2, (Action)(() => b.Item3?.Invoke(dialog, new DialogClickEventArgs(b.Item2 == true ? -1 : -2))))).ToArray());
                if (view != null) dialog.Part.Views.Add(view);
                return dialog;
            }
            public AlertDialog Show() { var d = Create(); d.Show(); return d; }
        }
    }
}

namespace AndroidX.Core.Content
{
    /// <summary>Shares the app's files with other apps as content:// uris, under the roots of the provider's paths resource.</summary>
    public static class FileProvider
    {
        public static Android.Net.Uri GetUriForFile(Android.Content.Context context, string authority, Java.IO.File file)
        {
            var path = Path.GetFullPath(file.AbsolutePath);
            foreach (var (name, folder) in Phone.Current.FileProviderRoots(authority))
                if (path.StartsWith(folder.TrimEnd('/') + "/"))
                    return Android.Net.Uri.Parse($"content://{authority}/{System.Uri.EscapeDataString(name)}/"
                        + string.Join("/", Path.GetRelativePath(folder, path).Split('/').Select(System.Uri.EscapeDataString)));
            throw new ArgumentException("Failed to find configured root that contains " + path);
        }
    }

    public static class ContextCompat
    {
        public static Permission CheckSelfPermission(Android.Content.Context context, string permission) =>
            Phone.Current.IsGranted(permission) ? Permission.Granted : Permission.Denied;
    }
}

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        /// <summary>Shows the system prompt for each permission; the answers come to activity.OnRequestPermissionsResult.</summary>
        public static void RequestPermissions(Android.App.Activity activity, string[] permissions, int requestCode) =>
            Phone.Current.RequestPermissions(activity, permissions, requestCode);

        /// <summary>True once the user has denied the permission (and not granted it since).</summary>
        public static bool ShouldShowRequestPermissionRationale(Android.App.Activity activity, string permission) =>
            Phone.Current.DeniedOnce.Contains(permission);
    }
}
