// Does the phone's part: launches MainActivity as Android does and runs the main loop. Each line
// typed on standard input is a touch on the screen, a dialog answer or a file for the pickers:
//   tap <text> [#n]   type <placeholder>=<text>   choose <item>   date <dd/MM/yyyy>   back
//   refresh   scroll   show   answer <button or text>   pick <path>[;<path>...]   sleep   resume
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using Android.OS;
using WelriVia.Droid;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

Looper.Prepare();
var activity = new MainActivity();
activity.PerformCreate(null);
activity.PerformStart();
activity.PerformResume();

new Thread(() =>
{
    string line;
    while ((line = Console.ReadLine()) != null)
    {
        var command = line.Trim();
        Device.BeginInvokeOnMainThread(() => Run(command));
    }
}) { IsBackground = true }.Start();

Looper.Loop();

void Run(string line)
{
    var space = line.IndexOf(' ');
    var verb = space < 0 ? line : line.Substring(0, space);
    var rest = space < 0 ? "" : line.Substring(space + 1);
    try
    {
        switch (verb)
        {
            case "tap":
                var hash = rest.LastIndexOf(" #", StringComparison.Ordinal);
                if (hash > 0)
                    Touch.Tap(rest.Substring(0, hash), int.Parse(rest.Substring(hash + 2)) - 1);
                else
                    Touch.Tap(rest);
                break;
            case "type":
                var equals = rest.IndexOf('=');
                Touch.Type(rest.Substring(0, equals), rest.Substring(equals + 1));
                break;
            case "choose": Touch.Choose(rest); break;
            case "date": Touch.ChooseDate(DateTime.ParseExact(rest, "dd/MM/yyyy", CultureInfo.InvariantCulture)); break;
            case "back": Touch.Back(); break;
            case "refresh": Touch.PullToRefresh(); break;
            case "scroll": Touch.ScrollToEnd(); break;
            case "show": Touch.Show(); break;
            case "answer": lock (Screen.Answers) Screen.Answers.Enqueue(rest); break;
            case "pick":
                FilePicker.Queued.Enqueue(rest.Split(';').ToList());
                break;
            case "sleep": activity.PerformPause(); activity.PerformStop(); break;
            case "resume": activity.PerformStart(); activity.PerformResume(); break;
            default: Console.WriteLine("? " + line); break;
        }
    }
    catch (Exception e)
    {
        Console.WriteLine("! " + e.Message);
    }
}
