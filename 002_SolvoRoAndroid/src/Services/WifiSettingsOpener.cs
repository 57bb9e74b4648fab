/*
 * Opens the system Wi-Fi settings screen as a new task from the application context.
 */
using Android.Content;
using SolvoRo.Droid;

[assembly: Xamarin.Forms.Dependency(typeof(WifiSettingsOpener))]
namespace SolvoRo.Droid
{
    public class WifiSettingsOpener : IWifiSettingsOpener
    {
        public void OpenWifiSettings()
        {
            var intent = new Intent(Android.Provider.Settings.ActionWifiSettings);
            // Starting an activity outside an activity context requires the NewTask flag.
            intent.AddFlags(ActivityFlags.NewTask);
            Android.App.Application.Context.StartActivity(intent);
        }
    }
}
