// Plain stand-in of the Android host: Forms.Init and the platform services Xamarin.Forms asks the
// platform for (main thread, timers, sizes, screen metrics, system styles, opening URIs).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using global::Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(global::Android.App.Activity activity, Bundle bundle)
        {
            if (Looper.MyLooper() == null && Looper.MainLooper == null)
                Looper.Prepare();

            // An app's own files folder always exists on a device; .NET gives its path only then.
            Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create);
            Device.PlatformServices = new Platform.Android.AndroidPlatformServices();
            Device.Info = new Platform.Android.AndroidDeviceInfo();
            // Always a phone here, whereas Xamarin.Forms on a device picks phone or tablet from
            // the screen's configuration.
            Device.SetIdiom(TargetIdiom.Phone);
            Device.SetFlags(new List<string>());
            DependencyService.Register<ISystemResourcesProvider, Platform.Android.AndroidSystemResourcesProvider>();

            var extra = (Registrar.ExtraAssemblies ?? Enumerable.Empty<Assembly>()).ToList();
            var headAssembly = activity?.GetType().Assembly;
            if (headAssembly != null && !extra.Contains(headAssembly))
                extra.Add(headAssembly);
            Registrar.ExtraAssemblies = extra.ToArray();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });

            IsInitialized = true;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    sealed class AndroidPlatformServices : IPlatformServices
    {
        static readonly HttpClient s_http = new HttpClient();

        static Looper Main => Looper.MainLooper ?? throw new InvalidOperationException("No main Looper: call Looper.Prepare() first.");

        public bool IsInvokeRequired => !Main.IsCurrentThread;

        /// <summary>
        /// Always Light here, whereas on a device the theme follows the system's night mode
        /// setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => Main.Post(action);

        public void StartTimer(TimeSpan interval, Func<bool> callback) => Main.PostTimer(interval, callback, false);

        public Ticker CreateTicker() => new LooperTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(input));
                var sb = new StringBuilder(hash.Length * 2);
                foreach (var b in hash)
                    sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }

        /// <summary>
        /// The sizes are fixed here and both other arguments are ignored; on a device the small,
        /// medium and large sizes are read from the theme's text appearances.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Caption: return 12;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await s_http.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
                return null;
            return await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new FolderStorage();

        /// <summary>
        /// Only prints a line; on a device the URI is opened by starting an activity that views it.
        /// </summary>
        public void OpenUriAction(Uri uri) => Screen.Print("URI " + uri);

        public void QuitApplication() => Main.Quit();

        // Nothing is measured here: every native view has no size of its own.
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            => new SizeRequest(new Size(0, 0));
    }

    // A phone of 1080 x 1920 pixels at 3 pixels per unit, held upright.
    sealed class AndroidDeviceInfo : DeviceInfo
    {
        public AndroidDeviceInfo()
        {
            // Never changes here, whereas on a device the orientation follows the screen as it
            // rotates.
            CurrentOrientation = DeviceOrientation.Portrait;
        }

        public override Size PixelScreenSize => new Size(1080, 1920);

        public override Size ScaledScreenSize => new Size(360, 640);

        public override double ScalingFactor => 3;
    }

    sealed class AndroidSystemResourcesProvider : ISystemResourcesProvider
    {
        static ResourceDictionary s_resources;

        /// <summary>
        /// Fixed font sizes built once and shared; on a device these styles come from the Android
        /// theme's text appearances.
        /// </summary>
        public IResourceDictionary GetSystemResources()
        {
            if (s_resources == null)
            {
                var resources = new ResourceDictionary();
                resources[Device.Styles.TitleStyleKey] = LabelStyle(24);
                resources[Device.Styles.SubtitleStyleKey] = LabelStyle(16);
                resources[Device.Styles.BodyStyleKey] = LabelStyle(16);
                resources[Device.Styles.CaptionStyleKey] = LabelStyle(12);
                resources[Device.Styles.ListItemTextStyleKey] = LabelStyle(16);
                resources[Device.Styles.ListItemDetailTextStyleKey] = LabelStyle(14);
                s_resources = resources;
            }
            return s_resources;
        }

        static Style LabelStyle(double fontSize)
        {
            var style = new Style(typeof(Label));
            style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = fontSize });
            return style;
        }
    }

    // Animation frames come from a main-thread timer about 60 times a second.
    sealed class LooperTicker : Ticker
    {
        readonly Stopwatch _clock = new Stopwatch();
        Looper _looper;
        Looper.LooperTimer _timer;

        protected override void EnableTimer()
        {
            _looper = Looper.MainLooper;
            _clock.Restart();
            _timer = _looper.PostTimer(TimeSpan.FromMilliseconds(16), () =>
            {
                var step = _clock.ElapsedMilliseconds;
                _clock.Restart();
                SendSignals((int)step);
                return true;
            }, true);
        }

        protected override void DisableTimer()
        {
            if (_timer != null)
                _looper.CancelTimer(_timer);
            _timer = null;
        }
    }

    // The app's own storage: a folder beside its files.
    sealed class FolderStorage : IIsolatedStorageFile
    {
        static string Root
        {
            get
            {
                var root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ".isolated-storage");
                Directory.CreateDirectory(root);
                return root;
            }
        }

        static string Full(string path) => Path.Combine(Root, path);

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(Full(path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path)
            => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access)
            => Task.FromResult<Stream>(new FileStream(Full(path), mode, access));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
            => Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }
}
