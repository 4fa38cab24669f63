/*
 * Wraps Android runtime permissions for recording and coarse location in static calls that need
 * Init with an activity first. CheckPermission reports granted below Android 6.0 and otherwise
 * asks ContextCompat. RequestForPermission starts the system dialog, using the permission type's
 * integer value as the request code. The activity's result callback must pass that code to
 * OnPermissionResult, which raises PermissionGranted or PermissionRejected.
 */
using System;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using Android.Views;
using Android.Support.V4.Content;
using Android.App;

namespace ZalleNor.Permissions
{
    public class PermissionManager
    {
        public static event EventHandler<int> PermissionGranted;
        public static event EventHandler<int> PermissionRejected;

        static Activity _activity = null;
        public PermissionManager()
        {

        }

        public static void Init(Activity activity)
        {
            _activity = activity;
        }

        /// <summary>
        /// Only Recording and Location map to manifest permissions; any other value throws.
        /// </summary>
        static string GetPermissionId(CrossPermission type)
        {
            string permission = null;
            switch (type)
            {
                case CrossPermission.Recording:
                    permission = Android.Manifest.Permission.RecordAudio;
                    break;
                case CrossPermission.Location:
                    permission = Android.Manifest.Permission.AccessCoarseLocation;
                    break;
                default:
                    throw new Exception("Unsupported permission type");
            }
            return permission;
        }


        public static bool CheckPermission(CrossPermission type)
        {
            // Runtime permission checks start at API level M; below it the answer is true without
            // touching the activity or Init.
            if (global::Android.OS.Build.VERSION.SdkInt < global::Android.OS.BuildVersionCodes.M)
            {
                return true;
            }

            if (_activity == null)
            {
                throw new Exception("Permission manager not initilized!");
            }

            var permission = GetPermissionId(type);

            if (ContextCompat.CheckSelfPermission(_activity, permission) == Android.Content.PM.Permission.Granted)
            {
                return true;
            }
            return false;
        }

        public static void RequestForPermission(CrossPermission type)
        {
            if (_activity == null)
            {
                throw new Exception("Permission manager not initilized!");
            }
            var permission = GetPermissionId(type);
            // The enum's integer value is the request code, so the code given back to
            // OnPermissionResult converts back to the CrossPermission value.
            _activity.RequestPermissions(new[] { permission }, (int)type);
        }

        //从android6.0开始可以获取权限，也可以禁止获取权限,当用户禁止获取权限时，再次使用该功能时app crash
        //所以必须让用户重新设置权限，用户可以自行到设置中修改权限
        public static void ShowSettings()
        {
            // The package: URI names this app, so the system settings open on its details page; it
            // needs Init to have run.
            var uri = Android.Net.Uri.Parse("package:" + _activity.PackageName);
            var intent = new Android.Content.Intent(Android.Provider.Settings.ActionApplicationDetailsSettings, uri);
            _activity.StartActivity(intent);
        }

        /// <summary>
        /// Both events are raised with a null sender and the original request code.
        /// </summary>
        public static void OnPermissionResult(int request, bool granted)
        {
            if (granted)
            {
                PermissionGranted?.Invoke(null, request);
            }
            else
            {
                PermissionRejected?.Invoke(null, request);
            }
        }
    }
}
