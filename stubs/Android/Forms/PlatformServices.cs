// Stands in for the Xamarin.Forms Android platform services (IPlatformServices, Ticker, DeviceInfo, system resources).
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.StandIn;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    class AndroidPlatformServices : IPlatformServices
    {
        static readonly HttpClient ihttp = new HttpClient();

        public bool IsInvokeRequired => !MainLoop.IsMainThread;
        public string RuntimePlatform => Device.Android;
        public OSAppTheme RequestedTheme => Phone.Night ? OSAppTheme.Dark : OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => MainLoop.Post(action);

        public Ticker CreateTicker() => new AndroidTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            var sb = new StringBuilder();
            foreach (byte b in MD5.HashData(Encoding.UTF8.GetBytes(input))) sb.Append(b.ToString("x2"));
            return sb.ToString();
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 18;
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

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => ihttp.GetStreamAsync(uri, cancellationToken);

        /// <summary>
        /// Throws in this stub, where Xamarin.Forms on Android returns an isolated store for the
        /// app.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("no isolated storage on the stand-in");

        public void OpenUriAction(Uri uri)
        {
            var intent = new global::Android.Content.Intent(global::Android.Content.Intent.ActionView);
            intent.SetData(global::Android.Net.Uri.Parse(uri.ToString()));
            FormsPlatform.Context.StartActivity(intent);
        }

        /// <summary>Calls callback on the main thread after each interval until it returns false.</summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer t = null;
            t = new Timer(_ => MainLoop.Post(() =>
            {
                if (callback()) t.Change(interval, Timeout.InfiniteTimeSpan);
                else t.Dispose();
            }), null, interval, Timeout.InfiniteTimeSpan);
        }

        public void QuitApplication() => Environment.Exit(0);

        /// <summary>A rough measure: 8 units a character, 20 a line.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            string ls_text = (view as Label)?.Text ?? (view as Button)?.Text ?? (view as Entry)?.Text ?? "";
            double w = Math.Min(Math.Max(ls_text.Length * 8, 40), double.IsInfinity(widthConstraint) ? 10000 : widthConstraint);
            // Android's platform services measure the native view; here only Label, Button or
            // Entry text counts, so any other view, or no text, gets 40 x 20.
            return new SizeRequest(new Size(w, 20 * (1 + Math.Floor(ls_text.Length * 8 / Math.Max(w, 1)))));
        }
    }

    /// <summary>Animation ticks every 16 ms on the main thread while Xamarin.Forms animates.</summary>
    class AndroidTicker : Ticker
    {
        Timer itimer;
        protected override void EnableTimer() => itimer = new Timer(_ => MainLoop.Post(() => SendSignals(16)), null, 16, 16);
        protected override void DisableTimer() { itimer?.Dispose(); itimer = null; }
    }

    /// <summary>The screen: a phone in portrait (411 x 731), a tablet in landscape (1280 x 800).</summary>
    class AndroidDeviceInfo : DeviceInfo
    {
        public AndroidDeviceInfo() { CurrentOrientation = FormsPlatform.Tablet ? DeviceOrientation.Landscape : DeviceOrientation.Portrait; }
        public override Size ScaledScreenSize => FormsPlatform.Tablet ? new Size(1280, 800) : new Size(411, 731);
        public override double ScalingFactor => FormsPlatform.Tablet ? 2 : 2.625;
        public override Size PixelScreenSize => new Size(ScaledScreenSize.Width * ScalingFactor, ScaledScreenSize.Height * ScalingFactor);
    }

    class SystemResourcesProvider : ISystemResourcesProvider
    {
        /// <summary>
        /// Returns an empty dictionary here, so Device.Styles keys such as TitleStyle stay
        /// unresolved, whereas Xamarin.Forms on Android fills them from platform text styles.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
