/*
 * Shows a page that closes itself when internet access returns: a background task polls
 * connectivity every 300 ms, then on the main thread waits a second, pops the page and sets the
 * static flag. The back button is blocked while offline.
 */
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elrivan
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NoInternetConnection : ContentPage
    {
        public static bool IsOnlineHeandled { get; set; }

        public NoInternetConnection()
        {
            InitializeComponent();
            Task.Run(() => {
                // Sleeps before the first check, so at least 300 ms pass even when already online.
                do
                {
                    Thread.Sleep(300);
                } while (!IsOnline());
                Xamarin.Forms.Device.InvokeOnMainThreadAsync(() => {
                    Thread.Sleep(1000);
                    Navigation.PopAsync(true);
                    IsOnlineHeandled = true;

                });
            });
        }

        bool IsOnline()
        {
            var internetAccess = Connectivity.NetworkAccess;
            return internetAccess == NetworkAccess.Internet;
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the back press, keeping the page open until connectivity is
            // back.
            return IsOnline() ? false : true;
        }
    }
}
