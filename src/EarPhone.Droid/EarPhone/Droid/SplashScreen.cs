/*
 * Acts as the launcher screen: it shows the splash theme, starts MainActivity and finishes at
 * once, and NoHistory keeps it off the back stack so Back never returns to it.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;

namespace EarPhone.Droid
{
    [Activity(MainLauncher = true, NoHistory = true, Theme = "@style/Theme.Splash", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class SplashScreen : Activity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            var intent = new Android.Content.Intent(this, typeof(MainActivity));
            StartActivity(intent);

            Finish();
        }
    }
}
