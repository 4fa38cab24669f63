// Stand-in for the small Android namespaces the app calls (Mono.Android): OS, Util, Runtime,
// Manifest, Net, Provider and the support library's ContextCompat.
using System;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
    }

    public enum BuildVersionCodes
    {
        Lollipop = 21,
        M = 23,
        P = 28,
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// This is fixed at API 28, whereas Android reports the level of the device it runs on.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
        }
    }
}

namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density => StandIn.Phone.Density;
        /// <summary>
        /// This equals Density here, whereas Android scales it by the user's font-size setting.
        /// </summary>
        public float ScaledDensity => StandIn.Phone.Density;
        public int WidthPixels => StandIn.Phone.WidthPixels;
        public int HeightPixels => StandIn.Phone.HeightPixels;
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    /// <summary>Names the app's Resource class, as a real build's Resource.Designer.cs does.</summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName)
        {
            FullName = fullName;
        }

        public string FullName { get; }
        public bool IsApplication { get; set; }
    }

    public static class ResourceIdManager
    {
        /// <summary>Ids are fixed in this build, so there is nothing to update.</summary>
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string RecordAudio = "android.permission.RECORD_AUDIO";
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string text;

        Uri(string text)
        {
            this.text = text;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public override string ToString() => text;
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
    }
}

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        public static Android.Content.PM.Permission CheckSelfPermission(Android.Content.Context context, string permission)
        {
            return context.CheckSelfPermission(permission);
        }
    }
}
