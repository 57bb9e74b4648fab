/*
 * Drives the post-login sync screen: it downloads three data sets from CloudDataStore, writes each
 * one to a JSON file, uploads the pending report entries, and then returns to the home page. It
 * reports progress through the bound Message, Progress and ProgressColor properties. The steps
 * always run in one fixed order, download then upload, from StartSyncCommand. File-save errors are
 * swallowed, so a failed write never stops the sync.
 */
using SolvoRo.Communication;
using SolvoRo.Models;
using SolvoRo.Services;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SolvoRo.ViewModels
{
    public class AfterLoginViewModel : BaseViewModel
    {
        string message;
        public string Message
        {
            get { return message; }
            set { SetProperty(ref message, value); }
        }

        double progress;
        public double Progress
        {
            get { return progress; }
            set { SetProperty(ref progress, value); }
        }

        Color progressColor;
        public Color ProgressColor
        {
            get { return progressColor; }
            set { SetProperty(ref progressColor, value); }
        }

        public Command StartSyncCommand { get; set; }

        public AfterLoginViewModel()
        {
            StartSyncCommand = new Command(async () => await ExecuteStartSyncCommand());
        }

        /// <summary>
        /// Six steps each add 1/6, so Progress goes 0, 1/6, 2/6 … up to about 1.0. Each save runs
        /// even if the matching download produced nothing new, and it serializes whatever the
        /// singleton holds at that moment.
        /// </summary>
        async Task DownloadData()
        {
            ProgressColor = Color.FromHex("#0072CE");
            Progress = 0f;

            Message = "Downloading matrix...";
            await CloudDataStore.Instance.GetMatrixAsync();
            await Task.Delay(500);
            Progress += 1.0 / 6.0;


            Message = "Saving matrix...";
            try
            {
                SaveFile("matrix.json", JsonConvert.SerializeObject(Models.Matrix.Instance.Configurations));
            }
            catch (Exception)
            {

            }
            await Task.Delay(500);
            Progress += 1.0 / 6.0;


            Message = "Downloading dealers...";
            await CloudDataStore.Instance.GetDealersAsync();
            await Task.Delay(500);
            Progress += 1.0 / 6.0;


            Message = "Saving dealers...";
            try
            {
                SaveFile("dealers.json", JsonConvert.SerializeObject(CloudDataStore.Instance.Dealers));
            }
            catch (Exception)
            {

            }
            await Task.Delay(500);
            Progress += 1.0 / 6.0;


            Message = "Downloading firmwares...";
            await CloudDataStore.Instance.GetFirmwaresAsync();
            await Task.Delay(500);
            Progress += 1.0 / 6.0;


            Message = "Saving firmwares...";
            try
            {
                SaveFile("firmwares.json", JsonConvert.SerializeObject(CloudDataStore.Instance.Firmwares));
            }
            catch (Exception)
            {

            }
            await Task.Delay(500);
            Progress += 1.0 / 6.0;

            await Task.Delay(200);
        }

        /// <summary>
        /// Writes to &lt;storage&gt;/SolvoRo/data/&lt;filename&gt; and overwrites any earlier
        /// content. Every exception, including a null helper or denied access, is caught here, so
        /// callers never see a failure.
        /// </summary>
        void SaveFile(string filename, string content)
        {
            try
            {
                var helper = DependencyService.Get<IFileHelper>();
                helper.RequestStorageAccess();
                var storage = helper.GetStoragePath();
                // If the platform helper returns no path, the code falls back to the
                // ApplicationData special folder, and the Create option makes that folder if it is
                // missing.
                if (storage == null)
                    storage = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create);
                storage = System.IO.Path.Combine(storage, "SolvoRo", "data");

                if (!System.IO.Directory.Exists(storage))
                    System.IO.Directory.CreateDirectory(storage);

                string filePath = System.IO.Path.Combine(storage, filename);
                if (!System.IO.File.Exists(filePath))
                    System.IO.File.Create(filePath).Close();

                System.IO.File.WriteAllText(filePath, content);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Bar steps are even: with 4 entries, step is 0.25 and the bar reaches 1.0 after the loop.
        /// With no entries, this skips straight to the home page.
        /// </summary>
        async Task UploadReport()
        {
            var reportEntries = ReportEntry.LoadReportEntries();

            if (reportEntries.Count > 0)
            {
                double step = 1.0 / reportEntries.Count;

                Message = "Uploading report...";
                ProgressColor = Color.FromHex("#f4b342");
                Progress = 0.0;

                await Task.Delay(400);

                List<ReportEntry> entriesToDelete = new List<ReportEntry>();
                foreach (ReportEntry entry in reportEntries)
                {
                    // The upload call is synchronous and returns whether it succeeded. Failed
                    // entries stay in the list, so they are saved back and tried again on a later
                    // sync.
                    if (CloudDataStore.Instance.UploadReportEntry(entry))
                        entriesToDelete.Add(entry);

                    Progress += step;
                    await Task.Delay(100);
                }

                // Entries are removed after the loop, because removing them from reportEntries
                // while iterating it with foreach would throw.
                foreach (ReportEntry entry in entriesToDelete)
                    reportEntries.Remove(entry);

                ReportEntry.SaveReportEntries(reportEntries);

                Message = "Report updated";
                await Task.Delay(1000);
            }

            ((App)Application.Current).ShowHomePage(true, false);
        }

        /// <summary>
        /// DownloadData has to finish before UploadReport, because UploadReport ends by leaving
        /// this screen for the home page.
        /// </summary>
        async Task ExecuteStartSyncCommand()
        {
            await DownloadData();

            await UploadReport();
        }
    }
}
