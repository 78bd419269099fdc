/*
 * Sends a password-reset request for the address typed on the page, which starts filled from the
 * constructor argument. The address is checked locally first, and while the request runs the busy
 * indicator replaces the entry and button. After the server's answer is shown, the page pops
 * itself off the navigation stack.
 */
using Elrivan.WebAPI;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elrivan
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NewPassword : ContentPage
	{
		public NewPassword (string loginEmail)
		{
            InitializeComponent ();
            mailEntry.Text = loginEmail != null ? loginEmail : "";
        }

        private void mailEntry_Focused(object sender, FocusEventArgs e)
        {
            
        }

        async void passwordReset_Clicked(object sender, EventArgs e)
        {
            SetActivityIndicator(true);

            if (IsValidEmail(mailEntry.Text) != true)
            {
                await this.DisplayAlert("Elfelejtett jelszó kérés", "E-mail címet adj meg!", "Köszönöm");
                SetActivityIndicator(false);

                // Returning here leaves the page open, so the user can correct the address.
                return;
            }

            var resault = await APIMgr.Instance.ForgotPassword(new ForgotPasswordParams
            {
                email = mailEntry.Text
            });

            if (resault.Success)
                await this.DisplayAlert("Elfelejtett jelszó kérés", resault.Message, "Köszönöm");
            else
                await this.DisplayAlert("Elfelejtett jelszó kérés", resault.ErrorMessage, "Ok");

            SetActivityIndicator(false);
            await Navigation.PopAsync(true);
            
        }

        public static bool IsValidEmail(string email)
        {
            if (string.IsNullOrEmpty(email))
                return false;

            string trimmedEmail = email.Trim();

            if (trimmedEmail.EndsWith("."))
            {
                return false;
            }
            try
            {
                var addr = new System.Net.Mail.MailAddress(email);
                return addr.Address == trimmedEmail;
            }
            catch
            {
                return false;
            }
        }

        private void SetActivityIndicator(bool isActive)
        {
            indicator.IsVisible = indicator.IsRunning =  isActive;
            // The entry and button are hidden while a request runs, so it cannot be tapped again.
            mailEntry.IsVisible = passwordReset.IsVisible = !isActive; // ha nem fut
        }
    }
}
