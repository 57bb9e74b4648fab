using System;
using System.Timers;

using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using Xamarin.Forms.Platform.Android;

namespace SolvoRo.Droid
{
	[Activity(Label = "TallaRix Industry", Icon = "@drawable/icon", Theme = "@style/splashscreen",
            MainLauncher = true, NoHistory = true, ScreenOrientation = ScreenOrientation.Portrait,
            ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class SplashActivity : FormsAppCompatActivity
	{
        private Timer timer;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.splashscreen);


            TextView textVersion = FindViewById<TextView>(Resource.Id.textVersion);
            if (textVersion != null)
                textVersion.Text = "Version " + PackageManager.GetPackageInfo(PackageName, Android.Content.PM.PackageInfoFlags.MetaData).VersionName;

            TextView textCopyright = FindViewById<TextView>(Resource.Id.textCopyright);
            if (textCopyright != null)
                textCopyright.Text = string.Format("© {0} EXAMPLE WORKS LTD\nAll rights reserved", DateTime.Now.Year);

            // With AutoReset false, Elapsed fires once, 3000 ms after Start.
            timer = new Timer
            {
                Interval = 3000,
                AutoReset = false
            };
            // System.Timers.Timer raises Elapsed on a thread-pool thread, and MainActivity is
            // started from that thread.
            timer.Elapsed += delegate
            {
                StartActivity(typeof(MainActivity));
            };
            timer.Start();
        }

        protected override void OnDestroy()
        {
            // Disposing stops the timer when the splash is destroyed before or after the delay.
            timer.Dispose();
            base.OnDestroy();
        }
    }
}
