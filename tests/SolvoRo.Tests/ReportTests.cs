/*
 * Writes report entries straight through ReportEntry.SaveReportEntries and places a small chart
 * PDF beside them, then drives the Report page. The tests check the listed rows and the folder
 * mark, opening the PDF, a PDF that has been deleted, and both answers to CLEAR. OpenReport always
 * sets up the same two entries, so each test starts from one known report.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SolvoRo.Models;
using Xunit;

namespace SolvoRo.Tests
{
    /// <summary>Report from the home page: the programmed devices of the report files, their chart PDFs, and CLEAR.</summary>
    public class ReportTests
    {
        /// <summary>Two devices programmed today (the current half-year's file), the first with its chart PDF; opens the Report page.
        /// Returns the PDF's path.</summary>
        static string OpenReport(AppRun run)
        {
            run.JoinFromLogin().WaitFor("SSID SELECTION");
            var entries = new List<ReportEntry>
            {
                new ReportEntry { Date = DateTime.Today.AddHours(9), Model = "CR-200", SerialNumber = "SN-1", DealerId = 12 },
                new ReportEntry { Date = DateTime.Today.AddHours(10), Model = "CR-450D", SerialNumber = "SN-2", DealerId = 12 },
            };
            ReportEntry.SaveReportEntries(entries);
            // The PDF goes in a prt folder one level above the data folder and is named by the
            // first entry's ChartFileName, so only that row should show the folder mark.
            var pdf = Path.GetFullPath(run.DataFile("../prt/" + entries[0].ChartFileName));
            Directory.CreateDirectory(Path.GetDirectoryName(pdf));
            File.WriteAllText(pdf, "%PDF-1.4\n%%EOF\n");
            run.Do("tap Report").WaitFor("SN-2");
            return pdf;
        }

        /// <summary>
        /// Report rows are the screen lines that contain dealer id 12 between separators, so
        /// headings and other text are left out.
        /// </summary>
        static List<string> Rows(AppRun run) => run.Screen.Split('\n').Where(l => l.Contains(" | 12 | ")).ToList();

        [Fact]
        public void ReportListsBothEntriesAndTheMarkOpensThePdfInTheViewer()
        {
            using var run = new AppRun();
            var pdf = OpenReport(run);
            var rows = Rows(run);
            Assert.Equal(2, rows.Count);
            Assert.Contains("CR-200 | SN-1 |", rows[0]);
            Assert.EndsWith("folder", rows[0]);
            Assert.DoesNotContain("folder", rows[1]);

            run.Do("tap folder").WaitFor("PDF viewer: " + Path.GetFileName(pdf));
        }

        [Fact]
        public void PdfGoneSinceTheListWasShownIsNotFound()
        {
            using var run = new AppRun();
            // The file is deleted after the list already shows its mark, so the tap itself must
            // find the file missing.
            File.Delete(OpenReport(run));
            run.Do("tap folder").WaitFor("Unable to open file: file not found");
        }

        [Fact]
        public void ClearAfterNoKeepsTheReportAndAfterYesEmptiesItAndItsPdfs()
        {
            using var run = new AppRun();
            var pdf = OpenReport(run);
            // The report file is named by year and half-year: June and later use 06, earlier
            // months use 01, so March gives rep_<year>_01.json.
            var report = Path.GetFullPath(run.DataFile($"../rep/rep_{DateTime.Today.Year}_{(DateTime.Today.Month >= 6 ? "06" : "01")}.json"));
            run.Do("tap CLEAR").WaitFor("Do you want to clear the reports log?").Do("no");
            Assert.Equal(2, Rows(run).Count);
            Assert.True(File.Exists(report) && File.Exists(pdf));

            run.Do("tap CLEAR").WaitFor("Do you want to clear the reports log?").Do("yes");
            Assert.Empty(Rows(run));
            Assert.Contains("toast: Reports cleared", run.Phone.Shown);
            Assert.False(File.Exists(report));
            // Yes deletes the half-year report file and leaves no file in the prt folder.
            Assert.Empty(Directory.GetFiles(Path.GetDirectoryName(pdf)));
        }
    }
}
