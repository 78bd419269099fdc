/*
 * Checks app start and reactions to network and sleep changes: the home link loads under the
 * loading overlay, a load error still hides the overlay, an offline start or lost network shows
 * NoInternetConnection until the network returns, and sleep and resume switch App.Sleeped. The
 * order of lines in the printed log proves when the overlay was shown and hidden.
 */
using System;
using Elrivan.Extension;
using Xunit;

namespace Elrivan.Tests
{
    public class StartTests : AppTest
    {
        public StartTests(SiteFixture site) : base(site)
        {
        }

        [Fact]
        public void Start_LoadsTheHomeLinkUnderTheLoadingOverlay()
        {
            Start();

            string home = PageLinks.GetPageLink(Enums.PageType.Home);
            Assert.Equal(home, MainUrl);
            // IndexOf finds the first occurrence of each line; shown before loaded before hidden
            // means the home page finished loading while the overlay was up.
            int shown = Printed.IndexOf("[overlay] shown: Alkalmazás indítása...");
            int loaded = Printed.IndexOf("[web] loaded " + home);
            int hidden = Printed.IndexOf("[overlay] hidden");
            Assert.True(shown >= 0 && shown < loaded && loaded < hidden, Printed);
        }

        [Fact]
        public void Start_HidesTheOverlayOnALoadError()
        {
            // The prefix points at an address where the load fails with error -1; finally restores
            // it so later tests load from the fixture again.
            Environment.SetEnvironmentVariable("ELRIVAN_PREFIX", "http://127.0.0.1:1");
            try
            {
                Start();
            }
            finally
            {
                Environment.SetEnvironmentVariable("ELRIVAN_PREFIX", Site.Prefix);
            }

            Assert.Contains("[web] error -1: http://127.0.0.1:1/tarskereso/kezdolap", Printed);
            Assert.False(LoadingAnimation.IsLoading);
        }

        [Fact]
        public void StartOffline_ShowsTheNoInternetPageUntilTheNetworkReturns()
        {
            Start(offline: true);
            Assert.Equal(typeof(NoInternetConnection), CurrentPage);

            Do("net on");
            Assert.Equal(typeof(MainPage), CurrentPage);
        }

        [Fact]
        public void NetworkLostAndBack_ShowsTheNoticeAndReloadsTheContent()
        {
            Start();
            Do("net off");
            Assert.Equal(typeof(NoInternetConnection), CurrentPage);

            // Splitting counts loads plus one; exactly one more piece after net on means the same
            // URL was loaded once more.
            int reloads = Printed.Split("[web] loading " + MainUrl).Length;
            Do("net on");
            Assert.Equal(typeof(MainPage), CurrentPage);
            Assert.Equal(reloads + 1, Printed.Split("[web] loading " + MainUrl).Length);
        }

        [Fact]
        public void NetworkBackWhileAsleep_RemovesTheNoticeWithoutReloading()
        {
            Start();
            // The app is asleep when the network goes, so its return removes the notice without
            // starting any load.
            Do("sleep", "net off");
            int loads = Printed.Split("[web] loading").Length;
            Do("net on");

            Assert.Equal(typeof(MainPage), CurrentPage);
            Assert.Equal(loads, Printed.Split("[web] loading").Length);
        }

        [Fact]
        public void SleepAndResume_AreFollowedByAppSleeped()
        {
            Start();
            Do("sleep");
            Assert.True(App.Sleeped);
            Do("resume");
            Assert.False(App.Sleeped);
        }
    }
}
