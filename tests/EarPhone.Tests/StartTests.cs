using System.IO;
using Xunit;

namespace EarPhone.Tests
{
    /// <summary>Start, language and agreement, the device page and the back key on the stand-in phone, driven through its screen.</summary>
    public class StartTests
    {
        [Fact]
        public void FirstStartShowsLanguagePageAndLaterStartTheDevicePage()
        {
            // Declared outside the using block so the second session can reuse the first session's
            // storage after it is disposed.
            string data;
            using (var phone = new PhoneSession(null))
            {
                data = phone.DataDir;
                Assert.Contains("Button \"Agree\"", phone.ShowUntil("SelectLanguagePage"));
                // Disagreeing between two language taps still leaves Agree on screen and writes no
                // language.txt, so a language choice is neither saved nor accepted before
                // agreement.
                phone.Send("tap English");
                phone.Send("tap Disagree");
                phone.Send("tap English");
                Assert.Contains("Button \"Agree\"", phone.Show());
                Assert.False(File.Exists(Path.Combine(data, "language.txt")));
                // Once Agree is tapped, the chosen language is written to language.txt and the
                // device page follows.
                phone.Send("tap Agree");
                phone.Send("tap 中文");
                phone.WaitFor("[page] SelectDevicePage");
            }
            Assert.Equal("中文", File.ReadAllText(Path.Combine(data, "language.txt")));
            // A second start with the same data goes straight to the device page; the screen names
            // AW-83 but lacks the English label, so the saved language is in effect.
            using (var phone = new PhoneSession(data))
            {
                var screen = phone.ShowUntil("SelectDevicePage");
                Assert.Contains("AW-83", screen);
                Assert.DoesNotContain("AW-83 headphones", screen);
            }
        }

        [Fact]
        public void AgreementAndPrivacyPagesOpenAndCloseWithBack()
        {
            using (var phone = new PhoneSession(null))
            {
                phone.ShowUntil("SelectLanguagePage");
                // Both policy pages open from the language page and back returns to it; after
                // agreeing, the privacy page can also be opened from the device page and closed
                // back to it.
                phone.Send("tap User Agreement");
                phone.WaitFor("[page] UserAgreementPage");
                phone.Send("back");
                phone.WaitFor("[page] SelectLanguagePage");
                phone.Send("tap Privacy Policy");
                phone.WaitFor("[page] PrivacyPolicyPage");
                phone.Send("back");
                phone.WaitFor("[page] SelectLanguagePage");
                phone.Send("tap Agree");
                phone.Send("tap English");
                phone.WaitFor("[page] SelectDevicePage");
                phone.Send("tap Privacy Policy");
                phone.WaitFor("[page] PrivacyPolicyPage");
                phone.Send("back");
                phone.WaitFor("[page] SelectDevicePage");
            }
        }

        [Fact]
        public void DeviceCarouselFollowsSwipesAndOpensTheCardsConnectPage()
        {
            using (var phone = new PhoneSession(null))
            {
                phone.Send("tap Agree");
                phone.Send("tap English");
                var screen = phone.ShowUntil("SelectDevicePage");
                Assert.Contains("AW-83 headphones", screen);
                // The indicator pair marks the current card: the first image is selected at start,
                // and the second is selected after swiping to index 1.
                Assert.Contains("[icon_main_indicator_selected.png]\n      Image [icon_main_indicator.png]", screen);
                phone.Send("swipe carouselViewControl 1");
                screen = phone.ShowUntil("AW-85 headphones");
                Assert.Contains("[icon_main_indicator.png]\n      Image [icon_main_indicator_selected.png]", screen);
                // AW-85 opens ConnectPage, and AW-83 opens its own ConnectPage83.
                phone.Send("tap AW-85");
                phone.WaitFor("[page] ConnectPage");
                phone.Send("back");
                phone.WaitFor("[page] SelectDevicePage");
                phone.Send("swipe carouselViewControl 0");
                phone.Send("tap AW-83");
                phone.WaitFor("[page] ConnectPage83");
            }
        }

        [Fact]
        public void BackKeyOnTheMainPagesSendsTheAppToTheBackground()
        {
            using (var phone = new PhoneSession(null))
            {
                phone.Send("tap Agree");
                phone.Send("tap English");
                phone.WaitFor("[page] SelectDevicePage");
                phone.Send("swipe carouselViewControl 1");
                phone.Send("tap AW-85");
                // skipImg goes from the connect page straight to the main page.
                phone.Send("tap skipImg");
                phone.WaitFor("[page] MainPage");
                // On this AW-85 path deny and answer no are sent before back; the AW-83 path below
                // sends back directly.
                phone.Send("deny");
                phone.Send("answer no");
                phone.Send("back");
                phone.WaitFor("[phone] the app moved to the background");
            }
            using (var phone = new PhoneSession(null))
            {
                phone.Send("tap Agree");
                phone.Send("tap English");
                phone.WaitFor("[page] SelectDevicePage");
                phone.Send("tap AW-83");
                phone.WaitFor("[page] ConnectPage83");
                phone.Send("tap skipImg");
                phone.WaitFor("[page] MainPage83");
                phone.Send("back");
                phone.WaitFor("[phone] the app moved to the background");
                // Back sends the app to the background without leaving the page: MainPage83 is
                // still on screen afterwards.
                Assert.Contains("MainPage83", phone.Show());
            }
        }
    }
}
