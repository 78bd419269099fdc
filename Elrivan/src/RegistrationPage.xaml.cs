/*
 * Lets the user register by email, Google or, on iOS, Apple, and opens the terms documents. Each
 * path sends the gender and orientation data given to the constructor to
 * APIMgr.Instance.RegistrationRequest and stores the reply in Registration_Result. On success,
 * Close raises RegistrationSucces with that result and pops the page; on failure, the error text
 * is shown under the buttons. The Google path is event-driven: the button starts LoginAsync, and
 * the registration request runs in the OnLogin handler. ClickCommand opens a terms document either
 * as a local HTML page in SupportPage or as a PDF file in an external app.
 */
using Plugin.FacebookClient;
using System;
using Plugin.GoogleClient;
using Plugin.GoogleClient.Shared;
using Elrivan.Extension;
using Elrivan.WebAPI;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Windows.Input;


namespace Elrivan
{
    ///<summary>
    ///<para>Regisztáció végrehajtásáért felelős nézet</para>
    ///</summary>
    public partial class RegistrationPage : ContentPage
    {
        /// <summary>
        /// Raised only from Close, and only after a successful registration; it carries
        /// Registration_Result to the subscriber.
        /// </summary>
        public event EventHandler<RegisterResult> RegistrationSucces;
        /// <summary>
        /// Each handler puts a fresh RegisterResult here before its request, so the catch blocks
        /// always have an object whose ErrorMessage they can set.
        /// </summary>
        public RegisterResult Registration_Result { get; set; } = null;
        public bool IsRegistered { get; set; } = false;
        /// <summary>
        /// This default instance is replaced by the constructor argument and then sent with every
        /// registration request.
        /// </summary>
        RegistrationGenderAndOrientation mGenderAndOrientation = new RegistrationGenderAndOrientation();
        /// <summary>
        /// The handlers are added to this shared manager on each Google click and removed again by
        /// DetachGoogleHandlers.
        /// </summary>
        private IGoogleClientManager googleClientManager = CrossGoogleClient.Current;
        public RegistrationPage(RegistrationGenderAndOrientation genderAndOrientation)
        {
            // Both casts assume MainPage is a NavigationPage; with any other page the cast yields
            // null and the property access throws.
            InitializeComponent();
            (Application.Current.MainPage as NavigationPage).BarBackgroundColor = Color.FromHex("#FFFFFF");
            (Application.Current.MainPage as NavigationPage).BarTextColor = Color.Black;
            // The parameter tells ClickCommand which entry of TermsMgr.TermsPaths to open.
            this.aszfTap.CommandParameter = Extension.Enums.PDFFile.ASZF;
            this.adatvedelemTap.CommandParameter = Extension.Enums.PDFFile.ADATVEDELEM;
            mGenderAndOrientation = genderAndOrientation;
            // The Apple button is shown only on iOS; appleReg_Clicked still checks for version 13
            // or later.
            appleReg.IsVisible = Device.RuntimePlatform == Device.iOS;
        }

        private async void RegButton_Clicked(object sender, EventArgs e)
        {

            // The catch does not rethrow, so the indicator is hidden again below whether the
            // request succeeds, fails or throws.
            indicator.IsRunning = indicator.IsVisible = true;

            Registration_Result = new RegisterResult();
            try
            {
                // Email registration sends an empty string as the third argument, which the Apple
                // path fills with its authorization code.
                Registration_Result = await APIMgr.Instance.RegistrationRequest(mGenderAndOrientation, Extension.Enums.RegisterType.email,string.Empty);
            }
            catch (Exception exc)
            {
                CrashRiport.SendRiportAsync(exc, " [RegButton_Clicked] ");
                errorMeassageLabel.IsVisible = true;
                errorMeassageLabel.Text = Registration_Result.ErrorMessage = "Hiba történt";
                Console.WriteLine(exc.ToString());
            }
            // This check also runs after an exception, whose "Hiba történt" the result then holds.
            if (Registration_Result.Success)
            {
                IsRegistered = true;
                // Close raises the success event before popping this page.
                Close(IsRegistered);
            }
            else
            {
                errorMeassageLabel.IsVisible = true;
                errorMeassageLabel.Text = Registration_Result.ErrorMessage;
            }
            indicator.IsRunning = indicator.IsVisible = false;
        }

        private async void googleReg_Clicked(object sender, EventArgs e)
        {
            // Clears the state and message from any earlier attempt before a new Google sign-in.
            IsRegistered = false;
            errorMeassageLabel.IsVisible = false;
            errorMeassageLabel.Text = "";
            indicator.IsRunning = indicator.IsVisible = true;
            Registration_Result = new RegisterResult();
            // The handlers are attached on every click and detached at the end of
            // GoogleClientManager_OnLogin, in GoogleClientManager_OnError or when LoginAsync throws.
            googleClientManager.OnLogout += GoogleClientManager_OnLogout;
            googleClientManager.OnLogin += GoogleClientManager_OnLogin;
            googleClientManager.OnError += GoogleClientManager_OnError;
            try
            {
                // An existing Google session is ended first, so LoginAsync always starts a new
                // sign-in.
                if (googleClientManager.IsLoggedIn)
                {
                    googleClientManager.Logout();
                }
                // The response is not read here; the registration runs in
                // GoogleClientManager_OnLogin when the manager reports the login.
                GoogleResponse<GoogleUser> response = await googleClientManager.LoginAsync();
            }
            catch (Exception ex)
            {
                // If LoginAsync throws, OnLogin will not run for this attempt, so the indicator is
                // hidden and the handlers are removed here.
                errorMeassageLabel.IsVisible = true;
                errorMeassageLabel.Text = ex.Message;
                Console.WriteLine("[LoginAsync] " + ex?.ToString());
                indicator.IsRunning = indicator.IsVisible = false;
                DetachGoogleHandlers();
            }
        }

        private async void GoogleClientManager_OnLogin(object sender, GoogleClientResultEventArgs<GoogleUser> e)
        {
            Console.WriteLine("[IGoogleClientManager] -> On Login....");
            // Only a Completed status leads to registration; any other status is shown to the user
            // as its enum name.
            if (e.Status == GoogleActionStatus.Completed)
            {
                try
                {
                    // The Google registration passes an empty third argument, the same as the
                    // email path.
                    Registration_Result = await APIMgr.Instance.RegistrationRequest(mGenderAndOrientation, Extension.Enums.RegisterType.google,string.Empty);
                }
                catch (Exception exc)
                {
                    errorMeassageLabel.IsVisible = true;
                    errorMeassageLabel.Text = Registration_Result.ErrorMessage = "Hiba történt";
                    CrashRiport.SendRiportAsync(exc, " [GoogleClientManager_OnLogin] ");
                    Console.WriteLine(exc.ToString());
                }
                if (Registration_Result.Success)
                {
                    IsRegistered = true;
                    Close(IsRegistered);
                }
                else
                {
                    errorMeassageLabel.IsVisible = true;
                    errorMeassageLabel.Text = Registration_Result.ErrorMessage;
                }
                indicator.IsRunning = indicator.IsVisible = false;
            }
            else
            {
                errorMeassageLabel.IsVisible = true;
                errorMeassageLabel.Text = e.Status.ToString();
            }
            // The handlers are detached so that a later click does not stack second subscriptions.
            DetachGoogleHandlers();
            // Also hides the indicator when the status was not Completed, since the branch above
            // does this only for Completed.
            indicator.IsRunning = indicator.IsVisible = false;
        }

        /// <summary>
        /// Detaches the handlers that a Google button attaches on each click.
        /// </summary>
        void DetachGoogleHandlers()
        {
            googleClientManager.OnLogout -= GoogleClientManager_OnLogout;
            googleClientManager.OnLogin -= GoogleClientManager_OnLogin;
            googleClientManager.OnError -= GoogleClientManager_OnError;
        }

        private void GoogleClientManager_OnLogout(object sender, EventArgs e)
        {
            Console.WriteLine("[IGoogleClientManager] -> On Logout....");
        }

        private void GoogleClientManager_OnError(object sender, GoogleClientErrorEventArgs e)
        {
            Console.WriteLine("[IGoogleClientManager] -> On Error: " + e.Error.ToString());
            // After an error, no login follows, so the subscriptions are removed here as well.
            DetachGoogleHandlers();
        }
        /// <summary>
        /// Apple azonosító szerveivel való regisztráció létrehozása
        /// </summary>
        private async void appleReg_Clicked(object sender, EventArgs e)
        {
            IsRegistered = false;
            indicator.IsRunning = indicator.IsVisible = true;
            Registration_Result = new RegisterResult();
            WebAuthenticatorResult resault=null;
            // Sign in with Apple is used only on iOS 13 or later; on any other platform or
            // version, an alert is shown and resault stays null.
            if (DeviceInfo.Platform == DevicePlatform.iOS && DeviceInfo.Version.Major >= 13)
            {
                try
                {
                    // If authentication throws, for example when the user cancels, resault stays
                    // null and the registration step below is skipped.
                    resault = await AppleSignInAuthenticator.AuthenticateAsync();
                }
                catch (Exception exc)
                {
                    CrashRiport.SendRiportAsync(exc, " [appleReg_Clicked 1] ");
                    IsRegistered = false;
                    indicator.IsRunning = indicator.IsVisible = false;
                }
            }
            else
            {
                indicator.IsRunning = indicator.IsVisible = false;
                await DisplayAlert("Figyelmeztetés", "A funkció IOS 13 alatti operációs rendszeren nem működik..", "OK");
            }
            // Registration runs only when Apple authentication returned a result.
            if (resault != null)
            {
                try
                {
                    // The authorization code is read from the result properties; if that key is
                    // missing, the indexer throws and the catch below shows the error.
                    Registration_Result = await APIMgr.Instance.RegistrationRequest(mGenderAndOrientation, Extension.Enums.RegisterType.apple,resault.Properties["authorization_code"]);
                }
                catch (Exception exc)
                {
                    errorMeassageLabel.IsVisible = true;
                    errorMeassageLabel.Text = Registration_Result.ErrorMessage = "Hiba történt";
                    CrashRiport.SendRiportAsync(exc, " [appleReg_Clicked 2] ");
                    Console.WriteLine(exc.ToString());
                }
                if (Registration_Result.Success)
                {
                    IsRegistered = true;
                    Close(IsRegistered);
                }
                else
                {
                    errorMeassageLabel.IsVisible = true;
                    errorMeassageLabel.Text = Registration_Result.ErrorMessage;
                }
                indicator.IsRunning = indicator.IsVisible = false;
            }
        }


        /// <summary>
        /// Raising the event before PopAsync lets the subscriber receive the result while this page
        /// is still on the navigation stack.
        /// </summary>
        private async void Close(bool registrationDone)
        {
            if (registrationDone)
                RegistrationSucces?.Invoke(this, Registration_Result);
            await Navigation.PopAsync();
        }
        /// <summary>
        /// Back navigation keeps the default behaviour; no registration result is raised on this
        /// path.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }


        /// <summary>
        /// Being expression-bodied, the property builds a new Command each time it is read.
        /// </summary>
        public ICommand ClickCommand => new Xamarin.Forms.Command<Extension.Enums.PDFFile>(async (type) =>
        {
            try
            {
                // Index 0 holds the terms of use (ASZF) and index 1 the privacy policy
                // (ADATVEDELEM); with fewer entries, the indexer throws into the catch below.
                string[] paths = TermsMgr.TermsPaths;
                string url = "";
                switch (type)
                {
                    case Extension.Enums.PDFFile.ASZF:
                        url = paths[0];
                        break;
                    case Extension.Enums.PDFFile.ADATVEDELEM:
                        url = paths[1];
                        break;
                }
                // HTML paths are shown in the app; any other path is opened as a PDF only if the
                // file exists, otherwise nothing happens. Any other enum value leaves url empty,
                // which is not HTML and is not an existing file, so nothing opens.
                if (url.Contains(".html"))
                    await Navigation.PushAsync(new SupportPage(url));
                else
                    if (System.IO.File.Exists(url))
                    await Launcher.OpenAsync(new OpenFileRequest() { File = new ReadOnlyFile(url, "application/pdf") });


            }
            catch (Exception exc)
            {
                // Any failure is reported, and the user sees the exception message in an alert.
                CrashRiport.SendRiportAsync(exc, $" [ClickCommand RegistrationPage] type: {type} ");
                await DisplayAlert("Hiba", "Hiba történt az adatok megjelenítésekor\r\n"+exc.Message,"Ok");
            }

        });
    }
}
