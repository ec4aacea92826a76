// Stands in for the phone platform (the Android project and its renderers, which cannot run
// here): it sets up Forms' platform part, creates the app, starts it, and lets a person or a test
// use it by commands while the screen is printed as text.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PhoneStandIn
{
    public sealed partial class PhoneHost : IDisposable
    {
        readonly MainLoop loop = new MainLoop();
        Application app;
        bool tablet;

        /// <param name="deviceFolder">The phone's storage on this machine; default ~/.local/share/MobileApp/device.</param>
        public PhoneHost(string deviceFolder = null)
        {
            DeviceFolder = Path.GetFullPath(deviceFolder ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "MobileApp", "device"));
        }

        /// <summary>The phone's storage: DocumentTray, TEMP, Documents, the app's settings.</summary>
        public string DeviceFolder { get; }

        /// <summary>How long the main loop must stay quiet before a command counts as done (the app waits up to 500 ms between checks of its own).</summary>
        public TimeSpan Settle { get; set; } = TimeSpan.FromMilliseconds(600);

        /// <summary>The longest a command waits for the app to become quiet.</summary>
        public TimeSpan MaxWait { get; set; } = TimeSpan.FromSeconds(30);

        public Application App => app;

        public bool Tablet => tablet;

        /// <summary>True once `quit` ran.</summary>
        public bool Quitting { get; private set; }

        /// <summary>Starts the phone (or tablet) and the app; returns once the app is up and quiet.</summary>
        public void Start(bool tablet) => Start(tablet, AppStart.Create);

        public void Start(bool tablet, Func<Application> createApp)
        {
            this.tablet = tablet;
            Directory.CreateDirectory(DeviceFolder);
            HttpWatch.Install();
            // The caller blocks a pool thread while it waits for the app; the app's Task.Delay
            // continuations must not wait for the pool to grow (500 ms a thread on a small machine).
            ThreadPool.GetMinThreads(out int workers, out int ports);
            ThreadPool.SetMinThreads(Math.Max(workers, 16), ports);
            loop.Unhandled = e =>
            {
                Notice("exception: " + e.GetType().Name + ": " + e.Message);
                Console.Error.WriteLine(e);
            };
            loop.AfterEach = () =>
            {
                AfterWork();
                // An open alert waits for the person, even while the page behind it shows a busy indicator.
                // In a split view the list page's indicator is on the screen as well as the detail page's.
                indicatorRunning = dialogs.Count == 0 && OnScreenContentPages().Any(page => ((IElementController)page).Descendants().OfType<ActivityIndicator>().Any(a => a.IsRunning && Shown(a)));
            };
            loop.Start();
            loop.Invoke(() =>
            {
                // A fresh phone: nothing from an earlier app in this process hears messages.
                typeof(MessagingCenter).GetMethod("ClearSubscribers", BindingFlags.NonPublic | BindingFlags.Static)?.Invoke(null, null);
                Device.PlatformServices = new HostPlatformServices(loop, Path.Combine(DeviceFolder, "IsolatedStorage"), Notice);
                // Forms keeps its ticker; an earlier host's would tick on a stopped loop.
                Ticker.SetDefault(null);
                Device.Info = new HostDeviceInfo(tablet);
                Device.SetIdiom(tablet ? TargetIdiom.Tablet : TargetIdiom.Phone);
                Device.SetFlowDirection(FlowDirection.LeftToRight);
                DependencyService.RegisterSingleton<ISystemResourcesProvider>(new HostSystemResources());
                DependencyService.RegisterSingleton<IDeserializer>(new HostDeserializer(Path.Combine(DeviceFolder, "AppProperties.xml")));
                RegisterDeviceServices();
                SubscribeDialogs();
                Hooks.Install(this);
                app = createApp();
                Application.Current = app;
                // As on Android, each main page gets a fresh platform: modal pages shown over the old one are gone.
                app.NavigationProxy.Inner = new PlatformModals();
                app.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == nameof(Application.MainPage))
                        app.NavigationProxy.Inner = new PlatformModals();
                };
                app.SendStart();
                return 0;
            });
            WaitIdle();
        }

        /// <summary>Waits until the app is quiet (see Settle); false if MaxWait passed first.</summary>
        public bool WaitIdle() => loop.WaitIdle(Settle, MaxWait, () => HttpWatch.Open + (indicatorRunning ? 1 : 0));

        /// <summary>True while the visible page shows a running activity indicator and no dialog waits for the person: the app is still at work.</summary>
        volatile bool indicatorRunning;

        static bool Shown(Element element)
        {
            for (; element != null; element = element.Parent)
                if (element is VisualElement v && !v.IsVisible)
                    return false;
            return true;
        }

        /// <summary>The printed screen.</summary>
        public string Screen() => loop.Invoke(BuildScreen);

        /// <summary>Does one command, waits until the app is quiet, and returns what it said and the screen.</summary>
        public string Run(string command)
        {
            string said = loop.Invoke(() =>
            {
                notices.Clear();
                try
                {
                    return Execute(command ?? "");
                }
                catch (CommandError e)
                {
                    return e.Message;
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e);
                    return "error: " + e.GetType().Name + ": " + e.Message;
                }
            });
            if (Quitting)
                return said;
            string[] words = (command ?? "").Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length > 0 && words[0].ToLowerInvariant() == "wait")
                Thread.Sleep(words.Length > 1 && int.TryParse(words[1], out int ms) ? ms : 1000);
            if (!WaitIdle())
                said = (said.Length > 0 ? said + Environment.NewLine : "") + "(the app was still busy after " + MaxWait.TotalSeconds + " s)";
            string screen = Screen();
            return said.Length > 0 ? said + Environment.NewLine + screen : screen;
        }

        /// <summary>Runs f on the phone's main thread (for tests that look at pages directly).</summary>
        public T OnMainThread<T>(Func<T> f) => loop.Invoke(f);

        /// <summary>The content page the person sees (the detail one in a split view).</summary>
        public Page VisiblePage => loop.Invoke(VisiblePageOnMain);

        IEnumerable<Page> OnScreenContentPages()
        {
            var pages = new List<Page>();
            var top = TopRoot;
            if (top != null)
                Rendered(top, pages);
            return pages.OfType<ContentPage>();
        }

        internal Page VisiblePageOnMain()
        {
            var pages = new List<Page>();
            var top = TopRoot;
            if (top != null)
                Rendered(top, pages);
            return pages.LastOrDefault();
        }

        internal void Notice(string text)
        {
            if (loop.IsMainThread)
                notices.Add(text);
            else
                loop.Enqueue(() => notices.Add(text));
        }

        public void Dispose() => loop.Stop();
    }

    /// <summary>Counts the web requests in flight, so a command waits for the server's answer.</summary>
    sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        static int open;
        static bool installed;

        public static int Open => Volatile.Read(ref open);

        public static void Install()
        {
            if (installed)
                return;
            installed = true;
            DiagnosticListener.AllListeners.Subscribe(new HttpWatch());
        }

        public void OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener")
                listener.Subscribe(this, (name, a, b) => true);
        }

        public void OnNext(KeyValuePair<string, object> value)
        {
            if (value.Key == "System.Net.Http.HttpRequestOut.Start")
                Interlocked.Increment(ref open);
            else if (value.Key == "System.Net.Http.HttpRequestOut.Stop")
                Interlocked.Decrement(ref open);
        }

        public void OnCompleted()
        {
        }

        public void OnError(Exception error)
        {
        }
    }
}
