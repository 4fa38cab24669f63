/*
 * Drives the earphone connection screen. A bound context object supplies the ripple image names
 * and prompt text, and the page reacts to the connect button and to events from the shared
 * Bluetooth and permission services. A tap checks location permission and starts a search; a found
 * device stops the search and is connected, and a ready device is checked and moved to the Done
 * status. Done lights the ripples and reads status, EQ modes and settings from the device before
 * replacing this modal page with the main page. Handlers live only between OnAppearing and
 * OnDisappearing, and a half-second timer animates three points until the page disappears.
 */
using System;
using System.Collections.Generic;
using EarPhone.Bluetooth;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EarPhone
{
    /// <summary>
    /// Bindable state for the page's XAML; each setter raises PropertyChanged only when the value
    /// actually changes, so repeated assignments from the status handler cause no extra binding
    /// updates.
    /// </summary>
    public class ConnectPageContext : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Image names for the three ripple rings; the initial values are the dimmed set, the same
        /// one OnBluetoothConnectStatusChanged assigns for any status other than Done.
        /// </summary>
        string ripple1 = "conn_ripple_dis_big.png";
        public string Ripple1
        {
            set
            {
                if (ripple1 != value)
                {
                    ripple1 = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return ripple1;
            }
        }

        string ripple2 = "conn_ripple_dis_mid.png";
        public string Ripple2
        {
            set
            {
                if (ripple2 != value)
                {
                    ripple2 = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return ripple2;
            }
        }

        string ripple3 = "conn_ripple_dis_small.png";
        public string Ripple3
        {
            set
            {
                if (ripple3 != value)
                {
                    ripple3 = value;
                    OnPropertyChanged();
                }
            }
            get
            {
                return ripple3;
            }
        }

        #region INotifyPropertyChanged implementation

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the Ripple setters need not
        /// pass it.
        /// </summary>
        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName]string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        #endregion

        private string connectPrompt;
        public string ConnectPrompt
        {
            set
            {
                if (value != connectPrompt)
                {
                    connectPrompt = value;
                    // Raises the event directly with nameof instead of going through
                    // OnPropertyChanged; the notification carries the same property name either
                    // way.
                    PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(ConnectPrompt)));
                }
            }
            get
            {
                return connectPrompt;
            }
        }
    }

    public partial class ConnectPage : ContentPage
    {
        private const String BluetoothHeadsetName = "LanveVel AW-85";
        private const String BluetoothLeDeviceName = "LanveVel AW-85";

        /// <summary>
        /// Three point images in small, mid, big order; InitPointImageLayout builds one
        /// StateImageLayout per entry, so indexes here match stateImages.
        /// </summary>
        private StateMode[] modes;

        /// <summary>
        /// AllInOne resets the prompt and shows an enabled connect button, and Done hides the
        /// button and starts reading the device. Any other status, such as Control from
        /// OnDeviceDisconnected, changes only the stored status and the ripples.
        /// </summary>
        private void OnBluetoothConnectStatusChanged(BluetoothConnectStatus status)
        {
            curBluetoothConnectStatus = status;
            switch (status)
            {
                case BluetoothConnectStatus.AllInOne:
                    context.ConnectPrompt = AppResources.ConnectBeforeTip;
                    connectBtn.Text = AppResources.ConnectEarPhone;
                    connectBtn.IsEnabled = true;
                    connectBtn.IsVisible = true;
                    break;

                case BluetoothConnectStatus.Done:
                    context.ConnectPrompt = AppResources.ConnectDoneTip;
                    connectBtn.IsVisible = false;
                    // The async read is started without being awaited, so this handler returns at
                    // its first await and the ripples below are lit while the read is still
                    // running.
                    ReadDeviceDataAndShowMainPage();
                    break;
            }
            // Only Done shows the enabled ripple images; every other status falls back to the
            // dimmed set.
            if (status == BluetoothConnectStatus.Done)
            {
                context.Ripple1 = "conn_ripple_en_big.png";
                context.Ripple2 = "conn_ripple_en_mid.png";
                context.Ripple3 = "conn_ripple_en_small.png";
            }
            else
            {
                context.Ripple1 = "conn_ripple_dis_big.png";
                context.Ripple2 = "conn_ripple_dis_mid.png";
                context.Ripple3 = "conn_ripple_dis_small.png";
            }
        }

        /// <summary>
        /// Highlight state for the points, flipped by the timer after each full five-tick cycle.
        /// </summary>
        private bool isPointSelectedState;

        private List<StateImageLayout> stateImages = new List<StateImageLayout>();
        /// <summary>
        /// Animation step; starts at -1 so the first tick increments it to 0.
        /// </summary>
        private int count = -1;

        private BluetoothConnectStatus curBluetoothConnectStatus;

        /// <summary>
        /// Set only by OnDisappearing; once true the timer callback returns false and the timer is
        /// not scheduled again.
        /// </summary>
        private bool isClosed;

        private ConnectPageContext context = new ConnectPageContext();

        public ConnectPage()
        {
            InitializeComponent();
            BindingContext = context;
            connectBtn.Text = AppResources.ConnectEarPhone;
            InitPointImageLayout();

            // Pulses the points outward: step 0 shows only the smallest, steps 1 and 3 also show
            // the middle one, and step 2 shows all three. After step 4 the highlight colour
            // toggles for the next cycle. The timer stops once the page has closed.
            Device.StartTimer(TimeSpan.FromSeconds(0.5), () =>
            {
                // Steps run from 0 to 4, so one pulse takes five ticks, about 2.5 seconds.
                count++;
                if (count == 2)
                {
                    for (int i = 0; i < modes.Length; i++)
                    {
                        stateImages[i].IsVisible = true;
                        stateImages[i].IsSelected = isPointSelectedState;
                    }
                }
                else if (count == 1 || count == 3)
                {
                    for (int i = 0; i < modes.Length; i++)
                    {
                        // Index 2 is the big point, so steps 1 and 3 show the small and mid ones.
                        stateImages[i].IsVisible = i != 2;
                        stateImages[i].IsSelected = isPointSelectedState;
                    }
                }
                else
                {
                    for (int i = 0; i < modes.Length; i++)
                    {
                        // Steps 0 and 4 both land here, so the small point alone shows at the
                        // start and end of each pulse.
                        stateImages[i].IsVisible = i == 0;
                        stateImages[i].IsSelected = isPointSelectedState;
                    }
                }

                if (count == 4)
                {
                    count = -1;
                    isPointSelectedState = !isPointSelectedState;
                }
                return !isClosed;
            });

            // Sets the name filter on the shared Bluetooth service once, when the page is built,
            // before any search this page can start.
            App.bluetooth.BluetoothDeviceNameFilter = BluetoothLeDeviceName;
        }

        private void InitPointImageLayout()
        {
            modes = new StateMode[]{
                new StateMode("conn_white_point_small.png", "conn_green_point_small.png", ""),
                new StateMode("conn_white_point_mid.png", "conn_green_point_mid.png", ""),
                new StateMode("conn_white_point_big.png", "conn_green_point_big.png", ""),
            };

            for (int i = 0; i < modes.Length; i++)
            {
                var mode = modes[i];
                StateImageLayout imageLayout = new StateImageLayout
                {
                    SelectedImagePath = mode.SelectedImagePath,
                    UnSelectedImagePath = mode.UnSelectedImagePath,
                    IsSelected = false
                };

                // Only X and Y are proportional, so every point is centred at 0.5, 0.5 of
                // pointImageLayout while width and height stay absolute: 80.0 / 5 gives 16 units
                // each.
                AbsoluteLayout.SetLayoutBounds(imageLayout, new Rectangle(0.5, 0.5, 80.0 / 5, 80.0 / 5));
                AbsoluteLayout.SetLayoutFlags(imageLayout, AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.YProportional);

                // Only the middle point gets an offset margin, 0.4 left and 0.5 top.
                if (i == 1)
                {
                    imageLayout.Margin = new Thickness(4.0 / 10, 5.0 / 10, 0, 0);
                }
                // Adding to both collections in the same loop keeps stateImages in the order of
                // modes, which the timer relies on when it indexes by i.
                pointImageLayout.Children.Add(imageLayout);
                stateImages.Add(imageLayout);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Each time the page appears the screen is reset to AllInOne, with the connect button
            // enabled and the ripples dimmed.
            OnBluetoothConnectStatusChanged(BluetoothConnectStatus.AllInOne);
            // Bluetooth and permission handlers are attached only while the page is visible and
            // removed in OnDisappearing, so they are never doubled.
            App.bluetooth.SearchingStarted += OnSearchingStarted;
            App.bluetooth.DeviceFound += OnDeviceFound;
            App.bluetooth.DeviceReady += OnDeviceReady;
            App.bluetooth.DeviceDisconnected += OnDeviceDisconnected;
            App.bluetooth.SearchTimeOut += OnSearchTimeOut;
            App.bluetooth.DeviceConnectFailed += OnDeviceConnectFailed;
            ZalleNor.Permissions.PermissionManager.PermissionGranted += OnPermissionGranted;
            ZalleNor.Permissions.PermissionManager.PermissionRejected += OnPermissionRejected;
        }

        protected override void OnDisappearing()
        {
            App.bluetooth.SearchingStarted -= OnSearchingStarted;
            App.bluetooth.DeviceFound -= OnDeviceFound;
            App.bluetooth.DeviceReady -= OnDeviceReady;
            App.bluetooth.DeviceDisconnected -= OnDeviceDisconnected;
            App.bluetooth.SearchTimeOut -= OnSearchTimeOut;
            App.bluetooth.DeviceConnectFailed -= OnDeviceConnectFailed;
            ZalleNor.Permissions.PermissionManager.PermissionGranted -= OnPermissionGranted;
            ZalleNor.Permissions.PermissionManager.PermissionRejected -= OnPermissionRejected;
            // The page closes when it disappears, which ends the point timer.
            isClosed = true;
            base.OnDisappearing();
        }

        /// <summary>
        /// The button update is posted to the main thread and restores the connect label so the
        /// user can try again.
        /// </summary>
        private void OnDeviceConnectFailed(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                connectBtn.Text = AppResources.ConnectEarPhone;
                connectBtn.IsEnabled = true;
            });
        }

        /// <summary>
        /// Ends a search that found nothing by re-enabling the button.
        /// </summary>
        private void OnSearchTimeOut(object sender, EventArgs e)
        {
            connectBtn.Text = AppResources.ConnectEarPhone;
            connectBtn.IsEnabled = true;
        }

        /// <summary>
        /// Disables the button while searching, so a second tap cannot start another search.
        /// </summary>
        private void OnSearchingStarted(object sender, EventArgs e)
        {
            connectBtn.IsEnabled = false;
            connectBtn.Text = AppResources.ConnectSearching;
        }

        /// <summary>
        /// A found device ends the search and is connected by its key; further progress is reported
        /// through the handlers attached in OnAppearing.
        /// </summary>
        private void OnDeviceFound(object sender, BluetoothScanEventArgs e)
        {
            connectBtn.Text = AppResources.Connecting;
            App.bluetooth.StopSearching();
            App.bluetooth.ConnectDevice(e.DeviceKey);
        }

        /// <summary>
        /// Data reception is started before the connection check is awaited; the status moves to
        /// Done on the main thread once CheckConnection's task completes, and its outcome is not
        /// inspected here.
        /// </summary>
        private async void OnDeviceReady(object sender, BluetoothDeviceEventArgs e)
        {
            App.bluetooth.StartReceiveData();
            // 虽然连接上了，但是可能还未校验成功
            await App.deviceController.CheckConnection();
            Device.BeginInvokeOnMainThread(() =>
            {
                OnBluetoothConnectStatusChanged(BluetoothConnectStatus.Done);
            });
        }

        /// <summary>
        /// Control matches neither case in OnBluetoothConnectStatusChanged, so that call only dims
        /// the ripples; the button label and enabled state are restored here instead.
        /// </summary>
        private void OnDeviceDisconnected(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                Console.WriteLine("device disconnected");
                OnBluetoothConnectStatusChanged(BluetoothConnectStatus.Control);
                connectBtn.IsEnabled = true;
                connectBtn.Text = AppResources.ConnectEarPhone;
            });
        }

        /// <summary>
        /// Reads status, then each EQ mode of type Customize or Auditory by its index, then
        /// settings, awaiting each in turn; with modes of types other, Customize, Auditory only
        /// indexes 1 and 2 are read.
        /// </summary>
        async void ReadDeviceDataAndShowMainPage()
        {
            await App.deviceController.ReadStatus();
            for (int i = 0; i < App.device.EqModeList.Count; i++)
            {
                EqMode mode = App.device.EqModeList[i];
                if (mode.Type == EqType.Customize || mode.Type == EqType.Auditory)
                {
                    await App.deviceController.ReadEqMode(i);
                }
            }
            await App.deviceController.ReadSettings();

            // 读出部分数据之后连接就断了
            if (App.bluetooth.IsDeviceConnected())
            {
                // Still connected after the reads: GetRealEqIndex and ReadRealCustomizeEqData run,
                // MessagingCenter subscribers receive ReceiveDataCompleted with this page as
                // sender, and the main page is shown on the main thread.
                App.deviceController.GetRealEqIndex();
                App.deviceController.ReadRealCustomizeEqData();
                MessagingCenter.Send(this, ConnectPage.ReceiveDataCompleted);
                Device.BeginInvokeOnMainThread(ShowMainPage);
            }
            else
            {
                // The link dropped during the reads, so the page returns to AllInOne and the
                // connect button reappears for another attempt.
                OnBluetoothConnectStatusChanged(BluetoothConnectStatus.AllInOne);
            }
        }

        /// <summary>
        /// A search starts only once location permission is held; otherwise the answer to the
        /// request arrives through OnPermissionGranted or OnPermissionRejected, which start the
        /// search or offer the settings screen.
        /// </summary>
        private void OnClickConnect(Object sender, EventArgs e)
        {
            if (ZalleNor.Permissions.PermissionManager.CheckPermission(ZalleNor.Permissions.CrossPermission.Location))
            {
                App.bluetooth.SearchForDevices();
            }
            else
            {
                ZalleNor.Permissions.PermissionManager.RequestForPermission(ZalleNor.Permissions.CrossPermission.Location);
            }
        }

        /// <summary>
        /// Reaches the main page without reading any device data.
        /// </summary>
        private void OnSkipConnect(Object sender, EventArgs e)
        {
            Console.WriteLine("skip connect");
            ShowMainPage();
        }

        /// <summary>
        /// Replaces this modal page with a new MainPage; neither navigation call is awaited, so the
        /// push is issued right after the pop begins.
        /// </summary>
        private void ShowMainPage()
        {
            Console.WriteLine("show main page");
            Navigation.PopModalAsync();
            Navigation.PushModalAsync(new MainPage());
        }

        /// <summary>
        /// Closes this modal page without connecting.
        /// </summary>
        private void OnClickBack(object sender, EventArgs e)
        {
            Navigation.PopModalAsync();
        }

        private void OnPermissionGranted(object sender, int e)
        {
            // Only the location permission request made by OnClickConnect is answered here.
            if (e == (int)ZalleNor.Permissions.CrossPermission.Location)
            {
                // 位置权限通过之后开始搜索蓝牙设备
                App.bluetooth.SearchForDevices();
            }
        }

        /// <summary>
        /// isOK is true when the Setting button is chosen, and only then is the system settings
        /// screen opened so the permission can be granted there.
        /// </summary>
        private async void OnPermissionRejected(object sender, int e)
        {
            if (e == (int)ZalleNor.Permissions.CrossPermission.Location)
            {
                bool isOK = await DisplayAlert(AppResources.BtNotEnable, AppResources.NeedPermissionTip, AppResources.Setting, AppResources.Cancel);
                if (isOK)
                {
                    ZalleNor.Permissions.PermissionManager.ShowSettings();
                }
            }
        }

        /// <summary>
        /// MessagingCenter message key sent by ReadDeviceDataAndShowMainPage once device data has
        /// been read while still connected.
        /// </summary>
        public static String ReceiveDataCompleted = "receiveDataCompleted";
    }
}
