/*
 * Checks how the app's pages react to site callbacks and outside events: terms documents opened in
 * the support web view or by the launcher, the support page, the main view's callbacks (system
 * info, console print, external links, logout, registration done, photo picking, pull-to-refresh),
 * the back button, push notifications and app links. Steps go through Do, and results are read
 * from the printed log, the fixture's log, the current page type and the URL of the main or
 * support web view. SupportUrl looks the view up by name on whatever page is current, so the tests
 * read it while SupportPage is open.
 */
using System.IO;
using Elrivan.Extension;
using Elrivan.WebAPI;
using Xam.Plugin.WebView.Abstractions;
using Xamarin.Forms;
using Xunit;

namespace Elrivan.Tests
{
    /// <summary>The documents, the support page, and what the site's pages ask of the app.</summary>
    public class PageTests : AppTest
    {
        public PageTests(SiteFixture site) : base(site)
        {
        }

        /// <summary>
        /// The source is read inside Phone.OnMain, so the control is touched on the main thread and
        /// its value is returned to the test.
        /// </summary>
        string SupportUrl => Phone.OnMain(() => Phone.CurrentPage.FindByName<FormsWebView>("supportWebView").Source);

        [Fact]
        public void TermsDocuments_OpenHtmlInTheSupportPageAndPdfWithTheLauncher()
        {
            Start();
            // Adatvédelem opens a PDF from the data directory through the launcher instead of a
            // page.
            Do("page RemoteLogin false", "tap Adatvédelem");
            Assert.Contains($"[launcher] opens the file {Path.Combine(DataDirectory, "adatvedelem.pdf")} (application/pdf)", Printed);

            // ÁSZF opens an HTML document under the site prefix inside SupportPage.
            Do("tap ÁSZF");
            Assert.Equal(typeof(SupportPage), CurrentPage);
            Assert.Equal(Site.Prefix + "/aszf.html", SupportUrl);
        }

        [Fact]
        public void RegistrationPageLinks_OpenTheTermsDocuments()
        {
            Start();
            // Registration has a link to the same terms document, reached after choosing a sex and
            // going on.
            Do("page RemoteLogin false", "tap Regisztráció", "tap WomanRB", "tap Tovább", "tap Általános Szerződési Feltételeket");
            Assert.Equal(Site.Prefix + "/aszf.html", SupportUrl);
        }

        [Fact]
        public void ShowDocument_OpensANamedDocumentAndNothingElse()
        {
            Start();
            // adatlap is not a document the app opens, so the stack still holds a single page;
            // aszf is, and the support view loads it.
            Do("page ShowDocument adatlap");
            Assert.Equal(1, StackCount);

            Do("page ShowDocument aszf");
            Assert.Equal(Site.Prefix + "/aszf.html", SupportUrl);
        }

        [Fact]
        public void SupportPage_InjectsTheSystemInfoGoesBackInItsViewAndClosesOnTheBackArrowAndOnRemoteLogin()
        {
            Start();
            Do("page RemoteLogin false", "tap Ügyfélszolgálat");
            // The support page starts on the Help link.
            Assert.Equal(PageLinks.GetPageLink(Enums.PageType.Help), SupportUrl);

            // GetSystemInfo injects a SetSystemInfo script carrying the app version and OS data,
            // ending with the form name that was passed in.
            Do("page GetSystemInfo urlap");
            Assert.True(Shows("[web] script: SetSystemInfo('{\"version\":\"1.0.0.0\",\"OS\":\"Android\",\"OSVersion\":\"13\""), Printed);
            Assert.Contains("\"form\":\"urlap\"}');", Printed);

            // The support view is moved off the help page directly, so back has a page to return
            // to inside the view.
            Phone.OnMain(() => Phone.CurrentPage.FindByName<FormsWebView>("supportWebView").Source = Site.Prefix + "/tarskereso/segitseg/gyik");
            Do("back");
            // Back goes back within the web view and leaves the page open.
            Assert.Equal(PageLinks.GetPageLink(Enums.PageType.Help), SupportUrl);

            // The back arrow closes the support page.
            Do("up");
            Assert.Equal(typeof(LoginSelectorPage), CurrentPage);

            // RemoteLogin false while the support page is open also closes it, leaving the
            // selector.
            Do("tap Ügyfélszolgálat", "page RemoteLogin false");
            Assert.Equal(typeof(LoginSelectorPage), CurrentPage);
        }

        [Fact]
        public void MainViewCallbacks_InjectTheSystemInfoPrintAndOpenTheLauncher()
        {
            Start();
            // All three callbacks run on the main view: system info gets the form name, the text
            // is printed, and the external link goes to the launcher.
            Do("page GetSystemInfo profil", "page TestToConsole szia", "page NavigationExternal https://example.org/cikk");

            Assert.True(Shows("\"form\":\"profil\"}');"), Printed);
            Assert.Contains("[TestToConsole] -> szia", Printed);
            Assert.Contains("[launcher] opens https://example.org/cikk", Printed);
        }

        [Fact]
        public void RemoteLogout_ClearsTheHashAndReloadsHome()
        {
            Start();
            LogIn();

            // Logout empties the hash and reloads the Home link.
            Do("page RemoteLogout");
            Assert.Equal("", APIMgr.AutoLoginHash);
            Assert.Equal(PageLinks.GetPageLink(Enums.PageType.Home), MainUrl);
        }

        [Fact]
        public void RegistrationCompleted_HidesTheLoadingOverlay()
        {
            Start();
            // The overlay is shown first so RegistrationCompleted has one to hide; Settle runs
            // before IsLoading is checked.
            Phone.OnMain(() => { LoadingAnimation.Show("Regisztráció..."); return 0; });
            Phone.Settle();
            Assert.True(LoadingAnimation.IsLoading);

            Do("page RegistrationCompleted");
            Assert.False(LoadingAnimation.IsLoading);
        }

        [Fact]
        public void PickPhotos_InjectsTheChosenPhotoAndNothingWhenNoneIsChosen()
        {
            Start();
            string photo = Path.Combine(DataDirectory, "kep.jpg");
            // This file is what the photo step chooses; its bytes come back base64-encoded in the
            // AddNewPhotos script.
            File.WriteAllBytes(photo, new byte[] { 0xFF, 0xD8, 0xFF, 0xE0 });

            // No photo has been chosen yet, so PickPhotos injects no script.
            Do("page PickPhotos gallery");
            Assert.DoesNotContain("AddNewPhotos", Printed);

            Do("photo " + photo, "page PickPhotos camera");
            Assert.True(Shows("[web] script: AddNewPhotos('data:image/jpeg;base64,/9j/4A==');"), Printed);
        }

        [Fact]
        public void PullToRefresh_ReloadsTheCurrentUrlUnlessTurnedOff()
        {
            Start();
            Do("link https://www.datingsite.example/tarskereso/kereses", "refresh");
            string reload = "[web] loading " + Site.Prefix + "/tarskereso/kereses";
            // Splitting on the load line gives one more piece than there are loads, so 3 means two
            // loads: one by the link and one by the refresh.
            Assert.Equal(3, Printed.Split(reload).Length);

            Do("page EnableRefreshView false", "refresh");
            Assert.False(MainElement.IsEnabled);
            // Still 3 pieces: with the refresh view turned off, the refresh step loads nothing.
            Assert.Equal(3, Printed.Split(reload).Length);

            Do("page EnableRefreshView true");
            Assert.True(MainElement.IsEnabled);
        }

        [Fact]
        public void EnableRefreshView_LeavesAMessageElementAlone()
        {
            Start();
            // With the main element marked as a Message page, EnableRefreshView false leaves it
            // enabled.
            Phone.OnMain(() => MainElement.PageType = Enums.PageType.Message);

            Do("page EnableRefreshView false");
            Assert.True(MainElement.IsEnabled);
        }

        [Fact]
        public void Back_OnTheMainPage_GoesBackInTheWebView()
        {
            Start();
            // Back on the main page steps back in the web view to Home and does not close the app.
            Do("link https://www.datingsite.example/tarskereso/kereses", "back");

            Assert.Equal(PageLinks.GetPageLink(Enums.PageType.Home), MainUrl);
            Assert.DoesNotContain("the app closes", Printed);
        }

        [Fact]
        public void OpenedNotification_LoadsItsLinkUnderThePrefix()
        {
            Start();
            LogIn();

            // A notification link on the site's host loads with that host replaced by the
            // fixture's prefix.
            Do("push https://www.datingsite.example/tarskereso/postafiok/");
            Assert.Equal(Site.Prefix + "/tarskereso/postafiok/", MainUrl);
        }

        [Fact]
        public void HeldNotification_LoadsWhenTheNetworkReturnsOrAfterTheNextLoad()
        {
            Start();
            LogIn();
            string home = MainUrl;
            // Offline the notification is held and the main view stays on the home URL until the
            // network returns.
            Do("net off", "push https://www.datingsite.example/tarskereso/postafiok/");
            Assert.Equal(home, MainUrl);
            Do("net on");
            Assert.Equal(Site.Prefix + "/tarskereso/postafiok/", MainUrl);

            // After logout the pushed link does not replace the Home load and only loads once the
            // next login completes.
            Do("page RemoteLogout", "push https://www.datingsite.example/tarskereso/kapcsolatok");
            Assert.Equal(PageLinks.GetPageLink(Enums.PageType.Home), MainUrl);
            LogIn();
            Assert.Equal(Site.Prefix + "/tarskereso/kapcsolatok", MainUrl);
        }

        [Fact]
        public void AppLinks_OpenSiteLinksUnderThePrefixAndOthersInTheBrowser()
        {
            Start();
            Do("link https://www.datingsite.example/tarskereso/kereses");
            Assert.Equal(Site.Prefix + "/tarskereso/kereses", MainUrl);

            // A track link's url parameter is URL-decoded and followed: a site address opens under
            // the prefix, another host opens in the browser.
            Do("link https://www.datingsite.example/track?url=https%3A%2F%2Fwww.datingsite.example%2Ftarskereso%2Fkapcsolatok");
            Assert.Equal(Site.Prefix + "/tarskereso/kapcsolatok", MainUrl);

            Do("link https://www.datingsite.example/track?url=https%3A%2F%2Fexample.org%2Fhirlevel");
            Assert.Contains("[browser] opens https://example.org/hirlevel", Printed);

            // A track link with no url parameter must not throw on the main thread.
            Do("link https://www.datingsite.example/track");
            Assert.DoesNotContain("the main thread threw", Printed);
        }

        [Fact]
        public void PasswordResetLink_WhileTheLoginPagesAreUp_OpensTheSupportPage()
        {
            Start();
            Do("page RemoteLogin false", "tap Belépés tagoknak", "tap Elfelejtettem a jelszavam", "type mailEntry anna@example.com", "tap Mehet");
            Assert.True(Site.Logged("mail to anna@example.com"));
            // The reset link is the last space-separated word of the fixture's mail line.
            string link = Site.Line("mail to anna@example.com").Split(' ')[^1];

            Do("link " + link);
            Assert.Equal(typeof(SupportPage), CurrentPage);
            // The support page loads the link with the site's host swapped for the fixture's
            // prefix, and the load completes.
            Assert.Equal(link.Replace("https://www.datingsite.example", Site.Prefix), SupportUrl);
            Assert.Contains("[web] loaded " + SupportUrl, Printed);
        }
    }
}
