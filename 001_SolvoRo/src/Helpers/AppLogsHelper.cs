/*
 * Messages go to Debug.WriteLine, whose calls are dropped outside DEBUG builds.
 */
namespace SolvoRo.Helpers
{
    /// <summary>
    /// Application log.
    /// </summary>
    public static class AppLogsHelper
    {
        public static void Log(string message)
        {
            System.Diagnostics.Debug.WriteLine(message);
        }
    }
}
