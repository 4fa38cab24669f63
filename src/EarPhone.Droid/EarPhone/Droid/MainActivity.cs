/*
 * Hosts the Xamarin.Forms app on Android: it sets up the plugins, loads App, and forwards activity
 * and permission results. A private receiver turns adapter disconnect and power-off broadcasts
 * into App.BluetoothDisConnected messages. The receiver is registered at the end of OnCreate and
 * unregistered in OnDestroy.
 */
using System;
using Acr.UserDialogs;
using Android;
using Android.App;
using Android.Bluetooth;
using Android.Support.V4.Content;
using Android.Content;
using Android.Content.PM;
using Android.Media;
using Android.Provider;
using Android.Runtime;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using ZalleNor.Permissions;
using Net.Galvonix.Xam.Plugin.AppVersion;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Net.Galvonix.UI;
using Xamarin.Essentials;
using EarPhone.Bluetooth;
using EarPhone.Libs;

namespace EarPhone.Droid
{
    [Activity(Label = "EarPhone.Droid", Icon = "@drawable/icon", ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Orientation | global::Android.Content.PM.ConfigChanges.ScreenSize, Theme ="@style/MyTheme")]
    public class MainActivity : FormsAppCompatActivity, IActivityUtil
    {
        /// <summary>
        /// Kept in a field so OnDestroy can unregister the same instance that OnCreate registered.
        /// </summary>
        protected BroadcastReceiver bluetoothScanResultReceiver;

        protected override void OnCreate(Bundle bundle)
        {
            // These layouts are set before base.OnCreate so the Forms activity picks them up.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            base.OnCreate(bundle);



            // 防止横竖屏过度
            RequestedOrientation = ScreenOrientation.Portrait;
            // 初始化
            ImageUtils.Init(this);
            // Forms.Init has to run before LoadApplication builds App, because Forms pages cannot
            // be created before it.
            Forms.Init(this, bundle);
            AppVersion.Init(this);
            DensityUtils.Init(this.Resources.DisplayMetrics.Density, this.Resources.DisplayMetrics.ScaledDensity);

            // 预初始化
            ZalleNor.Permissions.PermissionManager.Init(this);


            // Gets this activity before App loads; its request code and message name are reused in
            // OnActivityResult.
            Bluetooth.Init(this);
            LoadApplication(new App());

            CarouselView.FormsPlugin.Android.CarouselViewRenderer.Init();

            Acr.UserDialogs.UserDialogs.Init(this);

            Xamarin.Essentials.Platform.Init(this, bundle);

            // The status bar colour calls exist only from API level 21, hence the guard.
            if ((int)Build.VERSION.SdkInt >= 21)
            {
                this.Window.ClearFlags(WindowManagerFlags.TranslucentStatus);
                this.Window.DecorView.SystemUiVisibility = (StatusBarVisibility)SystemUiFlags.LowProfile;
                // Without DrawsSystemBarBackgrounds, SetStatusBarColor has no visible effect.
                this.Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
                this.Window.SetStatusBarColor(Android.Graphics.Color.Black);
            }

            // One receiver handles both the connection-state and the adapter on/off broadcasts in
            // this filter.
            bluetoothScanResultReceiver = new BluetoothStateReceiver(this);
            IntentFilter intent = new IntentFilter(BluetoothAdapter.ActionConnectionStateChanged);
            intent.AddAction(BluetoothAdapter.ActionStateChanged);//监听蓝牙关闭与打开状态
            RegisterReceiver(bluetoothScanResultReceiver, intent);
        }

        protected override void OnDestroy()
        {
            // Pairs with RegisterReceiver in OnCreate, so the receiver does not outlive the
            // activity.
            UnregisterReceiver(bluetoothScanResultReceiver);
            base.OnDestroy();
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            // Only a successful reply to the enable-Bluetooth request is announced; cancellations
            // and other request codes send nothing.
            if (requestCode == Bluetooth.EnableBluetoothRequest && resultCode == Result.Ok)
            {
                Xamarin.Forms.MessagingCenter.Send<Activity>(this, Bluetooth.EnableBluetoothSuccess);
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            // Only the first grant result is passed on, so a multi-permission request counts as
            // granted when its first permission is; an empty array counts as denied.
            PermissionManager.OnPermissionResult(requestCode, grantResults.Length > 0 && grantResults[0] == Android.Content.PM.Permission.Granted);
        }

        public override void OnBackPressed()
        {
            // With this flag set, back moves the whole task to the background instead of finishing
            // the activity.
            if (App.MoveToBackgroundOnHardwareBack)
            {
                MoveTaskToBack(false);
                return;
            }

            base.OnBackPressed();
        }

        /// <summary>
        /// 蓝牙监听当前设备与蓝牙设备断开连接/关闭蓝牙后关闭广播告知程序
        /// </summary>
        private class BluetoothStateReceiver : BroadcastReceiver
        {

            private IActivityUtil activity;
            public BluetoothStateReceiver(IActivityUtil activity)
            {
                this.activity = activity;
            }

            public override void OnReceive(Context context, Intent intent)
            {
                //蓝牙连接状态发生改变
                if (BluetoothAdapter.ActionConnectionStateChanged.Equals(intent.Action))
                {
                    // The default 0 equals StateDisconnected, so a broadcast without the extra is
                    // treated as a disconnect.
                    int connState = intent.GetIntExtra(BluetoothAdapter.ExtraConnectionState, 0);
                    System.Console.WriteLine("=====blueconState=" + connState);
                    switch (connState)
                    {
                        case BluetoothAdapter.StateDisconnecting:     //蓝牙正在关闭
                        case BluetoothAdapter.StateConnecting:        //蓝牙正在打开
                            // StateConnected has no case and, like these transitional states,
                            // sends nothing.
                            break;
                        case BluetoothAdapter.StateDisconnected:      //蓝牙已经关闭
                            MessagingCenter.Send(activity, App.BluetoothDisConnected);
                            break;
                    }

                }
                //蓝牙状态发生改变
                else if (BluetoothAdapter.ActionStateChanged.Equals(intent.Action))
                {
                    int state = intent.GetIntExtra(BluetoothAdapter.ExtraState, 0);
                    // Only StateOff reports a disconnect; a missing extra yields 0, which is not
                    // StateOff.
                    if (state == BluetoothAdapter.StateOff)    //蓝牙已经关闭
                    {
                        MessagingCenter.Send(activity, App.BluetoothDisConnected);
                    }
                }
            }
        }
    }
}
