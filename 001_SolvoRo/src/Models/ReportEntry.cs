/*
 * Report entries are kept as JSON lists, one file per period of the year (months 1 to 5 and 6 to
 * 12). The files sit under a SolvoRo folder in the IFileHelper storage path, or in application
 * data when no helper is registered. LoadReportEntries merges every period file in name order.
 * SaveReportEntries rewrites the whole set, so entries left out of the list are dropped from their
 * files. Chart PDFs are found by a name built from model, serial number and date.
 */
using Newtonsoft.Json;
using SolvoRo.Communication;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xamarin.Forms;

namespace SolvoRo.Models
{
    /// <summary>
    /// A programmed device to report to the cloud.
    /// Saved in (storage)/SolvoRo/rep/rep_{yyyy}_{01|06}.json by half-year of Date; the chart PDF is (storage)/SolvoRo/prt/ChartFileName.
    /// </summary>
    public class ReportEntry
    {
        public DateTime Date { get; set; }
        public string Model { get; set; }
        public string CompleteModel { get; set; }
        public string SerialNumber { get; set; }
        public int DealerId { get; set; }
        public float? ParameterOF1 { get; set; }

        [JsonIgnore]
        public string ListDescription => string.IsNullOrEmpty(CompleteModel) ? Model : CompleteModel;

        /// <summary>
        /// The name depends on Date down to the second, so an entry whose Date, Model or
        /// SerialNumber changes no longer finds its PDF.
        /// </summary>
        [JsonIgnore]
        public string ChartFileName => $"{Model}_{SerialNumber}_{Date:yyyyMMdd_HHmmss}.pdf";

        /// <summary>
        /// Checks the disk on every read and resolves the folder again each time.
        /// </summary>
        [JsonIgnore]
        public bool HasPDF => File.Exists(Path.Combine(GetFolder("prt"), ChartFileName));

        /// <summary>
        /// Reads the whole PDF into memory on each access; gives null when the file is missing.
        /// </summary>
        [JsonIgnore]
        public string Base64ChartFileContent => HasPDF ? Convert.ToBase64String(File.ReadAllBytes(Path.Combine(GetFolder("prt"), ChartFileName))) : null;

        private static string GetFolder(string name)
        {
            var fileHelper = DependencyService.Get<IFileHelper>();
            // Storage access is requested on every folder lookup.
            fileHelper?.RequestStorageAccess();
            var storage = fileHelper?.GetStoragePath() ?? Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create);
            return Path.Combine(storage, "SolvoRo", name);
        }

        private static string GetFileName(DateTime date)
        {
            // Months 6 to 12 go to the "06" file and months 1 to 5 to the "01" file: month 5 gives
            // rep_{year}_01.json, and month 6 gives rep_{year}_06.json.
            return $"rep_{date.Year}_{((date.Month >= 6) ? "06" : "01")}.json";
        }

        /// <summary>
        /// Loads the entries of every period file.
        /// </summary>
        public static List<ReportEntry> LoadReportEntries()
        {
            var result = new List<ReportEntry>();
            var folder = GetFolder("rep");
            if (!Directory.Exists(folder))
                return result;

            // With four-digit years, sorting the paths orders the files by year, then by period. A
            // file that cannot be read or parsed is skipped silently, and a null list counts as
            // empty.
            foreach (var file in Directory.GetFiles(folder, "rep_*.json").OrderBy(x => x))
            {
                try
                {
                    result.AddRange(JsonConvert.DeserializeObject<List<ReportEntry>>(File.ReadAllText(file)) ?? new List<ReportEntry>());
                }
                catch (Exception)
                {
                }
            }
            return result;
        }

        /// <summary>
        /// Saves each entry in the file of its period; the period files left without entries are emptied.
        /// </summary>
        public static void SaveReportEntries(List<ReportEntry> entries)
        {
            var folder = GetFolder("rep");
            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);

            // Each existing period file starts with an empty list, so a period whose entries were
            // all removed is overwritten with an empty array rather than left with stale entries;
            // no file is deleted.
            var files = Directory.GetFiles(folder, "rep_*.json").ToDictionary(x => Path.GetFileName(x), x => new List<ReportEntry>());
            foreach (var entry in entries)
            {
                var fileName = GetFileName(entry.Date);
                if (!files.ContainsKey(fileName))
                    files[fileName] = new List<ReportEntry>();
                files[fileName].Add(entry);
            }

            // Each file is rewritten in full; a failure midway leaves the earlier files new and
            // the later ones unchanged.
            foreach (var file in files)
                File.WriteAllText(Path.Combine(folder, file.Key), JsonConvert.SerializeObject(file.Value));
        }
    }
}
