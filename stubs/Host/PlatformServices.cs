// Stands in for the phone platform: the services a Xamarin.Forms platform project gives Forms
// (Device.PlatformServices, Device.Info, the animation ticker, system styles, the store for
// Application.Properties and the isolated store image caching uses). Without a renderer there is
// no native control to measure, so native sizes are estimated from the text a view shows.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Net.Http;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PhoneStandIn
{
    sealed class HostPlatformServices : IPlatformServices
    {
        static readonly HttpClient http = new HttpClient();
        readonly MainLoop loop;
        readonly string storeFolder;
        readonly Action<string> notice;

        public HostPlatformServices(MainLoop loop, string storeFolder, Action<string> notice)
        {
            this.loop = loop;
            this.storeFolder = storeFolder;
            this.notice = notice;
        }

        public bool IsInvokeRequired => !loop.IsMainThread;

        /// <summary>
        /// The theme is always Light, whatever the host is set to, while the Android platform
        /// reports the light or dark setting of the device.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => loop.Enqueue(action);

        public Ticker CreateTicker() => new InstantTicker(loop);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            var bytes = MD5.HashData(Encoding.UTF8.GetBytes(input));
            return string.Concat(bytes.Select(b => b.ToString("x2")));
        }

        /// <summary>
        /// Both targetElementType and useOldSizes are ignored, so every element type gets the same
        /// fixed size for a given NamedSize, while the Android platform varies some of these sizes
        /// with those arguments.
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
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (var response = await http.GetAsync(uri, cancellationToken).ConfigureAwait(false))
            {
                if (!response.IsSuccessStatusCode)
                    return null;
                return new MemoryStream(await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false));
            }
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new FolderStore(storeFolder);

        /// <summary>
        /// Opening a link here only adds a notice and opens nothing, while the Android platform
        /// starts an activity to show the link.
        /// </summary>
        public void OpenUriAction(Uri uri) => notice("opened link: " + uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback) => loop.StartTimer(interval, callback);

        public void QuitApplication() => notice("the app asked to quit");

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            double w;
            double h;
            switch (view)
            {
                case Label label:
                    {
                        string text = ScreenText.LabelText(label) ?? "";
                        double font = label.FontSize > 0 ? label.FontSize : 14;
                        double full = Math.Max(1, text.Length) * font * 0.55;
                        double line = font * 1.3;
                        int lines = Math.Max(1, text.Split('\n').Length);
                        if (double.IsInfinity(widthConstraint) || full <= widthConstraint)
                        {
                            w = full;
                            h = line * lines;
                        }
                        else
                        {
                            w = widthConstraint;
                            h = line * Math.Max(lines, Math.Ceiling(full / widthConstraint));
                        }
                        break;
                    }
                case Button button:
                    w = (button.Text?.Length ?? 0) * 9 + 32;
                    h = 48;
                    break;
                case Editor _:
                    w = 240;
                    h = 96;
                    break;
                case Entry _:
                case SearchBar _:
                case Picker _:
                case DatePicker _:
                case TimePicker _:
                    w = 240;
                    h = 48;
                    break;
                case Switch _:
                    w = 52;
                    h = 32;
                    break;
                case WebView _:
                    w = double.IsInfinity(widthConstraint) ? 400 : widthConstraint;
                    h = double.IsInfinity(heightConstraint) ? 400 : heightConstraint;
                    break;
                default:
                    w = 40;
                    h = 40;
                    break;
            }
            if (!double.IsInfinity(widthConstraint))
                w = Math.Min(w, widthConstraint);
            if (!double.IsInfinity(heightConstraint))
                h = Math.Min(h, heightConstraint);
            return new SizeRequest(new Size(w, h), new Size(Math.Min(w, 40), Math.Min(h, 40)));
        }
    }

    /// <summary>The screen: a phone held upright, or a tablet held sideways (the split views).</summary>
    sealed class HostDeviceInfo : DeviceInfo
    {
        readonly Size scaled;
        readonly double scale;

        /// <summary>
        /// The screen size, scale and orientation are fixed when this is built and never change
        /// afterwards, while on a device turning the screen updates CurrentOrientation.
        /// </summary>
        public HostDeviceInfo(bool tablet)
        {
            scaled = tablet ? new Size(1280, 800) : new Size(411, 731);
            scale = tablet ? 2.0 : 2.625;
            CurrentOrientation = tablet ? DeviceOrientation.Landscape : DeviceOrientation.Portrait;
        }

        public override Size PixelScreenSize => new Size(scaled.Width * scale, scaled.Height * scale);

        public override Size ScaledScreenSize => scaled;

        public override double ScalingFactor => scale;
    }

    /// <summary>Animations finish at once: every tick tells each running animation to finish.</summary>
    sealed class InstantTicker : Ticker
    {
        readonly MainLoop loop;
        bool enabled;

        public InstantTicker(MainLoop loop)
        {
            this.loop = loop;
        }

        protected override void EnableTimer()
        {
            enabled = true;
            loop.Enqueue(Tick);
        }

        protected override void DisableTimer()
        {
            enabled = false;
        }

        void Tick()
        {
            if (!enabled)
                return;
            SendFinish();
            if (enabled)
                loop.StartTimer(TimeSpan.FromMilliseconds(16), () => { Tick(); return false; });
        }
    }

    /// <summary>The platform's system styles (Device.Styles.*), as Android defines their keys.</summary>
    sealed class HostSystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var dictionary = new ResourceDictionary();
            dictionary[Device.Styles.TitleStyleKey] = LabelStyle(22);
            dictionary[Device.Styles.SubtitleStyleKey] = LabelStyle(16);
            dictionary[Device.Styles.BodyStyleKey] = LabelStyle(14);
            dictionary[Device.Styles.CaptionStyleKey] = LabelStyle(12);
            dictionary[Device.Styles.ListItemTextStyleKey] = LabelStyle(16);
            dictionary[Device.Styles.ListItemDetailTextStyleKey] = LabelStyle(14);
            return dictionary;
        }

        static Style LabelStyle(double size)
        {
            var style = new Style(typeof(Label));
            style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = size });
            return style;
        }
    }

    /// <summary>Keeps Application.Properties in a file of the device folder between starts.</summary>
    sealed class HostDeserializer : IDeserializer
    {
        readonly string file;

        public HostDeserializer(string file)
        {
            this.file = file;
        }

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            IDictionary<string, object> result = new Dictionary<string, object>();
            try
            {
                if (File.Exists(file))
                {
                    using (var stream = File.OpenRead(file))
                        result = (IDictionary<string, object>)new DataContractSerializer(typeof(Dictionary<string, object>)).ReadObject(stream);
                }
            }
            catch (Exception)
            {
                // A damaged file counts as no saved properties, as on the phone.
            }
            return Task.FromResult(result);
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            using (var stream = File.Create(file))
                new DataContractSerializer(typeof(Dictionary<string, object>)).WriteObject(stream, new Dictionary<string, object>(properties));
            return Task.CompletedTask;
        }
    }

    /// <summary>The app's isolated store (used by Forms' image cache), on a folder.</summary>
    sealed class FolderStore : IIsolatedStorageFile
    {
        readonly string root;

        public FolderStore(string root)
        {
            this.root = root;
            Directory.CreateDirectory(root);
        }

        string Full(string path) => Path.Combine(root, path.TrimStart('/', '\\'));

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(Full(path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }
}
