/*
 * Drives the login screen. On construction it restores the saved username, password and last login
 * date from secure storage. It then either logs in to the cloud, or lets the user skip login by
 * loading previously downloaded user, matrix, dealer and firmware files. A successful login resets
 * the skip counter, stores the login date, and saves or removes the credentials according to the
 * checkbox. Skipping is refused when the last login date is more than a day old or any file is
 * missing or fails to load; otherwise the data goes to the User, Matrix and CloudDataStore
 * singletons.
 */
using SolvoRo.Communication;
using SolvoRo.Models;
using SolvoRo.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using static Acr.UserDialogs.UserDialogs;

namespace SolvoRo.ViewModels
{
    public class LoginViewModel : BaseViewModel
    {
        private string username;
        private string password;
        private bool latestLoginDateVisible;
        /// <summary>
        /// Starts at construction time and is overwritten only by a stored login date; when none is
        /// stored it keeps this value, so the one-day check in ExecuteSkipCommand passes.
        /// </summary>
        private DateTime latestLoginDate = DateTime.Now;
        public string latestLoginDateString;
        private bool saveCredentials;

        public Command LoginCommand { get; set; }
        public Command SkipCommand { get; set; }
        public Command SaveCredentialsTappedCommand { get; set; }

        public string Username
        {
            get => username;
            set => SetProperty(ref username, value);
        }
        public string Password
        {
            get => password;
            set => SetProperty(ref password, value);
        }
        public bool LatestLoginDateVisible
        {
            get => latestLoginDateVisible;
            set => SetProperty(ref latestLoginDateVisible, value);
        }
        public string LatestLoginDateString
        {
            get => latestLoginDateString;
            set => SetProperty(ref latestLoginDateString, value);
        }
        public bool SaveCredentials
        {
            get => saveCredentials;
            set
            {
                SetProperty(ref saveCredentials, value);
                // SaveCredentialsCheckText is derived from this flag, so bindings must be told
                // that it changed too.
                OnPropertyChanged("SaveCredentialsCheckText");
            }
        }
        /// <summary>
        /// Returns one of two icon glyph strings, one for the checked state and one for the
        /// unchecked state.
        /// </summary>
        public string SaveCredentialsCheckText => SaveCredentials ? "\uF14A" : "\uF0C8";

        public LoginViewModel()
        {
            LoginCommand = new Command(async () => await ExecuteLoginCommand());
            SkipCommand = new Command(async () => await ExecuteSkipCommand());
            SaveCredentialsTappedCommand = new Command(() => SaveCredentials = !SaveCredentials);

            // Storage reads are async, so they are queued on the main thread and bound fields fill
            // in only after construction has returned.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
            {
                Password = await SecureStorage.GetAsync("login_password");
                Username = await SecureStorage.GetAsync("login_username");
                // The checkbox starts ticked only when both credentials were stored. It is
                // computed before the seven-day rule below, so clearing the fields there leaves it
                // ticked.
                SaveCredentials = !string.IsNullOrWhiteSpace(Password) && !string.IsNullOrWhiteSpace(Username);

                var latestLoginDateStringFromStorage = await SecureStorage.GetAsync("login_date");
                if (!string.IsNullOrWhiteSpace(latestLoginDateStringFromStorage))
                {
                    // When the parse fails, TryParse sets latestLoginDate to DateTime.MinValue,
                    // which makes the skip check treat the local data as out of date.
                    if (DateTime.TryParse(latestLoginDateStringFromStorage, out latestLoginDate))
                    {
                        LatestLoginDateString = latestLoginDate.ToString("dd.MM.yyyy");
                        // The stored date is a midnight value, so whole days are compared: stored
                        // on day 1 and opened on day 9 gives 8 days and clears the fields, while
                        // day 8 gives exactly 7 and keeps them. Only the in-memory fields are
                        // cleared; storage keeps the values until the next login writes or removes
                        // them.
                        LatestLoginDateVisible = true;

                        // If the last login is older than 7 days, clear the credentials anyway
                        if ((DateTime.Now.Date - latestLoginDate).TotalDays > 7) { Username = ""; Password = ""; }
                    }
                }
                else LatestLoginDateVisible = false;
            });
        }

        /// <summary>
        /// Returns early when the device is offline or the login fails, leaving storage untouched;
        /// only a successful login writes the skip counter, the login date and the credential
        /// entries.
        /// </summary>
        private async Task ExecuteLoginCommand()
        {
            // Check internet connection
            if (Connectivity.NetworkAccess != NetworkAccess.Internet || Communication.Device.ConnectedToPotentialFlexWifi())    // Check if the device is connected to a Flex wifi
            {
                // Choosing Ok opens the phone's wifi settings and stops; choosing No falls through
                // and attempts the login anyway.
                if (await Acr.UserDialogs.UserDialogs.Instance.ConfirmAsync("Your phone is offline\nPlease restore internet connection", "Warning", "Ok", "No")) { DependencyService.Get<IWifiSettingsOpener>().OpenWifiSettings(); return; }
            }

            // Try the login to the cloud
            bool logged;
            // A thrown exception is reported as a communication error, while a false result is
            // reported as rejected credentials.
            try { logged = await CloudDataStore.Instance.Login(Username, Password); }
            catch (Exception) { await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Cloud communication error", "Error"); return; }
            if (!logged) 
            { 
                await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Wrong password or username\nPlease retry", "Warning"); 
                return; 
            }

            // Reset the skip counter
            await SecureStorage.SetAsync("skips_count", "0");

            // Set latest login date & time
            await SecureStorage.SetAsync("login_date", DateTime.Now.Date.ToString());

            // The saved credentials are what the constructor reads back on the next start.
            if (SaveCredentials)
            {
                // Save credentials if the user wants to
                await SecureStorage.SetAsync("login_password", Password);
                await SecureStorage.SetAsync("login_username", Username);
            }
            else
            {
                // Otherwise, clear them from the memory
                SecureStorage.Remove("login_password");
                SecureStorage.Remove("login_username");
            }
        }

        /// <summary>
        /// Loads run in the order user, matrix, dealers, firmwares, and each check stops at the
        /// first failure with its own alert. SendLoginSkipped runs only after all four loads return
        /// true.
        /// </summary>
        private async Task ExecuteSkipCommand()
        {
            // Check validity of data on file system
            if ((DateTime.Now - latestLoginDate).TotalDays > 1) { await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Matrix and dealers are out of date\nLogin is required.", "Error"); return; }
            var userString = ReadFile("user.json");
            var matrixString = ReadFile("matrix.json");
            var dealersString = ReadFile("dealers.json");
            var firmwaresString = ReadFile("firmwares.json");
            if (string.IsNullOrWhiteSpace(userString) || string.IsNullOrWhiteSpace(userString)) { await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("User data not found.\nLogin is required.", "Error"); return; }
            if (string.IsNullOrWhiteSpace(matrixString) || string.IsNullOrWhiteSpace(dealersString) || string.IsNullOrWhiteSpace(firmwaresString)) { await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Matrix, dealers or firmwares not found.\nLogin is required.", "Error"); return; }
            if (!User.Instance.ReadSavedUser(userString)) { await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Error loading user.\nLogin is required.", "Error"); return; }
            if (!Matrix.Instance.ReadSavedMatrix(matrixString)) { await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Error loading matrix.\nLogin is required.", "Error"); return; }
            if (!CloudDataStore.Instance.ReadSavedDealers(dealersString)) { await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Error loading dealers.\nLogin is required.", "Error"); return; }
            if (!CloudDataStore.Instance.ReadSavedFirmwares(firmwaresString)) { await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Error loading firmwares.\nLogin is required.", "Error"); return; }

            // Notify User class
            User.Instance.SendLoginSkipped();
        }

        /// <summary>
        /// Returns the file's text, or an empty string when the folder or file is absent or
        /// anything throws, so callers only need a blank check. Files are read from
        /// &lt;storage&gt;/SolvoRo/data, where storage is the helper's path or, if that is null,
        /// the ApplicationData folder.
        /// </summary>
        private string ReadFile(string filename)
        {
            try
            {
                // Get the file folder
                var dependency = DependencyService.Get<IFileHelper>();
                dependency.RequestStorageAccess();
                var storagePath = dependency.GetStoragePath();
                if(storagePath == null) storagePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create);
                var folderPath = System.IO.Path.Combine(storagePath, "SolvoRo", "data");
                if (!Directory.Exists(folderPath)) return "";

                // Get the file path
                var completePath = System.IO.Path.Combine(folderPath, filename);
                if (!File.Exists(completePath)) return "";

                // Open the file
                return System.IO.File.ReadAllText(completePath);
            }
            catch (Exception)
            {
            }
            return "";
        }
    }
}
