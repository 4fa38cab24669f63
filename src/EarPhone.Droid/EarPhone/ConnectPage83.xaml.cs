/*
 * Runs the connection screen for one earphone model. A timer moves an indicator image around an
 * orbit while the page is open. One second after the page appears, it checks location permission
 * and starts a Bluetooth search. When a device is found it connects, then reads status, EQ modes,
 * settings and firmware before replacing itself with the main page. Handlers for the shared
 * App.bluetooth and PermissionManager events are attached in OnAppearing and detached in
 * OnDisappearing, so they react only while the page is shown. A search timeout swaps this page for
 * the help page.
 */
using System;
using System.Collections.Generic;
using Acr.UserDialogs;

using ZalleNor.Permissions;
using EarPhone.Bluetooth;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EarPhone
{
    public partial class ConnectPage83 : ContentPage
    {
        /// <summary>
        /// Message key sent through MessagingCenter, with this page as sender, once the device data
        /// has been read and just before the main page is shown.
        /// </summary>
        public static string ReceiveDataCompleted = "receiveDataCompleted";

        private const string BluetoothHeadsetName = "LanveVel AW-83";
        private const string BluetoothLeDeviceName = "LanveVel AW-83";

        private bool isPointSelectedState = false;
        private BluetoothConnectStatus curBluetoothConnectStatus;
        /// <summary>
        /// Orbit angle in degrees for the indicator. It is reset to 0 in OnAppearing, so the orbit
        /// restarts from the same point each time the page appears.
        /// </summary>
        private float curDegrees;
        private List<StateImageLayout> stateImages = new List<StateImageLayout>();
        private int count = -1;

        private ConnectPageContext context = new ConnectPageContext();
        private bool resetBugTimer = true;
        /// <summary>
        /// Set by OnDisappearing. The indicator timer checks it on every tick to decide whether to
        /// keep running.
        /// </summary>
        private bool isClosed;

        public ConnectPage83()
        {
            this.InitializeComponent();
            this.BindingContext = this;
            this.connectTip.Text = AppResources.ConnectEarPhone;

            // indicator
            Device.StartTimer(TimeSpan.FromMilliseconds(100), () =>
            {
                // Ticks come every 100 ms and add 3° each, giving 30° per second, so one full
                // orbit takes 12 seconds.
                this.curDegrees += 3;

                // Cancel Overflow 
                if (this.curDegrees >= 3600000)
                {
                    this.curDegrees = 0;
                }

                this.indicatorImg.Rotation += 3;
                // Horizontal offset swings between ±(layout width − image width)/2. For example,
                // at 90° it is +(W−w)/2, and at 0° or 180° it is 0.
                this.indicatorImg.TranslationX = Math.Sin(this.curDegrees * Math.PI / 180) * (this.imgLayout.Width - this.indicatorImg.Width) / 2;
                // At 0° this gives (H−h)/2 − H/2 = −h/2. At 90° it gives (H−h)/2. At 180° it gives
                // (H−h)/2 + H/2. The image is therefore lowest halfway through each orbit.
                this.indicatorImg.TranslationY = (this.imgLayout.Height - this.indicatorImg.Height) / 2 - Math.Cos(this.curDegrees * Math.PI / 180) * this.imgLayout.Height / 2;

                // Returning false ends the Device timer, so the animation stops on the first tick
                // after the page disappears.
                return !this.isClosed;
            });

            // Hands the shared Bluetooth service the LE name constant as its name filter. This
            // happens before the first search, which OnAppearing schedules one second later.
            App.bluetooth.BluetoothDeviceNameFilter = BluetoothLeDeviceName;
        }

        /// <summary>
        /// Records the status and updates the prompt. Only AllInOne and Done have branches; any
        /// other status, such as Control from a disconnect, only updates curBluetoothConnectStatus.
        /// </summary>
        private void OnBluetoothConnectStatusChanged(BluetoothConnectStatus status)
        {
            this.curBluetoothConnectStatus = status;
            switch (status)
            {
                case BluetoothConnectStatus.AllInOne:
                    this.context.ConnectPrompt = AppResources.ConnectBeforeTip;
                    this.connectTip.Text = AppResources.ConnectEarPhone;
                    this.connectTip.IsVisible = true;
                    break;
                // Done is reached from OnDeviceReady and begins the sequential data read that ends
                // on the main page.
                case BluetoothConnectStatus.Done:
                    this.context.ConnectPrompt = AppResources.ConnectDoneTip;
                    this.connectTip.IsVisible = false;
                    this.ReadDeviceDataAndShowMainPage83();
                    break;
            }
        }

        private void ForResetBug()
        {
            Device.StartTimer(TimeSpan.FromSeconds(2), this.OnTimer);
        }

        /// <summary>
        /// Each tick restarts receiving and re-checks the connection. The timer repeats every two
        /// seconds for as long as resetBugTimer stays true.
        /// </summary>
        private bool OnTimer()
        {
            App.bluetooth.StartReceiveData();
            App.deviceController.CheckConnection();
            return resetBugTimer;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Resets the prompt to its pre-connect state before any Bluetooth event can arrive.
            this.OnBluetoothConnectStatusChanged(BluetoothConnectStatus.AllInOne);

            App.bluetooth.SearchingStarted += this.OnSearchingStarted;
            App.bluetooth.DeviceFound += this.OnDeviceFound;
            App.bluetooth.DeviceReady += this.OnDeviceReady;
            App.bluetooth.DeviceDisconnected += this.OnDeviceDisconnected;
            App.bluetooth.SearchTimeOut += this.OnSearchTimeOut;
            App.bluetooth.DeviceConnectFailed += OnDeviceConnectFailed;

            // permission listener, removed in OnDisappearing like the Bluetooth handlers
            PermissionManager.PermissionGranted += this.OnPermissionGranted;
            PermissionManager.PermissionRejected += this.OnPermissionRejected;

            // Puts the indicator back at angle 0, which is the top of its orbit.
            this.curDegrees = 0;

            // One-shot timer: returning false runs OnClickConnect once, a second after the page
            // appears. The event handlers above are already attached, so permission results and
            // search events reach this page.
            Device.StartTimer(TimeSpan.FromMilliseconds(1000.0),
                () => { this.OnClickConnect(); return false; });
        }

        protected override void OnDisappearing()
        {
            // Each -= must match an += in OnAppearing. Otherwise a hidden page would keep reacting
            // to the shared App.bluetooth and PermissionManager events.
            App.bluetooth.SearchingStarted -= this.OnSearchingStarted;
            App.bluetooth.DeviceFound -= this.OnDeviceFound;
            App.bluetooth.DeviceReady -= this.OnDeviceReady;
            App.bluetooth.DeviceDisconnected -= this.OnDeviceDisconnected;
            App.bluetooth.SearchTimeOut -= this.OnSearchTimeOut;
            App.bluetooth.DeviceConnectFailed -= OnDeviceConnectFailed;
            PermissionManager.PermissionGranted -= this.OnPermissionGranted;
            PermissionManager.PermissionRejected -= this.OnPermissionRejected;
            // The page closes when it disappears, which ends the indicator timer.
            this.isClosed = true;

            base.OnDisappearing();
        }

        private void OnDeviceConnectFailed(object sender, EventArgs e)
        {
            // Connection failures are marshalled to the main thread before touching controls,
            // which re-enables the connect prompt.
            Device.BeginInvokeOnMainThread(() =>
            {
                this.connectTip.Text = AppResources.ConnectEarPhone;
                this.connectTip.IsEnabled = true;
            });
        }

        private void OnSearchTimeOut(object sender, EventArgs e)
        {
            this.connectTip.Text = AppResources.ConnectEarPhone;
            this.connectTip.IsEnabled = true;
            // Closes this modal and opens the help page in its place. Neither navigation call is
            // awaited.
            this.Navigation.PopModalAsync();
            this.Navigation.PushModalAsync(new ConnectHelpPage83());
        }

        private void OnSearchingStarted(object sender, EventArgs e)
        {
            this.connectTip.IsEnabled = false;
            this.connectTip.Text = AppResources.ConnectSearching;
        }

        private void OnDeviceFound(object sender, BluetoothScanEventArgs e)
        {
            this.connectTip.Text = AppResources.Connecting;
            // Searching stops before connecting, so the connection goes to the device reported in
            // this event. Its key is also kept in App.device for later use.
            App.bluetooth.StopSearching();
            App.device.DeviceKey = e.DeviceKey;
            App.bluetooth.ConnectDevice(e.DeviceKey);
        }

        private void OnClickBack(object sender, EventArgs e)
        {
            this.Navigation.PopModalAsync();
        }

        /// <summary>
        /// Runs after ConnectDevice succeeds. Receiving starts before CheckConnection so the
        /// device's reply can be read, and the UI switches to Done only after that check completes.
        /// </summary>
        private async void OnDeviceReady(object sender, BluetoothDeviceEventArgs e)
        {
            // Start receiving messages
            App.bluetooth.StartReceiveData();

            // Read device status
            await App.deviceController.CheckConnection();

            // Refresh UI
            Device.BeginInvokeOnMainThread(() => { this.OnBluetoothConnectStatusChanged(BluetoothConnectStatus.Done); });
        }

        private void OnDeviceDisconnected(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                System.Console.WriteLine("device disconnected");
                // Control has no branch in OnBluetoothConnectStatusChanged, so only the stored
                // status changes. The lines after it restore the connect prompt.
                this.OnBluetoothConnectStatusChanged(BluetoothConnectStatus.Control);
                this.connectTip.IsEnabled = true;
                this.connectTip.Text = AppResources.ConnectEarPhone;
            });
        }

        /// <summary>
        /// Reads the device state strictly in order, awaiting each step: status, then per-mode EQ
        /// data, then settings, then firmware version. Only if the link is still up does it
        /// announce completion and open the main page; otherwise it returns the prompt to AllInOne.
        /// </summary>
        private async void ReadDeviceDataAndShowMainPage83()
        {
            // Read device status
            await App.deviceController.ReadStatus();

            // The index passed to ReadEqMode is the mode's position in EqModeList. For example, if
            // entries 1 and 3 are Customize or Auditory, it calls ReadEqMode(1) and then
            // ReadEqMode(3), one after the other, and skips every other type.
            for (var i = 0; i < App.device.EqModeList.Count; i++)
            {
                var eqMode = App.device.EqModeList[i];
                if (eqMode.Type == EqType.Customize || eqMode.Type == EqType.Auditory)
                {
                    await App.deviceController.ReadEqMode(i);
                }
            }

            // read Settings
            await App.deviceController.ReadSettings();

            // read fm version
            await App.deviceController.ReadFirmwareVersion();

            // The reads above can take a while, so the connection is checked again before the main
            // page is shown.
            if (App.bluetooth.IsDeviceConnected())
            {
                App.deviceController.GetRealEqIndex();
                App.deviceController.ReadRealCustomizeEqData();
                // Data is read out, accepting messages
                MessagingCenter.Send(this, ReceiveDataCompleted);
                // ShowMainPage83 navigates, so it is posted to the main thread after the
                // completion message has gone out.
                Device.BeginInvokeOnMainThread(this.ShowMainPage83);
            }
            else
            {
                this.OnBluetoothConnectStatusChanged(BluetoothConnectStatus.AllInOne);
            }
        }

        private void OnClickConnect()
        {
            // With location permission already granted, the search starts now. Otherwise the
            // request result arrives through OnPermissionGranted or OnPermissionRejected.
            if (PermissionManager.CheckPermission(CrossPermission.Location))
            {
                App.bluetooth.SearchForDevices();
            }
            else
            {
                PermissionManager.RequestForPermission(CrossPermission.Location);
            }
        }

        private void OnSkipConnect(object sender, EventArgs e)
        {
            System.Console.WriteLine("skip connect 83");
            // Opens the main page without any connection or data read.
            this.ShowMainPage83();
        }

        private void ShowMainPage83()
        {
            System.Console.WriteLine("show main page 83");
            var mainPage = new MainPage83();
            // Pops this page, then pushes the main page, without awaiting either call, so the
            // connect page is not left under the main page.
            this.Navigation.PopModalAsync();
            this.Navigation.PushModalAsync(mainPage);
        }

        private void OnPermissionGranted(object sender, int requestCode)
        {
            // Only the location request is acted on here; results for other request codes are
            // ignored.
            if (requestCode == (int)CrossPermission.Location)
            {
                App.bluetooth.SearchForDevices();
            }
        }

        private async void OnPermissionRejected(object sender, int requestCode)
        {
            if (requestCode == (int)CrossPermission.Location)
            {
                // DisplayAlert returns true when the user picks the Setting button. Only then is
                // the system settings screen opened.
                var setting = await this.DisplayAlert(AppResources.BtNotEnable, AppResources.NeedPermissionTip,
                    AppResources.Setting, AppResources.Cancel);
                if (setting)
                {
                    PermissionManager.ShowSettings();
                }
            }
        }

        private void OnClick(object sender, EventArgs e)
        {
        }

        private void OnClickMain(object sender, EventArgs e)
        {
            // Same swap as ShowMainPage83, but without the console log.
            var mainPage = new MainPage83();
            this.Navigation.PopModalAsync();
            this.Navigation.PushModalAsync(mainPage);
        }
    }
}
