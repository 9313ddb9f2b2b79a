// Stands in for the phone's Forms platform: what Forms.Init sets up on Android or iOS (the
// platform services, the device information, the system resources, the main thread) and the
// phone's printer and share sheet. Everything the phone shows or does is printed as a line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    public static class PhonePlatform
    {
        public const int ScreenWidth = 360, ScreenHeight = 640;

        public static bool IsIOS { get; private set; }

        /// <summary>Where the phone prints; default Console.Out.</summary>
        public static TextWriter Output { get; set; } = Console.Out;

        /// <summary>Every line printed (alerts, share, print, browser, screens), emptied when a session starts.</summary>
        public static List<string> Log { get; } = new List<string>();

        /// <summary>The 'flip' command: the web view's renderer (in the head) answers.</summary>
        public static event Action<WebView> FlipButtonTapped;

        internal static PhoneSession Session;

        /// <summary>Sets up Forms as Forms.Init does on the phone; Android unless iOS.</summary>
        public static void Init(bool iOS)
        {
            IsIOS = iOS;
            Device.PlatformServices = new PlatformServices();
            Device.Info = new ScreenInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            Device.SetFlowDirection(FlowDirection.LeftToRight);
            Device.SetFlags(Array.Empty<string>());
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
        }

        /// <summary>A line the phone shows the user outside the screen (alerts, devices): printed and logged.</summary>
        public static void Print(string text)
        {
            lock (Log)
            {
                Log.AddRange(text.Split('\n'));
                Output.WriteLine(text);
                Output.Flush();
            }
        }

        internal static void Report(Exception e)
        {
            e = e is AggregateException || e is TargetInvocationException ? e.GetBaseException() : e;
            Print("[error] " + e.GetType().Name + ": " + e.Message);
            Console.Error.WriteLine(e);
        }

        internal static bool Flip(WebView webView)
        {
            FlipButtonTapped?.Invoke(webView);
            return FlipButtonTapped != null;
        }
    }

    /// <summary>The services Forms asks of its platform.</summary>
    sealed class PlatformServices : IPlatformServices
    {
        static readonly HttpClient http = new HttpClient();

        static MainLoop Loop => PhonePlatform.Session?.Loop;

        public bool IsInvokeRequired => Loop?.IsInvokeRequired ?? false;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => PhonePlatform.IsIOS ? Device.iOS : Device.Android;

        public void BeginInvokeOnMainThread(Action action) => Loop?.Post(_ => action(), null);

        public Ticker CreateTicker() => new NoAnimationTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

        public string GetMD5Hash(string input) => GetHash(input);

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => new double[] { 14, 10, 12, 17, 22, 16, 14, 24, 16, 12 }[(int)size];

        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => http.GetStreamAsync(uri, cancellationToken);

        public IIsolatedStorageFile GetUserStoreForApplication() => new Storage();

        public void OpenUriAction(Uri uri) => PhonePlatform.Print("[browser] " + uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback) => Loop?.StartTimer(interval, callback);

        public void QuitApplication() => PhonePlatform.Print("[phone] the app quits");

        /// <summary>The size a native view would ask for: estimated from its text (8 px a letter).</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            var text = (view as Label)?.Text ?? (view as Button)?.Text ?? (view as Entry)?.Text ?? (view as Editor)?.Text;
            bool control = view is Button || view is Entry || view is Editor || view is DatePicker || view is Switch;
            double width = text != null ? 8 * text.Length + (control ? 32 : 0) : view is Image ? 50 : 100;
            double height = control ? 44 : text != null ? 20 : 50;
            if (!double.IsInfinity(widthConstraint) && widthConstraint > 0 && width > widthConstraint)
            {
                height *= Math.Ceiling(width / widthConstraint);
                width = widthConstraint;
            }
            return new SizeRequest(new Size(width, height));
        }
    }

    /// <summary>The app's own storage (Forms keeps its image cache there), a folder on this machine.</summary>
    sealed class Storage : IIsolatedStorageFile
    {
        static readonly string root = Path.Combine(Path.GetTempPath(), "phone-storage");

        static string Full(string path) => Path.Combine(root, path);

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }

    /// <summary>Animations are off on this phone: each one jumps to its end.</summary>
    sealed class NoAnimationTicker : Ticker
    {
        public override bool SystemEnabled => false;

        protected override void EnableTimer()
        {
        }

        protected override void DisableTimer()
        {
        }
    }

    sealed class ScreenInfo : DeviceInfo
    {
        public ScreenInfo()
        {
            CurrentOrientation = DeviceOrientation.Portrait;
        }

        public override Size PixelScreenSize => new Size(PhonePlatform.ScreenWidth * 2, PhonePlatform.ScreenHeight * 2);

        public override Size ScaledScreenSize => new Size(PhonePlatform.ScreenWidth, PhonePlatform.ScreenHeight);

        public override double ScalingFactor => 2;
    }

    sealed class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    /// <summary>The phone's printer: prints what the job holds.</summary>
    public static class Printer
    {
        public static void Print(string jobName, string html, string paperSize)
        {
            var images = ImageFiles(html);
            PhonePlatform.Print("[printer] " + Path.GetFileName(jobName) + " (" + paperSize + ")" + (images.Length > 0 ? ": " + string.Join(" ", images) : ""));
        }

        /// <summary>The image files an HTML page names (file names only; "data-image" for inline images).</summary>
        internal static string[] ImageFiles(string html)
        {
            return Regex.Matches(html ?? "", @"data:image/\w+;base64|[^\s'""(),=]+\.(?:png|jpe?g|gif)\b", RegexOptions.IgnoreCase)
                .Select(m => m.Value.StartsWith("data:", StringComparison.Ordinal) ? "data-image" : Path.GetFileName(Uri.UnescapeDataString(m.Value)))
                .Distinct().ToArray();
        }
    }

    /// <summary>The phone's share sheet: shows the file, subject and text it is handed.</summary>
    public static class ShareSheet
    {
        public static void Share(string filePath, string subject, string text)
        {
            PhonePlatform.Print("[share] " + subject + ": " + text + " [" + Path.GetFileName(filePath) + (File.Exists(filePath) ? "" : " (missing file)") + "]");
        }
    }
}
