using SolvoRo.ViewModels;

namespace SolvoRo.Data
{
    /// <summary>
    /// Application state flags.
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// True while the realtime page is shown.
        /// </summary>
        public static bool isCNXRealTime;
    }

    /// <summary>
    /// Creates and hands out the view models shared between pages.
    /// </summary>
    public static class ViewModelFactory
    {
        /// <summary>
        /// Null until newVMRealtime runs. Each call replaces it, and callers holding the previous
        /// instance keep that one.
        /// </summary>
        static RealtimeViewModel vmRealtime;

        /// <summary>
        /// Realtime view model of the latest realtime page.
        /// </summary>
        public static RealtimeViewModel getVMRealtime() => vmRealtime;

        public static RealtimeViewModel newVMRealtime() => vmRealtime = new RealtimeViewModel();

        /// <summary>
        /// Reads the current values from the device.
        /// </summary>
        public static void processValues(this RealtimeViewModel viewModel) => viewModel.UpdateItemsCommand.Execute(null);
    }
}
