// Part of the phone stand-in: what a Xamarin.Forms platform head gives the shared code on a phone
// (Device.PlatformServices and the system resources), here on this machine.
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Elrivan.Phone
{
    class PhonePlatform : IPlatformServices
    {
        static readonly HttpClient mHttpClient = new HttpClient();
        readonly MainThread mMainThread;

        public PhonePlatform(MainThread mainThread, string runtimePlatform)
        {
            mMainThread = mainThread;
            RuntimePlatform = runtimePlatform;
        }

        public string RuntimePlatform { get; }
        public bool IsInvokeRequired => !mMainThread.IsCurrent;
        /// <summary>
        /// Always Light in this stub, where a real head reports the system theme.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => mMainThread.Enqueue(action);

        public Ticker CreateTicker() => new PhoneTicker(mMainThread);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(input))).Replace("-", "").ToLowerInvariant();
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: case NamedSize.Caption: return 12;
                case NamedSize.Medium: case NamedSize.Body: return 16;
                case NamedSize.Large: return 20;
                case NamedSize.Subtitle: return 18;
                case NamedSize.Title: return 22;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        /// <summary>
        /// The cancellation token is ignored here and never reaches the request.
        /// </summary>
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => mHttpClient.GetStreamAsync(uri);

        /// <summary>
        /// Throws in this stub, where a real head gives the app's isolated storage.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

        public void OpenUriAction(Uri uri) => Console.WriteLine($"[browser] opens {uri.AbsoluteUri}");

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => mMainThread.Enqueue(() =>
            {
                if (!callback())
                    timer.Dispose();
            }), null, interval, interval);
        }

        public void QuitApplication() => Console.WriteLine("[phone] the app quits");

        /// <summary>
        /// Every native size is 0 by 0 here, where a real head measures the view.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(0, 0));

        class PhoneTicker : Ticker
        {
            readonly MainThread mMainThread;
            Timer mTimer;

            public PhoneTicker(MainThread mainThread) => mMainThread = mainThread;

            protected override void EnableTimer() => mTimer = new Timer(_ => mMainThread.Enqueue(() => SendSignals()), null, 16, 16);

            protected override void DisableTimer() => mTimer?.Dispose();
        }
    }

    class PhoneResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
