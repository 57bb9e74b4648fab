/*
 * Sets the controller's router SSID, adds one alarm event, opens Share and reads the generated
 * text from ShareViewModel.DeviceDetails on the UI looper. The text must hold the model, MAC,
 * router SSID, setpoint and today's event, and Send must put exactly that text on the share sheet
 * under its title.
 */
using System.Linq;
using FlexDevice;
using SolvoRo.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace SolvoRo.Tests
{
    /// <summary>Share from the home page: the controller's details and today's events, sent to the share sheet.</summary>
    public class ShareTests
    {
        [Fact]
        public void ShareTextHoldsTheControllerAndTodaysEventAndSendPutsItOnTheSheet()
        {
            using var run = new AppRun();
            run.Controller.Data.Display.First(p => p.Name == "WES").Value = "ColdRoom-Office";
            // An ALARMS_CTR event with mask 2 and day 0 should appear as a HIGH TEMP. [BLACK-OUT]
            // line dated by the controller's clock at 00:00.
            run.Controller.Data.Events.Add(new LogEvent { Field = "ALARMS_CTR", Mask = 2, Day = 0, Start = "00:00", Minutes = 30 });
            run.JoinFromLogin().WaitFor("SSID SELECTION").Do("tap Share").WaitFor("Generated:");
            var text = run.Phone.Looper.Run(() => ((ShareViewModel)((NavigationPage)Application.Current.MainPage).CurrentPage.BindingContext).DeviceDetails);
            foreach (var line in new[] { "Model: CR-200\nS/N: FX2301-0457\n", "Mac Address: 24:0A:C4:5E:91:B7\nRouter SSID: ColdRoom-Office\n",
                "Setpoint: 2.0°C\n", $"HIGH TEMP. [BLACK-OUT] [{run.Controller.Now:dd-MM-yyyy} / 00:00]" })
                Assert.Contains(line, text);
            // Probe and compressor figures vary, so only their format is checked.
            Assert.Matches(@"Probe S4: \d+%\n(.|\n)*Compressor 1h: \d+\.\d%\n", text);

            run.Do("tap Send").WaitFor("Share: SolvoRo Share info");
            Assert.Contains("Share: SolvoRo Share info\n" + text, run.Phone.Shown);
        }
    }
}
