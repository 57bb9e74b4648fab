/*
 * Hosts the Xamarin.Forms app on Android and handles the screen wake lock and the location
 * permission prompt. OnCreate sets up Essentials, Forms, material design, dialogs and the barcode
 * scanner, loads App and creates a full wake lock. It then starts a dialog chain that asks for
 * fine location. The static EnableScreenLock and DisableScreenLock methods toggle a shared flag
 * and acquire or release that lock. OnPause and OnResume release and reacquire the lock so it is
 * held only while the activity is in front. Permission results are forwarded to the Essentials and
 * ZXing handlers.
 */
using System.Linq;

using Android;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using AndroidX.Core.App;
using AndroidX.Core.Content;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace SolvoRo.Droid
{
    [Activity(Label = "TallaRix Industry", Theme = "@style/MainTheme", 
        ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait,
        ConfigurationChanges = Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Orientation)]
    public class MainActivity : FormsAppCompatActivity
    {
        /// <summary>
        /// Static and created only in OnCreate, so the screen lock methods and lifecycle handlers
        /// rely on OnCreate having run first.
        /// </summary>
        private static PowerManager.WakeLock wakeLock;
        /// <summary>
        /// Records that the screen should stay on, separately from whether the lock is held right
        /// now, so OnResume can reacquire a lock that OnPause released.
        /// </summary>
        private static bool screenLockDisabled = false;

        public static MainActivity Current
        { get; set; }

        public MainActivity()
        {
            // Set in the constructor so static callers can reach the most recently created
            // activity instance.
            Current = this;
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            TabLayoutResource = Resource.Layout.tabs;
            ToolbarResource = Resource.Layout.toolbar;

            // platform specific
            base.OnCreate(savedInstanceState);
            // Essentials must be initialized before Preferences is used in RequestNextPermission
            // and before permission results are forwarded to it.
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);

            // universal forms
            Forms.Init(this, savedInstanceState);

            // forms material design
            FormsMaterial.Init(this, savedInstanceState);

            // user dialogs
            Acr.UserDialogs.UserDialogs.Init(this);

            LoadApplication(new App());

            PowerManager pm = (PowerManager)GetSystemService(PowerService);
            // The Full flag keeps the screen on; the lock is only created here and is acquired
            // through DisableScreenLock.
            wakeLock = pm.NewWakeLock(WakeLockFlags.Full, "TallaRix Industry Wake Lock");

            // check if ACCESS_FINE_LOCATION permission is granted
            if (!CheckPermissionGranted(Manifest.Permission.AccessFineLocation))
            {
                // request Manifest.permission.ACCESS_FINE_LOCATION, so that the name of the connected Wifi network can be read
                RequestNextPermission(new string[][] {
               new string[] {
                    Manifest.Permission.AccessFineLocation,
                    "Localization disclosure",
                    "Location access is needed to retrieve the name of the Wifi network you are connected to, which is then used to correctly check if you are connected to a Flex or a generic access point." }
            });
            }

            // init barcode scanner for android
            ZXing.Mobile.MobileBarcodeScanner.Initialize(Application);

            SetTheme(Resource.Style.MainTheme);
        }

        protected override void OnPause()
        {
            base.OnPause();
            // Releases the lock while paused but leaves the flag set, so OnResume acquires it
            // again.
            if (screenLockDisabled && wakeLock.IsHeld)
            {
                wakeLock.Release();
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            // The IsHeld check avoids a second Acquire; Android wake locks are reference counted
            // by default, so two acquires would need two releases.
            if (screenLockDisabled && !wakeLock.IsHeld)
            {
                wakeLock.Acquire();
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Forwarding lets the Essentials and ZXing permission requests that are waiting on
            // this result complete.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            ZXing.Net.Mobile.Android.PermissionsHandler.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        public static void EnableScreenLock()
        {
            // Repeated calls do nothing. The lock may already be released because OnPause ran,
            // hence the IsHeld check.
            if (screenLockDisabled)
            {
                if (wakeLock.IsHeld)
                    wakeLock.Release();
                screenLockDisabled = false;
            }
        }

        public static void DisableScreenLock()
        {
            // The flag guard keeps repeated calls from stacking acquisitions on the
            // reference-counted lock.
            if (!screenLockDisabled)
            {
                wakeLock.Acquire();
                screenLockDisabled = true;
            }
        }

        /* checks the grant state of a permission */
        private bool CheckPermissionGranted(string permission)
        {
            return ContextCompat.CheckSelfPermission(this, permission) == Android.Content.PM.Permission.Granted;
        }

        /// <summary>
        /// Request code for the batched request; OnRequestPermissionsResult forwards results
        /// without checking it.
        /// </summary>
        private static int REQUEST_LOCATION = 1000;

        /* loops through the given permission string array to request those permissions
         * once the index reaches the length, the permissions are requested */
        private void RequestNextPermission(string[][] permissions, int index = 0)
        {
            // Each entry is {permission, dialog title, dialog message}. Entries are walked one
            // index per recursive step, and a step may wait for the user to press OK. Once the
            // index passes the end, every listed permission is requested in one call. With one
            // entry, index 0 shows the dialog, OK calls index 1, and 1 >= 1 triggers the request.
            if (index >= permissions.Length)
            {
                ActivityCompat.RequestPermissions(this, permissions.Select(x => x[0]).ToArray(), REQUEST_LOCATION);
            }
            else
            {
                bool isPermissionGranted = CheckPermissionGranted(permissions[index][0]);
                bool showRationale = ActivityCompat.ShouldShowRequestPermissionRationale(this, permissions[index][0]);
                // Uses a per-permission key in Essentials Preferences, so the first-request state
                // persists across app restarts.
                string firstRequestPrefKey = "first_request_for" + permissions[index][0];
                /* whether we requested the permission for the first time */
                bool firstRequest = Preferences.Get(firstRequestPrefKey, true);
                /* set pref to false with given key, so we know this is no longer the first request */
                Preferences.Set(firstRequestPrefKey, false);

                // firstRequest was read before it was overwritten above. The explanation is shown
                // only when the permission is missing and either it was never asked before or
                // Android reports that a rationale is due.
                if (!isPermissionGranted && (firstRequest || showRationale))
                {
                    /* if this is the first request or the user declined before, show explanation and then request permission */
                    if (!string.IsNullOrWhiteSpace(permissions[index][1]) && !string.IsNullOrWhiteSpace(permissions[index][2]))
                    {
                        // show alert
                        var alert = new AlertDialog.Builder(this);
                        alert.SetTitle(permissions[index][1]);
                        alert.SetMessage(permissions[index][2]);
                        // The chain continues only from the OK button; dismissing the dialog
                        // another way ends it without any request.
                        alert.SetPositiveButton("OK", (sender, e) => {
                            RequestNextPermission(permissions, index + 1);
                        });
                        alert.Create().Show();
                    }
                    else
                    {
                        // Entries without a title or message skip the dialog.
                        RequestNextPermission(permissions, index + 1);
                    }
                }
                else
                {
                    RequestNextPermission(permissions, index + 1);
                }
            }
        }
    }
}
