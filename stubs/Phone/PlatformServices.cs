// Stands in for the platform's Device.PlatformServices and ISystemResourcesProvider, which a
// phone's Forms.Init would set: the main thread, timers, named sizes, hashes and downloads work;
// nothing is drawn, so views measure as empty.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace StandIn
{
    sealed class PlatformServices : IPlatformServices
    {
        static readonly HttpClient http = new HttpClient();

        readonly MainThread main;
        readonly Action quit;
        readonly HashSet<Timer> timers = new HashSet<Timer>();

        public PlatformServices(MainThread main, Action quit)
        {
            this.main = main;
            this.quit = quit;
        }

        public bool IsInvokeRequired => !main.IsCurrent;

        /// <summary>
        /// The theme is fixed at Light in this stub, where a real platform reports the phone's own
        /// setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => main.Post(action);

        public Ticker CreateTicker() => new MainThreadTicker(main);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return Convert.ToHexString(md5.ComputeHash(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Header: return 14;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Caption: return 12;
                default: return 16;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) =>
            http.GetStreamAsync(uri, cancellationToken);

        public IIsolatedStorageFile GetUserStoreForApplication() =>
            throw new NotSupportedException("The stand-in phone has no image cache: nothing loads images without a renderer.");

        public void OpenUriAction(Uri uri) => Xamarin.Essentials.Launcher.OpenAsync(uri);

        /// <summary>
        /// Calls back on the main thread after each interval for as long as the callback returns true.
        /// </summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => main.Post(() =>
            {
                if (callback())
                {
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                    return;
                }
                lock (timers) timers.Remove(timer);
                timer.Dispose();
            }));
            lock (timers) timers.Add(timer);
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        public void QuitApplication() => quit();

        /// <summary>
        /// Every view measures as zero size in this stub, where a real platform measures the native
        /// view it has drawn.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(Size.Zero);

        /// <summary>
        /// Animation frames, about 60 a second, on the main thread.
        /// </summary>
        sealed class MainThreadTicker : Ticker
        {
            readonly MainThread main;
            Timer timer;

            public MainThreadTicker(MainThread main)
            {
                this.main = main;
            }

            protected override void EnableTimer()
            {
                timer = new Timer(_ => main.Post(() => SendSignals()), null, 16, 16);
            }

            protected override void DisableTimer()
            {
                timer?.Dispose();
                timer = null;
            }
        }
    }

    sealed class SystemResourcesProvider : ISystemResourcesProvider
    {
        /// <summary>
        /// This stub gives an empty dictionary, where a real platform fills it with the system
        /// styles that Device.Styles keys refer to.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
