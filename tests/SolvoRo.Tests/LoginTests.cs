using System.Collections.Generic;
using System.IO;
using System.Linq;
using SolvoRo.Models;
using Xunit;

namespace SolvoRo.Tests
{
    /// <summary>Log in, the after-login sync and skip-login, against the cloud stand-in.</summary>
    public class LoginTests
    {
        [Fact]
        public void LoginSyncsMatrixDealersFirmwaresAndUploadsTheWaitingReport()
        {
            using var run = new AppRun();
            run.Phone.Launch(typeof(SolvoRo.Droid.SplashActivity).Assembly);
            run.WaitFor("Username");
            // a device programmed while offline waits in the report
            ReportEntry.SaveReportEntries(new List<ReportEntry> { new ReportEntry { Date = System.DateTime.Now, Model = "CR-200", SerialNumber = "SN-77", DealerId = 1042 } });

            run.LogIn().WaitFor("Unconnected device");

            Assert.True(User.Instance.IsLogged);
            Assert.Equal(100234, User.Instance.CID);
            Assert.Contains("CR-450D", File.ReadAllText(run.DataFile("matrix.json")));
            Assert.Contains("STOCK", File.ReadAllText(run.DataFile("dealers.json")));
            Assert.Contains("\"IsBeta\":true", File.ReadAllText(run.DataFile("firmwares.json")));
            Assert.Contains("technician", File.ReadAllText(run.DataFile("user.json")));
            // The single upload carries the entry's serial, and its dealer id arrives as
            // IdLogicalGroup.
            var report = Assert.Single(run.Cloud.Reports);
            Assert.Equal("SN-77", report.Serial);
            Assert.Equal(1042, report.IdLogicalGroup);
            // The uploaded entry leaves the local list.
            Assert.Empty(ReportEntry.LoadReportEntries());

            // No: straight to the home page, without the startup checks
            run.Do("cancel").WaitFor("SSID SELECTION");
        }

        [Fact]
        public void AReportTheCloudFailsToStoreKeepsWaiting()
        {
            using var run = new AppRun().Open();
            ReportEntry.SaveReportEntries(new List<ReportEntry> { new ReportEntry { Date = System.DateTime.Now, Model = "CR-200", SerialNumber = "SN-77", DealerId = 1042 } });
            Directory.Delete(Path.Combine(run.Phone.Storage, "cloud"));   // the cloud's report store is gone: it answers 500

            run.LogIn().WaitFor("Unconnected device");
            // The upload failed, so the entry stays on the phone.
            Assert.Equal("SN-77", Assert.Single(ReportEntry.LoadReportEntries()).SerialNumber);
        }

        /// <summary>A wrong password, and a cloud that doesn't answer, which is not taken for a wrong password.</summary>
        [Fact]
        public void WrongPasswordIsRefusedOnTheLoginPage()
        {
            using var run = new AppRun().Open();
            // The wrong password stays typed in the field.
            run.LogIn("wrong").WaitFor("Wrong password or username");
            run.Do("ok");
            Assert.False(User.Instance.IsLogged);
            // The login page is still on screen.
            Assert.Contains("(LOGIN)", run.Screen);

            // The fields still hold the wrong password, so the next message shows that a cloud
            // that doesn't answer is not reported as a wrong password.
            run.Cloud.Stop();
            run.Do("tap LOGIN").WaitFor("Cloud communication error");
            Assert.DoesNotContain("Wrong password", run.Screen);
        }

        [Fact]
        public void SkipReadsTheSavedFilesOrSaysWhichIsMissing()
        {
            using var run = new AppRun().Open();
            // This first login saves the files that SKIP reads later.
            run.LogIn().WaitFor("Unconnected device").Do("cancel").WaitFor("SSID SELECTION");

            // Restart keeps the storage, so SKIP restores the CID and the matrix from the saved
            // files.
            run.Restart().Open().Do("tap SKIP").WaitFor("Unconnected device").Do("cancel").WaitFor("SSID SELECTION");
            Assert.Equal(100234, User.Instance.CID);
            Assert.Contains("CR-200", string.Join(",", Matrix.Instance.Configurations.Keys));

            // With one of the three files gone, skipping is refused.
            File.Delete(run.DataFile("dealers.json"));
            run.Restart().Open().Do("tap SKIP").WaitFor("Matrix, dealers or firmwares not found");
            run.Do("ok");
            Assert.Contains("(SKIP)", run.Screen);
        }
    }
}
