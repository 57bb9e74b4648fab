/*
 * Tests the app's models and converters without the cloud or the controller. Each test gets a bare
 * Phone on its own temporary storage, invariant culture and the head's assembly loaded for
 * DependencyService. xUnit makes a new instance per test, so each test's storage is fresh and is
 * deleted in Dispose. The tests cover report entries kept in half-year files and paired with PDFs
 * by name, User and Matrix reading back their own JSON and refusing bad text, and two value
 * converters.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Android.StandIn;
using SolvoRo.Communication;
using SolvoRo.Converters;
using SolvoRo.Models;
using Xamarin.Forms;
using Xunit;

namespace SolvoRo.Tests
{
    /// <summary>The rules of the app's own models and converters that the jobs rest on.</summary>
    public class ModelTests : IDisposable
    {
        readonly Phone phone = new Phone(storage: Path.Combine(Path.GetTempPath(), "solvoro-test-" + Guid.NewGuid().ToString("N")));

        public ModelTests()
        {
            // Invariant culture makes the expected numbers use a dot, as in "3.3".
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            typeof(SolvoRo.Droid.MainActivity).Assembly.GetTypes();   // the head's [assembly: Dependency] services
        }

        public void Dispose()
        {
            phone.Dispose();
            Directory.Delete(phone.Storage, true);
        }

        /// <summary>
        /// The path comes from the head's IFileHelper, so it follows this test's phone storage.
        /// </summary>
        static string Storage => DependencyService.Get<IFileHelper>().GetStoragePath();

        [Fact]
        public void ReportEntriesAreKeptByHalfYearAndPairedWithTheirPdf()
        {
            // The last hour of May goes to the file ending _01 and June goes to _06: each file is
            // named by its half-year's first month.
            var winter = new ReportEntry { Date = new DateTime(2026, 5, 31, 23, 0, 0), Model = "CR-200", SerialNumber = "A1", DealerId = 7 };
            var summer = new ReportEntry { Date = new DateTime(2026, 6, 1, 8, 30, 5), Model = "CR-450D", SerialNumber = "B2", DealerId = 7, ParameterOF1 = 1.5f };
            ReportEntry.SaveReportEntries(new List<ReportEntry> { winter, summer });

            var rep = Path.Combine(Storage, "SolvoRo", "rep");
            Assert.Contains("A1", File.ReadAllText(Path.Combine(rep, "rep_2026_01.json")));
            Assert.Contains("B2", File.ReadAllText(Path.Combine(rep, "rep_2026_06.json")));

            var prt = Directory.CreateDirectory(Path.Combine(Storage, "SolvoRo", "prt")).FullName;
            // The name is model, serial and the entry's date and time, as yyyyMMdd_HHmmss;
            // LoadReportEntries is expected to pair the entry with it by that name.
            File.WriteAllBytes(Path.Combine(prt, "CR-450D_B2_20260601_083005.pdf"), new byte[] { 37, 80, 68, 70 });
            var loaded = ReportEntry.LoadReportEntries();
            Assert.Equal(2, loaded.Count);
            var withPdf = loaded.Find(e => e.SerialNumber == "B2");
            Assert.True(withPdf.HasPDF);
            // This is the Base64 of the four bytes written above.
            Assert.Equal("JVBERg==", withPdf.Base64ChartFileContent);
            Assert.Equal(1.5f, withPdf.ParameterOF1);
            Assert.False(loaded.Find(e => e.SerialNumber == "A1").HasPDF);

            // an uploaded entry is removed: its half-year file is emptied, the other stays
            loaded.Remove(withPdf);
            ReportEntry.SaveReportEntries(loaded);
            Assert.Single(ReportEntry.LoadReportEntries());
            // The emptied file is kept as an empty array, not deleted.
            Assert.Equal("[]", File.ReadAllText(Path.Combine(rep, "rep_2026_06.json")));
        }

        [Fact]
        public void SavedUserIsReadBackWithItsCredentials()
        {
            var user = User.Instance;
            // User is a shared singleton, so the test starts from a logged-out state.
            user.Logout();
            user.Username = "technician"; user.Password = "flex2026"; user.ID = 12; user.CID = 100234;
            user.AccessPointSSID = "ColdRoom-Office"; user.AccessPointPassword = "frost-2026";
            var json = user.Serialize();
            // The header is kept to check that the read-back credentials produce the same
            // Authentication.
            var header = user.Authentication.ToString();

            user.Logout();
            // Text that isn't JSON is refused with false.
            Assert.False(user.ReadSavedUser("{ not json"));
            Assert.True(user.ReadSavedUser(json));
            Assert.Equal(100234, user.CID);
            Assert.Equal(12, user.ID);
            Assert.Equal("frost-2026", user.AccessPointPassword);
            Assert.Equal(header, user.Authentication.ToString());
            // Reading a saved user does not log it in.
            Assert.False(user.IsLogged);
            // Logs out again so the singleton's state doesn't reach later tests.
            user.Logout();
        }

        [Fact]
        public void SavedMatrixIsReadBack()
        {
            var matrix = Matrix.Instance;
            // Clearing leaves only the one configuration to write and read.
            matrix.Configurations.Clear();
            matrix.Configurations["BC-900 - Low temperature"] = new Configuration("BC-900", "Blast chiller",
                new ConfigurationFile("BC900.DIS", new byte[] { 1, 2 }), new ConfigurationFile("BC900.CTA", new byte[] { 3 }), null, true, 1, "Low temperature");
            var json = Newtonsoft.Json.JsonConvert.SerializeObject(matrix.Configurations);

            matrix.Configurations.Clear();
            // Valid JSON that is an array, not a dictionary, is refused.
            Assert.False(matrix.ReadSavedMatrix("[1,2]"));
            Assert.True(matrix.ReadSavedMatrix(json));
            Assert.True(matrix.Configurations.TryGetValue("BC-900 - Low temperature", out var configuration));
            Assert.Equal(new byte[] { 3 }, configuration.Controller.Data);
            // The second controller file was null and reads back as "--".
            Assert.Equal("--", configuration.Controller2FileName);
            Assert.Equal(1, configuration.Subcode);
        }

        [Fact]
        public void RealtimeValuesAreShownSaturatedWithTheirDecimals()
        {
            var converter = new RealtimeValueConverter();
            var item = new RealtimeItem { MainValue = 3.25f, SaturationMode = RealtimeSaturationMode.NTC, ShowDecimals = true };
            // The "false" parameter shows the main value, with one decimal.
            Assert.Equal("3.3", converter.Convert(item, typeof(string), "false", CultureInfo.InvariantCulture));
            // "true" selects the secondary value: unset it gives "", and 60, past the NTC range,
            // gives "--".
            Assert.Equal("", converter.Convert(item, typeof(string), "true", CultureInfo.InvariantCulture));
            item.SecondaryValue = 60f;
            Assert.Equal("--", converter.Convert(item, typeof(string), "true", CultureInfo.InvariantCulture));
            item.ShowDecimals = false;
            // Without decimals, 3.25 shows as "3".
            Assert.Equal("3", converter.Convert(item, typeof(string), "false", CultureInfo.InvariantCulture));
        }

        [Fact]
        public void DealerIdEntryTextIsANullableNumber()
        {
            var converter = new NullableIntConverter();
            // Null shows as empty text; text that isn't a whole number, or is empty, converts back
            // to null.
            Assert.Equal("", converter.Convert(null, typeof(string), null, CultureInfo.InvariantCulture));
            Assert.Equal("1042", converter.Convert(1042, typeof(string), null, CultureInfo.InvariantCulture));
            Assert.Equal(1057, converter.ConvertBack("1057", typeof(int?), null, CultureInfo.InvariantCulture));
            Assert.Null(converter.ConvertBack("10a", typeof(int?), null, CultureInfo.InvariantCulture));
            Assert.Null(converter.ConvertBack("", typeof(int?), null, CultureInfo.InvariantCulture));
        }
    }
}
