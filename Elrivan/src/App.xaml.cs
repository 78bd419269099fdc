/*
 * Tracks whether the app is sleeping and routes incoming app links for the site's host. OnSleep
 * and OnResume flip a static flag. OnAppLinkRequestReceived filters links by host and hands them
 * to ProcessUri, which unwraps "/track" redirect links and sends password-reset links to a
 * SupportPage from login screens. Any other link is forwarded through SetLink to a MainPage's
 * OnPush_SetUrl. Failures are sent to CrashRiport instead of being rethrown.
 */
using System;
using System.Web;
using Elrivan.Extension;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elrivan
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        /// <summary>
        /// Static and public, so it can be read without an App instance; it is true between OnSleep
        /// and the next OnResume.
        /// </summary>
        public static bool Sleeped = false;

        public App()
        {
            InitializeComponent();
            // The later link handling casts Application.Current.MainPage to NavigationPage, which
            // relies on this root.
            MainPage = new NavigationPage(new MainPage()) { BarBackgroundColor = Color.FromHex("#ECECEC") };
        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
            Sleeped = true;
        }

        protected override void OnResume()
        {
            Sleeped = false;
        }

        protected override void OnAppLinkRequestReceived(Uri uri)
        {
            base.OnAppLinkRequestReceived(uri);
            try
            {
                // The host is lowercased before comparing, so any casing matches; links to other
                // hosts are ignored.
                if (uri.Host.ToLower() == "www.datingsite.example" && uri.Segments != null)
                {
                    ProcessUri(uri);
                }
            }
            catch (Exception e)
            {
                CrashRiport.SendRiportAsync(e, $" [OnAppLinkRequestReceived]: {uri.AbsoluteUri} - MainPage: {(Application.Current.MainPage as NavigationPage).CurrentPage} ");
            }
        }

        /// <summary>
        /// As async void it is not awaited, so only exceptions thrown before its first await reach
        /// the caller's catch.
        /// </summary>
        private async void ProcessUri(Uri uri)
        {
            string absolutePath = uri.PathAndQuery;
            // track cas emailek uzenete
            if (absolutePath.StartsWith("/track"))
            {
                var query = HttpUtility.ParseQueryString(uri.Query);
                // ParseQueryString URL-decodes the "url" parameter; if it is missing or not
                // absolute, the link is silently dropped.
                if (!Uri.TryCreate(query.Get("url"), UriKind.Absolute, out Uri newUri))
                    return;
                // Same-host targets stay in the app and any other host opens in a browser.
                if (newUri.Host.ToLower() == "www.datingsite.example" && uri.Segments != null)
                {
                    SetLink(newUri);
                }
                else
                {
                    await OpenBrowser(newUri);
                }
            }
            // Jelszó Visszaállítás
            else if (uri.AbsoluteUri.Contains("uj-jelszo"))
            {
                // Ignoring the link while a SupportPage is showing keeps a second one from being
                // pushed.
                if ((Application.Current.MainPage as NavigationPage).CurrentPage is SupportPage) return;
                // The site origin is swapped for PageLinks.Prefix before the address reaches
                // SupportPage.
                if ((Application.Current.MainPage as NavigationPage).CurrentPage is LoginSelectorPage || (Application.Current.MainPage as NavigationPage).CurrentPage is LoginPage)
                    await (Application.Current.MainPage).Navigation.PushAsync(new SupportPage(uri.AbsoluteUri.Replace("https://www.datingsite.example", PageLinks.Prefix)));
                else
                    SetLink(uri);
            }
            else
            {
                SetLink(uri);
            }
        }

        private void SetLink(Uri uri)
        {
            // Ahol a listaoldalak jelennek meg (regisztrálás s login nélkül)
            if (MainPage is MainPage)
            {
                (MainPage as MainPage).OnPush_SetUrl(uri.AbsoluteUri);
            }
            else
            {
                // ha login page vagy regisztrációs. Itt abban az esetbe ha rámennek az értesítésre
                // ha rábök akkor visszalep az app, és jelszó elfelejtésnél is. Ezért jobb ez így.
                var cp = (Application.Current.MainPage as NavigationPage).CurrentPage as MainPage;
                // If the current page is not a MainPage, the null-conditional call drops the link.
                cp?.OnPush_SetUrl(uri.AbsoluteUri);
            }
        }

        private async System.Threading.Tasks.Task OpenBrowser(Uri uri)
        {
            try
            {
                await Xamarin.Essentials.Browser.OpenAsync(uri, Xamarin.Essentials.BrowserLaunchMode.SystemPreferred);
            }
            catch (Exception ex)
            {
                // Errors are reported and logged rather than rethrown, so a failed browser launch
                // does not end the link handling.
                CrashRiport.SendRiportAsync(ex, " [OpenBrowser] url: " + uri.AbsoluteUri + " ");
                // An unexpected error occured. No browser may be installed on the device.
                Console.WriteLine("Exception -> " + ex.Message);
            }
        }
    }
}
