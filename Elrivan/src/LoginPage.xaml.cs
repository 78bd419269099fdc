/*
 * Signs a user in by email and password, Google or Apple, and closes itself on success. Each path
 * hides the buttons, starts the indicator and sends a LoginRequest to APIMgr.Instance together
 * with the Firebase push token. On success, all three paths switch the page selection to Home with
 * the returned URL, set IsLoggedIn, raise LoginCompleted, show the loading animation and pop the
 * page. On failure they restore the buttons and show the error label. The Google path works
 * through event handlers that are attached on each click, so its result arrives in Current_OnLogin
 * or Current_OnError rather than from the awaited call.
 */
using Acr.UserDialogs;
using Plugin.FirebasePushNotification;
using Plugin.GoogleClient;
using Plugin.GoogleClient.Shared;
using Elrivan.Extension;
using Elrivan.WebAPI;
using System;
using System.Net.Mail;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elrivan
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        /// <summary>
        /// The Google client manager is read once, when the page is created, and used for token
        /// checks, login, logout and event subscription.
        /// </summary>
        IGoogleClientManager googleClientManager = CrossGoogleClient.Current;

        /// <summary>
        /// Taken from the static callback in the constructor; every use is null-conditional, so if
        /// no callback is set, a successful login skips the page switch.
        /// </summary>
        Controls.IPageSelection mPageSelection;

        /// <summary>
        /// Raised only after a backend login succeeds, whichever of the three paths produced it,
        /// and carries that result.
        /// </summary>
        public event EventHandler<LoginResult> LoginCompleted;
        public LoginResult Login_Result { get; set; } = null;

        /// <summary>
        /// Reset to false when an email or Google attempt starts, but not when an Apple attempt
        /// starts.
        /// </summary>
        public bool IsLoggedIn { get; private set; } = false;

        public LoginPage()
        {
            InitializeComponent();

            // The constructor needs the application's main page to be a NavigationPage, because it
            // sets the bar colours through this cast.
            NavigationPage Nav = Application.Current.MainPage as NavigationPage;
            Nav.BarBackgroundColor = Color.FromHex("#FFFFFF");
            Nav.BarTextColor = Color.Black;
            // The Apple button is shown only on iOS, and ButtonsVisible keeps to the same rule
            // when it restores the buttons.
            appleLogin.IsVisible = Device.RuntimePlatform == Device.iOS;
            mPageSelection = Controls.ViewsLayout.PageSelectionCallback;

            Login_Result = null;


            LoadingAnimation.Hide();
        }

        private async void LoginOnClicked(object sender, EventArgs e)
        {
            IsLoggedIn = false;
            // When the format check fails, no request is sent and the buttons stay visible; only
            // the error label changes.
            if (IsValidEmail(mailEntry.Text))
            {
                ButtonsVisible(false);
                indicator.IsVisible = indicator.IsRunning = true;

                Login_Result = await APIMgr.Instance.LoginRequest(new LoginParams { email = mailEntry.Text, password = passwordEntry.Text, pushToken = CrossFirebasePushNotification.Current.Token });
                if (Login_Result.Success)
                {
                    // The home content is set before LoginCompleted is raised and before the page
                    // is popped, so listeners and the revealed page see the new URL.
                    mPageSelection?.SetPageContent(Enums.PageType.Home, Login_Result.NewUrl);
                    IsLoggedIn = Login_Result.Success;
                    this.LoginCompleted?.Invoke(this, Login_Result);
                    LoadingAnimation.Show("Tartalom betöltése...");
                    // Not awaited: the loading text is shown at once, while the indicator and
                    // buttons are reset only after the pop finishes.
                    ForceCloseLogin();
                }
                else
                {
                    ButtonsVisible(true);
                    indicator.IsVisible = indicator.IsRunning = false;
                    errorMeassageLabel.IsVisible = true;
                    errorMeassageLabel.Text = Login_Result.ErrorMessage;
                }
            }
            else
            {
                errorMeassageLabel.IsVisible = true;
                errorMeassageLabel.Text = "Hibás E-mail formátum";
            }
        }


        public static bool IsValidEmail(string email)
        {
            if (string.IsNullOrEmpty(email))
                return false;

            var trimmedEmail = email.Trim();

            if (trimmedEmail.EndsWith("."))
            {
                return false;
            }
            try
            {
                // The untrimmed string is parsed and its Address is then compared with the trimmed
                // one, so the result is true only if the two match exactly.
                var addr = new System.Net.Mail.MailAddress(email);
                return addr.Address == trimmedEmail;
            }
            catch
            {
                // Any parse exception is treated as an invalid address rather than passed on.
                return false;
            }
        }

        void passwordEntry_Focused(System.Object sender, Xamarin.Forms.FocusEventArgs e)
        {
            // Focusing either entry clears the last error message from view.
            errorMeassageLabel.IsVisible = false;
        }

        void mailEntry_Focused(System.Object sender, Xamarin.Forms.FocusEventArgs e)
        {
            errorMeassageLabel.IsVisible = false;
        }

        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// It is shared by all three successful logins and the back button; because it is async
        /// void, callers continue before the pop completes.
        /// </summary>
        private async void ForceCloseLogin()
        {
            await Navigation.PopAsync();
            indicator.IsVisible = indicator.IsRunning = false;
            ButtonsVisible(true);
        }

        private async void googleLogin_Clicked(object sender, EventArgs e)
        {
            IsLoggedIn = false;
            ButtonsVisible(false);
            indicator.IsVisible = indicator.IsRunning = true;

            // These handlers are added on each click and removed at the end of Current_OnLogin, in
            // Current_OnError or when LoginAsync throws, so one login result is handled once.
            googleClientManager.OnLogout += Current_OnLogout;
            googleClientManager.OnLogin += Current_OnLogin;
            googleClientManager.OnError += Current_OnError;

            await Device.InvokeOnMainThreadAsync(async () =>
            {
                try
                {
                    // A session that has a token and is still logged in is ended first, so each
                    // click begins a fresh Google login.
                    if (!string.IsNullOrEmpty(googleClientManager.AccessToken))
                    {
                        if (googleClientManager.IsLoggedIn)
                            googleClientManager.Logout();
                    }

                    GoogleResponse<GoogleUser> googleResponse = await googleClientManager.LoginAsync();
                    // Only whether a token exists is written to the console, never its value.
                    var tok = googleClientManager.AccessToken; 
                    System.Console.WriteLine("Google access token -> " + (string.IsNullOrEmpty(tok) ? "none" : "received"));
                }
                catch (Exception ex)
                {
                    // A throw here means no login event will follow, so the handlers are removed
                    // and the UI is restored in this block.
                    Console.WriteLine("[LoginAsync] " + ex?.ToString());
                    DetachGoogleHandlers();
                    ButtonsVisible(true);
                    indicator.IsVisible = indicator.IsRunning = false;
                }
            });

        }


        /// <summary>
        /// Detaches the handlers that a Google button attaches on each click.
        /// </summary>
        void DetachGoogleHandlers()
        {
            googleClientManager.OnLogout -= Current_OnLogout;
            googleClientManager.OnLogin -= Current_OnLogin;
            googleClientManager.OnError -= Current_OnError;
        }

        /// <summary>
        /// It does nothing; it is attached and detached only together with the other two handlers.
        /// </summary>
        void Current_OnLogout(object sender, EventArgs e)
        {
        }

        void Current_OnError(object sender, GoogleClientErrorEventArgs e)
        {
            // The handlers are removed before the UI update, and the message is shown on the main
            // thread.
            DetachGoogleHandlers();
            Device.BeginInvokeOnMainThread(() =>
            {
                errorMeassageLabel.IsVisible = true;
                errorMeassageLabel.Text =  e.Message;
                ButtonsVisible(true);
                indicator.IsVisible = indicator.IsRunning = false;
            });
        }
        private async void Current_OnLogin(object sender, GoogleClientResultEventArgs<GoogleUser> e)
        {
            await Device.InvokeOnMainThreadAsync(async () =>
            {
                try
                {
                    switch (e.Status)
                    {
                        case GoogleActionStatus.Completed:
                            // The backend receives the manager's current access token, not data
                            // read from the event arguments.
                            Login_Result = await APIMgr.Instance.LoginRequest(new LoginGoogleParams() { googleToken = googleClientManager.AccessToken, pushToken = CrossFirebasePushNotification.Current.Token });
                            if (Login_Result.Success )
                            {
                                mPageSelection?.SetPageContent(Enums.PageType.Home, Login_Result.NewUrl);
                                IsLoggedIn = Login_Result.Success;
                                this.LoginCompleted?.Invoke(this, Login_Result);
                                LoadingAnimation.Show("Tartalom betöltése...");
                                ForceCloseLogin();
                            }
                            else
                            {
                                errorMeassageLabel.IsVisible = true;
                                errorMeassageLabel.Text = Login_Result.ErrorMessage;
                                // After a backend rejection the Google session is ended, so the
                                // next click does not reuse the rejected account's token.
                                googleClientManager.Logout();
                            }
                            break;
                        case GoogleActionStatus.Canceled:
                        case GoogleActionStatus.Error:
                        case GoogleActionStatus.Unauthorized:
                        default:
                            errorMeassageLabel.IsVisible = true;
                            // Every status other than Completed is shown as its enum name.
                            errorMeassageLabel.Text = e.Status.ToString();
                            break;
                    }
                    // This runs on success too, where ForceCloseLogin resets the same controls
                    // again after the pop.
                    ButtonsVisible(true);
                    indicator.IsVisible = indicator.IsRunning = false;
                }
                catch (Exception exc)
                {
                    CrashRiport.SendRiportAsync(exc, " [Current_OnLogin] ");
                    ButtonsVisible(true);
                    indicator.IsVisible = indicator.IsRunning = false;
                }
                // Runs after both the normal and the caught path, so handlers attached by the
                // click are always removed here.
                DetachGoogleHandlers();
            });
        }

        /// <summary>
        /// Google and email buttons follow the flag; Apple stays hidden on other platforms even
        /// when the flag is true. Example: ButtonsVisible(true) on Android shows two buttons.
        /// </summary>
        void ButtonsVisible(bool isVisible)
        {
            googleLogin.IsVisible = loginButton.IsVisible = isVisible;
            if (isVisible)
                appleLogin.IsVisible = Device.RuntimePlatform == Device.iOS;
            else
                appleLogin.IsVisible = false;
        }

        private async void appleLogin_Clicked(object sender, EventArgs e)
        {
            ButtonsVisible(false);
            indicator.IsVisible = indicator.IsRunning = true;

            errorMeassageLabel.IsVisible = false;
            errorMeassageLabel.Text = string.Empty;


            Xamarin.Essentials.WebAuthenticatorResult resault = null;

            // Apple sign-in is tried only on iOS 13 or later; elsewhere an alert is shown and the
            // result stays null.
            if (Xamarin.Essentials.DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.iOS &&
                Xamarin.Essentials.DeviceInfo.Version.Major >= 13)
            {
                // Make sure to enable Apple Sign In in both the
                // entitlements and the provvisioning profile.
                try
                {
                    resault = await Xamarin.Essentials.AppleSignInAuthenticator.AuthenticateAsync(
                            new Xamarin.Essentials.AppleSignInAuthenticator.Options
                            {
                                IncludeEmailScope = true,
                                IncludeFullNameScope = true
                            });
                }
                catch (Exception exc)
                {
                    CrashRiport.SendRiportAsync(exc, " [appleLogin_Clicked] ");
                    ButtonsVisible(true);
                    indicator.IsVisible = indicator.IsRunning = false;
                    errorMeassageLabel.IsVisible = true;
                    errorMeassageLabel.Text = exc.Message;

                }
            }
            else
            {
                await DisplayAlert("Figyelmeztetés", "A funkció IOS 13 alatti operációs rendszeren nem működik..", "OK");
                ButtonsVisible(true);
                indicator.IsVisible = indicator.IsRunning = false;
            }


            // Null means the platform check failed or the authenticator threw, and both branches
            // have already restored the UI.
            if (resault == null)
                return;


            try
            {
                // The backend receives the "authorization_code" value from the authenticator
                // result.
                Login_Result = await APIMgr.Instance.LoginRequest(new LoginAppleParams() { appleAuthorizationCode = resault.Get("authorization_code"), pushToken = CrossFirebasePushNotification.Current.Token });
                if (Login_Result.Success)
                {
                    mPageSelection?.SetPageContent(Enums.PageType.Home, Login_Result.NewUrl);
                    // Here LoginCompleted is raised before IsLoggedIn is set, so a handler that
                    // reads IsLoggedIn during the event sees false.
                    this.LoginCompleted?.Invoke(this, Login_Result);
                    IsLoggedIn = Login_Result.Success;
                    LoadingAnimation.Show("Tartalom betöltése...");
                    ForceCloseLogin();
                }
                else
                {
                    ButtonsVisible(true);
                    indicator.IsVisible = indicator.IsRunning = false;
                    errorMeassageLabel.IsVisible = true;
                    errorMeassageLabel.Text = Login_Result.ErrorMessage;
                }
            }
            catch (Exception exc)
            {
                // Backend or network exceptions restore the UI and show the exception message
                // before sending the crash report.
                ButtonsVisible(true);
                indicator.IsVisible = indicator.IsRunning = false;
                errorMeassageLabel.IsVisible = true;
                errorMeassageLabel.Text = exc.Message;
                CrashRiport.SendRiportAsync(exc, " [appleLogin_Clicked] Login_Result ");
            }

        }

        void buttonBack_Clicked(System.Object sender, System.EventArgs e)
        {
            // Closing the page reuses the success path's pop, which also resets the indicator and
            // buttons.
            ForceCloseLogin();
        }
        void passwordShow_Clicked(System.Object sender, System.EventArgs e)
        {
            passwordEntry.IsPassword = !passwordEntry.IsPassword;
            // The icon follows the new state: "password_show" while the text is masked,
            // "password_hide" while it is visible.
            passwordShow.Source = passwordEntry.IsPassword ? "password_show" : "password_hide";
        }

        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Whatever is in the email entry is passed on, which may be empty or null if nothing
            // was typed.
            await Navigation.PushAsync(new NewPassword(mailEntry.Text));
        }
    }
}
