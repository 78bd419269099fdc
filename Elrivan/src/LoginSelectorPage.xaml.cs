using System;
using Elrivan.Extension;
using static Elrivan.Extension.Enums;
using Elrivan.WebAPI;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elrivan
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginSelectorPage : ContentPage
    {

        /// <summary>
        /// Runs the login and registration flows; this page forwards its two success events and
        /// then closes itself.
        /// </summary>
        readonly LoginMgr mLoginMgr;
        public event EventHandler<LoginResult> OnRegistrationSucces;
        public event EventHandler<LoginResult> OnLogedIn;

        public LoginSelectorPage()
        {
            // The static flag is set before anything else so the page counts as open during
            // construction; ForceClose clears it again.
            IsRunning = true;
            InitializeComponent();
            // Terms are prepared in the background without awaiting; the tap handlers later ask
            // TermsMgr for a URL and show nothing if it returns null.
            _ = System.Threading.Tasks.Task.Run(TermsMgr.PrepairTerms);
            mLoginMgr = new LoginMgr();
            // Both success paths raise this page's matching event and then pop the page.
            mLoginMgr.OnLogedIn += MLoginMgr_OnLogedIn;
            mLoginMgr.OnRegistrationSucces += MLoginMgr_OnRegistrationSucces;
            LoadingAnimation.Hide();
        }

        private void MLoginMgr_OnRegistrationSucces(object sender, LoginResult e)
        {
            // Listeners get the result before the page is popped, with this page as the sender
            // instead of the manager.
            OnRegistrationSucces?.Invoke(this, e);
            ForceClose();
        }

        private void MLoginMgr_OnLogedIn(object sender, LoginResult e)
        {
            OnLogedIn?.Invoke(this, e);
            ForceClose();
        }

        private void LoginButton_Clicked(object sender, EventArgs e)
        {
            // The flow is pushed onto the main page's navigation stack, not this page's own.
            mLoginMgr.LoginStart(Application.Current.MainPage.Navigation);
        }

        private void RegButton_Clicked(object sender, EventArgs e)
        {
            mLoginMgr.RegistrationStart(Application.Current.MainPage.Navigation);
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true swallows the hardware back button, so the page closes only after a
            // login or registration result.
            return true;
        }

        private void ugyfelszolgalatTap_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new SupportPage(PageLinks.GetPageLink(PageType.Help)));
        }

        private async void adatvedelemTap_Tapped(object sender, EventArgs e)
        {
            string url = await TermsMgr.GetTermUrlAsync(PDFFile.ADATVEDELEM);
            if (url != null)
                await ShowTerms(url);
        }

        private async void aszfTap_Tapped(object sender, EventArgs e)
        {
            string url = await TermsMgr.GetTermUrlAsync(PDFFile.ASZF);
            if (url != null)
                await ShowTerms(url);
        }

        private async System.Threading.Tasks.Task ShowTerms(string url)
        {
            try
            {
                // A URL containing ".html" opens in a SupportPage; anything else is treated as a
                // local file path and opened as a PDF only if the file exists.
                if (url.Contains(".html"))
                    await Navigation.PushAsync(new SupportPage(url));
                else if (System.IO.File.Exists(url))
                    await Launcher.OpenAsync(new OpenFileRequest
                    {
                        File = new ReadOnlyFile(url, "application/pdf")
                    });
            }
            catch (Exception exc)
            {
                CrashRiport.SendRiportAsync(exc, " [ShowTerms LoginSelector] url: " + url + " ");
                await DisplayAlert("Hiba", "Hiba történt az adatok megjelenítésekor\r\n" + exc.Message, "Ok");
            }
        }

        public async void ForceClose()
        {
            // The flag is cleared before the animated pop is awaited.
            IsRunning = false;
            await Navigation.PopAsync(true);
        }

        /// <summary>
        /// Static, so one value is shared by every instance of the page.
        /// </summary>
        public static bool IsRunning { get; set; }

    }
}
