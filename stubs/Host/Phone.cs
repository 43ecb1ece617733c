// Stand-in for the app's platform project (on a phone: the activity that sets App's screen
// statics and loads new App() into the Xamarin.Forms renderers). No renderer runs on this
// machine, so this gives Xamarin.Forms the platform services it needs: a main thread, a ticker for
// animations, timers, named sizes, a size for each view, a phone's screen (Device.Info) and the
// system resources. It lays MainPage out at the screen size and sends Appearing; nothing is drawn,
// and an alert is written to standard output and accepted.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SomeoneLikeMe;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Host
{
    public static class Phone
    {
        public const double WidthXf = 360, HeightXf = 640, Scaling = 3;

        static MainThread mainThread;

        public static void Main()
        {
            Start();
            Console.WriteLine("Someone Like Me runs on the phone stand-in; Ctrl+C stops it.");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Starts the platform on first use, then creates new App() on the main thread, as the
        /// phone's activity does, lays its MainPage out and sends Appearing.
        /// </summary>
        public static App Start()
        {
            if (mainThread == null)
            {
                mainThread = new MainThread();
                Device.PlatformServices = new PlatformServices(mainThread);
                Device.Info = new PhoneInfo();
                Device.SetIdiom(TargetIdiom.Phone);
                DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            }

            App.ScreenWidthXf = WidthXf;
            App.ScreenHeightXf = HeightXf;
            App.HalfScreenWidthXf = WidthXf / 2;
            App.ScreenWHXF = new Point(WidthXf, HeightXf);
            App.Density = (float)Scaling;
            App.xdpi = App.Ydpi = (float)(160 * Scaling);
            App.ScreenWidthPx = (int)(WidthXf * Scaling);
            App.ScreenHeightPx = (int)(HeightXf * Scaling);
            App.ScreenWHPx = new Point(App.ScreenWidthPx, App.ScreenHeightPx);

            return Device.InvokeOnMainThreadAsync(() =>
            {
                var app = new App();
                Page page = app.MainPage;
                // as the renderers do: each element on the page is shown by the platform
                page.DescendantAdded += (s, e) => ShowOnPlatform(e.Element);
                ShowOnPlatform(page);
                page.Layout(new Rectangle(0, 0, WidthXf, HeightXf));
                // as a renderer does: lay the page out again when its content asks for more room
                page.MeasureInvalidated += (s, e) => Device.BeginInvokeOnMainThread(page.ForceLayout);
                // as the platform does: show the page's alerts; here they are written out and accepted
                MessagingCenter.Subscribe<Page, AlertArguments>(page, Page.AlertSignalName, (s, alert) =>
                {
                    Console.WriteLine($"Alert: {alert.Title}: {alert.Message} [{alert.Accept ?? alert.Cancel}]");
                    alert.SetResult(true);
                }, page);
                ((IPageController)page).SendAppearing();
                return app;
            }).Result;
        }

        static readonly PropertyInfo IsPlatformEnabled = typeof(VisualElement).GetProperty("IsPlatformEnabled");

        /// <summary>
        /// Marks the element and all in it as having a renderer, without which Xamarin.Forms
        /// neither measures nor lays it out.
        /// </summary>
        static void ShowOnPlatform(Element element)
        {
            if (element is VisualElement visual)
                IsPlatformEnabled.SetValue(visual, true);
            foreach (Element child in ((IElementController)element).LogicalChildren)
                ShowOnPlatform(child);
        }
    }

    /// <summary>
    /// The UI thread: runs what is queued to it, one at a time, and is the synchronization context
    /// that awaits on it come back to.
    /// </summary>
    sealed class MainThread : SynchronizationContext
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly Thread thread;

        public MainThread()
        {
            thread = new Thread(Run) { IsBackground = true, Name = "Main thread" };
            thread.Start();
        }

        public bool IsCurrent => Thread.CurrentThread == thread;

        public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));

        public override SynchronizationContext CreateCopy() => this;

        void Run()
        {
            SetSynchronizationContext(this);
            foreach (Action action in queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("Unhandled on the main thread: " + e);
                }
            }
        }
    }

    sealed class PlatformServices : IPlatformServices
    {
        static readonly HttpClient http = new HttpClient();
        readonly MainThread mainThread;

        public PlatformServices(MainThread mainThread)
        {
            this.mainThread = mainThread;
        }

        public bool IsInvokeRequired => !mainThread.IsCurrent;

        public string RuntimePlatform => Device.Android;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => mainThread.Post(_ => action(), null);

        public Ticker CreateTicker() => new PhoneTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small:
                case NamedSize.Caption: return 12;
                case NamedSize.Medium:
                case NamedSize.Body: return 16;
                case NamedSize.Subtitle: return 18;
                case NamedSize.Large: return 20;
                case NamedSize.Header: return 22;
                case NamedSize.Title: return 24;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => http.GetStreamAsync(uri, cancellationToken);

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("The phone stand-in has no isolated storage.");

        public void OpenUriAction(Uri uri) => Console.WriteLine("Open " + uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Task.Run(async () =>
            {
                do
                    await Task.Delay(interval);
                while (await Device.InvokeOnMainThreadAsync(callback));
            });
        }

        public void QuitApplication() => Environment.Exit(0);

        /// <summary>
        /// What a native control would measure: text at about half its font size a character,
        /// wrapped to the width it is given; any other control 40 x 40.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            string text;
            double fontSize, padding = 0;
            switch (view)
            {
                case Label label:
                    text = label.Text;
                    fontSize = label.FontSize;
                    break;
                case Button button:
                    text = button.Text;
                    fontSize = button.FontSize;
                    padding = 12;
                    break;
                case Entry entry:
                    text = string.IsNullOrEmpty(entry.Text) ? entry.Placeholder : entry.Text;
                    fontSize = entry.FontSize;
                    padding = 12;
                    break;
                default:
                    return new SizeRequest(new Size(40, 40));
            }

            double width = (text ?? "").Length * fontSize * 0.55;
            double lines = 1;
            if (width > widthConstraint - 2 * padding)
            {
                lines = Math.Ceiling(width / Math.Max(1, widthConstraint - 2 * padding));
                width = widthConstraint - 2 * padding;
            }
            return new SizeRequest(new Size(width + 2 * padding, lines * fontSize * 1.25 + 2 * padding));
        }
    }

    /// <summary>
    /// Sends the animation signals about 60 times a second on the main thread.
    /// </summary>
    sealed class PhoneTicker : Ticker
    {
        Timer timer;

        protected override void EnableTimer()
        {
            timer = new Timer(_ => Device.BeginInvokeOnMainThread(() => SendSignals()), null, 0, 16);
        }

        protected override void DisableTimer()
        {
            timer?.Dispose();
            timer = null;
        }
    }

    sealed class PhoneInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(Phone.WidthXf * Phone.Scaling, Phone.HeightXf * Phone.Scaling);

        public override Size ScaledScreenSize => new Size(Phone.WidthXf, Phone.HeightXf);

        public override double ScalingFactor => Phone.Scaling;
    }

    sealed class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
