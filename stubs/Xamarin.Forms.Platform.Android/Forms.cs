// Stand-in for Xamarin.Forms.Platform.Android: Forms.Init (the main looper behind Device), FormsMaterial.Init,
// FormsAppCompatActivity (loading the Application, its lifecycle and the back key) and the PlatformEffect base.
using System;
using System.ComponentModel;
using Android.App;
using Android.Content;
using Android.OS;
using Android.StandIn;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        /// <summary>Device.BeginInvokeOnMainThread and Device.StartTimer run on the phone's main looper.</summary>
        public static void Init(Context activity, Bundle bundle)
        {
            Device.PlatformServices = new LooperServices(Phone.Current);
            IsInitialized = true;
        }

        sealed class LooperServices : IPlatformServices
        {
            readonly Phone phone;
            public LooperServices(Phone phone) { this.phone = phone; }

            public void BeginInvokeOnMainThread(Action action) => phone.Looper.Post(action);

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                System.Threading.Timer timer = null;
                timer = new System.Threading.Timer(_ => phone.Looper.Post(() =>
                {
                    if (!phone.Disposed && callback())
                        timer.Change(interval, System.Threading.Timeout.InfiniteTimeSpan);
                    else
                        timer.Dispose();
                }), null, interval, System.Threading.Timeout.InfiniteTimeSpan);
            }
        }
    }

    public static class FormsMaterial
    {
        /// <summary>
        /// This stub sets nothing up, unlike Xamarin.Forms, whose FormsMaterial.Init registers the
        /// Material renderers.
        /// </summary>
        public static void Init(Context context, Bundle bundle) { }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        Application application;
        PageRenderer renderer;
        bool started, stopped;

        protected override void OnCreate(Bundle savedInstanceState) => base.OnCreate(savedInstanceState);

        /// <summary>Shows the application's MainPage on this activity.</summary>
        protected void LoadApplication(Application application)
        {
            this.application = application ?? throw new ArgumentNullException(nameof(application));
            Xamarin.Forms.Application.Current = application;
            Content = renderer = new PageRenderer(application);
        }

        /// <summary>As Xamarin.Forms on Android: OnStart when first started, OnResume when started again after a stop
        /// (a dialog that only pauses the activity sends neither), OnSleep when stopped.</summary>
        protected override void OnStart()
        {
            base.OnStart();
            if (application != null && !started)
            {
                started = true;
                application.SendStart();
            }
            else if (application != null && stopped)
                application.SendResume();
            stopped = false;
        }

        protected override void OnStop()
        {
            base.OnStop();
            stopped = true;
            application?.SendSleep();
        }

        /// <summary>The page handles the back key (a NavigationPage pops); else the activity finishes, as Android's.</summary>
        public override void OnBackPressed()
        {
            if (application?.MainPage?.SendBackButtonPressed() == true)
                return;
            base.OnBackPressed();
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [global::Android.Runtime.GeneratedEnum] global::Android.Content.PM.Permission[] grantResults) =>
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
    }

    /// <summary>An Android effect: Container is the element's view group, Control its view.</summary>
    public abstract class PlatformEffect : PlatformEffect<global::Android.Views.ViewGroup, global::Android.Views.View>
    {
        internal void SetViews(global::Android.Views.ViewGroup container, global::Android.Views.View control)
        {
            Container = container;
            Control = control;
        }
    }
}
