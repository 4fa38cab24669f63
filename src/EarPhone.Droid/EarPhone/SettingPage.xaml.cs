/*
 * Settings page that binds to itself. Each label property rereads AppResources, so raising
 * PropertyChanged after a language switch repaints the text. Construction starts an async read of
 * the device settings, then shows one of two images for each of three flags. Tapping an image
 * flips its flag, swaps the images and writes all settings back. Factory reset goes through a
 * yes/no dialog first.
 */
using Acr.UserDialogs;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace EarPhone
{
    public partial class SettingPage : ContentPage
    {
        /// <summary>
        /// MessagingCenter message name. StateImageLayout subscribes using this same field, so both
        /// sides must use it rather than a literal.
        /// </summary>
        public static string LanguageChanged = "languangChanged";

        /// <summary>
        /// These getters cache nothing. Each read returns AppResources text for whatever language
        /// is active at that moment.
        /// </summary>
        public string Setting
        {
            get
            {
                return AppResources.Setting;
            }
        }
        public string SmartPlayPause
        {
            get
            {
                return AppResources.SmartPlayPause;
            }
        }
        public string SmartPlayPauseTip
        {
            get
            {
                return AppResources.SmartPlayPauseTip;
            }
        }
        public string TransparencyMode
        {
            get
            {
                return AppResources.TransparencyMode;
            }
        }
        public string TransparencyModeTip
        {
            get
            {
                return AppResources.TransparencyModeTip;
            }
        }
        public string AirplaneMode
        {
            get
            {
                return AppResources.AirplaneMode;
            }
        }

        public string AirplaneModeTip
        {
            get
            {
                return AppResources.AirplaneModeTip;
            }
        }

        public string SysSetting
        {
            get
            {
                return AppResources.SysSetting;
            }
        }

        public string DeviceModel
        {
            get
            {
                return AppResources.DeviceModel;
            }
        }

        public string DeviceReset
        {
            get
            {
                return AppResources.DeviceReset;
            }
        }
        public string DeviceResetTip
        {
            get
            {
                return AppResources.DeviceResetTip;
            }
        }
        public string SwitchLanguage
        {
            get
            {
                return AppResources.SwitchLanguage;
            }
        }
        public string SwitchLanguageTip
        {
            get
            {
                return AppResources.SwitchLanguageTip;
            }
        }

        public string Language
        {
            get
            {
                return AppResources.Language;
            }
        }


        public SettingPage()
        {
            InitializeComponent();
            // Self as binding context lets the XAML bind directly to the string properties above.
            this.BindingContext = this;

            // LoadSettings is async void, so the constructor returns before the settings arrive
            // and the images show their XAML defaults until then.
            LoadSettings();
        }

        async void LoadSettings()
        {
            await App.deviceController.ReadSettings();
            // Runs only after ReadSettings completes and relies on it having filled
            // App.device.Settings.
            UpdateSettings();
        }

        void UpdateSettings()
        {
            SettingsData data = App.device.Settings;

            // Each flag drives an On/Off image pair, and exactly one of each pair is visible.
            SmartSwitchOn.IsVisible = data.lightSensor;
            SmartSwitchOff.IsVisible = !data.lightSensor;
            QuickCommunicationOn.IsVisible = data.touch;
            QuickCommunicationOff.IsVisible = !data.touch;
            FlightModeOn.IsVisible = data.alwaysOn;
            FlightModeOff.IsVisible = !data.alwaysOn;
        }
        
        //关闭
        void OnClickBack(object sender, EventArgs e)
        {
            Navigation.PopModalAsync();
        }

        //型号
        void OnClickModel(object sender, EventArgs e)
        {
            // Only acts when no headset is connected: it closes this page and opens ConnectPage.
            // When connected, the tap does nothing.
            if (!App.bluetooth.IsDeviceConnected())
            {
                Navigation.PopModalAsync();
                Navigation.PushModalAsync(new ConnectPage());
            }
        }

        //智能开关/快速通话
        void OnClickSwitch(object sender, EventArgs e)
        {
            // Flags by image pair: SmartSwitch sets lightSensor, QuickCommunication sets touch and
            // FlightMode sets alwaysOn. Tapping the Off image turns its flag on. A sender matching
            // none of the six changes nothing but still reaches the write below.
            Xamarin.Forms.Image image = sender as Xamarin.Forms.Image;
            SettingsData settings = App.device.Settings;

            if (image == SmartSwitchOff)
            {
                settings.lightSensor = true;

                SmartSwitchOn.IsVisible = true;
                SmartSwitchOff.IsVisible = false;
            }
            else if (image == SmartSwitchOn)
            {
                settings.lightSensor = false;

                SmartSwitchOn.IsVisible = false;
                SmartSwitchOff.IsVisible = true;
            }
            else if (image == QuickCommunicationOn)
            {
                settings.touch = false;

                QuickCommunicationOn.IsVisible = false;
                QuickCommunicationOff.IsVisible = true;
            }
            else if (image == QuickCommunicationOff)
            {
                settings.touch = true;

                QuickCommunicationOff.IsVisible = false;
                QuickCommunicationOn.IsVisible = true;
            }
            else if (image == FlightModeOff)
            {
                settings.alwaysOn = true;

                FlightModeOn.IsVisible = true;
                FlightModeOff.IsVisible = false;
            }
            else if (image == FlightModeOn)
            {
                settings.alwaysOn = false;

                FlightModeOn.IsVisible = false;
                FlightModeOff.IsVisible = true;
            }

            // Stores the edited settings on the device before WriteSettings. If SettingsData is a
            // struct, the edits above only reach the device through this assignment.
            App.device.Settings = settings;
            App.deviceController.WriteSettings();
        }

       



        void OnClickFactoryReset(object sender, EventArgs e)
        {
            ConfirmConfig conf = new ConfirmConfig();
            // ResetHandleAction receives true for the confirm button and false for cancel.
            conf.UseYesNo()
                .SetMessage(AppResources.IsResetTip)
                .SetOkText(AppResources.ResetConfirm)
                .SetCancelText(AppResources.ResetCancel)
                .SetAction(ResetHandleAction);
            UserDialogs.Instance.Confirm(conf);
        }
        void ResetHandleAction(bool b)
        {
            if (b)
            {
                // App.isReset is raised only while connected, but FactoryReset is called whether
                // or not a device is connected.
                if (App.bluetooth.IsDeviceConnected())
                {
                    App.isReset = true;
                }
                App.deviceController.FactoryReset(); 
            }
        }


        void OnClickSwitchLanguage(object sender, EventArgs e)
        {
            // The properties below just reread AppResources, so this relies on IsZH changing what
            // AppResources returns.
            App.IsZH = !App.IsZH;
            // Broadcast first so subscribers such as StateImageLayout also refresh their text. Any
            // localized property added to this page must also be listed below, or it keeps the old
            // language.
            MessagingCenter.Send(this, LanguageChanged);
            OnPropertyChanged(nameof(Setting));
            OnPropertyChanged(nameof(SmartPlayPause));
            OnPropertyChanged(nameof(SmartPlayPauseTip));
            OnPropertyChanged(nameof(TransparencyMode));
            OnPropertyChanged(nameof(TransparencyModeTip));
            OnPropertyChanged(nameof(AirplaneMode));
            OnPropertyChanged(nameof(AirplaneModeTip));
            OnPropertyChanged(nameof(SysSetting));
            OnPropertyChanged(nameof(DeviceModel));
            OnPropertyChanged(nameof(SwitchLanguage));
            OnPropertyChanged(nameof(SwitchLanguageTip));
            OnPropertyChanged(nameof(Language));
            OnPropertyChanged(nameof(DeviceReset));
            OnPropertyChanged(nameof(DeviceResetTip));


        }
    }
}
