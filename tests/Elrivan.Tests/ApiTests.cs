using System;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Elrivan.Extension;
using Elrivan.WebAPI;
using Xunit;

namespace Elrivan.Tests
{
    /// <summary>The site's web API as the app calls it.</summary>
    public class ApiTests : AppTest
    {
        public ApiTests(SiteFixture site) : base(site)
        {
        }

        [Fact]
        public async Task CallsWithNoScreen_ReachTheSiteAndReturnItsAnswer()
        {
            Start();

            // The redirect is expected under the site's own prefix, which changes from run to run
            // because SiteFixture picks a free port.
            var init = await APIMgr.Instance.SendInit();
            Assert.True(init.Success);
            Assert.Equal(Site.Prefix + "/tarskereso/kezdolap", init.NewUrl);

            var mail = await APIMgr.Instance.SendMailToSupport(new CustomerEmail { email = "anna@example.com", jelentesoka = "hiba", targy = "Belépés", szoveg = "Nem tudok belépni." });
            Assert.True(mail.Success);
            Assert.True(Site.Logged("support mail from anna@example.com (hiba): Belépés: Nem tudok belépni."));

            var payment = await APIMgr.Instance.ApplePaymentComplet(new ApplePaymantParams { receiptData = "bizonylat", productId = "premium_1" });
            Assert.False(payment.Success);
            Assert.Equal("A fizetés nem igazolható, a vásárlás nem jött létre.", payment.ErrorMessage);
        }

        [Fact]
        public void InAppPaymentAnswers_AreInjectedIntoThePage()
        {
            Start();
            // The callback manager is private, so it is read by reflection; renaming this field in
            // MainPage breaks this line.
            var callbacks = (PageCallbackMgr)typeof(MainPage).GetField("mPageCallbackMgr", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(MainPage);

            callbacks.InjectFinishedInAppPaymentData("{\"productId\":\"premium_1\"}");
            callbacks.InjectCancelledInAppPayment();
            Assert.True(Shows("[web] script: FinishedInAppPayment('{\"productId\":\"premium_1\"}');"), Printed);
            Assert.True(Shows("[web] script: CancelledInAppPayment();"), Printed);
        }

        [Fact]
        public void CrashReports_ReachTheSiteWithTheDevicesData()
        {
            Start();
            CrashRiport.SendRiportAsync(new InvalidOperationException("teszt hiba 18"), " [teszt] ");

            Assert.True(Site.Logged("teszt hiba 18"));
            Assert.Contains("\"OS\":\"Android\",\"OSVersion\":\"13\",\"phone\":\" Google Phone stand-in Pixel 7 Virtual \"", Site.Line("teszt hiba 18"));
        }

        [Fact]
        public async Task OverlappingCalls_EachReadTheirOwnAnswer()
        {
            Start();
            // Both calls start on the main thread before either answer arrives; the registration
            // still has to succeed, which shows it did not read the init reply.
            var registration = await Phone.OnMain(() =>
            {
                var request = APIMgr.Instance.RegistrationRequest(new RegistrationGenderAndOrientation { sex = "2", lookingFor = "1" }, Enums.RegisterType.email, string.Empty);
                _ = APIMgr.Instance.SendInit();
                return request;
            });

            Assert.True(registration.Success, registration.ErrorMessage);
        }

        [Fact]
        public void TermsWhoseDocumentCannotBeDownloaded_GiveNoPath()
        {
            Start();
            // The one-off server supplies the list of documents, but the terms PDF is then
            // requested from the site, where the download fails.
            string url = WithReply(200, $"{{\"terms\":\"{Site.Prefix}/nincs.pdf\",\"privacy\":\"{Site.Prefix}/adatvedelem.pdf\"}}", () => TermsMgr.GetTermUrlAsync(Enums.PDFFile.ASZF));

            Assert.Equal("", url);
        }

        [Fact]
        public void ASuccessWithoutARedirect_CountsAsAFailure()
        {
            Start();
            var init = WithReply(200, "{}", () => APIMgr.Instance.SendInit());

            Assert.False(init.Success);
        }

        [Fact]
        public void AReplyThatIsNotJson_IsAFailureWithAGeneralMessage()
        {
            Start();
            var login = WithReply(502, "<html>Bad Gateway</html>", () => APIMgr.Instance.LoginRequest(new LoginParams { email = "anna@example.com", password = "Tavasz2024" }));

            Assert.False(login.Success);
            Assert.Equal("Valamilyen hiba történt", login.ErrorMessage);
        }

        /// <summary>Makes one call against a server that answers every request with the reply given.</summary>
        static T WithReply<T>(int status, string body, Func<Task<T>> call)
        {
            string prefix = SiteFixture.FreePrefix();
            using var server = new HttpListener();
            server.Prefixes.Add(prefix + "/");
            server.Start();
            // The loop answers every request identically until the using closes the listener when
            // the method returns.
            _ = Task.Run(async () =>
            {
                while (server.IsListening)
                {
                    var context = await server.GetContextAsync();
                    byte[] bytes = Encoding.UTF8.GetBytes(body);
                    context.Response.StatusCode = status;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            });
            // The previous prefix is restored in finally, so later tests reach the shared site
            // again even if the call throws.
            string site = Environment.GetEnvironmentVariable("ELRIVAN_PREFIX");
            Environment.SetEnvironmentVariable("ELRIVAN_PREFIX", prefix);
            try
            {
                return call().Result;
            }
            finally
            {
                Environment.SetEnvironmentVariable("ELRIVAN_PREFIX", site);
            }
        }
    }
}
