using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using SolvoRo.Models;
using Xunit;

namespace SolvoRo.Tests
{
    /// <summary>The Realtime page against the controller stand-in.</summary>
    public class RealtimeTests
    {
        [Fact]
        public void RowsShowTheControllerValuesAndTheRefreshBringsChangesAndSaturation()
        {
            using var run = new AppRun();
            var condenser = run.Controller.Data.Realtime.First(r => r.Name == "S3_NTC");
            // Amp 0 keeps the row at the set Value, which the WaitFor texts below match exactly.
            condenser.Amp = 0;
            condenser.Value = 21.4f;
            run.JoinFromLogin().WaitFor("SSID SELECTION").Do("tap Realtime").WaitFor("Condenser | 21.4 °C");
            Assert.Contains("Battery | 100 %", run.Screen);

            condenser.Value = 23.9f;
            // No tap: the page's own refresh has to bring the new value.
            run.WaitFor("Condenser | 23.9 °C");
            condenser.Value = 60;   // past the NTC probe's range
            run.WaitFor("Condenser | -- °C");
        }
    }

    /// <summary>The controller's setup and writes when it gives no data or can't be reached.</summary>
    public class UnansweredControllerTests
    {
        [Fact]
        public void APharmaControllerWithoutRealtimeDataStillReachesHome()
        {
            using var run = new AppRun();
            run.Controller.Data.Boards[1]["BOARD ID"] = "22";
            // With no realtime rows the app must show its error and still reach home; Errors stays
            // empty, so nothing threw on the way.
            run.Controller.Data.Realtime.Clear();
            run.JoinFromLogin().WaitFor("Unable to get realtime data").Do("ok");
            Assert.Empty(run.Phone.Errors);
        }

        [Fact]
        public async System.Threading.Tasks.Task WritesToAControllerThatCantBeReachedFail()
        {
            using var run = new AppRun();
            // Stopped before any call, so every write below meets a closed port.
            run.Controller.Stop();
            var tcp = SolvoRo.Communication.TCPClient.Instance;
            const string error = "Device communication error";
            Assert.Equal(error, await tcp.WriteFile(new byte[16], "CR200.DIS", true, false, null, 0));
            Assert.Equal(error, await tcp.UpdatePeripheralParameters("CR200.DIS"));
            Assert.Equal(error, await tcp.WriteDateTime(DateTime.Now));
            Assert.Equal(error, await tcp.ChangeLightState(true));
            Assert.Equal(error, await tcp.StopDefrost());
            // StartDefrost reports an ErrorCode rather than the message text the other writes
            // give.
            Assert.Equal(SolvoRo.Communication.ErrorCode.RequestError, await tcp.StartDefrost());
        }
    }

    /// <summary>The Parameters page: its rows' number pickers write to the controller stand-in.</summary>
    public class ParametersTests
    {
        /// <summary>The stand-in's controller is programmed (TDR, DID): an OF1 change lands in that programming's report entry.</summary>
        [Fact]
        public void PickedValueIsWrittenAndOf1LandsInTheProgrammingsReportEntry()
        {
            using var run = new AppRun();
            run.JoinFromLogin().WaitFor("SSID SELECTION");
            // The entry carries the controller's programming date, model, S/N and dealer 12, so
            // the OF1 change can find it.
            ReportEntry.SaveReportEntries(new List<ReportEntry> { new ReportEntry { Date = new DateTime(2026, 1, 5, 10, 15, 0), Model = "CR-200", SerialNumber = "FX2301-0457", DealerId = 12 } });

            // The bracketed numbers are the screen's tap targets; 17 is the value cell of OF1's
            // row.
            run.Do("tap Parameters").WaitFor("[16] OF1 | [17] 0 |").Do("tap 17").WaitFor("Select OF1 value").Do("pick 1 1.5").Do("ok");
            Assert.Contains("[16] OF1 | [17] 1.5 |", run.Screen);
            Assert.Equal(1.5f, run.Controller.ParameterValue("OF1"));
            Assert.Contains("toast: OF1 value set correctly to 1.5", run.Phone.Shown);
            Assert.Equal(1.5f, Assert.Single(ReportEntry.LoadReportEntries()).ParameterOF1);
        }

        /// <summary>A programming date the report can't read: the OF1 change is written and the user is told the report is not.</summary>
        [Fact]
        public void Of1ChangeWithAnUnreadableProgrammingDateSaysTheReportIsNotUpdated()
        {
            using var run = new AppRun();
            // TDR in a form the report can't read; the write still has to go through.
            run.Controller.Data.Display.First(p => p.Name == "TDR").Value = "2026-01-05 10:15";
            run.JoinFromLogin().WaitFor("SSID SELECTION").Do("tap Parameters").WaitFor("[16] OF1 | [17] 0 |").Do("tap 17").WaitFor("Select OF1 value").Do("pick 1 1.5").Do("ok");
            run.WaitFor("Unable to update report").Do("ok");
            Assert.Equal(1.5f, run.Controller.ParameterValue("OF1"));
            // The failed report update adds no entry.
            Assert.Empty(ReportEntry.LoadReportEntries());
        }

        [Fact]
        public void RefusedWritePutsTheOldValueBack()
        {
            using var run = new AppRun();
            run.JoinFromLogin().WaitFor("SSID SELECTION").Do("tap Parameters").WaitFor("[2] SPU | [3] 2 |");
            // Made read-only only after the page showed 2, so the write is refused and the page
            // must go back to 2.
            run.Controller.Parameter("SPU").Prm = "RW_READONLY";
            run.Do("tap 3").Do("pick 1 3.5").Do("ok").WaitFor("SPU error").Do("ok");
            Assert.Contains("[2] SPU | [3] 2 |", run.Screen);
            Assert.Equal(2f, run.Controller.ParameterValue("SPU"));
        }
    }

    /// <summary>The Device Info page: the controller's identity, firmware update and reset.</summary>
    public class DeviceInfoTests
    {
        [Fact]
        public void PageShowsTheControllerAndUpdateSendsTheNewerFirmware()
        {
            using var run = new AppRun();
            run.JoinFromLogin().WaitFor("New | Device Info").Do("tap Device Info").WaitFor("Model: CR-200");
            Assert.Contains("S/N: FX2301-0457", run.Screen);
            Assert.Contains("Description: Kitchen cold room", run.Screen);

            run.Do("tap UPDATE FIRMWARE").Do("ok").WaitFor("The device is being rebooted");
            // The controller now reports the newer firmware the update sent.
            Assert.Equal("35", run.Controller.Data.Boards[0]["FW REVISION"]);
            // the final ok opens Wi-Fi settings; joining the controller's network and back returns to the app, which reads the boards again
            run.Do("ok").WaitFor("Wi-Fi settings").Do($"wifi {run.Controller.AccessPointName}").Do("back").WaitFor("SSID SELECTION");
            // The "New |" marker of an available firmware is gone once the controller runs it.
            Assert.DoesNotContain("New |", run.Screen);
        }

        /// <summary>An upload reports its progress by 4096-byte frame up to the whole file; a file read back in 1024-byte chunks
        /// keeps a character whose bytes fall in two chunks.</summary>
        [Fact]
        public async System.Threading.Tasks.Task UploadProgressEndsAtTheWholeFileAndReadKeepsCharactersAcrossChunks()
        {
            using var run = new AppRun();
            var tcp = SolvoRo.Communication.TCPClient.Instance;
            // '°' is two bytes in UTF-8, at bytes 1023 and 1024, so it straddles the first two
            // 1024-byte chunks; the file is 1023 + 3 + 3174 = 4200 bytes.
            var text = new string('a', 1023) + "°C" + new string('b', 3174);
            var progress = new List<double>();
            Assert.Equal("", await tcp.WriteFile(System.Text.Encoding.UTF8.GetBytes(text), "notes.txt", false, false, progress.Add, 0));
            // 4200 bytes take two 4096-byte frames: progress 0/2, 1/2, 2/2.
            Assert.Equal(new[] { 0, 0.5, 1 }, progress);
            Assert.Equal(text, await tcp.ReadFile("notes.txt"));
        }

        /// <summary>UPDATE FIRMWARE shows only when the list has a newer firmware; here the phone's saved list (read when the
        /// login is skipped) has it without its file.</summary>
        [Fact]
        public void WithNothingToSendUpdateSaysNoSuitableFirmwareAndGoesBack()
        {
            using var run = new AppRun();
            run.Open().LogIn().WaitFor("Unconnected device");
            var firmwares = run.DataFile("firmwares.json");
            // Every "bin" set to null: the list still names the newer firmware but holds no file
            // for it.
            File.WriteAllText(firmwares, Regex.Replace(File.ReadAllText(firmwares), "\"bin\":\"[^\"]*\"", "\"bin\":null"));

            // Restart keeps the storage; the phone is put on the controller's network directly,
            // and SKIP leaves the login so the saved list is read.
            run.Restart().Phone.Wifi = run.Controller.AccessPointName;
            run.Open().Do("tap SKIP").WaitFor("New | Device Info").Do("tap Device Info").Do("tap UPDATE FIRMWARE").Do("ok")
                .WaitFor("Found FLEX_35.bin without content").Do("ok").WaitFor("No suitable firmwares were found").Do("ok").WaitFor("DEVICE INFO");
            // Nothing was sent, so the controller got no firmwares_delete request.
            Assert.DoesNotContain("firmwares_delete", run.Controller.Requests);
        }

        [Fact]
        public void ResetChangesNothingAfterNoAndAfterYesClearsSetsStockAndReboots()
        {
            using var run = new AppRun();
            var cleared = new[] { "RCN", "RAD", "REM", "RCI", "WES", "WEP", "DSC" };
            foreach (var name in cleared)
                run.Controller.Data.Display.First(p => p.Name == name).Value = "set";
            run.JoinFromLogin().WaitFor("SSID SELECTION").Do("tap Device Info").Do("tap RESET DEVICE").WaitFor("Set ID = Stock").Do("no");
            Assert.All(cleared, n => Assert.Equal("set", run.Controller.Disp(n)));
            // "no" leaves the dealer at 12.
            Assert.Equal("12", run.Controller.Disp("DID"));
            Assert.Equal(0, run.Controller.Reboots);

            run.Do("tap RESET DEVICE").Do("yes").WaitFor("Connect to next device");
            Assert.All(cleared, n => Assert.Equal("", run.Controller.Disp(n)));
            Assert.Equal("1", run.Controller.Disp("DID"));   // the cloud's STOCK dealer
            Assert.Equal(1, run.Controller.Reboots);
            run.Do("ok").WaitFor("Wi-Fi settings");
        }
    }
}
