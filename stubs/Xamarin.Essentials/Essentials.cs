// Stand-in for Xamarin.Essentials (its served build is a reference build whose Preferences and
// ScreenLock throw): Preferences kept in a file of the phone's data folder, and the screen lock.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static void Init(Android.App.Activity activity, Android.OS.Bundle bundle)
        {
        }
    }

    public static class Preferences
    {
        /// <summary>
        /// Values are kept as one JSON file in the phone's data folder and reread on every Get and
        /// Set, whereas Xamarin.Essentials keeps them in Android shared preferences.
        /// </summary>
        static string FilePath => Path.Combine(StandIn.Phone.DataDir, "preferences.json");

        static Dictionary<string, string> Load()
        {
            return File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();
        }

        public static string Get(string key, string defaultValue)
        {
            lock (typeof(Preferences))
            {
                return Load().TryGetValue(key, out var value) ? value : defaultValue;
            }
        }

        public static void Set(string key, string value)
        {
            lock (typeof(Preferences))
            {
                var all = Load();
                all[key] = value;
                Directory.CreateDirectory(StandIn.Phone.DataDir);
                File.WriteAllText(FilePath, JsonSerializer.Serialize(all));
            }
        }
    }

    public static class ScreenLock
    {
        public static bool IsActive { get; private set; }

        public static void RequestActive()
        {
            IsActive = true;
        }

        public static void RequestRelease()
        {
            IsActive = false;
        }
    }
}
