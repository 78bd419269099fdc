/*
 * Checks registration by e-mail, Google and Apple, and how the install referrer is stored on the
 * first start. Each registration's choices are matched against the line the fixture logs for it.
 * Accounts and referrers get a new GUID per test so runs never collide, except where registering
 * the same account twice is the point.
 */
using System;
using Elrivan.Controls;
using Elrivan.WebAPI;
using Plugin.FirebasePushNotification;
using Xunit;

namespace Elrivan.Tests
{
    public class RegistrationTests : AppTest
    {
        public RegistrationTests(SiteFixture site) : base(site)
        {
        }

        [Fact]
        public void EmailRegistration_SendsTheChoicesLoadsTheRedirectAndClosesThePages()
        {
            // A unique referrer lets the test find its own registration line in the fixture's log.
            string referrer = "utm_source=" + Guid.NewGuid();
            Start(referrer: referrer);
            Do("page RemoteLogin false", "tap Regisztráció", "tap ManRB", "tap LookingForManRB", "tap Tovább", "tap Regisztráció emaillel");

            Assert.True(Site.Logged(referrer));
            string registered = Site.Line(referrer);
            // sex 2 and looking for 2 come from the ManRB and LookingForManRB taps.
            Assert.Contains("registered: email, sex 2, looking for 2", registered);
            Assert.Equal(1, StackCount);
            // The third space-separated word of the logged line becomes the last path segment of
            // the registration redirect.
            Assert.Equal($"{Site.Prefix}/tarskereso/regisztracio/{registered.Split(' ')[2]}", MainUrl);
            Assert.NotEqual("", APIMgr.AutoLoginHash);
        }

        [Fact]
        public void GoogleRegistration_RegistersTheAccountsToken()
        {
            Start();
            string account = "google." + Guid.NewGuid();
            Do("google " + account);
            Register("googleReg");

            // The logged line carries sex 1, looking for 2 and the token the push plugin currently
            // holds.
            Assert.True(Site.Logged($"registered: google, sex 1, looking for 2, push token {CrossFirebasePushNotification.Current.Token}"));
            Assert.Equal(1, StackCount);
            Assert.StartsWith(Site.Prefix + "/tarskereso/regisztracio/", MainUrl);
        }

        [Fact]
        public void GoogleRegistration_OfARegisteredAccount_ShowsTheSiteMessage()
        {
            Start();
            Do("google " + "twice." + Guid.NewGuid());
            Register("googleReg");
            Do("page RemoteLogout");
            // The same account registers a second time after logout, so the page stays open with
            // the site's message.
            Register("googleReg");

            Assert.Equal(typeof(RegistrationPage), CurrentPage);
            Assert.Equal("Ezzel a fiókkal már regisztráltak!", Label("errorMeassageLabel"));
        }

        [Fact]
        public void AppleRegistration_OnIOS_RegistersTheAuthorizationCode()
        {
            Start("iOS");
            Do("apple apple." + Guid.NewGuid());
            Register("appleReg");

            Assert.True(Site.Logged($"registered: apple, sex 1, looking for 2, push token {CrossFirebasePushNotification.Current.Token}"));
            Assert.Equal(1, StackCount);
            Assert.StartsWith(Site.Prefix + "/tarskereso/regisztracio/", MainUrl);
        }

        [Fact]
        public void InstallReferrer_IsStoredOnceOnFirstStart()
        {
            Start(referrer: "utm_source=elso");

            // The referrer given at start is stored and FirstInstall is cleared, so it is read
            // only once.
            Assert.Equal("utm_source=elso", CustomeWebView.ReferrerUrl);
            Assert.False(CustomeWebView.FirstInstall);
        }

        [Fact]
        public void InstallReferrer_ServiceError_IsReportedAndNotRetried()
        {
            // With a null referrer the referrer service fails: the error is logged, FirstInstall
            // is still cleared so it is not retried, and ReferrerUrl stays empty.
            Start(referrer: null);

            Assert.True(Site.Logged("ReferrerClientError"));
            Assert.False(CustomeWebView.FirstInstall);
            Assert.Equal("", CustomeWebView.ReferrerUrl);
        }
    }
}
