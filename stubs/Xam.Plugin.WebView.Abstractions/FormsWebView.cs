// Stand-in for the Xam.Plugin.WebView package (its Abstractions assembly) and the phone's browser engine:
// it loads pages over HTTP with the registered headers, keeps the history that GoBack walks and raises the
// plugin's events on the main thread. It has no JavaScript engine: scripts are printed, and the phone
// stand-in (stubs/Phone) delivers a page's calls of the registered callbacks through InvokeCallback.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Xam.Plugin.WebView.Abstractions.Delegates;
using Xam.Plugin.WebView.Abstractions.Enumerations;
using Xamarin.Forms;

namespace Xam.Plugin.WebView.Abstractions.Enumerations
{
    public enum WebViewContentType { Internet, LocalFile, StringData }
}

namespace Xam.Plugin.WebView.Abstractions.Delegates
{
    /// <summary>
    /// Empty here, so handlers of OnNavigationStarted get no address and cannot cancel a load,
    /// unlike the plugin's class, which carries the Uri and a Cancel flag.
    /// </summary>
    public class DecisionHandlerDelegate
    {
    }
}

namespace Xam.Plugin.WebView.Abstractions
{
    public class FormsWebView : View
    {
        static readonly HttpClient mHttpClient = new HttpClient();
        static readonly Dictionary<string, Action<string>> mGlobalCallbacks = new Dictionary<string, Action<string>>();
        readonly Dictionary<string, Action<string>> mLocalCallbacks = new Dictionary<string, Action<string>>();
        readonly List<string> mHistory = new List<string>();
        bool mIsGoingBack;
        int mLoadCount;

        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(string), typeof(FormsWebView), null,
            propertyChanged: (view, oldValue, newValue) => ((FormsWebView)view).Load((string)newValue));

        public string Source { get => (string)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public string BaseUrl { get; set; }
        public WebViewContentType ContentType { get; set; }
        public bool EnableGlobalCallbacks { get; set; }
        public bool EnableGlobalHeaders { get; set; }

        public static Dictionary<string, string> GlobalRegisteredHeaders { get; } = new Dictionary<string, string>();
        public Dictionary<string, string> LocalRegisteredHeaders { get; } = new Dictionary<string, string>();

        public event EventHandler<DecisionHandlerDelegate> OnNavigationStarted;
        public event EventHandler<string> OnNavigationCompleted;
        public event EventHandler OnContentLoaded;
        public event EventHandler<int> OnNavigationError;

        public static void AddGlobalCallback(string functionName, Action<string> action)
        {
            lock (mGlobalCallbacks)
                mGlobalCallbacks[functionName] = action;
        }

        public void AddLocalCallback(string functionName, Action<string> action) => mLocalCallbacks[functionName] = action;

        public void RemoveAllLocalCallbacks() => mLocalCallbacks.Clear();

        /// <summary>The page calls a callback: a local one first, then a global one where they are enabled.</summary>
        public bool InvokeCallback(string functionName, string data)
        {
            Action<string> action;
            lock (mGlobalCallbacks)
            {
                if (!mLocalCallbacks.TryGetValue(functionName, out action) && EnableGlobalCallbacks)
                    mGlobalCallbacks.TryGetValue(functionName, out action);
            }
            action?.Invoke(data);
            return action != null;
        }

        public bool CanGoBack => mHistory.Count > 1;

        public void Refresh() => Load(Source);

        public void GoBack()
        {
            if (mHistory.Count < 2)
                return;
            mHistory.RemoveAt(mHistory.Count - 1);
            mIsGoingBack = true;
            Source = mHistory[mHistory.Count - 1];
            mIsGoingBack = false;
        }

        public Task<string> InjectJavascriptAsync(string js)
        {
            Console.WriteLine($"[web] script: {js}");
            // Always gives an empty string, whereas the plugin returns what the script evaluates
            // to in the page.
            return Task.FromResult(string.Empty);
        }

        async void Load(string url)
        {
            if (string.IsNullOrEmpty(url))
                return;
            int load = ++mLoadCount;
            OnNavigationStarted?.Invoke(this, new DecisionHandlerDelegate());
            if (!mIsGoingBack && (mHistory.Count == 0 || mHistory[mHistory.Count - 1] != url))
                mHistory.Add(url);
            Console.WriteLine($"[web] loading {url}");

            int error = 0;
            try
            {
                // ContentType and BaseUrl are ignored, so every Source is fetched as a web
                // address; the plugin loads LocalFile and StringData content without an HTTP
                // request.
                var request = new HttpRequestMessage(HttpMethod.Get, url);
                var headers = new Dictionary<string, string>(LocalRegisteredHeaders);
                if (EnableGlobalHeaders)
                    foreach (var header in GlobalRegisteredHeaders)
                        headers[header.Key] = header.Value;
                foreach (var header in headers)
                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                using (var response = await mHttpClient.SendAsync(request))
                    error = response.IsSuccessStatusCode ? 0 : (int)response.StatusCode;
            }
            catch (Exception exc)
            {
                Console.WriteLine($"[web] {exc.Message}");
                error = -1;
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                // A later load has taken this one's place.
                if (load != mLoadCount)
                    return;
                if (error != 0)
                {
                    Console.WriteLine($"[web] error {error}: {url}");
                    OnNavigationError?.Invoke(this, error);
                    return;
                }
                Console.WriteLine($"[web] loaded {url}");
                OnNavigationCompleted?.Invoke(this, url);
                OnContentLoaded?.Invoke(this, EventArgs.Empty);
            });
        }
    }
}
