using Xunit;

namespace SolvoRo.Tests
{
    /// <summary>The user opens the app.</summary>
    public class PhoneTests
    {
        [Fact]
        public void SplashThenMainActivityShowTheLoginPage()
        {
            using var run = new AppRun(grantPermissions: false);
            run.Phone.Launch(typeof(SolvoRo.Droid.SplashActivity).Assembly);
            run.Phone.WaitForIdle();
            Assert.Contains("Version 1.0", run.Screen);
            Assert.Contains("EXAMPLE WORKS LTD", run.Screen);

            // MainActivity explains why it asks for the location, then Android asks for it
            run.WaitFor("Localization disclosure").Do("ok").WaitFor("access this device's location").Do("allow").WaitFor("Username");
            Assert.Contains(Android.Manifest.Permission.AccessFineLocation, run.Phone.GrantedPermissions);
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
    }
}
