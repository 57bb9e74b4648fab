using Android.Content;
using Android.Net.Wifi;
using SolvoRo.Communication;
using SolvoRo.Droid;

[assembly: Xamarin.Forms.Dependency(typeof(WifiInfoGetter))]
namespace SolvoRo.Droid
{
    public class WifiInfoGetter : IWifiInfoGetter
    {
        /* the SSID as Android gives it: in double quotes, or "<unknown ssid>" without the location permission */
        public string GetSSID()
        {
            return ((WifiManager)Android.App.Application.Context.GetSystemService(Context.WifiService)).ConnectionInfo.SSID;
        }

        public string GetMacAddress()
        {
            // From Android 6 on, this returns the placeholder 02:00:00:00:00:00 rather than the
            // device's own address.
            return ((WifiManager)Android.App.Application.Context.GetSystemService(Context.WifiService)).ConnectionInfo.MacAddress;
        }
    }
}
