// The phone's part: sets up the phone stand-in from the SOLVORO_PHONE_* settings, launches SplashActivity as Android
// would, and passes the console to the phone's screen: one command a line from standard input (typed or piped),
// the screen printed after each, until quit or the end of the input.
using System;
using Android.StandIn;

var phone = new Phone();
phone.Launch(typeof(SolvoRo.Droid.SplashActivity).Assembly);
void Print(string message = "")
{
    phone.WaitForIdle(TimeSpan.FromSeconds(60));
    if (message.Length > 0) Console.WriteLine("! " + message);
    Console.Write(phone.ScreenText);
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
