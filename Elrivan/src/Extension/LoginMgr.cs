/*
 * Pushes a login or registration page onto the given navigation stack and passes a successful
 * result on through its own events. Each start creates a fresh page, resets the matching success
 * flag and subscribes to the page's completion event. The handler unsubscribes from that page
 * first, so each page reports at most once. On success the event carries the result stored on the
 * page, not the event argument.
 */
using Plugin.FirebasePushNotification;
using Elrivan.Extension;
using Elrivan.WebAPI;
using System;
using Xamarin.Forms;

namespace Elrivan.Extension
{
    public class LoginMgr
    {
        public event EventHandler<LoginResult> OnLogedIn;
        public event EventHandler<LoginResult> OnRegistrationSucces;

        LoginPage   mLoginPage;
        GenderSelection mRegistrationPage;
        public bool LoginSucces { get; private set; } = false;
        public bool RegistrationSucces { get; private set; } = false;

        public LoginMgr()
        {
        }

        public async void LoginStart(INavigation navigation)
        {
            mLoginPage = new LoginPage();
            mLoginPage.LoginCompleted += MLoginPage_LoginCompleted;
            LoginSucces = false;
            await navigation.PushAsync(mLoginPage, true);
        }

        private void MLoginPage_LoginCompleted(object sender, LoginResult e)
        {
            ((LoginPage)sender).LoginCompleted -= MLoginPage_LoginCompleted;
            LoginSucces = e.Success;

            // Raised without a null check, so a handler must be attached before a login succeeds.
            if (e.Success)
                OnLogedIn.Invoke(this, ((LoginPage)sender).Login_Result);
         }

        public async void RegistrationStart(INavigation navigation)
        {
            mRegistrationPage = new GenderSelection();
            mRegistrationPage.RegistrationSucces += MRegistrationPage_RegistrationSucces;
            RegistrationSucces = false;
            await navigation.PushAsync(mRegistrationPage, true);
        }
        private void MRegistrationPage_RegistrationSucces(object sender, RegisterResult e)
        {
            ((GenderSelection)sender).RegistrationSucces -= MRegistrationPage_RegistrationSucces;
            RegistrationSucces = e.Success;
            // The same holds here: OnRegistrationSucces needs a handler.
            if (e.Success)
                OnRegistrationSucces.Invoke(this, ((GenderSelection)sender).RegisterResault);
        }
    }
}
