/*
 * Code-behind for an earphone settings page that binds to itself. Its localized labels and layout
 * values depend on App.IsZH, and switching language raises change notices so the bindings re-read
 * them. On creation it reads the device settings asynchronously and maps them onto paired on/off
 * flags. Taps on the toggles write changed settings back, and taps on the mode buttons write the
 * new mode through SyncDeviceStatus. A disconnect can arrive from a device event or from either of
 * two MessagingCenter subscriptions. Each of these is ignored while an update runs, and otherwise
 * ends in DoDeviceDisconnected, which closes modals, unsubscribes and shows a toast.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using EarPhone.Libs;
using EarPhone.Bluetooth;
using Acr.UserDialogs;

namespace EarPhone
{
    public partial class MainPage83 : ContentPage
    {
        /// <summary>
        /// These localized labels have no backing field and read AppResources on each get, so
        /// bindings only pick up a new language when OnSwitchLanguage raises a change notice for
        /// each name.
        /// </summary>
        public string AncModeSelected
        {
            get { return AppResources.AncModeSelected; }
        }

        public string SmartMode
        {
            get { return AppResources.SmartMode; }
        }

        public string SmartModeTip
        {
            get { return AppResources.SmartModeTip; }
        }

        public string BusMode
        {
            get { return AppResources.BusMode; }
        }

        public string BusModeTip
        {
            get { return AppResources.BusModeTip; }
        }

        public string FuncSetting
        {
            get { return AppResources.FuncSetting; }
        }

        public string AutoOff
        {
            get { return AppResources.AutoOff; }
        }

        public string AutoOffTip
        {
            get { return AppResources.AutoOffTip; }
        }

        public string AutoStart
        {
            get { return AppResources.AutoStart; }
        }

        public string AutoStartTip
        {
            get { return AppResources.AutoStartTip; }
        }

        public string SystemSetting
        {
            get { return AppResources.SystemSetting; }
        }

        public string DeviceReset
        {
            get { return AppResources.DeviceReset; }
        }

        public string FirmwareUpadte
        {
            get { return AppResources.FirmwareUpadte; }
        }

        /// <summary>
        /// Chinese stacks the layout vertically and any other language horizontally;
        /// OnSwitchLanguage notifies this name as well.
        /// </summary>
        public StackOrientation LayputOrientation
        {
            get { return App.IsZH ? StackOrientation.Vertical : StackOrientation.Horizontal; }
        }

        public bool IsShowZhLayout
        {
            get { return App.IsZH; }
        }

        public bool IsShowEnLayout
        {
            get { return !App.IsZH; }
        }

        /// <summary>
        /// The title font is 14 for Chinese and 12 otherwise.
        /// </summary>
        public int TitleSize
        {
            get { return App.IsZH ? 14 : 12; }
        }

        /// <summary>
        /// SmartStartOn and SmartStartOff are always assigned as opposites, so the XAML can show
        /// one of two states. The setter raises a notice only when the value changes, so assigning
        /// the same value again does nothing.
        /// </summary>
        bool smartStartOn = false;
        public bool SmartStartOn
        {
            set
            {

                if (value != smartStartOn)
                {
                    smartStartOn = value;
                    OnPropertyChanged("SmartStartOn");
                }
            }
            get { return smartStartOn; }
        }

        bool smartStartOff = false;
        public bool SmartStartOff
        {
            set
            {

                if (value != smartStartOff)
                {
                    smartStartOff = value;
                    OnPropertyChanged("SmartStartOff");
                }
            }
            get { return smartStartOff; }
        }

        /// <summary>
        /// ToggleAutOn and ToggleAutOff mirror settings.alwaysOn in the same paired way as the
        /// smart-start flags.
        /// </summary>
        bool toggleAutOn = false;
        public bool ToggleAutOn
        {
            set
            {
                
                if (value != toggleAutOn)
                {
                    toggleAutOn = value;
                    OnPropertyChanged("ToggleAutOn");
                }
            }
            get { return toggleAutOn; }
        }

        bool toggleAutOff = false;
        public bool ToggleAutOff
        {
            set
            {

                if (value != toggleAutOff)
                {
                    toggleAutOff = value;
                    OnPropertyChanged("ToggleAutOff");
                }
            }
            get { return toggleAutOff; }
        }

        bool showfirmwareUpdate = false;
        public bool ShowfirmwareUpdate
        {
            set
            {

                if (value != showfirmwareUpdate)
                {
                    showfirmwareUpdate = value;
                    OnPropertyChanged("ShowfirmwareUpdate");
                }
            }
            get { return showfirmwareUpdate; }
        }

        /// <summary>
        /// Set and cleared only inside SyncDeviceStatus, where it stops a second status write from
        /// starting while one is pending.
        /// </summary>
        bool isDeviceBusy = false;

        /// <summary>
        /// Message key that OnSwitchLanguage sends with this page as sender.
        /// </summary>
        public static string LanguageChanged = "languangChanged";

        public MainPage83()
        {
            InitializeComponent();

            // The page is its own binding source, so the XAML bindings resolve to the properties
            // above.
            BindingContext = this;
            // Must follow InitializeComponent, because it sets visibility on named XAML elements.
            ShowLanguageImg();

            // LoadSettings is async void and is not awaited. Until the read finishes, every toggle
            // shows its default of false.
            LoadSettings();

            // Removed again in StopListening, so this page stops reacting once it has closed.
            App.bluetooth.DeviceDisconnected += OnDeviceDisconnected;

            // 监听蓝牙连接断开事件
            MessagingCenter.Subscribe<IActivityUtil>(this, App.BluetoothDisConnected, bluetooth =>
             {
                 if (!App.IsStartUpdating)//升级过程断开不处理
                 {
                     // This path disconnects only if the link still reports connected.
                     if (App.bluetooth != null && App.bluetooth.IsDeviceConnected())
                     {
                         App.bluetooth.DisconnectDevice();
                     }
                     DoDeviceDisconnected();
                 }
             });

            // Like the other paths, this one ignores a disconnect while an update is running.
            MessagingCenter.Subscribe<IBluetooth>(this, App.BluetoothDisConnected, bluetooth =>
            {
                if (App.IsStartUpdating)
                {
                    return;
                }
                // Unlike the IActivityUtil path, this one does not check IsDeviceConnected before
                // disconnecting.
                if (App.bluetooth != null)
                {
                    App.bluetooth.DisconnectDevice();
                }
                Console.WriteLine("BluetoothDisConnected");
                DoDeviceDisconnected();
            });
        }

        /// <summary>
        /// Sets App.isReset, closes every modal page and unsubscribes all three disconnect paths,
        /// so later notices do not reach this page. It then shows the connection-dropped toast.
        /// </summary>
        private async void DoDeviceDisconnected()
        {
            App.isReset = true;
            // Count is re-read after each awaited pop, so stacked modals close one by one until
            // none are left.
            while (this.Navigation.ModalStack.Count > 0)
            {
                await this.Navigation.PopModalAsync();
            }
            StopListening();
            ShowToast(AppResources.ConnectionDropped);
        }

        /// <summary>
        /// Drops this page's disconnect handlers once it has closed, so a closed page does not
        /// answer the disconnects of a later connection.
        /// </summary>
        private void StopListening()
        {
            App.bluetooth.DeviceDisconnected -= OnDeviceDisconnected;
            MessagingCenter.Unsubscribe<IActivityUtil>(this, App.BluetoothDisConnected);
            MessagingCenter.Unsubscribe<IBluetooth>(this, App.BluetoothDisConnected);
        }

        private void ShowToast(String text)
        {

            // The two leading spaces pad the text inside the toast; it shows for 3000 ms in white
            // text.
            ToastConfig tConfig = new ToastConfig("  " + text);
            tConfig.SetDuration(3000);
            tConfig.SetMessageTextColor(System.Drawing.Color.FromArgb(255,255,255));
            tConfig.SetBackgroundColor(System.Drawing.Color.FromArgb(234, 85, 4));
            UserDialogs.Instance.Toast(tConfig);
        }

        private void OnDeviceDisconnected(object sender, EventArgs e)
        {
            if (!App.IsStartUpdating)//升级过程断开不处理
            {
                // Marshalled to the main thread because DoDeviceDisconnected navigates and changes
                // UI.
                Device.BeginInvokeOnMainThread(DoDeviceDisconnected);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Set only while the page is visible; OnDisappearing sets it back to false.
            App.MoveToBackgroundOnHardwareBack = true;
        }

        private async void LoadSettings()
        {
            // UpdateSettings reads App.device.Settings, so it must run after ReadSettings
            // completes.
            await App.deviceController.ReadSettings();
            UpdateSettings();
        }

        private void OnClickBack(object sender, EventArgs e)
        {
            // Unsubscribes before leaving, so a disconnect after closing is not handled by this
            // page. PopModalAsync is not awaited.
            StopListening();
            Navigation.PopModalAsync();
        }

        private void OnSwitchLanguage(object sender, EventArgs e)
        {
            // After the flip, every computed property must be notified. A new localized property
            // needs its own OnPropertyChanged line here, or its label keeps the old language.
            App.IsZH = !App.IsZH;
            ShowLanguageImg();
            MessagingCenter.Send<MainPage83>(this, MainPage83.LanguageChanged);
            OnPropertyChanged("IsShowZhLayout");
            OnPropertyChanged("IsShowEnLayout");
            OnPropertyChanged("TitleSize");
            OnPropertyChanged("LayputOrientation");

            OnPropertyChanged("AncModeSelected");
            OnPropertyChanged("SmartMode");
            OnPropertyChanged("SmartModeTip");
            OnPropertyChanged("BusMode");
            OnPropertyChanged("BusModeTip");
            OnPropertyChanged("FuncSetting");
            OnPropertyChanged("AutoOff");
            OnPropertyChanged("AutoOffTip");
            OnPropertyChanged("AutoStart");
            OnPropertyChanged("AutoStartTip");
            OnPropertyChanged("SystemSetting");
            OnPropertyChanged("DeviceReset");
            OnPropertyChanged("FirmwareUpadte");
        }

        /// <summary>
        /// Shows the image of the language that is not current: enLanguageImg shows while Chinese
        /// is active, as the choice to switch to.
        /// </summary>
        private void ShowLanguageImg()
        {
            if (App.IsZH)
            {
                enLanguageImg.IsVisible = true;
                zhLanguageImg.IsVisible = false;
            }
            else
            {
                enLanguageImg.IsVisible = false;
                zhLanguageImg.IsVisible = true;
            }
        }

        private void UpdateSettings()
        {
            // Maps the device flags onto both halves of each pair. For example, lightSensor true
            // gives SmartStartOn true and SmartStartOff false.
            SettingsData settings = App.device.Settings;
            SmartStartOn = settings.lightSensor;
            SmartStartOff = !settings.lightSensor;
            ToggleAutOn = settings.alwaysOn;
            ToggleAutOff = !settings.alwaysOn;

            // Only AncMax selects the ANC look; every other mode shows the bus look.
            if (App.device.CurEnvMode == EnvMode.AncMax)
            {
                ShowModeAncUI();
            }
            else
            {
                ShowModeBusUI();
            }
        }

        private void OnClickAutoOff(object sender, EventArgs e)
        {
            SettingsData settings = App.device.Settings;
            // ToggleAutOff true means the feature is off now, so the tap turns it on and stores
            // alwaysOn = true; otherwise the tap turns it off.
            if (ToggleAutOff)
            {
                ToggleAutOff = false;
                ToggleAutOn = true;
                settings.alwaysOn = true;
            }
            else
            {
                ToggleAutOff = true;
                ToggleAutOn = false;
                settings.alwaysOn = false;
            }
            // Settings is assigned back before writing, so the change is stored on App.device
            // either way. WriteSettings is not awaited.
            App.device.Settings = settings;
            App.deviceController.WriteSettings();
        }

        private void OnClickSmartStart(object sender, EventArgs e)
        {
            SettingsData settings = App.device.Settings;
            // Same flip as OnClickAutoOff, applied to lightSensor.
            if (SmartStartOn)
            {
                SmartStartOn = false;
                SmartStartOff = true;
                settings.lightSensor = false;
            }
            else
            {
                SmartStartOn = true;
                SmartStartOff = false;
                settings.lightSensor = true;
            }
            App.device.Settings = settings;
            App.deviceController.WriteSettings();
        }

        private void OnClickModeAnc(object sender, EventArgs e)
        {
            // A tap on the mode that is already selected returns early and sends nothing to the
            // device.
            if (modeAncSelectedBg.IsVisible)
            {
                return;
            }
            // The UI changes at once, before the write; SyncDeviceStatus does not revert it if the
            // write fails.
            ShowModeAncUI();
            SyncDeviceStatus(EnvMode.AncMax);
        }

        private void OnClickModeBus(object sender, EventArgs e)
        {
            if (modeBusSelectedBg.IsVisible)
            {
                return;
            }
            ShowModeBusUI();
            SyncDeviceStatus(EnvMode.AncSubway);
        }

        private void OnClickReset(object sender, EventArgs e)
        {
            // Yes/No confirm; ResetHandleAction gets true only when the user picks the OK text.
            ConfirmConfig config = new ConfirmConfig();
            config.UseYesNo()
                  .SetMessage(AppResources.IsResetTip)
                  .SetOkText(AppResources.ResetConfirm)
                  .SetCancelText(AppResources.ResetCancel)
                  .SetAction(ResetHandleAction);
            UserDialogs.Instance.Confirm(config);
        }

        private void ShowModeAncUI()
        {
            modeAncSelectedBg.IsVisible = true;
            modeAncUnselectedBg.IsVisible = false;

            modeBusSelectedBg.IsVisible = false;
            modeBusUnselectedBg.IsVisible = true;

            modeAncTip.TextColor = Color.White;
            // The unselected tip is dimmed to grey while the selected one turns white.
            modeBusTip.TextColor = Color.FromHex("#6E6E64");
        }

        private void ShowModeBusUI()
        {
            modeBusSelectedBg.IsVisible = true;
            modeBusUnselectedBg.IsVisible = false;

            modeAncSelectedBg.IsVisible = false;
            modeAncUnselectedBg.IsVisible = true;

            modeAncTip.TextColor = Color.FromHex("#6E6E64");
            modeBusTip.TextColor = Color.White;
        }

        // 更新固件
        private void OnClickUpdate(object sender, EventArgs e)
        {

            // The push is not awaited, so this handler returns before the update page is shown.
            Navigation.PushModalAsync(new UpdatePage83());
        }

        private void ResetHandleAction(bool b)
        {
            if (!b)
            {
                return;
            }
            // isReset is raised only when a link exists, but FactoryReset is requested either way.
            if (App.bluetooth.IsDeviceConnected())
            {
                App.isReset = true;
            }
            App.deviceController.FactoryReset();
        }

        /// <summary>
        /// Stores the requested mode before the busy check, so a tap made while a write is in
        /// flight still updates CurEnvMode. That tap sends nothing of its own; when the pending
        /// write ends with another mode stored, that mode is written next.
        /// </summary>
        private async void SyncDeviceStatus(EnvMode envMode)
        {
            App.device.CurEnvMode = envMode;
            if (isDeviceBusy)
            {
                return;
            }
            // isDeviceBusy keeps at most one WriteStatus in flight, and is cleared even if
            // WriteStatus throws.
            isDeviceBusy = true;
            try
            {
                await App.deviceController.WriteStatus();
            }
            finally
            {
                isDeviceBusy = false;
            }
            // Example: tap Bus, and the AncSubway write starts; tap ANC during that write, which
            // stores AncMax and returns. When the write ends, AncMax differs from AncSubway, so
            // AncMax is written next.
            if (App.device.CurEnvMode != envMode)
            {
                // Not awaited: the follow-up write runs as its own async void call, and it checks
                // isDeviceBusy again.
                SyncDeviceStatus(App.device.CurEnvMode);
            }
        }

        protected override void OnDisappearing()
        {
            // Clears the flag that OnAppearing set, so it holds only while this page is visible.
            App.MoveToBackgroundOnHardwareBack = false;
            base.OnDisappearing();
        }

    }
}
