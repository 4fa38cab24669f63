/*
 * Sets up the shared device model, device controller and platform Bluetooth service as statics,
 * and chooses the first page from a stored language choice. Incoming Bluetooth data goes to the
 * controller's parser while IsUpdate is false. Otherwise, frames starting with Gaia.SOF are
 * re-raised through DeviceUpdateDataReceived. The controller's check-connection event is
 * rebroadcast through MessagingCenter. Setting IsZH switches the resource culture and rewrites the
 * language file in the personal folder.
 */
using System;
using System.IO;
using System.Reflection;
using Xamarin.Forms;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using EarPhone.Bluetooth;

namespace EarPhone
{

    public partial class App : Application
    {
        public const string BluetoothDisConnected = "BluetoothDisConnected";
        /// <summary>
        /// MessagingCenter message name sent by OnReceivedCheckConnectionData; subscribers must use
        /// this exact string with App as the sender type.
        /// </summary>
        public const string ReceivedCheckConnectionData = "ReceivedCheckConnectionData";

        /// <summary>
        /// Static fields assigned in the App constructor, so constructing another App replaces them
        /// for every reader.
        /// </summary>
        public static MyDevice device;
        public static DeviceController deviceController;
        public static IBluetooth bluetooth;
        public static event EventHandler<byte[]> DeviceUpdateDataReceived;

        public static bool IsZH
        {
            get
            {
                return isZH;
            }
            set
            {
                isZH = value;
                // true selects "zh-Hans" and false selects "en-US"; assigning AppResources.Culture
                // makes later resource lookups use that culture.
                var CultureName = isZH ? "zh-Hans" : "en-US";


                AppResources.Culture = new System.Globalization.CultureInfo(CultureName);
                Console.WriteLine("===isZH=" + isZH.ToString());

                // The choice is written on every assignment, so the constructor's read-back also
                // rewrites the file. Any stored text other than the Chinese marker reads back as
                // false.
                File.WriteAllText(LanguageFileName, isZH ? "中文" : "英文");
            }
        }

        static bool isZH = false;
        public static bool IsUpdate=false;//通过蓝牙搜索到所有不同的设备,包括正在升级的"iTalk11"和"iTalk00"
        public static bool isReset = false;//是否在重启
        public static bool IsStartUpdating = false;//是否已开始升级,当收到改值置true时，该App不再解析数据

        /// <summary>
        /// Whether this file exists decides between the language page and the device page at
        /// startup.
        /// </summary>
        static string LanguageFileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "language.txt");
       
        //是否拖动画面返回桌面，Android back键返回桌面
        public static bool MoveToBackgroundOnHardwareBack { get; set; }

        public App()
        {
            InitializeComponent();
            // Only lists embedded resource names to debug output; no state depends on it.
            TypeInfo typeInfo = typeof(App).GetTypeInfo();
            Assembly asm = typeInfo.Assembly;
            foreach (var res in asm.GetManifestResourceNames())
                System.Diagnostics.Debug.WriteLine("found resource: " + res);

            device = new MyDevice();
            deviceController = new DeviceController();
            // The controller parses into this device object, so it is linked before any data can
            // arrive; both settings flags start true.
            deviceController.device = device;
            device.Settings = new SettingsData() { lightSensor = true, alwaysOn = true };//初始化默认值为真
            bluetooth = DependencyService.Get<IBluetooth>();
            deviceController.ReceivedCheckConnectionData += OnReceivedCheckConnectionData;



            // Routing depends on IsUpdate at the moment each packet arrives. Normal packets go to
            // ParseReceivedData; during an update they bypass the parser entirely.
            bluetooth.DeviceDataReceived += (object sender, BluetoothDeviceDataEventArgs e) =>
            {
                if (!IsUpdate)
                {
                    deviceController.ParseReceivedData(e.Data);
                }
                else
                {
                    // Null and empty arrays are rejected before byte 0 is read. Packets whose
                    // first byte is not Gaia.SOF are dropped.
                    if (e.Data != null&& e.Data.Length>0 &&e.Data[0] == Gaia.SOF)
                    {
                        DeviceUpdateDataReceived?.Invoke(sender, e.Data);
                    }
                }
            };


            // On first launch there is no file, so SelectLanguagePage is shown. Otherwise the
            // saved language is restored before SelectDevicePage is created, so that page loads
            // with the right culture.
            if (File.Exists(LanguageFileName))
            {
                var text = File.ReadAllText(LanguageFileName);
                IsZH = "中文".Equals(text);

                MainPage = new SelectDevicePage();

            }
            else
            {
                MainPage = new SelectLanguagePage();
            }

        }

        /// <summary>
        /// Relays the controller event through MessagingCenter, so pages can react without
        /// subscribing to the controller.
        /// </summary>
        void OnReceivedCheckConnectionData(object sender, EventArgs e)
        {
            MessagingCenter.Send<App>(this, ReceivedCheckConnectionData);
        }

        /// <summary>
        /// Starts App Center with the Analytics and Crashes services when the app starts.
        /// </summary>
        protected override void OnStart()
        {
            // Handle when your app starts
            AppCenter.Start("ios=YOUR_IOS_APP_SECRET;" +
                  "android=YOUR_ANDROID_APP_SECRET",
                  typeof(Analytics), typeof(Crashes));
           
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
            
        }

        protected override void OnResume()
        {
            // Handle when your app resumes

        }
    }
}
