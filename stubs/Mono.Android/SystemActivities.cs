// Stand-in for the phone's own screens that the app opens by intents: Wi-Fi settings and a PDF viewer.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Android.App;

namespace Android.StandIn
{
    /// <summary>An activity of the phone, not of the app.</summary>
    public abstract class SystemActivity : Activity
    {
        protected sealed class Part : ScreenPart
        {
            readonly Action<ScreenWriter> draw;
            readonly Func<string, string, string> command;
            public Part(Action<ScreenWriter> draw, Func<string, string, string> command = null) { this.draw = draw; this.command = command; }
            public override void Draw(ScreenWriter w) => draw(w);
            public override bool WaitsForUser => true;
            public override string Command(string verb, string rest) => command?.Invoke(verb, rest);
        }
    }

    /// <summary>Settings > Wi-Fi: the networks around; the user joins one (back returns to the app).</summary>
    [Activity(Label = "Settings")]
    public sealed class WifiSettingsActivity : SystemActivity
    {
        public WifiSettingsActivity()
        {
            var phone = Phone.Current;
            Content = new Part(w =>
            {
                w.Line("Wi-Fi settings" + (phone.Wifi != null ? " - connected to " + phone.Wifi : " - not connected"));
                w.Add("Mobile data: " + (phone.Internet ? "on" : "off"), new Control { Toggle = () => phone.Internet = !phone.Internet });
                foreach (var n in phone.Networks.ToList())
                    w.Add(n + (n == phone.Wifi ? "  (connected: tap to disconnect)" : ""), new Control { Tap = () => phone.Wifi = n == phone.Wifi ? null : n });
                w.Line("(tap a network, or: wifi <ssid> [password]; back returns to the app)");
            }, (verb, rest) =>
            {
                if (verb != "wifi") return null;
                // Only the first word is read, so any password is ignored, and an unlisted SSID is
                // added and joined at once; Android's Wi-Fi settings connect only to a network in
                // range and check its password.
                var ssid = rest.Split(' ')[0];
                if (ssid.Length == 0) return "wifi <ssid> [password]";
                if (!phone.Networks.Contains(ssid)) phone.Networks.Add(ssid);
                phone.Wifi = ssid;
                return "";
            });
        }
    }

    /// <summary>The PDF viewer: shows which file is open, its size and its pages.</summary>
    [Activity(Label = "PDF viewer")]
    public sealed class PdfViewerActivity : SystemActivity
    {
        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            var path = Phone.Current.FileOf(Intent);
            string text;
            if (path == null || !File.Exists(path)) text = "Can't open file: " + Path.GetFileName(Intent.Data.Path);
            else
            {
                // Pages are counted, not drawn: only name, size and page count are shown.
                var bytes = File.ReadAllBytes(path);
                int pages = Regex.Matches(System.Text.Encoding.Latin1.GetString(bytes), @"/Type\s*/Page(?![a-zA-Z])").Count;
                text = $"PDF viewer: {Path.GetFileName(path)}\n{bytes.Length} bytes, {pages} page(s)\n(back returns to the app)";
            }
            Content = new Part(w => w.Line(text));
        }
    }
}
