// Stand-in for Plugin.Share (Android): the share sheet, shown on the phone stand-in's screen until the user closes it.
using System.Threading.Tasks;
using Android.StandIn;
using Plugin.Share.Abstractions;

namespace Plugin.Share.Abstractions
{
    public class ShareMessage
    {
        public string Title { get; set; }
        public string Text { get; set; }
        public string Url { get; set; }
    }

    public interface IShare
    {
        Task<bool> Share(ShareMessage message);
    }
}

namespace Plugin.Share
{
    public static class CrossShare
    {
        public static IShare Current { get; } = new ShareSheet();

        sealed class ShareSheet : IShare
        {
            public Task<bool> Share(ShareMessage message)
            {
                // Shows a dialog with only Close, where Plugin.Share on Android opens the chooser
                // of apps.
                Phone.Current.Screen.Show(new Dialog(Phone.Current.TopAppActivity, "Share: " + message.Title,
                    string.Join("\n", new[] { message.Text, message.Url }).Trim(), true, ("Close", false, null)));
                return Task.FromResult(true);
            }
        }
    }
}
