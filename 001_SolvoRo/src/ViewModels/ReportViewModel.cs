/*
 * Shows the stored report entries and lets the user open a report PDF or clear the current report
 * log. Loading fills Items from ReportEntry.LoadReportEntries, guarded by IsBusy. Clearing and
 * opening both get a storage root from the platform IFileHelper, or fall back to the application
 * data folder. They then work under its SolvoRo subfolders: "rep" for the JSON log and "prt" for
 * the PDFs. Failures are shown in dialogs and not thrown to the caller.
 */
using SolvoRo.Communication;
using SolvoRo.Models;
using Acr.UserDialogs;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;
using Newtonsoft.Json;

namespace SolvoRo.ViewModels
{
    /// <summary>
    /// IsBusy guards only the load command; clear and open have no reentrancy check.
    /// </summary>
    public class ReportViewModel : BaseViewModel
    {
        /// <summary>
        /// Samples items
        /// </summary>
        private ObservableCollection<ReportEntry> items;
        public ObservableCollection<ReportEntry> Items
        {
            get => items;
            set => SetProperty(ref items, value);
        }

        /// <summary>
        /// Data update command
        /// </summary>
        public Command LoadItemsCommand { get; set; }

        /// <summary>
        /// Open PDF command
        /// </summary>
        public Command OpenPdfCommand { get; set; }

        /// <summary>
        /// Clear log command
        /// </summary>
        public Command ClearCommand { get; set; }

        /// <summary>
        /// Busy flag
        /// </summary>
        private bool isBusy;
        public bool IsBusy
        {
            get => isBusy;
            set => SetProperty(ref isBusy, value);
        }


        public ReportViewModel()
        {
            Items = new ObservableCollection<ReportEntry>();

            // Loading is synchronous; the clear and open commands are async because they wait on
            // dialogs.
            LoadItemsCommand = new Command(() => ExecuteLoadItemsCommand());

            // The command parameter is expected to be the PDF file name; any non-string value is
            // ignored by the handler.
            OpenPdfCommand = new Command<object>(async (par) => await ExecuteOpenPdfCommand(par));

            ClearCommand = new Command(async () => await ExecuteClearCommand());

            if (DesignMode.IsDesignModeEnabled == true)
            {
                LoadItemsCommand.Execute(null);
            }
        }


        /// <summary>
        /// Clear reports log
        /// </summary>
        /// <returns></returns>
        private async Task ExecuteClearCommand()
        {
            try
            {
                // Confirm operation
                bool confirmResult = await UserDialogs.Instance.ConfirmAsync(new ConfirmConfig()
                {
                    Message = "Do you want to clear the reports log?",
                    Title = "Warning",
                    OkText = "Yes",
                    CancelText = "No"
                });
                // Answering No returns before any file is touched and before the list is cleared.
                if (confirmResult == false)
                {
                    return;
                }

                // Clear log files
                var fileHelper = DependencyService.Get<IFileHelper>();
                // Storage access is requested before the storage path is read, and the same order
                // is used when opening a PDF.
                fileHelper.RequestStorageAccess();

                // Compute reference file name
                DateTime dt = DateTime.Today;
                // The log name follows a half-year series: months 1 to 5 give "01" and months 6 to
                // 12 give "06". For example, month 3 of year Y gives rep_Y_01.json.
                string currentSerie = (dt.Month >= 6) ? "06" : "01";
                string fileName = $"rep_{dt.Year}_{currentSerie}.json";

                // Compute base log path
                var basePath = fileHelper.GetStoragePath();
                if (basePath == null)
                {
                    // A null storage path falls back to the application data folder, which is
                    // created if it is missing.
                    basePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create);
                }

                // Compute absolute log path
                var logPath = Path.Combine(basePath, "SolvoRo", "rep");
                var pdfPath = Path.Combine(basePath, "SolvoRo", "prt");

                // Deletes files
                if (Directory.Exists(logPath) == true)
                {
                    // Only the current half-year JSON file is deleted; files from earlier series
                    // in the rep folder are left in place.
                    var filePath = Path.Combine(logPath, fileName);
                    if (System.IO.File.Exists(filePath) == true)
                    {
                        System.IO.File.Delete(filePath);
                    }
                }

                // Deletes pdfs
                if (Directory.Exists(pdfPath) == true)
                {
                    DirectoryInfo info = new DirectoryInfo(pdfPath);

                    // EnumerateFiles lists only the files directly in prt, so every top-level PDF
                    // is deleted and any subfolders stay.
                    foreach (FileInfo file in info.EnumerateFiles())
                    {
                        file.Delete();
                    }
                }

                // Clear items list
                Items.Clear();

                // Shown only after both deletions succeed; the in-memory list has already been
                // emptied by then.
                var toastConfig = new ToastConfig("Reports cleared");
                toastConfig.Position = ToastPosition.Top;
                UserDialogs.Instance.Toast(toastConfig);
            }
            catch (Exception ex)
            {
                // Every failure in the sequence, including the confirm dialog, path lookup or a
                // delete, ends here with one generic alert. Files deleted before the failure stay
                // deleted.
                await UserDialogs.Instance.AlertAsync("Unable to clear reports log", "Error");
            }
        }

        /// <summary>
        /// Open PDF
        /// </summary>
        /// <param name="par"></param>
        /// <returns></returns>
        private async Task ExecuteOpenPdfCommand(object par)
        {
            try
            {
                // Get file name
                string fileName = par as string;

                // A null or non-string parameter does nothing and shows no message.
                if (fileName != null)
                {
                    var fileHelper = DependencyService.Get<IFileHelper>();
                    fileHelper.RequestStorageAccess();

                    // Compute base log path
                    var basePath = fileHelper.GetStoragePath();
                    if (basePath == null)
                    {
                        basePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create);
                    }
                    // Compute absolute log path
                    basePath = Path.Combine(basePath, "SolvoRo", "prt");

                    // Each way the open can fail gets its own alert: folder missing, file missing,
                    // or no application able to open the file.
                    if (Directory.Exists(basePath) == true)
                    {
                        var filePath = Path.Combine(basePath, fileName);
                        if (File.Exists(filePath) == true)
                        {
                            // OpenPdfFile reports false when the platform has no handler for the
                            // file; the file itself was found.
                            if (fileHelper.OpenPdfFile(filePath) == false)
                            {
                                await UserDialogs.Instance.AlertAsync("Unable to open file: no suitable application found", "Error");
                            }
                        }
                        else
                        {
                            await UserDialogs.Instance.AlertAsync("Unable to open file: file not found", "Error");
                        }
                    }
                    else
                    {
                        await UserDialogs.Instance.AlertAsync("Unable to open file: folder not found", "Error");
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches errors from the file helper or file checks that are not covered by the
                // specific alerts above.
                await UserDialogs.Instance.AlertAsync("Unable to open file", "Error");
            }
        }

        /// <summary>
        /// Update rendering
        /// </summary>
        /// <returns></returns>
        private void ExecuteLoadItemsCommand()
        {
            // Reentrancy protection
            if (IsBusy == true)
            {
                // A second load requested while one is running is dropped.
                return;
            }

            // Set busy flags
            IsBusy = true;

            try
            {
                // Get items
                Items.Clear();

                // Entries are added one by one into the existing collection, so bound views keep
                // the same instance and see each addition.
                var tmpItems = ReportEntry.LoadReportEntries();
                foreach (var item in tmpItems)
                {
                    Items.Add(item);
                }
            }
            catch (Exception)
            {
                // The method is synchronous, so the alert task is started and the method goes on
                // to the finally block straight away; entries added before the failure stay in the
                // list.
                UserDialogs.Instance.AlertAsync("Unable to load reports", "Error");
            }
            finally
            {
                // Reentrancy protection
                IsBusy = false;
            }
        }

    }
}
