using System;
using System.Linq;
using Xamarin.Forms;
using Xunit;
using Device = SolvoRo.Communication.Device;

namespace SolvoRo.Tests
{
    /// <summary>The startup checks and the home page, against the controller stand-in.</summary>
    public class StartupTests
    {
        [Fact]
        public void OnTheControllerNetworkHomeShowsItAndTheTimerKeepsItCurrent()
        {
            using var run = new AppRun();
            // The clock is 400 days ahead, so the date on screen can only come from the
            // controller.
            run.Controller.ClockOffset = TimeSpan.FromDays(400);
            // A lower-case MAC is shown as the controller gives it.
            run.Controller.Data.Info["MAC ADDRESS"] = "24:0a:c4:5e:91:b7";
            run.JoinFromLogin().WaitFor("MAC: 24:0a:c4:5e:91:b7");
            Assert.Contains(run.Controller.Now.ToString("dd-MM-yyyy"), run.Screen);
            Assert.Contains("SSID SELECTION", run.Screen);
            // its access point FLEX_AP_B7_ColdRoom1 is named by what follows the prefix of its MAC, whatever the case
            Assert.Equal("ColdRoom1", Device.Instance.NameToDisplay);
            var coldRoom = Device.Instance.ColdRoomMainValue;
            Assert.NotNull(coldRoom);

            // the controller's clock and cold room change: the 7.5 s timer brings them
            run.Controller.ClockOffset = TimeSpan.FromDays(800);
            run.Controller.Data.Realtime.First(r => r.Name == "S1_NTC").Value += 10;
            // Up to 30 s covers several 7.5 s ticks.
            run.WaitFor(run.Controller.Now.ToString("dd-MM-yyyy"), 30);
            // Only a rise of more than 5 is asserted for the +10 change.
            Assert.True(Device.Instance.ColdRoomMainValue > coldRoom + 5);

            // the navigation bar takes App.xaml's colours; the SSID tile's Tapped handler opens Wi-Fi settings
            var bar = run.Phone.Looper.Run(() => ((NavigationPage)Application.Current.MainPage).BarBackgroundColor);
            Assert.Equal(Color.FromHex("#0072CE"), bar);
            run.Do("tap SSID SELECTION").WaitFor("Wi-Fi settings");
        }

        [Fact]
        public void ControllerOfAnotherCustomerIsRefused()
        {
            using var run = new AppRun();
            // A CID other than the customer's fails the OEM check, logs out and returns to the
            // login page.
            run.Controller.Cid = 555001;
            run.JoinFromLogin().WaitFor("ACCESS DENIED");
            Assert.Contains("OEM certification failed", run.Screen);
            run.Do("ok").WaitFor("(LOGIN)");
            Assert.False(SolvoRo.Models.User.Instance.IsLogged);
        }

        [Fact]
        public void OffTheControllerNetworkTheWifiDialogIsShown()
        {
            using var run = new AppRun();
            run.JoinFromLogin("ColdRoom-Office").WaitFor("Unconnected device");
            // Off the controller's network, no info_read is sent.
            Assert.DoesNotContain(run.Controller.Requests, r => r == "info_read");
            run.Do("ok").WaitFor("Wi-Fi settings");
        }
    }
}
