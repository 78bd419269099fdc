/*
 * Drives the app through scripted steps against a site fixture and checks the login paths: the
 * site's RemoteLogin callback with a kept, refused or unusable value, e-mail login, Google and
 * Apple sign-in, and the forgotten-password form. Every test calls Start first, then feeds
 * commands to Do and reads back the current page type, the stack count, the main view's URL,
 * APIMgr.AutoLoginHash, printed output and the fixture's logged lines. The hash and the page stack
 * carry state from step to step, so several tests log in first to have a hash to test against.
 */
using Elrivan.WebAPI;
using Plugin.GoogleClient;
using Xunit;

namespace Elrivan.Tests
{
    public class LoginTests : AppTest
    {
        /// <summary>
        /// The fixture is only passed on to the base class, whose helpers the tests use.
        /// </summary>
        public LoginTests(SiteFixture site) : base(site)
        {
        }

        [Fact]
        public void RemoteLogin_WithAnAcceptedHash_LoadsTheRedirect()
        {
            Start();
            LogIn();
            string redirect = MainUrl, hash = APIMgr.AutoLoginHash;
            // Moving to another page first gives the next step something to undo: MainUrl can only
            // equal the captured redirect again if RemoteLogin loads it.
            Do("link https://www.datingsite.example/tarskereso/kereses");

            // With false and an accepted hash the app stays on MainPage, goes back to the login
            // redirect and keeps the hash unchanged.
            Do("page RemoteLogin false");
            Assert.Equal(typeof(MainPage), CurrentPage);
            Assert.Equal(redirect, MainUrl);
            Assert.Equal(hash, APIMgr.AutoLoginHash);
        }

        [Fact]
        public void RemoteLogin_True_ClearsTheHashAndOpensTheSelector()
        {
            Start();
            LogIn();

            // With true the hash is emptied even right after a successful login, and the selector
            // opens.
            Do("page RemoteLogin true");
            Assert.Equal("", APIMgr.AutoLoginHash);
            Assert.Equal(typeof(LoginSelectorPage), CurrentPage);
        }

        [Fact]
        public void RemoteLogin_WithARefusedHash_ClearsItAndOpensTheSelectorOnce()
        {
            Start();
            // The hash is set directly without logging in, so the site has never issued it.
            APIMgr.AutoLoginHash = "soha-ki-nem-adott";

            // Two refused calls in a row leave two pages on the stack, so the second call does not
            // push a second selector over the first.
            Do("page RemoteLogin false", "page RemoteLogin false");
            Assert.Equal("", APIMgr.AutoLoginHash);
            Assert.Equal(typeof(LoginSelectorPage), CurrentPage);
            Assert.Equal(2, StackCount);
        }

        [Fact]
        public void RemoteLogin_WithAnotherValue_ReportsACrashAndGoesOn()
        {
            Start();
            // A value that is neither true nor false is logged by the fixture as an error line,
            // and the selector still opens.
            Do("page RemoteLogin talan");

            Assert.True(Site.Logged("[RemoteLogin]: AutoLoginHash delete error"));
            Assert.Equal(typeof(LoginSelectorPage), CurrentPage);
        }

        [Fact]
        public void EmailLogin_LoadsTheRedirectClosesTheLoginPagesAndSavesTheHash()
        {
            Start();
            LogIn();

            // After LogIn the login pages are gone, leaving a single page, and the main view is on
            // the post-login home URL with the belepett parameter.
            Assert.Equal(1, StackCount);
            Assert.StartsWith(Site.Prefix + "/tarskereso/kezdolap?belepett=", MainUrl);
            Assert.NotEqual("", APIMgr.AutoLoginHash);
        }

        [Fact]
        public void EmailLogin_ShowsTheSiteMessageAndSendsNoMalformedAddress()
        {
            Start();
            // With a password the site refuses, the login page stays and shows the site's own
            // error text.
            LogIn("rossz-jelszo");
            Assert.Equal(typeof(LoginPage), CurrentPage);
            Assert.Equal("Hibás e-mail cím vagy jelszó!", Label("errorMeassageLabel"));

            // The fixture's login requests are counted first; an address without @ is refused in
            // the app, so the count must not grow.
            int logins = Site.Count("/v1/login ->");
            Do("type mailEntry anna.example.com", "tap Belépek");
            Assert.Equal("Hibás E-mail formátum", Label("errorMeassageLabel"));
            Assert.Equal(logins, Site.Count("/v1/login ->"));
        }

        [Fact]
        public void GoogleLogin_LogsInWithTheAccountsTokenOnceAfterAnError()
        {
            Start();
            // A new Google account, made unique by the GUID, is registered, then logged out and
            // taken back to the login page so the same account can log in.
            Do("google anna.google." + System.Guid.NewGuid());
            Register("googleReg");
            Do("page RemoteLogout", "page RemoteLogin false", "tap Belépés tagoknak");
            ((GoogleClientManager)CrossGoogleClient.Current).Error = "Network error";
            Do("tap googleLogin");
            Assert.Equal("Network error", Label("errorMeassageLabel"));

            int logins = Site.Count("logged in");
            // The second tap logs in: exactly one more "logged in" line in the fixture's log, one
            // page on the stack and a stored hash.
            Do("tap googleLogin");
            Assert.Equal(logins + 1, Site.Count("logged in"));
            Assert.Equal(1, StackCount);
            Assert.StartsWith(Site.Prefix + "/tarskereso/kezdolap?belepett=", MainUrl);
            Assert.NotEqual("", APIMgr.AutoLoginHash);
        }

        [Fact]
        public void GoogleLogin_WithNoAccount_ShowsTheStatus()
        {
            Start();
            // No google step ran, so there is no account and the client's Canceled status is shown
            // as the error.
            Do("page RemoteLogin false", "tap Belépés tagoknak", "tap googleLogin");

            Assert.Equal("Canceled", Label("errorMeassageLabel"));
        }

        [Fact]
        public void AppleLogin_OnIOS_LogsInWithTheAuthorizationCode()
        {
            // The platform is set to iOS; the Apple account is registered and logged out before
            // logging in again.
            Start("iOS");
            Do("apple anna.apple." + System.Guid.NewGuid());
            Register("appleReg");
            Do("page RemoteLogout", "page RemoteLogin false", "tap Belépés tagoknak", "tap appleLogin");

            Assert.Equal(1, StackCount);
            Assert.StartsWith(Site.Prefix + "/tarskereso/kezdolap?belepett=", MainUrl);
            // The login goes to the iOS login endpoint, which answers 200.
            Assert.True(Site.Logged("POST /api/ios/v1/login -> 200"));
        }

        [Fact]
        public void ForgottenPassword_ShowsTheSiteMessageClosesAndSendsTheMail()
        {
            Start();
            // The site's answer is shown as an alert, and the form closes back to LoginPage while
            // the fixture logs the mail.
            Do("page RemoteLogin false", "tap Belépés tagoknak", "tap Elfelejtettem a jelszavam", "type mailEntry bela@example.com", "tap Mehet");

            Assert.Contains("[alert] Elfelejtett jelszó kérés: Elküldtük a levelet a(z) bela@example.com címre", Printed);
            Assert.Equal(typeof(LoginPage), CurrentPage);
            Assert.True(Site.Logged("mail to bela@example.com"));
        }

        [Fact]
        public void ForgottenPassword_RefusesAMalformedAddressAndShowsAnUnknownOnesError()
        {
            Start();
            // An incomplete address gets an alert and NewPassword stays open, so the next step
            // types into the same field.
            Do("page RemoteLogin false", "tap Belépés tagoknak", "tap Elfelejtettem a jelszavam", "type mailEntry bela@", "tap Mehet");
            Assert.Contains("[alert] Elfelejtett jelszó kérés: E-mail címet adj meg!", Printed);
            Assert.Equal(typeof(NewPassword), CurrentPage);

            // A well-formed address the site does not know gets the site's own error in the alert.
            Do("type mailEntry senki@example.com", "tap Mehet");
            Assert.Contains("[alert] Elfelejtett jelszó kérés: Ezzel az e-mail címmel nincs regisztráció!", Printed);
        }
    }
}
