// Stand-in for Android.Content, .PM and .Res (Mono.Android): contexts, intents, broadcasts, the
// package manager reading the app's manifest, and resources read from the app's Droid/Resources.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content.PM;
using Android.Content.Res;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string AudioService = "audio";

        static readonly List<KeyValuePair<BroadcastReceiver, IntentFilter>> receivers = new List<KeyValuePair<BroadcastReceiver, IntentFilter>>();

        public virtual Resources Resources => Resources.App;
        public virtual PackageManager PackageManager => PackageManager.App;
        public virtual string PackageName => PackageManager.App.Manifest.Attribute("package")?.Value;
        public virtual AssetManager Assets => AssetManager.App;

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            // Only the audio service exists in this stub, as a new AudioManager on each call; any
            // other name gives null, where Android returns the matching system service.
            return name == AudioService ? new Android.Media.AudioManager() : null;
        }

        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (receivers)
            {
                receivers.Add(new KeyValuePair<BroadcastReceiver, IntentFilter>(receiver, filter));
            }
            // Always null in this stub; Android returns the last sticky broadcast that matches the
            // filter, if there is one.
            return null;
        }

        public virtual void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (receivers)
            {
                receivers.RemoveAll(r => r.Key == receiver);
            }
        }

        public virtual void SendBroadcast(Intent intent)
        {
            List<BroadcastReceiver> targets;
            lock (receivers)
            {
                targets = receivers.Where(r => r.Value.Actions.Contains(intent.Action)).Select(r => r.Key).ToList();
            }
            foreach (var receiver in targets)
            {
                StandIn.Phone.Post(() => receiver.OnReceive(this, intent));
            }
        }

        public virtual void StartActivity(Intent intent)
        {
            Android.App.Activity.Launch(intent);
        }

        public Permission CheckSelfPermission(string permission)
        {
            // Only permissions allowed through RequestPermissions count as granted in this stub;
            // Android also grants normal permissions declared in the manifest at install time.
            lock (StandIn.Phone.GrantedPermissions)
            {
                return StandIn.Phone.GrantedPermissions.Contains(permission) ? Permission.Granted : Permission.Denied;
            }
        }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class IntentFilter : Java.Lang.Object
    {
        internal readonly List<string> Actions = new List<string>();

        public IntentFilter()
        {
        }

        public IntentFilter(string action)
        {
            Actions.Add(action);
        }

        public void AddAction(string action)
        {
            Actions.Add(action);
        }
    }

    public class Intent : Java.Lang.Object
    {
        readonly Dictionary<string, object> extras = new Dictionary<string, object>();

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        public string Action { get; }
        public Android.Net.Uri Data { get; }
        internal Type Component { get; }

        public Intent PutExtra(string name, int value)
        {
            extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, Java.Lang.Object value)
        {
            extras[name] = value;
            return this;
        }

        public int GetIntExtra(string name, int defaultValue)
        {
            return extras.TryGetValue(name, out var v) && v is int i ? i : defaultValue;
        }

        public Java.Lang.Object GetParcelableExtra(string name)
        {
            return extras.TryGetValue(name, out var v) ? v as Java.Lang.Object : null;
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Portrait = 1,
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 128,
        ScreenSize = 1024,
    }

    [Flags]
    public enum PackageInfoFlags
    {
        Activities = 1,
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; internal set; }
        public int VersionCode { get; internal set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        internal static readonly PackageManager App = new PackageManager();
        static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        XElement manifest;

        /// <summary>The app's Droid/Properties/AndroidManifest.xml.</summary>
        internal XElement Manifest => manifest ??= XElement.Load(Path.Combine(StandIn.Phone.AppDir, "Droid", "Properties", "AndroidManifest.xml"));

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            if (packageName != Manifest.Attribute("package")?.Value)
            {
                // An unknown package throws a plain Java.Lang.Exception in this stub, not
                // PackageManager.NameNotFoundException as on Android.
                throw new Java.Lang.Exception("NameNotFoundException: " + packageName);
            }
            return new PackageInfo
            {
                VersionName = Manifest.Attribute(AndroidNs + "versionName")?.Value,
                VersionCode = int.Parse(Manifest.Attribute(AndroidNs + "versionCode")?.Value ?? "0"),
            };
        }
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources App = new Resources();
        Dictionary<int, KeyValuePair<string, string>> names;

        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();

        /// <summary>The app's Resource class (named by its ResourceDesignerAttribute): id to (type, name).</summary>
        internal Dictionary<int, KeyValuePair<string, string>> Names
        {
            get
            {
                if (names == null)
                {
                    names = new Dictionary<int, KeyValuePair<string, string>>();
                    var designer = StandIn.Phone.AppAssembly?.GetCustomAttribute<Android.Runtime.ResourceDesignerAttribute>();
                    var resource = designer == null ? null : StandIn.Phone.AppAssembly.GetType(designer.FullName);
                    foreach (var nested in resource?.GetNestedTypes() ?? new Type[0])
                    {
                        foreach (var constant in nested.GetFields().Where(f => f.IsLiteral && f.FieldType == typeof(int)))
                        {
                            names[(int)constant.GetRawConstantValue()] = new KeyValuePair<string, string>(nested.Name.ToLowerInvariant(), constant.Name);
                        }
                    }
                    // Files that the Resource class does not name get ids after its own, as the
                    // resource compiler gives every file one.
                    int next = 0x7f300000;
                    foreach (var dir in Directory.GetDirectories(Path.Combine(StandIn.Phone.AppDir, "Droid", "Resources")).OrderBy(d => d))
                    {
                        foreach (var file in Directory.GetFiles(dir).OrderBy(f => f))
                        {
                            var name = new KeyValuePair<string, string>(Path.GetFileName(dir), Path.GetFileNameWithoutExtension(file));
                            if (!names.ContainsValue(name))
                            {
                                names[next++] = name;
                            }
                        }
                    }
                }
                return names;
            }
        }

        internal string PathOf(int id, string extension)
        {
            if (!Names.TryGetValue(id, out var name))
            {
                throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
            }
            return Path.Combine(StandIn.Phone.AppDir, "Droid", "Resources", name.Key, name.Value + extension);
        }

        public int GetIdentifier(string name, string defType, string defPackage)
        {
            return Names.FirstOrDefault(n => n.Value.Key == defType && n.Value.Value == name).Key;
        }

        public Stream OpenRawResource(int id)
        {
            if (!Names.TryGetValue(id, out var name))
            {
                throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
            }
            var dir = Path.Combine(StandIn.Phone.AppDir, "Droid", "Resources", name.Key);
            var file = Directory.GetFiles(dir, name.Value + ".*").FirstOrDefault();
            if (file == null)
            {
                throw new NotFoundException("File " + name.Value + " of resource ID #0x" + id.ToString("x"));
            }
            return File.OpenRead(file);
        }

        public Android.Graphics.Drawables.Drawable GetDrawable(int id)
        {
            // Only a .png file is looked for in this stub; Android also loads XML and other
            // drawable formats.
            return Android.Graphics.Drawables.Drawable.FromFile(PathOf(id, ".png"));
        }

        public class NotFoundException : Java.Lang.Exception
        {
            public NotFoundException(string message) : base(message)
            {
            }
        }
    }

    public class AssetFileDescriptor : Java.Lang.Object
    {
        public Java.IO.FileDescriptor FileDescriptor { get; internal set; }
        /// <summary>
        /// Always 0 in this stub, where each asset is a file of its own; on Android the offset
        /// locates the asset inside the package file.
        /// </summary>
        public long StartOffset => 0;
        public long Length { get; internal set; }

        /// <summary>The stand-in holds a path only, so there is no handle to close.</summary>
        public void Close()
        {
        }
    }

    public class AssetManager : Java.Lang.Object
    {
        internal static readonly AssetManager App = new AssetManager();

        public AssetFileDescriptor OpenFd(string fileName)
        {
            var path = Path.Combine(StandIn.Phone.AppDir, "Droid", "Assets", fileName);
            if (!File.Exists(path))
            {
                throw new Java.IO.FileNotFoundException(fileName);
            }
            return new AssetFileDescriptor { FileDescriptor = new Java.IO.FileDescriptor { Path = path }, Length = new FileInfo(path).Length };
        }
    }
}

namespace Java.IO
{
    public class FileNotFoundException : System.IO.IOException
    {
        public FileNotFoundException(string message) : base(message)
        {
        }
    }
}
