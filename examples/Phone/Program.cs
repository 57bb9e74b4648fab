// The phone's part: sets up the phone stand-in from the SOLVORO_PHONE_* settings, launches SplashActivity as Android
// would, and passes the console to the phone's screen: one command a line from standard input (typed or piped),
// the screen printed after each, until quit or the end of the input.
using System;
using Android.StandIn;

var phone = new Phone();
phone.Launch(typeof(SolvoRo.Droid.SplashActivity).Assembly);
string shown = null;
void Print(string message = "")
{
    // while the app works (loading, sync progress) each new screen is shown as it comes
    var before = shown;
    for (var end = DateTime.UtcNow.AddSeconds(60); !phone.WaitForIdle(TimeSpan.FromMilliseconds(250)) && DateTime.UtcNow < end;)
        if (phone.ScreenText != shown) Console.Write(shown = phone.ScreenText);
    if (message.Length > 0) Console.WriteLine("! " + message);
    if (message.Length > 0 || phone.ScreenText != shown || shown == before) Console.Write(shown = phone.ScreenText);
}
Print();
// the splash screen stays for its own time, then hands over to the app's main screen
phone.WaitUntil(() => !(phone.ForegroundActivity is SolvoRo.Droid.SplashActivity), TimeSpan.FromSeconds(10));
Print();
Console.WriteLine("commands: tap N|text, type N text, toggle N, pick N option, scroll N, back, ok, cancel, wifi ssid [password], pause, resume, wait N, quit");
string line;
while ((line = Console.ReadLine()) != null)
{
    if (Console.IsInputRedirected) Console.WriteLine("> " + line);
    var message = phone.Send(line);
    if (phone.Disposed) break;
    Print(message);
}
phone.Dispose();
