/*
 * Provides the harness the other test files build on: Portal runs the stub portal server as a
 * separate process, and Phone runs the app on its own thread with its own home folder. Phone.Run
 * resets shared static state, points the app at the portal through environment variables, launches
 * MainActivity and then hands the Phone to the test. Waits run the Looper until a condition holds
 * or 30 seconds pass, so they fail with a message instead of hanging. Static state and environment
 * variables are process-wide, which is why test parallelization is turned off.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Android.OS;
using PushNotifications;
using WelriVia;
using WelriVia.Droid;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WelriVia.Tests
{
    /// <summary>
    /// The portal replacement, started on a free local port for one test.
    /// </summary>
    public sealed class Portal : IDisposable
    {
        readonly Process process;

        public Portal()
        {
            // Binding to port 0 lets the OS pick a free port. The listener is stopped so the
            // portal process can bind that port itself.
            var listener = new TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            Port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            // The output folder's parent name is taken as the build configuration, e.g.
            // ".../bin/Debug/x" gives "Debug", so the stub is loaded from the matching build.
            var output = AppContext.BaseDirectory.TrimEnd('/');
            var config = Path.GetFileName(Path.GetDirectoryName(output));
            var root = output;
            // Walks up parent folders until it finds the one holding the solution file, which
            // becomes the root for the stub's path.
            while (!File.Exists(Path.Combine(root, "WelriVia.sln")))
                root = Path.GetDirectoryName(root);
            var dll = Path.Combine(root, "stubs", "PortalServer", "bin", config, "net10.0", "PortalServer.dll");
            var info = new ProcessStartInfo("dotnet", $"\"{dll}\" {Port}") { RedirectStandardOutput = true, UseShellExecute = false };
            process = Process.Start(info);
            // Lines are added under the list's lock because this handler runs off the test thread;
            // tests match these lines to see which requests reached the portal.
            process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (Output) Output.Add(e.Data); };
            process.BeginOutputReadLine();
            // Polls until a connection succeeds. Once 30 seconds have passed the exception filter
            // stops matching, so the SocketException escapes and the constructor fails.
            var until = DateTime.Now.AddSeconds(30);
            while (true)
            {
                try { using (new TcpClient("127.0.0.1", Port)) break; }
                catch (SocketException) when (DateTime.Now < until) { Thread.Sleep(100); }
            }
        }

        public int Port { get; }

        public string Url => "http://127.0.0.1:" + Port;

        public List<string> Output { get; } = new List<string>();

        public void Dispose()
        {
            // Waits after the kill so the process and its port are gone before the next test
            // starts another.
            process.Kill();
            process.WaitForExit();
        }
    }

    /// <summary>
    /// A phone for one test: its own home folder and main thread, MainActivity launched as Android
    /// launches it, and the screen's touches, dialog answers and picked files.
    /// </summary>
    public sealed class Phone
    {
        public Phone(string home)
        {
            Home = home;
        }

        public string Home { get; }

        public MainActivity Activity { get; private set; }

        /// <summary>Starts the app on a new main thread, against the portal when one is given, and runs the test on it.</summary>
        public static void Run(Portal portal, Action<Phone> test, Action<Phone> beforeLaunch = null)
        {
            // Each run gets a fresh temporary home, so one test's database and media files never
            // reach another.
            var phone = new Phone(Directory.CreateTempSubdirectory("welrivia-home").FullName);
            Exception failure = null;
            // The app and the test share this new thread, which Launch prepares as the looper
            // thread. Failures are caught here and rethrown on the caller after Join.
            var thread = new Thread(() =>
            {
                try
                {
                    Environment.SetEnvironmentVariable("HOME", phone.Home);
                    // Without a portal, the app is pointed at a fixed local address instead.
                    Environment.SetEnvironmentVariable("WELRIVIA_PORTAL_URL", portal?.Url ?? "http://127.0.0.1:9");
                    Reset();
                    beforeLaunch?.Invoke(phone);
                    phone.Launch();
                    test(phone);
                }
                catch (Exception e)
                {
                    failure = e;
                }
            });
            thread.Start();
            thread.Join();
            // The rethrown exception carries the last 30 screen lines to show what was on screen
            // at the failure.
            if (failure != null)
                throw new Exception(failure.Message + "\nScreen:\n" + string.Join("\n", phone.Lines.TakeLast(30)), failure);
        }

        /// <summary>Starts MainActivity again on the same phone, as after the app was closed.</summary>
        public void Launch()
        {
            // Clears App's private static observationController so a relaunch does not keep the
            // previous launch's value.
            typeof(App).GetField("observationController", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Looper.Prepare();
            Activity = new MainActivity();
            // Drives the activity through create, start and resume in Android's order, then pumps
            // until the first page is up.
            Activity.PerformCreate(null);
            Activity.PerformStart();
            Activity.PerformResume();
            Pump();
        }

        static void Reset()
        {
            Preferences.Clear();
            lock (Screen.Lines) Screen.Lines.Clear();
            lock (Screen.Answers) Screen.Answers.Clear();
            FilePicker.Queued.Clear();
            Launcher.Opened.Clear();
            PushService.Subscriptions.Clear();
            PushService.Token = Guid.NewGuid().ToString("N");
        }

        public List<string> Lines
        {
            // Returns a copy taken under the lock, so callers can search it while the app keeps
            // adding lines.
            get { lock (Screen.Lines) return Screen.Lines.ToList(); }
        }

        public Page Page => Touch.CurrentPage;

        public T PageOf<T>() where T : Page
        {
            Assert.True(Looper.RunUntil(() => Page is T, TimeSpan.FromSeconds(30)), "the screen never showed " + typeof(T).Name + "; it shows " + Page?.GetType().Name);
            return (T)Page;
        }

        public void Pump()
        {
            Looper.RunUntilIdle(TimeSpan.FromSeconds(30));
        }

        public void Until(Func<bool> condition, string what)
        {
            Assert.True(Looper.RunUntil(condition, TimeSpan.FromSeconds(30)), "timed out waiting for " + what);
        }

        /// <summary>Waits for a printed line that starts with the text and returns it.</summary>
        public string Saw(string start)
        {
            string line = null;
            // Takes the latest matching line. If an older line already matches, it returns at once
            // rather than waiting for a new one.
            Until(() => (line = Lines.LastOrDefault(l => l.StartsWith(start))) != null, start);
            return line;
        }

        public void Answer(params string[] answers)
        {
            // Answers are queued in the order given, for dialogs shown by later taps.
            lock (Screen.Answers)
                foreach (var answer in answers)
                    Screen.Answers.Enqueue(answer);
        }

        public void Tap(string text, int index = 0)
        {
            // Tap pumps after touching, so the tap's result is on screen when it returns; Type
            // does not pump.
            Touch.Tap(text, index);
            Pump();
        }

        public void Type(string placeholder, string text) => Touch.Type(placeholder, text);

        public List<string> Texts()
        {
            // Collects the texts of visible labels and buttons in screen order, skipping elements
            // that have no text.
            return Touch.Visible().Select(e => (e as Label)?.Text ?? (e as Button)?.Text).Where(t => !string.IsNullOrEmpty(t)).ToList();
        }

        /// <summary>Signs in as the portal's seeded parent and sets the first PIN, which opens the shell.</summary>
        public void SignIn(string email = "parent@example.com", string password = "Welcome123")
        {
            Type("Email address", email);
            Type("Password", password);
            Tap("Login");
            PageOf<Views.PinPage>();
            Type("New PIN", "1234");
            Type("Confirm new PIN", "1234");
            Tap("Login");
            // The second Login sets the PIN typed twice above; the wait ends once the main page is
            // a Shell.
            Until(() => Application.Current.MainPage is Shell, "the shell");
            Pump();
        }
    }
}
