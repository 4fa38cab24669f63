// Stand-in for Android.App (Mono.Android): activities started on the phone's main thread, their
// results and permission prompts answered on the screen, and native dialogs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        Ok = -1,
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public string Theme { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    public class Activity : Context
    {
        static readonly List<Activity> stack = new List<Activity>();
        static int starting;

        /// <summary>Stand-in hook: the activity on top, which gets the back key.</summary>
        public static Activity Current => stack.LastOrDefault();

        /// <summary>Starts an intent's activity on the main thread, as the phone's launcher and StartActivity do.</summary>
        public static void Launch(Intent intent)
        {
            // An intent without a component class only prints its action and data in this stub;
            // Android instead resolves it to a matching activity, or throws
            // ActivityNotFoundException when none matches.
            if (intent.Component == null)
            {
                StandIn.Phone.Print("[phone] opens " + intent.Action + (intent.Data == null ? "" : " " + intent.Data));
                return;
            }
            starting++;
            StandIn.Phone.Post(() =>
            {
                starting--;
                var activity = (Activity)System.Activator.CreateInstance(intent.Component);
                stack.Add(activity);
                // Only OnCreate runs in this stub; Android follows it with OnStart and OnResume,
                // which this stub never calls.
                activity.OnCreate(null);
            });
        }

        public ScreenOrientation RequestedOrientation { get; set; }
        public Window Window { get; } = new Window();
        public IWindowManager WindowManager { get; } = new WindowManagerImpl();

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        public virtual void Finish()
        {
            stack.Remove(this);
            // OnDestroy runs at once here, with OnPause and OnStop skipped; Android runs those
            // callbacks in turn after Finish returns.
            OnDestroy();
            if (stack.Count == 0 && starting == 0)
            {
                StandIn.Phone.Print("[phone] the app has closed");
            }
        }

        public bool MoveTaskToBack(bool nonRoot)
        {
            OnStop();
            StandIn.Phone.Print("[phone] the app moved to the background");
            return true;
        }

        public void StartActivityForResult(Intent intent, int requestCode)
        {
            if (intent.Action == Android.Bluetooth.BluetoothAdapter.ActionRequestEnable)
            {
                StandIn.Phone.Ask("An app wants to turn on Bluetooth.", new[] { "yes", "no" }, answer =>
                {
                    if (answer == "yes")
                    {
                        Android.Bluetooth.BluetoothAdapter.DefaultAdapter.SetEnabled(this, true);
                    }
                    OnActivityResult(requestCode, answer == "yes" ? Result.Ok : Result.Canceled, null);
                });
                return;
            }
            // Any other intent is simply started in this stub, so OnActivityResult never runs for
            // it, unlike Android, which delivers the started activity's result.
            StartActivity(intent);
        }

        public void RequestPermissions(string[] permissions, int requestCode)
        {
            StandIn.Phone.Ask("Allow EarPhone to use " + string.Join(", ", permissions) + "?", new[] { "allow", "deny" }, answer =>
            {
                if (answer == "allow")
                {
                    lock (StandIn.Phone.GrantedPermissions)
                    {
                        StandIn.Phone.GrantedPermissions.UnionWith(permissions);
                    }
                }
                var results = permissions.Select(p => answer == "allow" ? Permission.Granted : Permission.Denied).ToArray();
                OnRequestPermissionsResult(requestCode, permissions, results);
            });
        }

        class WindowManagerImpl : Java.Lang.Object, IWindowManager
        {
            public Display DefaultDisplay { get; } = new Display();
        }
    }

    public class Dialog : Java.Lang.Object
    {
        View content;
        bool created;

        public Dialog(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
        public Window Window { get; } = new Window();
        public View ContentView => content;

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        /// <summary>Inflates the app's layout file: the views it declares, with their ids.</summary>
        public void SetContentView(int layoutResID)
        {
            var path = Context.Resources.PathOf(layoutResID, ".xml");
            content = Inflate(XElement.Load(path));
        }

        View Inflate(XElement element)
        {
            XNamespace android = "http://schemas.android.com/apk/res/android";
            var id = element.Attribute(android + "id")?.Value;
            View view;
            switch (element.Name.LocalName)
            {
                case "Button":
                    view = new Android.Widget.Button(Context) { Text = element.Attribute(android + "text")?.Value };
                    break;
                case "LinearLayout":
                case "FrameLayout":
                case "RelativeLayout":
                    var group = new ViewGroup(Context);
                    foreach (var child in element.Elements())
                    {
                        group.AddView(Inflate(child));
                    }
                    view = group;
                    break;
                default:
                    view = new View(Context);
                    break;
            }
            if (id != null)
            {
                view.IdName = id.Substring(id.IndexOf('/') + 1);
                view.Id = Context.Resources.GetIdentifier(view.IdName, "id", null);
            }
            return view;
        }

        public T FindViewById<T>(int id) where T : View
        {
            return content?.FindViewById(id) as T;
        }

        public void Show()
        {
            if (!created)
            {
                created = true;
                OnCreate(null);
            }
            StandIn.Phone.Dialogs.Add(this);
            StandIn.Phone.Print("[dialog] shown, width " + Window.Attributes.Width + " px");
        }
    }
}
