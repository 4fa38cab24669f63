// The stand-in phone: starts the app's launcher activity on a main thread that runs the UI loop,
// and reads the user's input from stdin, one screen command a line (README.md, "Start").
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using CarouselView.FormsPlugin.Abstractions;
using Xamarin.Forms.Platform.Android;

namespace Phone
{
    static class Program
    {
        static readonly List<Headset.Headset> headsets = new List<Headset.Headset>();

        static int Main(string[] args)
        {
            bool bluetoothOff = false;
            string data = null;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--headset":
                        headsets.Add(new Headset.Headset(args[++i], "00:11:22:33:44:" + (headsets.Count + 1).ToString("X2")));
                        break;
                    case "--bluetooth-off":
                        bluetoothOff = true;
                        break;
                    case "--mic":
                        StandIn.Phone.MicFile = Path.GetFullPath(args[++i]);
                        break;
                    case "--data":
                        data = args[++i];
                        break;
                    default:
                        Console.Error.WriteLine("usage: Phone [--headset NAME]... [--bluetooth-off] [--mic FILE.wav] [--data DIR]");
                        return 2;
                }
            }
            StandIn.Phone.DataDir = Path.GetFullPath(data ?? Path.Combine(Path.GetTempPath(), "earphone-phone"));
            Directory.CreateDirectory(StandIn.Phone.DataDir);
            // The app's Personal folder is the phone's data folder.
            Environment.SetEnvironmentVariable("HOME", StandIn.Phone.DataDir);
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", StandIn.Phone.DataDir);
            StandIn.Phone.AppAssembly = typeof(EarPhone.Droid.MainActivity).Assembly;
            foreach (var headset in headsets)
            {
                BluetoothAdapter.DefaultAdapter.AddRemoteDevice(headset);
            }
            if (bluetoothOff)
            {
                BluetoothAdapter.DefaultAdapter.SetEnabled(null, false);
            }
            var launcher = StandIn.Phone.AppAssembly.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Activity.Launch(new Intent(null, launcher));
            new Thread(ReadInput) { IsBackground = true }.Start();
            StandIn.Phone.Loop();
            // Android ends the app's process, the app's own threads with it.
            Environment.Exit(0);
            return 0;
        }

        static void ReadInput()
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    continue;
                }
                StandIn.Phone.Print("> " + line.Trim());
                switch (words[0])
                {
                    case "quit":
                        StandIn.Phone.Quit();
                        return;
                    case "wait":
                        Thread.Sleep(int.Parse(words[1]));
                        break;
                    case "answer":
                    case "allow":
                    case "deny":
                        var answer = words[0] == "answer" ? words.ElementAtOrDefault(1) : words[0];
                        if (!StandIn.Phone.Answer(answer))
                        {
                            StandIn.Phone.Print("[screen] no prompt takes " + answer);
                        }
                        break;
                    case "headset":
                        var name = string.Join(" ", words.Skip(1).Take(words.Length - 2));
                        var headset = headsets.FirstOrDefault(h => h.Name == name);
                        if (headset == null)
                        {
                            StandIn.Phone.Print("[screen] no headset " + name);
                        }
                        else if (words.Last() == "off")
                        {
                            headset.SwitchOff();
                        }
                        else
                        {
                            headset.SwitchOn();
                        }
                        break;
                    default:
                        OnMainThread(() => Execute(words));
                        break;
                }
            }
            StandIn.Phone.Quit();
        }

        static void OnMainThread(Action action)
        {
            using (var done = new ManualResetEventSlim())
            {
                StandIn.Phone.Post(() =>
                {
                    try
                    {
                        action();
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }
        }

        static void Execute(string[] words)
        {
            var screen = PhonePlatform.Current;
            string error = null;
            if (screen == null)
            {
                StandIn.Phone.Print("[screen] nothing is shown yet");
                return;
            }
            switch (words[0])
            {
                case "show":
                    StandIn.Phone.Print(screen.Show());
                    break;
                case "tap":
                    error = screen.Tap(string.Join(" ", words.Skip(1)));
                    break;
                case "touch":
                    error = screen.Touch(string.Join(" ", words.Skip(1).Take(words.Length - 4)), words[words.Length - 3], double.Parse(words[words.Length - 2]), double.Parse(words[words.Length - 1]));
                    break;
                case "swipe":
                    var carousel = screen.Find(string.Join(" ", words.Skip(1).Take(words.Length - 2))) as CarouselViewControl;
                    if (carousel == null || !carousel.Swipe(int.Parse(words.Last())))
                    {
                        error = "the swipe does not turn " + words[1];
                    }
                    break;
                case "back":
                    Activity.Current?.OnBackPressed();
                    break;
                default:
                    error = "unknown command " + words[0];
                    break;
            }
            if (error != null)
            {
                StandIn.Phone.Print("[screen] " + error);
            }
        }
    }
}
