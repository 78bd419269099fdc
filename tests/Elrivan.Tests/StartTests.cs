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
            int shown = Printed.IndexOf("[overlay] shown: Alkalmazás indítása...");
            int loaded = Printed.IndexOf("[web] loaded " + home);
            int hidden = Printed.IndexOf("[overlay] hidden");
            Assert.True(shown >= 0 && shown < loaded && loaded < hidden, Printed);
        }
    }
}
