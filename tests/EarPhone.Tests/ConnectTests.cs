/*
 * Drives the app's connect flow by writing commands to a PhoneSession and waiting for lines in its
 * output. Model 85 with a headset reaches MainPage after one request and four replies. Without a
 * headset it walks the permission and Bluetooth prompts, then leaves by back or skip. Model 83
 * connects, loses its link and reconnects; without a headset it lands on its help page. Each
 * WaitFor moves the session's mark past the line it matched, so the waits in a test must name
 * lines in the order the phone prints them. The last test calls Bluetooth's private scanStream
 * directly to check how it cuts and joins frames.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Xunit;

namespace EarPhone.Tests
{
    /// <summary>Connecting both models, and model 83's dropped link, on the stand-in phone with the headset stand-in.</summary>
    public class ConnectTests
    {
        [Fact]
        public void Model85ConnectsReadsTheHeadsetAndOpensMainPage()
        {
            using (var phone = PhoneSession.OpenConnectPage("AW-85", "--headset", PhoneSession.Headset85))
            {
                phone.WaitFor("[page] ConnectPage");
                phone.Send("tap Connect");
                phone.WaitFor("ACCESS_COARSE_LOCATION");
                phone.Send("allow");
                // The request and the four replies are awaited in this order; a reply printed
                // before an earlier awaited line would be passed over and the wait would time out.
                phone.WaitFor("request FF 01 00 08 00 0A 02 1A 06");
                phone.WaitFor("reply FF 01 00 02 00 0A 82 1A 00 06");
                phone.WaitFor("reply FF 01 00 08 00 0A 82 1A 00 04 02 04 07 07 00 00");
                phone.WaitFor("reply FF 01 00 09 00 0A 82 1A 00 02 05 1F 40 00 00 18 00");
                phone.WaitFor("reply FF 01 00 06 00 0A 82 1A 00 08 01 01 01 01");
                phone.WaitFor("[page] MainPage");
            }
        }

        [Fact]
        public void Model85WithoutHeadsetGivesTheButtonBackAndSkipOrBackLeave()
        {
            // With no headset argument and Bluetooth off, the later search ends in the "not found
            // bonded device" line.
            using (var phone = PhoneSession.OpenConnectPage("AW-85", "--bluetooth-off"))
            {
                phone.WaitFor("[page] ConnectPage");
                phone.Send("tap Connect");
                phone.Send("deny");
                phone.WaitFor("[prompt] Cannot search for Bluetooth devices");
                phone.Send("answer yes");
                // Answering yes opens the app's details settings, so Connect is tapped again to
                // ask for the permission a second time.
                phone.WaitFor("[phone] opens android.settings.APPLICATION_DETAILS_SETTINGS package:earphone.droid");
                phone.Send("tap Connect");
                phone.Send("allow");
                phone.WaitFor("[prompt] An app wants to turn on Bluetooth.");
                phone.Send("answer yes");
                phone.WaitFor("not found bonded device");
                // After the failed search the Connect button is shown again for a retry.
                Assert.Contains("Button #connectBtn \"Connect\"", phone.Show());
                // Back returns to the device page; tapping the model and then skipImg reaches
                // MainPage with no headset connected.
                phone.Send("back");
                phone.WaitFor("[page] SelectDevicePage");
                phone.Send("tap AW-85");
                phone.Send("tap skipImg");
                phone.WaitFor("[page] MainPage");
            }
        }

        [Fact]
        public void Model83ConnectsByItselfAndOpensMainPage83ThenLosesTheLink()
        {
            using (var phone = PhoneSession.ConnectModel83("--headset", PhoneSession.Headset83))
            {
                // ConnectModel83 has already waited for MainPage83, so this reply is looked up in
                // the whole Output instead of being awaited.
                Assert.Contains("reply FF 01 00 09 00 0A 82 1A 00 0B 00 53 00 00", phone.Output);
                // The headset command drops the link, which should bring the toast and a return to
                // SelectDevicePage.
                phone.Send("headset " + PhoneSession.Headset83 + " off");
                phone.WaitFor("[toast] The headphones were disconnected.");
                // ShowUntil polls until SelectDevicePage is on screen, and that screen must no
                // longer hold MainPage83.
                Assert.DoesNotContain("MainPage83", phone.ShowUntil("SelectDevicePage"));
                // A main page closed with the first link tells nothing of the second one's drop.
                phone.Send("wait 500");
                phone.Show();
                int toasts = phone.Output.Split("[toast] The headphones").Length - 1;
                phone.Send("headset " + PhoneSession.Headset83 + " on");
                phone.Send("tap AW-83");
                phone.WaitFor("[page] MainPage83");
                phone.Send("headset " + PhoneSession.Headset83 + " off");
                phone.ShowUntil("SelectDevicePage");
                phone.Send("wait 500");
                phone.Show();
                // The second drop must add exactly as many toasts as the first: with one toast
                // after the first drop the total must be 2, and any extra toast raises it.
                Assert.Equal(2 * toasts, phone.Output.Split("[toast] The headphones").Length - 1);
            }
        }

        [Fact]
        public void Model83WithoutHeadsetOpensTheHelpPageAndItsTip()
        {
            // No headset argument is given, so after the location permission is allowed this model
            // ends on its help page.
            using (var phone = PhoneSession.OpenConnectPage("AW-83"))
            {
                // A page left behind must not answer the next page's permission results.
                for (int i = 0; i < 2; i++)
                {
                    phone.WaitFor("ACCESS_COARSE_LOCATION");
                    phone.Send("deny");
                    phone.WaitFor("[prompt] Cannot search for Bluetooth devices");
                    phone.Send("answer no");
                    phone.Send("back");
                    phone.WaitFor("[page] SelectDevicePage");
                    phone.Send("tap AW-83");
                }
                phone.WaitFor("ACCESS_COARSE_LOCATION");
                phone.Send("allow");
                phone.WaitFor("[page] ConnectHelpPage83");
                // The tip stays hidden until tipImg is tapped. The first tap shows #tipName with
                // the up icon, and the second tap shows the down icon.
                Assert.DoesNotContain("#tipName", phone.Show());
                phone.Send("tap tipImg");
                Assert.Contains("Image #tipImg [icon_up.png]", phone.ShowUntil("#tipName"));
                phone.Send("tap tipImg");
                Assert.Contains("Image #tipImg [icon_down.png]", phone.Show());
                // Each of the two denied passes gives one prompt. A page left behind that answered
                // a later denial would add one more, raising the count above 2.
                Assert.Equal(2, phone.Output.Split("[prompt] Cannot search").Length - 1);
            }
        }

        [Fact]
        public void ScanStreamSplitsTwoFramesOfOneReadAndJoinsAFrameSplitAcrossTwoReads()
        {
            // Runs in this test process: the app directory is set, Bluetooth is initialised with a
            // new Activity, and CurDevice is set to a device fetched by address from the default
            // adapter.
            StandIn.Phone.AppDir = AppContext.BaseDirectory;
            EarPhone.Droid.Bluetooth.Init(new Android.App.Activity());
            var bluetooth = new EarPhone.Droid.Bluetooth { CurDevice = Android.Bluetooth.BluetoothAdapter.DefaultAdapter.GetRemoteDevice("00:11:22:33:44:55") };
            var frames = new List<byte[]>();
            // Each frame the scanner completes arrives through DeviceDataReceived and is collected
            // here in order.
            bluetooth.DeviceDataReceived += (s, e) => frames.Add(e.Data);
            // scanStream is private, so it is found by reflection and called with a buffer and the
            // count of valid bytes in it.
            var scanStream = typeof(EarPhone.Droid.Bluetooth).GetMethod("scanStream", BindingFlags.Instance | BindingFlags.NonPublic);
            var read = new byte[] { 0xFF, 0x01, 0x00, 0x01, 0x00, 0x0A, 0x86, 0x40, 0x00, 0xFF, 0x01, 0x01, 0x00, 0x00, 0x0A, 0xC0, 0x01, 0x75 };
            scanStream.Invoke(bluetooth, new object[] { read, read.Length });
            // Two frames back to back in one 18-byte read must come out as two frames: the first
            // nine bytes, then the last nine.
            Assert.Equal(2, frames.Count);
            Assert.Equal(read[..9], frames[0]);
            Assert.Equal(read[9..], frames[1]);

            // A stray byte, then a frame whose end comes in the next read.
            var first = new byte[] { 0x00, 0xFF, 0x01, 0x00, 0x01 };
            var second = new byte[] { 0x00, 0x0A, 0x86, 0x40, 0x00 };
            scanStream.Invoke(bluetooth, new object[] { first, first.Length });
            scanStream.Invoke(bluetooth, new object[] { second, second.Length });
            // Only one frame is added. The stray leading 0x00 is dropped, and the four bytes kept
            // from the first read join the five of the second, giving the same nine bytes as
            // read[..9].
            Assert.Equal(3, frames.Count);
            Assert.Equal(read[..9], frames[2]);
        }
    }
}
