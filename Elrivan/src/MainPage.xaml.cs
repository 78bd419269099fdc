/*
 * Hosts the app's main page. It links MainLayout to a page-callback manager and a push-message
 * manager, and decides what MainLayout shows in response to login, logout, registration, document,
 * connectivity and push-notification events. mNoConnection holds the NoInternetConnection page
 * this class pushed while offline, and it is cleared when internet returns. A push-notification
 * URL is either loaded at once through OnPush_SetUrl or stored on the push manager.
 */
using Plugin.FacebookClient;
using Plugin.FirebasePushNotification;
using Elrivan.Extension;
using static Elrivan.Extension.Enums;
using Elrivan.WebAPI;
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Elrivan
{
    public partial class MainPage : ContentPage
    {
        private PageCallbackMgr mPageCallbackMgr;
        private PushMessageMgr mPushMessageMgr;
        /// <summary>
        /// Set while an offline page pushed here is outstanding. The connectivity handler uses it
        /// to push at most one such page and to know whether there is one to pop.
        /// </summary>
        private NoInternetConnection mNoConnection;

        public MainPage()
        {
            LoadingAnimation.Show("Alkalmazás indítása...");

            // On the offline start path the loading animation is hidden right after the offline
            // page is pushed.
            if (!IsOnline())
            {
                mNoConnection = new NoInternetConnection();
                this.Navigation.PushAsync(mNoConnection, true);
                LoadingAnimation.Hide();
            }
            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;

            // MainLayout is assigned by InitializeComponent, so every MainLayout call below must
            // come after this line.
            InitializeComponent();

            mPageCallbackMgr = new PageCallbackMgr();
            mPushMessageMgr = new PushMessageMgr();

            MainLayout.SetPageCallbackMgr(mPageCallbackMgr);
            MainLayout.SetPushMgr(mPushMessageMgr);
            MainLayout.ActivePageLoaded += PageLoaded;

            mPageCallbackMgr.OnRegistrationSucces += MPageCallbackMgr_OnRegistrationSucces;
            mPageCallbackMgr.OnLogedin += MPageCallbackMgr_OnLogin;
            mPageCallbackMgr.OnLogout += MPageCallbackMgr_OnLogout;
            mPageCallbackMgr.OnShowDocument += MPageCallbackMgr_OnShowDocument;
            mPageCallbackMgr.OnRegistrationFinish += MPageCallbackMgr_OnRegistrationFinished;
   

            CrossFirebasePushNotification.Current.OnNotificationOpened += OnFirebaseNotificationOpened;
        }

        void OnFirebaseNotificationOpened(object source, FirebasePushNotificationResponseEventArgs e)
        {
            System.Console.WriteLine("*******[OnFirebaseNotificationOpened]********");
            // Logs every data entry. A value that is not a string prints as empty, because the
            // as-cast yields null.
            foreach (string key in e.Data.Keys)
            {
                object outValue = "";
                e.Data.TryGetValue(key, out outValue);
                System.Console.WriteLine("Key - " + key + " | value - " + (outValue as String));
            }
           
            if (e.Data.ContainsKey("url"))
            {
                var url = e.Data["url"].ToString();
                // A missing or empty url ends handling here, so OnPush_SetUrl never receives an
                // empty value from this path.
                if (string.IsNullOrEmpty(url))
                    return;
                try
                {
                    // The link is loaded at once only when there is internet and an auto-login
                    // hash exists. Otherwise the whole notification is kept on the push manager as
                    // LastExternalPush.
                    if (Connectivity.NetworkAccess == NetworkAccess.Internet && !string.IsNullOrEmpty(APIMgr.AutoLoginHash))
                    {
                        OnPush_SetUrl(url);
                    }
                    else
                    {
                        mPushMessageMgr.LastExternalPush = e;
                    }
                }
                catch (Exception exp)
                {
                    CrashRiport.SendRiportAsync(exp,
                        " [Current_OnNotificationOpened] url: " + url + " ");
                }
            }
        }

        private async void MPageCallbackMgr_OnShowDocument(object sender, PDFFile e)
        {
            // A null URL from TermsMgr means nothing is shown. Otherwise the page push happens on
            // the main thread.
            string url = await TermsMgr.GetTermUrlAsync(e);
            if (url != null)
                Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
               await ShowTerms(url));

        }

        private async Task ShowTerms(string url)
        {
            try
            {
                // Any URL containing ".html" opens in a SupportPage. Otherwise the URL is treated
                // as a local file path and opened as a PDF through the launcher only if that file
                // exists. Anything else is silently ignored.
                if (url.Contains(".html"))
                    await Navigation.PushAsync(new SupportPage(url));
                else if (File.Exists(url))
                    await Launcher.OpenAsync(new OpenFileRequest()
                    {
                        File = new ReadOnlyFile(file: url, contentType: "application/pdf"),
                    });
            }
            catch (Exception exc)
            {
                CrashRiport.SendRiportAsync(exc, 
                    " [ShowTerms MainPage] url: " + url + " ");
                await DisplayAlert("Hiba", "Hiba történt az adatok megjelenítésekor\r\n" + exc.Message, "Ok");
            }
        }

        /// <summary>
        /// When internet returns, the handler pops the offline page unless NoInternetConnection
        /// reports it already handled that, then clears mNoConnection and reloads content. When
        /// internet is lost, it pushes a single offline page.
        /// </summary>
        private void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            try
            {
                if (e.NetworkAccess == NetworkAccess.Internet)
                {
                    // Without an outstanding offline page there is nothing to recover, so no
                    // reload happens.
                    if (mNoConnection == null)
                        return;
                    if (!NoInternetConnection.IsOnlineHeandled)
                        mNoConnection?.Navigation.PopAsync(true);
                    mNoConnection = null;
                    // While the app is asleep, only the offline page is dismissed and content is
                    // not reloaded.
                    if (App.Sleeped)
                        return;
                    // A pending push message takes priority over a plain refresh of the current
                    // content.
                    if (mPushMessageMgr.HaveMassege)
                        OnPush_SetUrl(string.Empty);
                    else
                        MainLayout.RefreshContent();
                }
                else
                {
                    if (mNoConnection != null)
                        return;
                    mNoConnection = new NoInternetConnection();
                    this.Navigation.PushAsync(mNoConnection, true);
                }
            }
            catch (Exception exc) 
            {
                CrashRiport.SendRiportAsync(exc, 
                    $" [Connectivity_ConnectivityChanged] url: {e} ");
            }
        }

        private void MPageCallbackMgr_OnRegistrationFinished(object sender, EventArgs e)
        {
            LoadingAnimation.Hide();
        }

        private void MPageCallbackMgr_OnLogout(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() => 
            {
                // Logout resets MainLayout to the home page link from PageLinks, on the main
                // thread.
                MainLayout.SetPageContent(PageType.Home, PageLinks.GetPageLink(PageType.Home));
            });
        }

        private void MPageCallbackMgr_OnLogin(object sender, LoginResult e)
        {
            LoadingAnimation.Hide();
            System.Console.WriteLine("Firebase Push Token -> " + CrossFirebasePushNotification.Current.Token);
        }

        private void MPageCallbackMgr_OnRegistrationSucces(object sender, LoginResult e)
        {
            // Registration success loads the NewUrl carried in the login result as the home
            // content.
            Device.BeginInvokeOnMainThread(() => MainLayout.SetPageContent(PageType.Home, e.NewUrl));
            LoadingAnimation.Hide();
        }

        private void PageLoaded(object sender, EventArgs e)
        {
            // Unsubscribing first means the remeasure runs only for the first page load.
            MainLayout.ActivePageLoaded -= PageLoaded;
            InvalidateMeasure();
        }

        public void InLoginReques()
        {
        }
        public void InLoginFinished()
        {
        }

        public void InLoginCanceld()
        {
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back press, so navigation stays inside
            // MainLayout instead of leaving this page.
            MainLayout.GoBack();
            return true;
        }

        public async void OnPush_SetUrl(string newUrl)
        {
            // Replaces the fixed site origin with PageLinks.Prefix; text without that origin
            // passes through unchanged.
            var url = newUrl.Replace("https://www.datingsite.example", PageLinks.Prefix);
            await Device.InvokeOnMainThreadAsync(() => MainLayout.SetPageContent(PageType.Home, url));
        }

        private bool IsOnline()
        {
            NetworkAccess networkInfo = Connectivity.NetworkAccess;
            return networkInfo == NetworkAccess.Internet;
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(()=>
            { MainLayout.SetPageContent(PageType.Home, "http://dev.example/test/delSession"); });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (Device.RuntimePlatform == Device.iOS)
            {
                var padding = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(On<iOS>());
                // Keeps the bottom padding at 0 when there is no bottom inset and caps it at 20
                // otherwise; for example, an inset of 34 becomes 20.
                padding.Bottom = padding.Bottom == 0 ? 0 : 20;
                this.Padding = padding;
            }
        }
    }
}
