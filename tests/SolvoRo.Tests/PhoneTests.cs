using Xunit;

namespace SolvoRo.Tests
{
    /// <summary>The user opens the app.</summary>
    public class PhoneTests
    {
        [Fact]
        public void SplashThenMainActivityShowTheLoginPage()
        {
            // Permissions are not pre-granted, so the disclosure and Android's prompt both appear.
            using var run = new AppRun(grantPermissions: false);
            run.Phone.Launch(typeof(SolvoRo.Droid.SplashActivity).Assembly);
            run.Phone.WaitForIdle();
            // The splash shows the version and the company before MainActivity takes over.
            Assert.Contains("Version 1.0", run.Screen);
            Assert.Contains("EXAMPLE WORKS LTD", run.Screen);

            // MainActivity explains why it asks for the location, then Android asks for it
            run.WaitFor("Localization disclosure").Do("ok").WaitFor("access this device's location").Do("allow").WaitFor("Username");
            Assert.Contains(Android.Manifest.Permission.AccessFineLocation, run.Phone.GrantedPermissions);
            // Phone state is read on its looper, as every UI read in these tests is.
            Assert.IsType<SolvoRo.Droid.MainActivity>(run.Phone.Looper.Run(() => run.Phone.ForegroundActivity));
            var screen = run.Screen;
            Assert.Contains("Password", screen);
            Assert.Contains("[ ] Save credentials", screen);
            Assert.Contains("(LOGIN)", screen);
            Assert.Contains("(SKIP)", screen);

            run.Do("type 1 technician").Do("tap Save credentials");
            Assert.Contains("[technician]", run.Screen);
            Assert.Contains("[x] Save credentials", run.Screen);
            // the page made its view model from XAML, and the entry's binding wrote into it
            var model = run.Phone.Looper.Run(() => (SolvoRo.ViewModels.LoginViewModel)Xamarin.Forms.Application.Current.MainPage.BindingContext);
            Assert.Equal("technician", model.Username);
            Assert.True(model.SaveCredentials);
        }

        /// <summary>Back on the splash leaves the app: the main activity doesn't follow.</summary>
        [Fact]
        public void BackOnTheSplashLeavesTheApp()
        {
            using var run = new AppRun();
            run.Phone.Launch(typeof(SolvoRo.Droid.SplashActivity).Assembly);
            run.WaitFor("EXAMPLE WORKS LTD").Do("back");
            // Gives a late start of the main activity time to happen before the test checks that
            // none is on top.
            System.Threading.Thread.Sleep(3500);
            run.Phone.WaitForIdle();
            Assert.Null(run.Phone.Looper.Run(() => run.Phone.TopAppActivity));
        }

        /// <summary>A permission prompt only pauses the activity; leaving the app and returning runs App.OnResume.</summary>
        [Fact]
        public void CameraPromptKeepsTheProgramTabAndReturningRunsTheStartupChecks()
        {
            using var run = new AppRun(grantPermissions: false);
            // The logged-in customer's CID, so the OEM check passes.
            run.Controller.Cid = 100234;
            run.Phone.Launch(typeof(SolvoRo.Droid.SplashActivity).Assembly);
            run.WaitFor("Localization disclosure").Do("ok").WaitFor("location").Do("allow").WaitFor("Username");
            run.LogIn().WaitFor("Unconnected device").Do("cancel").WaitFor("SSID SELECTION");
            // Cleared so that only what the resume shows is checked.
            run.Phone.Shown.Clear();
            // Leaving and returning runs App.OnResume, whose startup checks show the loading popup
            // and then the Wi-Fi dialog.
            run.Do("pause").Do("resume").WaitFor("Unconnected device");
            Assert.Contains("loading: Initializing...", run.Phone.Shown);

            // a skipped login on the controller's network; the camera is asked for the first time
            run.Restart(grantPermissions: false).Phone.Wifi = run.Controller.AccessPointName;
            run.Open().Do("tap SKIP").WaitFor("SSID SELECTION");
            // The camera prompt only pauses the activity, so App.OnResume does not run and the
            // PROGRAM tab stays.
            run.Do("tap Program").WaitFor("take pictures").Do("allow").WaitFor("*tab PROGRAM");
            Assert.Contains(Android.Manifest.Permission.Camera, run.Phone.GrantedPermissions);
            Assert.Empty(run.Phone.Errors);
            // returning to the app after a skipped login shows the login page (the Program page gives back the screen lock)
            run.Do("pause").Do("resume").WaitFor("(LOGIN)");
            Assert.Empty(run.Phone.Errors);
        }
    }
}
