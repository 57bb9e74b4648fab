using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PdfSharpCore.Pdf.IO;
using SolvoRo.Models;
using SolvoRo.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace SolvoRo.Tests
{
    /// <summary>Graphs from the home page: the chart of the controller's newest log day, its switches, zoom and the PDF.</summary>
    public class GraphsTests
    {
        /// <summary>
        /// Waiting for SSID SELECTION makes the Graphs tap land on the home page; the last wait
        /// makes the chart's text present before callers read the screen.
        /// </summary>
        static AppRun OpenGraphs(AppRun run) => run.JoinFromLogin().WaitFor("SSID SELECTION").Do("tap Graphs").WaitFor("LineChart");

        /// <summary>The values of the chart's first series, the cold room's.</summary>
        static List<float> ColdRoom(AppRun run) => run.Phone.Looper.Run(() =>
            ((GraphsViewModel)((NavigationPage)Application.Current.MainPage).CurrentPage.BindingContext).Chart).EntriesCollection[0].Select(e => e.Value).ToList();

        [Fact]
        public void ChartHoldsTheNewestDaysColdRoomAndFollowsSwitchesAndZoom()
        {
            using var run = new AppRun();
            // the controller's newest log day is ten days back and runs from 00:00 to 03:00
            run.Controller.ClockOffset = DateTime.Today.AddDays(-10).AddHours(3) - DateTime.Now;
            OpenGraphs(run);
            // The day comes from the controller's shifted clock, not the phone's.
            var day = run.Controller.Now.Date;
            Assert.Contains($"date: {day:yyyy-MM-dd}", run.Screen);
            var coldRoom = ColdRoom(run);
            // Three hours at one point every 30 seconds is 3 × 3600 / 30 = 360 steps, plus the
            // point at 00:00 gives 361; the clock keeps moving during the test, so more points are
            // allowed.
            Assert.True(coldRoom.Count >= 361);
            Assert.Equal(coldRoom.Select((_, i) => run.Controller.Value("S1_NTC", day.AddSeconds(30 * i))), coldRoom);

            // The cold room's line is found by its colour in the screen text.
            string ColdRoomLine() => run.Screen.Split('\n').First(l => l.Contains("#4A4A4A"));
            var whole = ColdRoomLine();
            run.Do("tap ZOOM IN");
            Assert.NotEqual(whole, ColdRoomLine());
            run.Do("tap RESET");
            Assert.Equal(whole, ColdRoomLine());

            // Toggle 7 is expected to hide the cold-room series, leaving one series and no line in
            // its colour.
            run.Do("toggle 7");
            Assert.Contains("LineChart: 1 series", run.Screen);
            Assert.DoesNotContain("#4A4A4A", run.Screen);
        }

        /// <summary>The next controller joined in the same app run, on the same address, logs the cold room as a signed byte
        /// at the end of its record.</summary>
        [Fact]
        public void TheNextControllerShowsItsOwnLogsOfTheSameDayAndSignedBytesBelowZero()
        {
            using var run = new AppRun();
            run.Controller.ClockOffset = DateTime.Today.AddDays(-10).AddHours(3) - DateTime.Now;
            // Back returns home and the app is paused while the next controller is set up.
            OpenGraphs(run).Do("back").Do("pause");
            // Sharing the clock offset gives the next controller the same newest log day.
            var next = new FlexDevice.FlexController { ClockOffset = run.Controller.ClockOffset };
            var field = next.Data.LogCfg.First(f => f.Name == "S1_NTC");
            (field.Size, field.Pco, field.Offset) = (8, 0, next.Data.LogCfg.Max(f => f.Offset + f.Size / 8));
            // A value of -12 makes the logged byte hold values below zero.
            next.Data.Realtime.First(r => r.Name == "S1_NTC").Value = -12;
            next.Start();
            // Points the app at the next controller through the variable AppRun set; the host
            // stays the same.
            Environment.SetEnvironmentVariable("SOLVORO_DEVICE_PORT", next.Port.ToString());

            run.Do("resume").WaitFor("SSID SELECTION").Do("tap Graphs").WaitFor("LineChart");
            var day = next.Now.Date;
            var coldRoom = ColdRoom(run);
            // The expected values are rounded to whole numbers to match a one-byte field.
            Assert.Equal(coldRoom.Select((_, i) => (float)Math.Round(next.Value("S1_NTC", day.AddSeconds(30 * i)))), coldRoom);
            // AppRun stops only its own controller, so this one is stopped here.
            next.Stop();
        }

        [Fact]
        public void CreatePdfWritesOneLandscapePageAndTheReportEntryOnce()
        {
            using var run = new AppRun();
            run.Controller.Cid = 100234;
            OpenGraphs(run).Do("tap CREATE PDF");
            Assert.Contains("toast: PDF correctly generated", run.Phone.Shown);
            // DataFile ends in the data folder, so "../prt" reaches its sibling and GetFullPath
            // folds the "..".
            using (var pdf = PdfReader.Open(Path.GetFullPath(run.DataFile("../prt/CR-200_FX2301-0457_20260105_101500.pdf")), PdfDocumentOpenMode.Import))
                Assert.True(pdf.PageCount == 1 && pdf.Pages[0].Width > pdf.Pages[0].Height);
            var entry = Assert.Single(ReportEntry.LoadReportEntries());
            Assert.Equal(("CR-200", "FX2301-0457", 12, new DateTime(2026, 1, 5, 10, 15, 0)), (entry.Model, entry.SerialNumber, entry.DealerId, entry.Date));

            // made again over the old one: the entry is there already
            run.Do("tap CREATE PDF").WaitFor("Graph PDF already exists").Do("yes");
            // Making the PDF again over the old one leaves one report entry, not two.
            Assert.Single(ReportEntry.LoadReportEntries());
        }

        [Fact]
        public void CreatePdfIsRefusedOnAControllerNotProgrammed()
        {
            using var run = new AppRun();
            // Setting these four back to their defaults makes the controller count as not
            // programmed.
            foreach (var p in run.Controller.Data.Display.Where(p => p.Name is "MDR" or "SNR" or "TDR" or "DID"))
                p.Value = p.Def;
            OpenGraphs(run).Do("tap CREATE PDF").WaitFor("Flex not programmed.\nProgram Flex to generate a graph").Do("ok");
            // No prt folder means the refusal wrote no PDF.
            Assert.False(Directory.Exists(Path.GetFullPath(run.DataFile("../prt"))));
            Assert.Empty(ReportEntry.LoadReportEntries());
        }
    }
}
