// Stand-in for Xamarin.Essentials (Android): Platform, Connectivity, SecureStorage, Preferences and Permissions,
// kept in the phone stand-in's state and storage.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using Android.StandIn;
using AndroidPermission = Android.Content.PM.Permission;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static void Init(Android.App.Activity activity, Android.OS.Bundle bundle) { }

        /// <summary>Completes the Permissions.RequestAsync call that asked with this request code.</summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, AndroidPermission[] grantResults)
        {
            TaskCompletionSource<PermissionStatus> pending;
            lock (Permissions.Pending)
                if (!Permissions.Pending.Remove(requestCode, out pending)) return;
            pending.TrySetResult(Array.TrueForAll(grantResults, r => r == AndroidPermission.Granted) ? PermissionStatus.Granted : PermissionStatus.Denied);
        }
    }

    public enum NetworkAccess { Unknown, None, Local, ConstrainedInternet, Internet }

    public static class Connectivity
    {
        /// <summary>Internet when mobile data is on or a Wi-Fi network is joined.</summary>
        public static NetworkAccess NetworkAccess => Phone.Current.Internet || Phone.Current.Wifi != null ? NetworkAccess.Internet : NetworkAccess.None;
    }

    /// <summary>A file of key/value pairs in the app's private data folder on the phone.</summary>
    static class Store
    {
        internal static T Use<T>(string file, Func<Dictionary<string, string>, T> use, bool write = false)
        {
            lock (typeof(Store))
            {
                var path = Path.Combine(Phone.Current.AppDataFolder, file);
                var values = File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();
                var result = use(values);
                if (write) File.WriteAllText(path, JsonSerializer.Serialize(values));
                return result;
            }
        }
    }

    /// <summary>Kept in securestorage.json of the app's data folder (the phone's keystore encryption is not imitated).</summary>
    public static class SecureStorage
    {
        public static Task<string> GetAsync(string key) => Task.FromResult(Store.Use("securestorage.json", v => v.TryGetValue(key, out var s) ? s : null));
        public static Task SetAsync(string key, string value) => Task.FromResult(Store.Use("securestorage.json", v => v[key] = value, true));
        public static bool Remove(string key) => Store.Use("securestorage.json", v => v.Remove(key), true);
    }

    public static class Preferences
    {
        public static bool Get(string key, bool defaultValue) => Store.Use("preferences.json", v => v.TryGetValue(key, out var s) ? bool.Parse(s) : defaultValue);
        public static void Set(string key, bool value) => Store.Use("preferences.json", v => v[key] = value.ToString(), true);
    }

    public enum PermissionStatus { Unknown, Denied, Disabled, Granted, Restricted }

    public static class Permissions
    {
        internal static readonly Dictionary<int, TaskCompletionSource<PermissionStatus>> Pending = new Dictionary<int, TaskCompletionSource<PermissionStatus>>();
        static int nextCode = 2000;

        public abstract class BasePermission
        {
            internal abstract string AndroidPermission { get; }
        }

        public class Camera : BasePermission
        {
            internal override string AndroidPermission => Android.Manifest.Permission.Camera;
        }

        /// <summary>Granted at once when already granted; else asks the user on the phone.</summary>
        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
        {
            var permission = new TPermission().AndroidPermission;
            if (Phone.Current.IsGranted(permission)) return Task.FromResult(PermissionStatus.Granted);
            var tcs = new TaskCompletionSource<PermissionStatus>(TaskCreationOptions.RunContinuationsAsynchronously);
            int code;
            lock (Pending) Pending[code = nextCode++] = tcs;
            AndroidX.Core.App.ActivityCompat.RequestPermissions(Phone.Current.TopAppActivity, new[] { permission }, code);
            return tcs.Task;
        }
    }
}
