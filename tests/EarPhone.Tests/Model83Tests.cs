/*
 * Connects model 83 through PhoneSession.ConnectModel83, each test in its own phone process with a
 * new data directory. Its checks rely on the headset's log lines: the main page must write modes,
 * settings and a factory reset, and switching to Chinese must change the labels. The firmware
 * update must run from transfer through reboot and commit, then report the version as current, and
 * a cancel during the transfer must abort it.
 */
using Xunit;

namespace EarPhone.Tests
{
    /// <summary>Model 83's main page and its firmware update against the headset.</summary>
    public class Model83Tests
    {
        [Fact]
        public void MainPage83WritesModesSettingsAndResetAndSwitchesLanguage()
        {
            using (var phone = PhoneSession.ConnectModel83("--headset", PhoneSession.Headset83))
            {
                phone.Send("tap Smart noise cancelling");
                // The headset logs the stored env value: 0 after this tap and 1 after the commute
                // tap.
                phone.WaitFor("stored status: env 0");
                phone.Send("wait 300");
                phone.Send("tap Commute mode");
                phone.WaitFor("stored status: env 1");
                phone.Send("tap Smart start");
                // Smart start logs always on 1 and Auto power off logs it back to 0, while the
                // other three settings stay the same.
                phone.WaitFor("stored settings: light sensor 0, touch 1, auto shutdown 1, always on 1");
                phone.Send("tap Auto power off");
                phone.WaitFor("stored settings: light sensor 0, touch 1, auto shutdown 1, always on 0");
                phone.Send("tap Factory reset");
                phone.WaitFor("[prompt] Restore the factory settings?");
                phone.Send("answer yes");
                // The reset first logs env 0 and then the factory reset line; since WaitFor only
                // searches forward, both must come in this order.
                phone.WaitFor("stored status: env 0");
                phone.WaitFor("factory reset");
                phone.Send("tap zhLanguageImg");
                // After the switch to Chinese the screen has neither the English commute label nor
                // the settings icon, and the update entry is then tapped by its Chinese label.
                var screen = phone.ShowUntil("enLanguageImg");
                Assert.DoesNotContain("Commute mode", screen);
                Assert.DoesNotContain("icon_setting.png", screen);
                phone.Send("tap 固件更新");
                phone.WaitFor("[page] UpdatePage83");
            }
        }

        [Fact]
        public void FirmwareUpdateRunsTheWholeUpgradeThenReportsUpToDate()
        {
            using (var phone = PhoneSession.ConnectModel83("--headset", PhoneSession.Headset83))
            {
                phone.Send("tap Firmware update");
                phone.WaitFor("[page] UpdatePage83");
                // Leaving the update page once checks that backImg returns to MainPage83 before
                // the real run.
                phone.Send("tap backImg");
                phone.WaitFor("[page] MainPage83");
                phone.Send("tap Firmware update");
                // The version is read from the update page as it opens: V1.0 before the upgrade
                // and, after reconnecting, V2.0.
                Assert.Contains("Current firmware version: V1.0", phone.ShowUntil("UpdatePage83"));
                phone.Send("tap Upgrade firmware");
                phone.WaitFor("request FF 01 00 00 00 0A 06 40");
                Assert.Contains("#progressLabel", phone.ShowUntil("%"));
                // The headset logs the size and byte sum of the image it stored before the app
                // shows its completion prompt.
                phone.WaitFor("stored image: 10000 bytes, byte sum 1245780");
                phone.WaitFor("[prompt] Transfer complete");
                phone.Send("answer yes");
                phone.WaitFor("rebooting");
                // This prompt comes only after the headset's reboot, so it gets 40 seconds instead
                // of the 30-second default.
                phone.WaitFor("[prompt] Confirm upgrade", 40);
                phone.Send("answer yes");
                phone.WaitFor("committed image: firmware version 1");
                phone.WaitFor("[prompt] Upgrade complete.");
                phone.Send("answer yes");
                // After the final prompt the link drops and the app returns to SelectDevicePage,
                // so the model is tapped again to reconnect.
                phone.WaitFor("[toast] The headphones were disconnected.");
                phone.ShowUntil("SelectDevicePage");
                phone.Send("tap AW-83");
                phone.WaitFor("[page] MainPage83");
                phone.Send("tap Firmware update");
                Assert.Contains("Current firmware version: V2.0", phone.ShowUntil("UpdatePage83"));
                phone.Send("tap Upgrade firmware");
                // A second upgrade on the updated headset ends with this toast and no transfer.
                phone.WaitFor("[toast] Firmware version is up to date.");
            }
        }

        [Fact]
        public void CancelDuringTheTransferAbortsTheUpgrade()
        {
            using (var phone = PhoneSession.ConnectModel83("--headset", PhoneSession.Headset83))
            {
                phone.Send("tap Firmware update");
                phone.WaitFor("[page] UpdatePage83");
                phone.Send("tap Upgrade firmware");
                phone.ShowUntil("%");
                // Cancel is tapped once a percentage is on screen, that is, while the transfer is
                // running.
                phone.Send("tap Cancel");
                phone.WaitFor("upgrade aborted");
                phone.WaitFor("request FF 01 00 00 00 0A 06 41");
                // After the abort the app sends a further request, and the progress label is gone
                // from the page.
                Assert.DoesNotContain("#progressLabel", phone.Show());
            }
        }
    }
}
