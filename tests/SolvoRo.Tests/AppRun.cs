using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Android.StandIn;
using Backend;
using FlexDevice;
using Xunit;

namespace SolvoRo.Tests
{
    /// <summary>
    /// One run of the app as a user has it: the cloud and the controller stand-ins on free loopback ports, a phone with a
    /// fresh storage (or the one of an earlier run), the app launched from SplashActivity as Android does.
    /// </summary>
    sealed class AppRun : IDisposable
    {
        public readonly CloudServer Cloud;
        public readonly FlexController Controller;
        public Phone Phone { get; private set; }
        readonly string storage;

        public AppRun(bool grantPermissions = true)
        {
            storage = Path.Combine(Path.GetTempPath(), "solvoro-test-" + Guid.NewGuid().ToString("N"));
            Cloud = new CloudServer(reportsFolder: Directory.CreateDirectory(Path.Combine(storage, "cloud")).FullName);
            Environment.SetEnvironmentVariable("SOLVORO_BACKEND_URL", Cloud.Start());
            Controller = new FlexController();
            Controller.Start();
            Environment.SetEnvironmentVariable("SOLVORO_DEVICE_HOST", "127.0.0.1");
            Environment.SetEnvironmentVariable("SOLVORO_DEVICE_PORT", Controller.Port.ToString());
            Phone = new Phone(storage: storage, internet: true, grantPermissions: grantPermissions);
        }

        /// <summary>The user opens the app: the splash, then the main activity.</summary>
        public AppRun Open()
        {
            Phone.Launch(typeof(SolvoRo.Droid.SplashActivity).Assembly);
            return WaitFor("Username");
        }

        /// <summary>The phone is switched off and on again, keeping its storage; the stand-ins go on.</summary>
        public AppRun Restart(bool grantPermissions = true)
        {
            Phone.Dispose();
            SolvoRo.Models.User.Instance.Logout();
            SolvoRo.App.WasOnProgrammingPage = false;   // the app's statics end with its process
            Phone = new Phone(storage: storage, internet: true, grantPermissions: grantPermissions);
            return this;
        }

        public string Screen => Phone.ScreenText;

        public AppRun Do(string command)
        {
            Assert.Equal("", Phone.Send(command));
            Phone.WaitForIdle();
            return this;
        }

        /// <summary>Waits for the app to show the text (the splash and the app's own timers run on their own time).</summary>
        public AppRun WaitFor(string text, int seconds = 60)
        {
            var watch = Stopwatch.StartNew();
            while (!Screen.Contains(text))
            {
                Assert.True(watch.Elapsed.TotalSeconds < seconds, $"'{text}' not shown; the screen:\n{Screen}");
                Phone.WaitForIdle();
                Thread.Sleep(100);
            }
            return this;
        }

        public string DataFile(string name) => Path.Combine(storage, "sdcard", "Android", "data", Phone.PackageName, "files", "SolvoRo", "data", name);

        /// <summary>Logs in as the README's test user from the login page, up to the access point question.</summary>
        public AppRun LogIn(string password = "flex2026") =>
            Do("type 1 technician").Do("type 2 " + password).Do("tap LOGIN");

        /// <summary>Opens the app, logs in, takes the access point question's Ok and joins the network (the controller's
        /// unless named) in Wi-Fi settings; back returns to the app.</summary>
        public AppRun JoinFromLogin(string network = null) =>
            Open().LogIn().WaitFor("Unconnected device").Do("ok").WaitFor("Wi-Fi settings")
                .Do($"wifi {network ?? Controller.AccessPointName}").Do("back");

        public void Dispose()
        {
            Phone.Dispose();
            Controller.Stop();
            Cloud.Stop();
            SolvoRo.Models.User.Instance.Logout();
            SolvoRo.App.WasOnProgrammingPage = false;
            try { Directory.Delete(storage, true); } catch (IOException) { }
        }
    }
}
