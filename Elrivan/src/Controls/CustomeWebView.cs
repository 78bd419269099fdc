/*
 * Wraps the plugin's web view so that each instance loads the page for its ViewType, sends an
 * ApiKey header and reports its load state. Setting ViewType looks up the address in PageLinks and
 * assigns it to both Source and BaseUrl, which starts navigation. The content-loaded and
 * navigation-completed events make the view visible and hide the shared LoadingAnimation overlay,
 * and a navigation error stores its code before hiding it. On Android each construction also
 * starts a background check that saves the install referrer into app preferences shared by all
 * instances, until the referrer has been read or the referrer client reports an error.
 */
using Elrivan.Extension;
using System;
using System.Threading.Tasks;
using Xam.Plugin.WebView.Abstractions;
using Xam.Plugin.WebView.Abstractions.Delegates;
using Xam.Plugin.WebView.Abstractions.Enumerations;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace Elrivan.Controls
{
    public class CustomeWebView : FormsWebView
    {
        #region Fields -----------------------------------------------------------------------------------------
        private Enums.PageType mViewType;
        #endregion

        #region Properties -------------------------------------------------------------------------------------
        public string CurrentUrl { get; set; }
        /// <summary>
        /// Raises the change before navigating; a type PageLinks has no case for yields an empty
        /// address, which is assigned to Source and BaseUrl as it is.
        /// </summary>
        public       Enums.PageType ViewType { 
                        get {
                            return mViewType;
                        }
                        set {
                            mViewType = value;
                            this.OnPropertyChanged(nameof(this.ViewType));
                            Source = BaseUrl = PageLinks.GetPageLink(value);
                        }
                    }
        /// <summary>
        /// Kept in app preferences rather than per instance, so it survives restarts; it reads true
        /// until GetInstallReferrer clears it.
        /// </summary>
        public static bool FirstInstall {
            set {
                Preferences.Set(nameof(FirstInstall), value);
            }
            get => Preferences.Get(nameof(FirstInstall), true);
        }
        /// <summary>
        /// Stays empty until the install referrer has been read on Android.
        /// </summary>
        public static string ReferrerUrl {
            set {
                Preferences.Set(nameof(ReferrerUrl), value);
            }
            get => Preferences.Get(nameof(ReferrerUrl), string.Empty);
        }
        /// <summary>
        /// Holds the code of the last navigation error and stays 0 until one is reported.
        /// </summary>
        public int LoadingErrorCode {
            set;
            get;
        } = 0;
        #endregion
        #region Constructor ------------------------------------------------------------------------------------
        public CustomeWebView()
        {
            ContentType = WebViewContentType.Internet;

            EnableGlobalCallbacks = true;

            EnableGlobalHeaders = true;

            // Checked first so that building a second view doesn't add the same key to the static
            // global headers again.
            if (!GlobalRegisteredHeaders.ContainsKey("ApiKey"))
                GlobalRegisteredHeaders.Add("ApiKey", "YOUR_API_KEY");

            if (!LocalRegisteredHeaders.ContainsKey("ApiKey"))
                LocalRegisteredHeaders.Add("ApiKey", "YOUR_API_KEY");

            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.Fill;

            OnNavigationStarted += CustomeWebView_OnNavigationStarted;
            OnNavigationCompleted += CustomeWebView_OnNavigationCompleted;
            OnContentLoaded += CustomeWebView_OnContentLoaded;
            OnNavigationError += CustomeWebView_OnNavigationError;

            // The referrer lookup blocks while it polls, so it runs on a thread-pool thread
            // instead of holding up construction.
            if(Device.RuntimePlatform== Device.Android)
                Task.Run(() => GetInstallReferrer());
        }
        #endregion

        #region Other Methods ----------------------------------------------------------------------------------
        private void CustomeWebView_OnNavigationError(object sender, int e)
        {
            LoadingErrorCode = e;
            LoadingAnimation.Hide();
        }

        /// <summary>
        /// Polls the platform service every 500 ms for as long as it reports the request
        /// unfinished. A client error and a stored referrer both clear FirstInstall, but an
        /// exception leaves it set, so the next Android construction tries again.
        /// </summary>
        void GetInstallReferrer()
        {
            if (!FirstInstall) return;
            try
            {
                while (!DependencyService.Get<IDependencyInstallReferrerService>().RequestFinished())
                {
                    System.Threading.Thread.Sleep(500);
                }

                if (DependencyService.Get<IDependencyInstallReferrerService>().ReferrerClientError())
                {
                    CrashRiport.SendRiportAsync($" ReferrerClientError! ", $" Client Error: '{DependencyService.Get<IDependencyInstallReferrerService>().ReferrerClientErrorMessage()}' ");
                    // Cleared on a client error too, so later Android starts don't wait on the
                    // referrer service again.
                    FirstInstall = false;
                    return;
                }
                ReferrerUrl = DependencyService.Get<IDependencyInstallReferrerService>().GetReferrerUrl();
                FirstInstall = false;
            }
            catch(Exception exc)
            {
                CrashRiport.SendRiportAsync(exc, $" GetInstallReferrer Error! ");
            }
        }

        /// <summary>
        /// Calls the page's appContentLoaded function once content is in; even if that injection
        /// fails, the view is still shown and the overlay hidden afterwards.
        /// </summary>
        private async void CustomeWebView_OnContentLoaded(object sender, EventArgs e)
        {
            try
            {
                await InjectJavascriptAsync("appContentLoaded();");
                System.Console.WriteLine($"[CustomeWebView] -> OnContentLoaded Called - Url: {Source}");
            }
            catch(Exception exc)
            {
                CrashRiport.SendRiportAsync(exc, $" [CustomeWebView_OnContentLoaded] - Url: {Source}");
                System.Console.WriteLine(exc.ToString());
            }

            IsVisible = true;
            LoadingAnimation.Hide();
        }

        //Start Webview work request
        private void CustomeWebView_OnNavigationStarted(object sender, DecisionHandlerDelegate e)
        {

        }

        //Webview Navigation is complete
        private void CustomeWebView_OnNavigationCompleted(object sender, string e)
        {
            // CurrentUrl is updated only while there is internet access, so it keeps the last URL
            // reached while online.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                CurrentUrl = e;

            IsVisible = true;
            LoadingAnimation.Hide();
        }
        #endregion
    }
}
