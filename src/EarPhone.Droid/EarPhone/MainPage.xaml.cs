/*
 * Hosts a three-page carousel, picks the page objects out of its items, and drives them as the
 * user swipes between positions. On construction it checks microphone permission and either starts
 * recording on the first page or asks for the permission. Permission results arrive through
 * PermissionManager events, which are hooked in OnAppearing and unhooked in OnDisappearing. Each
 * position change sets which page refreshes, updates the shown page, sets the device mode, then
 * writes the status. Slider and canvas handlers turn off swiping while the user drags inside a
 * page.
 */
using System;
using CarouselView.FormsPlugin.Abstractions;
using Net.Galvonix.UI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EarPhone
{
    /// <summary>
    /// Bindable state for MainPage, set as its BindingContext.
    /// </summary>
    public class MainPageContext : System.ComponentModel.INotifyPropertyChanged
    {
        public MainPageContext()
        {
        }

        private bool isPageOne;
        /// <summary>
        /// Raises PropertyChanged on every set, even when the value is unchanged.
        /// </summary>
        public bool IsPageOne
        {
            set
            {
                isPageOne = value;
                OnPropertyChanged();
            }
            get
            {
                return isPageOne;
            }
        }

        /// <summary>
        /// Plain auto-property, so setting it raises no change notification and bindings to it do
        /// not update.
        /// </summary>
        public int SelectedPageIndex { set; get; }

        #region INotifyPropertyChanged implementation

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name, so IsPageOne's setter reports
        /// "IsPageOne".
        /// </summary>
        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName]string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }

    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Set from the carousel items in the constructor; a field stays null if no item has
        /// exactly that type.
        /// </summary>
        MainPageOne mainPageOne;
        MainPageTwo mainPageTwo;
        MainPageThree mainPageThree;

        MainPageContext context = new MainPageContext();

        public MainPage()
        {
            InitializeComponent();
            BindingContext = context;

            // Matching uses the exact runtime type, so an item of a subclass of these page types
            // is not picked up.
            foreach (var item in carouselViewControl.ItemsSource)
            {
                if (item.GetType() == typeof(MainPageOne))
                {
                    mainPageOne = (MainPageOne)item;
                }
                else if (item.GetType() == typeof(MainPageTwo))
                {
                    mainPageTwo = (MainPageTwo)item;
                }
                else if (item.GetType() == typeof(MainPageThree))
                {
                    mainPageThree = (MainPageThree)item;
                }
            }

            // Runs after the loop so that mainPageOne is already found when recording starts.
            getRecordingPermission();
            Console.WriteLine("mainpage created");
        }

        private void getRecordingPermission()
        {
            // With the permission held, recording starts at once; otherwise the answer comes later
            // through OnPermissionGranted or OnPermissionRejected.
            if (ZalleNor.Permissions.PermissionManager.CheckPermission(ZalleNor.Permissions.CrossPermission.Recording))
            {
                mainPageOne?.StartRecording();
            }
            else
            {
                ZalleNor.Permissions.PermissionManager.RequestForPermission(ZalleNor.Permissions.CrossPermission.Recording);
            }
        }

        /// <summary>
        /// The int argument carries a CrossPermission value, and only Recording is acted on.
        /// </summary>
        private void OnPermissionGranted(object sender, int e)
        {
            Console.WriteLine("===OnPermissionGranted: " + ((ZalleNor.Permissions.CrossPermission)e).ToString());
            if (e == (int)ZalleNor.Permissions.CrossPermission.Recording)
            {
                mainPageOne?.StartRecording();
            }
        }

        private void OnPermissionRejected(object sender, int e)
        {
            Console.WriteLine("===OnPermissionRejected: " + ((ZalleNor.Permissions.CrossPermission)e).ToString());
            if (e == (int)ZalleNor.Permissions.CrossPermission.Recording)
            {
                // The alert is shown on the main thread; the settings button calls ShowSettings,
                // while cancel does nothing further.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    bool isOK = await DisplayAlert("无法访问麦克风", "APP需要您授予麦克风权限以检测环境噪声。", "设置", "取消");
                    if (isOK)
                    {
                        ZalleNor.Permissions.PermissionManager.ShowSettings();
                    }
                });
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            App.MoveToBackgroundOnHardwareBack = true;
            // Subscribed while the page is shown, so a MainPage left behind does not answer
            // permission results.
            ZalleNor.Permissions.PermissionManager.PermissionGranted += OnPermissionGranted;
            ZalleNor.Permissions.PermissionManager.PermissionRejected += OnPermissionRejected;
            // Turns refresh back on when the page reappears while SelectedPageIndex is 0.
            if (context.SelectedPageIndex == 0)
            {
                mainPageOne.IsRefresh = true;
            }
        }

        void Handle_PositionSelected(object sender, PositionSelectedEventArgs e)
        {
            // Positions 0, 1 and 2 map to the first, second and third page; any other value skips
            // the switch but still writes the status.
            switch (e.NewValue)
            {
                case 0:
                    mainPageOne.IsRefresh = true;
                    mainPageOne.Update();
                    App.device.ResetAncMode();
                    break;
                case 1:
                    mainPageOne.IsRefresh = false;
                    mainPageTwo.Update();
                    // Only the second page sets the environment mode to Amp, while the other two
                    // reset the ANC mode.
                    App.device.CurEnvMode = EnvMode.Amp;
                    break;
                case 2:
                    mainPageOne.IsRefresh = false;
                    // The third page is initialized only on its first visit.
                    if (!mainPageThree.IsPageInited)
                    {
                        mainPageThree.InitPage();
                    }
                    App.device.ResetAncMode();
                    break;
            }

			// 写入页面改变时改变的数据
			App.deviceController.WriteStatus();
        }

        protected override void OnDisappearing()
        {
            App.MoveToBackgroundOnHardwareBack = false;
            ZalleNor.Permissions.PermissionManager.PermissionGranted -= OnPermissionGranted;
            ZalleNor.Permissions.PermissionManager.PermissionRejected -= OnPermissionRejected;
            // Stops the first page refreshing while the main page is hidden.
            if (mainPageOne != null)
            {
                mainPageOne.IsRefresh = false;
            }
            base.OnDisappearing();
        }

        void Handle_SliderScrollStatusChanged(object sender, bool e)
        {
            // While a drag is in progress (e is true), carousel swiping is off so the drag does
            // not turn the page.
            carouselViewControl.IsSwipeEnabled = !e;
        }

        void Handle_EnvirSliderScrollStatusChanged(object sender, bool e)
        {
            carouselViewControl.IsSwipeEnabled = !e;
        }

        void Handle_CustomModeCanvasFocusChange(object sender, bool e)
        {
            carouselViewControl.IsSwipeEnabled = !e;
        }
    }
}
