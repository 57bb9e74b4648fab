using System.Linq;
using SolvoRo.Models;
using SolvoRo.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace SolvoRo.Tests
{
    /// <summary>Home: Program, the PROGRAM tab, against both stand-ins.</summary>
    public class ProgramTests
    {
        [Fact]
        public void ProgramWritesTheMatrixFilesParametersReportAndTheCustomersCid()
        {
            using var run = new AppRun();
            run.Controller.Data.Boards[0]["FW REVISION"] = "35";   // no newer firmware for a controller without CID
            run.JoinFromLogin().WaitFor("SSID SELECTION").Do("tap Program").WaitFor("*tab PROGRAM");

            // a model scanned on the camera page is chosen as if picked
            run.Do("tap 7").Do("type 1 CR-200").WaitFor("choose: CR-200");
            Assert.Contains("Cold room 200 L", run.Screen);
            // The scanned CR-200 is replaced by picking CR-450D, which has a second controller
            // file.
            run.Do("pick 5 CR-450D").Do("type 8 SN-4501").Do("pick 13 Nordkuehl Service").Do("tap PROGRAM");
            // After programming, the app asks for the next device and opens Wi-Fi settings. Back
            // returns to the tab.
            run.WaitFor("Connect to next device").Do("ok").WaitFor("Wi-Fi settings").Do("back").WaitFor("*tab PROGRAM");

            // Exactly the three matrix files of CR-450D are written.
            Assert.Equal(new[] { "CR450D.CTA", "CR450D.CTB", "CR450D.DIS" }, run.Controller.ConfigFiles.Keys.OrderBy(k => k));
            Assert.Equal("CR-450D", run.Controller.Disp("MDR"));
            Assert.Equal("SN-4501", run.Controller.Disp("SNR"));
            Assert.Equal("1042", run.Controller.Disp("DID"));
            // TDR begins with the programming date as yyyyMMdd.
            Assert.Equal(System.DateTime.Now.ToString("yyyyMMdd"), run.Controller.Disp("TDR").Substring(0, 8));
            // the customer's display file makes the controller the customer's: it passes the OEM check
            Assert.Equal(100234, run.Controller.Cid);
            // The app's own device info takes the new CID without reconnecting.
            Assert.Equal(100234, SolvoRo.Communication.Device.Instance.DeviceInfos.CID);
            var entry = Assert.Single(ReportEntry.LoadReportEntries());
            // One report entry is saved per programmed device, with the dealer's id.
            Assert.Equal(("CR-450D", "SN-4501", 1042), (entry.Model, entry.SerialNumber, entry.DealerId));
            Assert.Empty(run.Phone.Errors);
        }

        [Fact]
        public void NewerFirmwareIsRefusedAndARefusedStepStopsWithoutReport()
        {
            using var run = new AppRun();
            // A controller without CID whose firmware is older than the newest is refused before
            // the tab opens.
            run.JoinFromLogin().WaitFor("SSID SELECTION").Do("tap Program").WaitFor("Please update the device before programming");
            run.Do("ok");
            Assert.DoesNotContain("tab PROGRAM", run.Screen);

            // the device is updated meanwhile (and lacks SNR); returning to the app checks it again
            run.Do("pause");
            // Changed while paused, so the checks on resume see the new revision.
            run.Controller.Data.Boards[0]["FW REVISION"] = "35";
            run.Controller.Data.Display.RemoveAll(p => p.Name == "SNR");
            run.Do("resume").WaitFor("SSID SELECTION").Do("tap Program").WaitFor("*tab PROGRAM");
            run.Do("pick 5 CR-200").Do("type 8 SN-2001").Do("pick 13 STOCK").Do("tap PROGRAM").WaitFor("Error code: 0x0011");
            run.Do("ok");
            Assert.Contains("[17] (PROGRAM)\n", run.Screen);   // shown and enabled: the user may try again
            // The refused step stops the run: DSC keeps its old value, and neither a report nor a
            // reboot follows.
            Assert.Equal("Kitchen cold room", run.Controller.Disp("DSC"));
            Assert.Empty(ReportEntry.LoadReportEntries());
            Assert.Equal(0, run.Controller.Reboots);

            // with SNR back, the model without a second controller file is programmed to the whole bar
            run.Controller.Data.Display.Add(new FlexDevice.DisplayParam { Name = "SNR", Value = "", Def = "" });
            run.Do("tap PROGRAM").WaitFor("Connect to next device");
            var tabs = run.Phone.Looper.Run(() => (TabbedPage)((NavigationPage)Application.Current.MainPage).CurrentPage);
            // CR-200 has no second controller file, yet the progress still reaches 1 (compared to
            // 6 decimals).
            Assert.Equal(1, run.Phone.Looper.Run(() => ((ProgramViewModel)tabs.Children[0].BindingContext).ProgrammingProgress), 6);
        }
    }
}
