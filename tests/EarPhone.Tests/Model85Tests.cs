/*
 * Connects model 85 through PhoneSession.ConnectModel85, which leaves the microphone prompt open,
 * so each test first allows or denies it. The checks use the headset's logged stored values: ANC
 * taps, slider and canvas drags, EQ presets, custom node edits, page swipes and settings switches
 * must each reach the headset. Microphone input from a generated WAV must also enlarge the
 * visualizer's drawing. Helpers build that WAV, read a canvas's drawn pixel count from the screen
 * and decline the microphone.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace EarPhone.Tests
{
    /// <summary>Model 85's main pages and settings against the headset.</summary>
    public class Model85Tests
    {
        /// <summary>A second of a loud 440 Hz tone.</summary>
        static string LoudWav()
        {
            // 44100 samples at 44100 Hz make one second. Each sample is 12000·sin(2π·440·i/44100),
            // so it swings between -12000 and 12000 within the short range.
            var samples = Enumerable.Range(0, 44100).Select(i => (short)(12000 * Math.Sin(2 * Math.PI * 440 * i / 44100))).ToArray();
            // The file name is fixed, so each call overwrites the same file in the temp directory.
            return PhoneSession.WriteWav(Path.Combine(Path.GetTempPath(), "earphone-loud.wav"), 44100, samples);
        }

        static int Drawn(string screen, string canvas)
        {
            // Takes N from the canvas's "drawn N px" entry in the show output; if the canvas line
            // is absent, the parse throws and the test fails.
            return int.Parse(Regex.Match(screen, "#" + canvas + " .* drawn (\\d+) px").Groups[1].Value);
        }

        static void DenyMicrophone(PhoneSession phone)
        {
            // Declining brings a Chinese prompt, which is answered no so the test goes on from
            // MainPage.
            phone.Send("deny");
            phone.WaitFor("[prompt] 无法访问麦克风");
            phone.Send("answer no");
        }

        [Fact]
        public void AncModeTapWritesTheStatusAndTheMicrophoneDrivesTheVisualizer()
        {
            // --mic hands the phone the loud WAV path as microphone input.
            using (var phone = PhoneSession.ConnectModel85("--headset", PhoneSession.Headset85, "--mic", LoudWav()))
            {
                // The drawn count is read before the microphone is allowed, as the quiet baseline.
                int quiet = Drawn(phone.ShowUntil("drawn"), "canvasViewAnc");
                phone.Send("allow");
                phone.WaitFor("min audio buffer size");
                phone.Send("wait 1000");
                var screen = phone.Show();
                // After one second of the tone the canvas must draw more than twice the baseline;
                // the screen is passed as the failure message.
                Assert.True(Drawn(screen, "canvasViewAnc") > 2 * quiet, screen);
                Assert.Matches("#anc30 \\[anc30.png\\] turned \\d+", screen);
                phone.Send("tap anc_indoor.png");
                phone.WaitFor("stored status: env 3, amp 7/7, anc 5/5");
                Assert.Contains("Label \"Indoor\"", phone.Show());
                // A tap while the write of the one before is pending still reaches the headset.
                phone.Send("tap anc_outdoor.png");
                // Outdoor is tapped and Commute follows at once; the last stored env must be 1,
                // the value of the second tap.
                phone.Send("tap anc_comm.png");
                phone.WaitFor("stored status: env 1");
            }
        }

        [Fact]
        public void AmplificationSliderAndCanvasDragWriteTheLevel()
        {
            using (var phone = PhoneSession.ConnectModel85("--headset", PhoneSession.Headset85))
            {
                DenyMicrophone(phone);
                // Swiping to carousel page 1 logs env 5.
                phone.Send("swipe carouselViewControl 1");
                phone.WaitFor("stored status: env 5");
                // A drag along touchLayout from x 30 to x 150 at y 8 stores amp 4/4.
                phone.Send("touch touchLayout down 30 8");
                phone.Send("touch touchLayout move 100 8");
                phone.Send("touch touchLayout up 150 8");
                phone.WaitFor("stored status: env 5, amp 4/4");
                phone.Send("wait 300");
                // A vertical drag of 100 px up on the envir canvas stores amp 3/3.
                phone.Send("touch canvasViewEnvir down 100 300");
                phone.Send("touch canvasViewEnvir move 100 200");
                phone.Send("touch canvasViewEnvir up 100 200");
                phone.WaitFor("stored status: env 5, amp 3/3");
            }
        }

        [Fact]
        public void EqPresetsCustomNodeResetAndSaveReachTheHeadset()
        {
            using (var phone = PhoneSession.ConnectModel85("--headset", PhoneSession.Headset85))
            {
                DenyMicrophone(phone);
                phone.Send("swipe carouselViewControl 2");
                // The Pop preset writes every node; node 1 and node 5 are checked.
                phone.Send("tap Pop");
                phone.WaitFor("stored node 01: frequency 135, gain 32, q 5120");
                phone.WaitFor("stored node 05: frequency 0, gain 0, q 4096");
                phone.Send("tap Custom");
                phone.WaitFor("stored node 05: frequency 8000, gain 0, q 6144");
                // Node 3 (500 Hz, 0 dB) sits at log10(500 / 20) / 3 of the width, on the centre line;
                // focused, its right Q handle (for Q 1.5) lies 93.8 to the right and 63.7 below.
                phone.Send("touch canvasViewCustom down 167.7 130");
                phone.Send("touch canvasViewCustom up 167.7 130");
                phone.WaitFor("stored node 03");
                phone.Send("wait 300");
                // The handle is at 167.7 + 93.8 = 261.5 and 130 + 63.7 = 193.7, and it is dragged
                // 38.5 to the right, to x 300.
                phone.Send("touch canvasViewCustom down 261.5 193.7");
                phone.Send("touch canvasViewCustom move 300 193.7");
                phone.Send("touch canvasViewCustom up 300 193.7");
                // 38.5 to the right widens the circle by a quarter of that in pixels: Q 0.33.
                var q = int.Parse(Regex.Match(phone.WaitFor("stored node 03"), "q (\\d+)").Groups[1].Value) / 4096.0;
                Assert.InRange(q, 0.32, 0.34);
                // The label shows the same Q rounded to two decimals.
                Assert.Contains("#q \"Q:" + q.ToString("0.00") + "\"", phone.Show());
                // The handle moved as far as the circle grew; a slow drag of 6 back in ten steps: Q 0.44.
                phone.Send("wait 300");
                // A quarter of 38.5 is about 9.6, so the handle now sits at 261.5 + 9.6 = 271.1
                // and 193.7 + 9.6 = 203.3.
                phone.Send("touch canvasViewCustom down 271.1 203.3");
                for (int i = 1; i <= 10; i++)
                {
                    // Ten moves of 0.6 px each go from 270.5 down to 265.1, six pixels in all.
                    phone.Send("touch canvasViewCustom move " + (271.1 - 0.6 * i).ToString("0.0") + " 203.3");
                }
                phone.Send("touch canvasViewCustom up 265.1 203.3");
                q = int.Parse(Regex.Match(phone.WaitFor("stored node 03"), "q (\\d+)").Groups[1].Value) / 4096.0;
                Assert.InRange(q, 0.43, 0.45);
                phone.Send("wait 300");
                // Dragging node 3 itself up and to the right changes its frequency and gain.
                phone.Send("touch canvasViewCustom down 167.7 130");
                phone.Send("touch canvasViewCustom move 167.7 100");
                phone.Send("touch canvasViewCustom move 190 90");
                phone.Send("touch canvasViewCustom up 190 90");
                var stored = Regex.Match(phone.WaitFor("stored node 03"), "frequency (\\d+), gain (\\d+), q (\\d+)");
                var screen = phone.Show();
                Assert.Contains("#freq \"" + stored.Groups[1].Value + " HZ\"", screen);
                var shownGain = double.Parse(Regex.Match(screen, "#gain \"\\+([0-9.]+)dB\"").Groups[1].Value);
                // The stored gain is in tenths of a dB: a stored 32 is a shown +3.2dB, and the
                // shown value may exceed it by at most 0.1.
                Assert.InRange(shownGain - int.Parse(stored.Groups[2].Value) / 10.0, 0, 0.1);
                // The drag must have moved the frequency off the 500 Hz it started at.
                Assert.NotEqual("500", stored.Groups[1].Value);
                phone.Send("tap Reset");
                // Reset restores node 3 to 500 Hz, 0 gain and q 6144, which is Q 1.5.
                phone.WaitFor("stored node 03: frequency 500, gain 0, q 6144");
                phone.Send("tap Save");
                phone.WaitFor("saved changes");
            }
        }

        [Fact]
        public void PageSwipesWriteTheEnvModeAndStopWhileASliderIsHeld()
        {
            using (var phone = PhoneSession.ConnectModel85("--headset", PhoneSession.Headset85))
            {
                DenyMicrophone(phone);
                // The outdoor ANC tap stores env 2 before the page is swiped.
                phone.Send("tap anc_outdoor.png");
                phone.WaitFor("stored status: env 2");
                phone.Send("swipe carouselViewControl 1");
                phone.WaitFor("stored status: env 5");
                // While touchLayout is held down, a swipe must not turn the carousel.
                phone.Send("touch touchLayout down 100 8");
                phone.Send("swipe carouselViewControl 2");
                phone.WaitFor("[screen] the swipe does not turn carouselViewControl");
                phone.Send("touch touchLayout up 100 8");
                phone.Send("swipe carouselViewControl 2");
                // After the release the swipe goes through to MainPageThree, and env 2 is stored
                // again.
                phone.WaitFor("stored status: env 2");
                Assert.Contains("MainPageThree", phone.Show());
            }
        }

        [Fact]
        public void SettingsSwitchesResetLanguageAndModel()
        {
            using (var phone = PhoneSession.ConnectModel85("--headset", PhoneSession.Headset85))
            {
                DenyMicrophone(phone);
                phone.Send("tap settingsImg");
                // The page reads the settings first.
                phone.WaitFor("updated settings");
                // SmartSwitchOn stores always on 1 and FlightModeOn stores it back to 0, with the
                // other settings unchanged.
                phone.Send("tap SmartSwitchOn");
                phone.WaitFor("stored settings: light sensor 0, touch 1, auto shutdown 1, always on 1");
                phone.Send("tap FlightModeOn");
                phone.WaitFor("stored settings: light sensor 0, touch 1, auto shutdown 1, always on 0");
                Assert.Contains("#SmartSwitchOff [switch_off.png]", phone.Show());
                phone.Send("tap Factory reset");
                phone.WaitFor("[prompt] Restore the factory settings?");
                phone.Send("answer yes");
                phone.WaitFor("factory reset");
                // Language switches the labels to Chinese; back on MainPage the English ANC title
                // is gone.
                phone.Send("tap Language");
                Assert.Contains("Label \"设置\"", phone.Show());
                phone.Send("back");
                phone.WaitFor("[page] MainPage");
                Assert.DoesNotContain("Noise Cancelling", phone.Show());
                phone.Send("tap settingsImg");
                // Dropping the headset while settings are open logs a Chinese disconnect message.
                // Tapping the Chinese model entry then returns to ConnectPage.
                phone.Send("headset " + PhoneSession.Headset85 + " off");
                phone.WaitFor("socket被断开");
                phone.Send("tap 型号");
                phone.WaitFor("[page] ConnectPage");
            }
        }
    }
}
