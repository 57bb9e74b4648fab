/*
 * Application root that chooses the first page from the stored login state and turns login events
 * into page changes. Reaching the home page usually goes through DoStartupChecks. DoStartupChecks
 * waits for Wi-Fi, checks the network and the device link, sets up the device and compares OEM
 * ids. After a successful check, a timer polls the device clock and cold-room values every few
 * seconds. The static flags let other code pause that polling, and they tell OnResume which page
 * to restore.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using SolvoRo.Views;
using Xamarin.Forms;
using Acr.UserDialogs;
using Xamarin.Essentials;
using SolvoRo.Communication;
using SolvoRo.Models;
using System.Timers;
using SocketLite.Services;
using Xamarin.Forms.Xaml;
using Device = SolvoRo.Communication.Device;

namespace SolvoRo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        /// <summary>
        /// Set in the constructor, so other code can reach the running app and call ShowHomePage or
        /// DoStartupChecks.
        /// </summary>
        public static App Instance { get; private set; }

        /// <summary>
        /// While this or IsProgramming is true, timer ticks skip polling. DoStartupChecks sets both
        /// back to false.
        /// </summary>
        public static bool IsUpdatingFirmware { get; set; } 
        public static bool IsProgramming { get; set; } 

        /// <summary>
        /// When true, OnResume only reruns the startup checks and keeps the current page, instead
        /// of rebuilding the home page.
        /// </summary>
        public static bool WasOnProgrammingPage { get; set; }

        public static bool IsOnLightSettingsPage { get; set; }
        public static bool IsOnDeicingPage { get; set; }
        public static bool IsOnProgrammingPage { get; set; }


        /// <summary>
        /// Created here but started only by a successful DoStartupChecks. OnSleep stops it.
        /// </summary>
        System.Timers.Timer updateDeviceTimeAndColdRoomValuesTimer;

        public App()
        {
            Instance = this;
            InitializeComponent();

            if (User.Instance.IsLogged)
            {
                
                // A user who is already logged in lands on the home page without running startup
                // checks.
                MainPage = new NavigationPage(new HomePage()) { BarBackgroundColor=(Color)Current.Resources["NavBarBkColor"], BarTextColor=(Color)Current.Resources["NavBarFgColor"] };
            }
            else
            {
                ShowLoginPage();
            }
            updateDeviceTimeAndColdRoomValuesTimer = new System.Timers.Timer();
            // The interval is in milliseconds, so the timer ticks every 7.5 seconds.
            updateDeviceTimeAndColdRoomValuesTimer.Interval = 7500;
            // A System.Timers.Timer raises Elapsed on a thread-pool thread, not the UI thread.
            updateDeviceTimeAndColdRoomValuesTimer.Elapsed += async (sender, e) => {
                if (IsUpdatingFirmware || IsProgramming) return;
                await Device.UpdateDeviceDateTimeAndColdRoomValues();
            };
        }

        /// <summary>
        /// The file goes under the platform storage path in SolvoRo/data. If that path is null,
        /// ApplicationData is used instead. Any exception is caught and ignored, so the caller
        /// never sees a failed save.
        /// </summary>
        void SaveFile(string filename, string content)
        {
            try
            {
                IFileHelper fileHelper = DependencyService.Get<IFileHelper>();
                fileHelper.RequestStorageAccess();
                string externalStorageFolder = fileHelper.GetStoragePath();
                if (externalStorageFolder == null)
                    externalStorageFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create);
                string folder = Path.Combine(externalStorageFolder, "SolvoRo", "data");
                if (!Directory.Exists(folder))
                    Directory.CreateDirectory(folder);
                string path = Path.Combine(folder, filename);
                if (!File.Exists(path))
                    File.Create(path).Close();
                File.WriteAllText(path, content);
            }
            catch (Exception)
            {
            }
        }


        static LogChangedEventHandler logChangedHandler;   // the one handler: ShowLoginPage runs more than once
        void ShowLoginPage()
        {
            // Logout runs even when the login page is already showing. The early return then skips
            // rebuilding the page and re-subscribing.
            User.Instance.Logout();
            if (MainPage is LoginPage) return;
            MainPage = new LoginPage();
            User.Instance.LogChanged -= logChangedHandler;
            User.Instance.LogChanged += logChangedHandler = (bool logged, bool skipped) => {
                // Neither flag set means the login failed: calling ShowLoginPage again logs out
                // and returns early, because LoginPage is already the main page.
                if (!logged && !skipped)
                {
                    ShowLoginPage();
                }
                else if (logged)
                {
                    SaveFile("user.json", User.Instance.Serialize());
                    ShowAfterLoginPage();

                }
                else if (skipped)
                {
                    // A skipped login goes to the home page even when the startup checks fail.
                    ShowHomePage(false, true);
                }
            };


        }

        void ShowAfterLoginPage()
        {
            MainPage = new AfterLoginPage();
        }

        /// <summary>
        /// With changeConnection, answering Ok opens Wi-Fi settings and stays put, while No falls
        /// through to the home page. Otherwise DoStartupChecks always runs with its dialogs, and a
        /// false result blocks navigation unless canIgnoreStartupChecks is set.
        /// </summary>
        public void ShowHomePage(bool changeConnection, bool canIgnoreStartupChecks = false)
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
            {
                if (changeConnection)
                {
                    if (await UserDialogs.Instance.ConfirmAsync("TallaRix Industry is offline\nTurn off 3G/4G first and connect to device access point", "Unconnected device", "Ok", "No"))
                    {
                        var service = DependencyService.Get<IWifiSettingsOpener>();
                        service.OpenWifiSettings();
                        return;
                    }
                }
                else
                {
                    if (!await DoStartupChecks(true) && !canIgnoreStartupChecks)
                        return;
                }

                MainPage = new NavigationPage(new HomePage()) { BarBackgroundColor = (Color)Current.Resources["NavBarBkColor"], BarTextColor = (Color)Current.Resources["NavBarFgColor"] };
            });
        }


        protected override void OnStart()
        {
            DependencyService.Get<IFileHelper>().RequestStorageAccess();
        }

        protected override void OnSleep()
        {
            // Polling stays off after resume until a later DoStartupChecks succeeds and starts the
            // timer again.
            if (updateDeviceTimeAndColdRoomValuesTimer != null)
                updateDeviceTimeAndColdRoomValuesTimer.Stop();
        }

        protected override void OnResume()
        {
            DependencyService.Get<IFileHelper>().RequestStorageAccess();
            if (User.Instance.IsLogged)
            {
                // ShowHomePage(false, false) reruns the startup checks and replaces the page only
                // if they pass.
                if (!WasOnProgrammingPage)
                    ShowHomePage(false, false);
                else
                {

                    Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                    {
                        await DoStartupChecks(true);
                    });
                }
            }
            else
                ShowLoginPage();
        }

        


        public async Task UpdateDeviceType()
        {

            // The device type is refreshed only with internet access and a connection that passes
            // the device Wi-Fi check.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet && Device.ConnectedToPotentialFlexWifi())
            {

                await Device.UpdateDeviceType();
            }
        }

        /// <summary>
        /// Returns false when the network check fails, the OEM ids mismatch or the user opens Wi-Fi
        /// settings. Returns true after a successful setup, or when the user declines the reconnect
        /// prompt.
        /// </summary>
        public async Task<bool> DoStartupChecks(bool waitForWifiInitialization = false)
        {
            if (waitForWifiInitialization)
            {
                UserDialogs.Instance.ShowLoading("Initializing...");
                // About 4.1 seconds pass in total: 4000 ms behind the loading dialog, then 100 ms
                // after hiding it.
                await Task.Delay(4000);
                UserDialogs.Instance.HideLoading();
                await Task.Delay(100);
            }

            IsProgramming = false;
            IsUpdatingFirmware = false;

            if (Connectivity.NetworkAccess != NetworkAccess.Internet || !Device.ConnectedToPotentialFlexWifi())
            {
                var service = DependencyService.Get<IWifiSettingsOpener>();
                // If no Wi-Fi opener is registered, only an alert is shown. Otherwise Ok opens the
                // settings.
                if(service==null)
                    await UserDialogs.Instance.AlertAsync("TallaRix Industry is offline\nTurn off 3G/4G first and connect to device access point", "Unconnected device");
                else if(await UserDialogs.Instance.ConfirmAsync("TallaRix Industry is offline\nTurn off 3G/4G first and connect to device access point", "Unconnected device", "Ok", "No"))
                    service.OpenWifiSettings();
                return false;
            }

            if (await Device.CheckDeviceConnection(true))
            {

                await Device.Setup();

                // Access is denied when the user's CID is neither of the two listed values, the
                // device reports a nonzero CID, and the two differ. For example, user 100 with
                // device 200 is denied, while user 100 with device 0 passes.
                if (User.Instance.CID != 525699 && User.Instance.CID != 571949 && Device.Instance.DeviceInfos.CID!=0 && Device.Instance.DeviceInfos.CID!=User.Instance.CID)
                {
                    await UserDialogs.Instance.AlertAsync("OEM certification failed", "ACCESS DENIED");
                    ShowLoginPage();
                    return false;
                }

                updateDeviceTimeAndColdRoomValuesTimer.Start();
                return true;

            }

            // Declining this prompt returns true, so ShowHomePage still builds the home page,
            // though the timer stays stopped.
            if (await UserDialogs.Instance.ConfirmAsync("TallaRix Industry is offline\nTurn off 3G/4G first and connect to device access point", "Unconnected device", "Ok", "No"))
            {
                var service = DependencyService.Get<IWifiSettingsOpener>();
                service.OpenWifiSettings();
                return false;
            }
            return true;


        }
    }
}
