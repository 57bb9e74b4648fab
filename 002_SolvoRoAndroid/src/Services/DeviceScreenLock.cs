/*
 * Android implementation of IDeviceScreenLock registered with DependencyService; both methods
 * forward to static methods of MainActivity.
 */
using SolvoRo.Droid;

[assembly: Xamarin.Forms.Dependency(typeof(DeviceScreenLock))]
namespace SolvoRo.Droid
{
    public class DeviceScreenLock : IDeviceScreenLock
    {
        public void DisableScreenLock()
        {
            MainActivity.DisableScreenLock();
        }

        public void EnableScreenLock()
        {
            MainActivity.EnableScreenLock();
        }
    }
}
