/*
 * Lets the user pick their own sex and the sex they are looking for with image radio buttons,
 * storing the choices as codes in one shared RegistrationGenderAndOrientation object. Picking
 * one's own sex also preselects the opposite sex as the one looked for, and enables the next
 * button. The next button pushes a RegistrationPage that receives the shared object. When that
 * page reports success, or the back button is pressed, Close pops this page. Close raises
 * RegistrationSucces only if the latest registration page holds a successful result.
 */
using System;
using Plugin.FirebasePushNotification;
using Elrivan.WebAPI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elrivan
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GenderSelection : ContentPage
    {
        /// <summary>
        /// Raised only from Close, and only when the last pushed RegistrationPage has a non-null,
        /// successful result.
        /// </summary>
        public event EventHandler<RegisterResult> RegistrationSucces;
        public bool IsRegistered { get; set; } = false;
        public bool IsLoggedIn { get; set; } = false;

        /// <summary>
        /// Stays null until the next button is pressed, so reading RegisterResault before then
        /// throws a NullReferenceException.
        /// </summary>
        RegistrationPage RegPage = null;
        private Elrivan.WebAPI.RegistrationGenderAndOrientation mGenderAndOrientation = new RegistrationGenderAndOrientation();

        public GenderSelection()
        {
            InitializeComponent();

            ((NavigationPage)Application.Current.MainPage).BarBackgroundColor = Color.FromHex("#FFFFFF");
            ((NavigationPage)Application.Current.MainPage).BarTextColor = Color.Black;
        }

        public RegisterResult RegisterResault
        {
            get { return RegPage.Registration_Result; }
        }

        private void WomanRB_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // The handler also fires when a button is unchecked, so only the newly checked button
            // updates the images and codes.
            if ((sender as Xamarin.Forms.RadioButton).IsChecked)
            {
                (WomanRB.Content as Image).Source = "female_selected";
                (ManRB.Content as Image).Source = "male_unselected";
                // Both fields use the same codes: "1" for woman and "2" for man, as the
                // looking-for handlers show.
                mGenderAndOrientation.sex = "1";

                // Checking this button fires its own handler, which sets lookingFor to "2"; the
                // user can still change it afterwards.
                LookingForManRB.IsChecked = true;

                // Until one's own sex is chosen, the user cannot move on.
                nextButton.IsEnabled = true;
                nextButton.BackgroundColor = Color.FromHex("#DA001B");
            }
        }

        private void ManRB_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if ((sender as Xamarin.Forms.RadioButton).IsChecked)
            {
                (ManRB.Content as Image).Source = "male_selected";
                (WomanRB.Content as Image).Source = "female_unselected";
                mGenderAndOrientation.sex = "2";

                LookingForWomanRB.IsChecked = true;

                nextButton.IsEnabled = true;
                nextButton.BackgroundColor = Color.FromHex("#DA001B");
            }
        }

        private void LookingForManRB_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if ((sender as Xamarin.Forms.RadioButton).IsChecked)
            {
                mGenderAndOrientation.lookingFor = "2";
                (LookingForManRB.Content as Image).Source = "male_selected";
                (LookingForWomanRB.Content as Image).Source = "female_unselected";

            }
        }

        private void LookingForWomanRB_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if ((sender as Xamarin.Forms.RadioButton).IsChecked)
            {
                mGenderAndOrientation.lookingFor = "1";
                (LookingForManRB.Content as Image).Source = "male_unselected";
                (LookingForWomanRB.Content as Image).Source = "female_selected";

            }
        }


        void Close()
        {
            // The null-conditional covers both cases: no registration page pushed yet, or no
            // result on it yet.
            if (RegPage?.Registration_Result != null &&
                RegPage.Registration_Result.Success) 
                 RegistrationSucces?.Invoke(this, RegPage.Registration_Result);
            // PopAsync is not awaited, so Close returns before navigation has finished.
            Navigation.PopAsync(true);
        }

        void NextButton_Clicked(object sender, System.EventArgs e)
        {
            sexGroup.IsVisible = lookingForGroup.IsVisible = false;
        }

        void btnBack_Clicked(object sender, System.EventArgs e)
        {
            Close();
        }

        async void nextButton_Clicked_1(object sender, System.EventArgs e)
        {
            // A new RegistrationPage is built on every press, so Close and RegisterResault read
            // only the latest one; it shares mGenderAndOrientation rather than a snapshot of the
            // choices.
            RegPage = new RegistrationPage(mGenderAndOrientation);
            await Navigation.PushAsync(RegPage, true);
            // The handler is attached after the push completes; a success then routes through
            // Close, which pops this page.
            RegPage.RegistrationSucces += RegPage_RegistrationSucces;
        }

        void RegPage_RegistrationSucces(object sender, RegisterResult e)
        {
            Close();
        }

        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }
    }
}
