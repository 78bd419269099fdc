/*
 * Shows a support web page in a web view and links two named JavaScript callbacks to native code.
 * When the page calls GetSystemInfo, the app serializes an AppInfo carrying the passed form value
 * and sends it back by calling the page's SetSystemInfo function. When the page calls RemoteLogin,
 * the app pops this page off the navigation stack. The back button steps through the web view's
 * history first.
 */
using Elrivan.Extension;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xam.Plugin.WebView.Abstractions;
using Newtonsoft.Json;
using System.Threading.Tasks;

namespace Elrivan
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SupportPage : ContentPage
    {
        public SupportPage(string url)
        {
            InitializeComponent();
            // Recolours the bar of the app's root NavigationPage, so the change affects the whole
            // navigation stack and not only this page.
            NavigationPage np = Application.Current.MainPage as NavigationPage;
            np.BarBackgroundColor = Color.FromHex("#FFFFFF");
            np.BarTextColor = Color.Black;
            supportWebView.Source = url;
            supportWebView.AddLocalCallback("GetSystemInfo", text => GetSystemInfo(text));
            supportWebView.AddLocalCallback("RemoteLogin", text => RemoteLogin(text));
        }

        /// <summary>
        /// Drops both bridge callbacks when the page is finalized.
        /// </summary>
        ~SupportPage()
        {
            supportWebView.RemoveAllLocalCallbacks();
        }

        async void ForceClose()
        {
            await Navigation.PopAsync();
        }

        protected override Boolean OnBackButtonPressed()
        {
            // Back navigates within the web view's history. Returning true stops the system from
            // popping this page, which it does once no history is left.
            if (!supportWebView.CanGoBack)
                return base.OnBackButtonPressed();
            supportWebView.GoBack();
            return true;
        }

        public void GetSystemInfo(string form)
        {
            AppInfo appInfo = new AppInfo();
            appInfo.form = form;
            string json = JsonConvert.SerializeObject(appInfo);
            string retVal = "";
            Task.Run(async () => {
                // The JSON text is escaped as a single-quoted literal, so the page gets it as a
                // string argument. The task is not awaited, so GetSystemInfo returns before the
                // injection ends and the result is only logged.
                retVal = await supportWebView.InjectJavascriptAsync("SetSystemInfo(" + JsonConvert.ToString(json, '\'') + ");");
                System.Console.WriteLine("[GetSystemInfo]: " + retVal);
            });
        }

        private void RemoteLogin(string clearAutologinHash)
        {
            // The pop is queued on the UI thread, where Xamarin.Forms navigation has to run.
            Device.BeginInvokeOnMainThread(() => {
                ForceClose();
            });
        }
    }
}
