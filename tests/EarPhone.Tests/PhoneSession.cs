/*
 * Starts Phone.dll under dotnet as a child process, writes user commands to its stdin and gathers
 * every stdout and stderr line into one list guarded by its lock. WaitFor searches that list from
 * a mark that moves past each match, so successive waits must name lines in the order they appear.
 * Show brackets the show command with a numbered wait echo to cut out just the screen dump. The
 * static helpers walk the first-start pages to a model's connect or main page. Dispose sends quit
 * and kills the process if it does not end in time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace EarPhone.Tests
{
    /// <summary>
    /// Runs the stand-in phone (stubs/Phone) as a user does: commands on its stdin, the screen read
    /// from its stdout.
    /// </summary>
    sealed class PhoneSession : IDisposable
    {
        readonly Process process;
        /// <summary>
        /// Reader threads append every line from both streams here; all access holds this list's
        /// lock, and Add pulses the threads waiting on it.
        /// </summary>
        readonly List<string> lines = new List<string>();
        /// <summary>
        /// Index just past the last line WaitFor matched; every later search starts here.
        /// </summary>
        int mark;
        /// <summary>
        /// Counter that gives each Show call its own closing wait command.
        /// </summary>
        int marker;

        public PhoneSession(string dataDir, params string[] args)
        {
            // A null dataDir gives a new temp directory named by a GUID, so the app starts with no
            // saved data; LaterStart passes an earlier session's directory to reuse its choices.
            DataDir = dataDir ?? Path.Combine(Path.GetTempPath(), "earphone-test-" + Guid.NewGuid().ToString("N"));
            var testDir = AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
            var root = testDir;
            // Walks up from the test output directory until it reaches the folder holding
            // Directory.Build.props.
            while (!File.Exists(Path.Combine(root, "Directory.Build.props")))
            {
                root = Path.GetDirectoryName(root);
            }
            // The configuration is the name two levels up from the test's output folder: for
            // .../bin/Debug/net10.0 it is Debug.
            var configuration = Path.GetFileName(Path.GetDirectoryName(testDir));
            var info = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            // The phone program is run from the same configuration under its own net10.0 output
            // folder.
            info.ArgumentList.Add(Path.Combine(root, "stubs", "Phone", "bin", configuration, "net10.0", "Phone.dll"));
            info.ArgumentList.Add("--data");
            info.ArgumentList.Add(DataDir);
            foreach (var arg in args)
            {
                info.ArgumentList.Add(arg);
            }
            process = new Process { StartInfo = info };
            // Both streams feed the same list through Add, so error lines can be awaited like
            // screen lines.
            process.OutputDataReceived += (s, e) => Add(e.Data);
            process.ErrorDataReceived += (s, e) => Add(e.Data);
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            // A user starts once the app shows its first page.
            WaitFor("[page] ");
        }

        public string DataDir { get; }

        /// <summary>The headset names the connect pages look for.</summary>
        public static readonly string Headset85 = NameFilterOf(typeof(ConnectPage));
        /// <summary>
        /// Each model's headset name is read by reflection from the private static
        /// BluetoothLeDeviceName field of its connect page.
        /// </summary>
        public static readonly string Headset83 = NameFilterOf(typeof(ConnectPage83));

        static string NameFilterOf(Type connectPage)
        {
            return (string)connectPage.GetField("BluetoothLeDeviceName", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        /// <summary>Writes 16-bit mono PCM samples as a WAV file.</summary>
        public static string WriteWav(string path, int sampleRate, short[] samples)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write("RIFF".ToCharArray());
                // The RIFF size counts everything after this field: 36 header bytes plus the data;
                // one second at 44100 Hz gives 36 + 88200 = 88236.
                writer.Write(36 + samples.Length * 2);
                writer.Write("WAVEfmt ".ToCharArray());
                // fmt chunk of 16 bytes, format 1 (PCM), one channel.
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)1);
                writer.Write(sampleRate);
                // For 16-bit mono the byte rate is twice the sample rate and each block is 2
                // bytes.
                writer.Write(sampleRate * 2);
                writer.Write((short)2);
                writer.Write((short)16);
                writer.Write("data".ToCharArray());
                writer.Write(samples.Length * 2);
                foreach (var sample in samples)
                {
                    // BinaryWriter writes each short little-endian, as WAV data expects.
                    writer.Write(sample);
                }
            }
            return path;
        }

        /// <summary>A first start through the language page to the connect page of model ("AW-83" or "AW-85").</summary>
        public static PhoneSession OpenConnectPage(string model, params string[] args)
        {
            var phone = new PhoneSession(null, args);
            phone.Send("tap Agree");
            phone.Send("tap English");
            phone.WaitFor("[page] SelectDevicePage");
            // Model 85's entry is on carousel page 1, so the carousel is swiped there before the
            // tap.
            if (model == "AW-85")
            {
                phone.Send("swipe carouselViewControl 1");
            }
            phone.Send("tap " + model);
            return phone;
        }

        /// <summary>Model 85 connected to its headset, on MainPage, the microphone prompt open.</summary>
        public static PhoneSession ConnectModel85(params string[] args)
        {
            var phone = OpenConnectPage("AW-85", args);
            phone.WaitFor("[page] ConnectPage");
            phone.Send("tap Connect");
            phone.WaitFor("ACCESS_COARSE_LOCATION");
            phone.Send("allow");
            // The microphone request is awaited but left unanswered; callers must allow or deny
            // it.
            phone.WaitFor("RECORD_AUDIO");
            phone.WaitFor("[page] MainPage");
            return phone;
        }

        /// <summary>A later start: the language was chosen in an earlier one, so the device page is the first page.</summary>
        public static PhoneSession LaterStart(params string[] args)
        {
            string data;
            // The first session accepts, picks English and quits on dispose; its data directory
            // keeps that choice for the second session, which gets the caller's args.
            using (var first = new PhoneSession(null))
            {
                first.Send("tap Agree");
                first.Send("tap English");
                first.WaitFor("[page] SelectDevicePage");
                data = first.DataDir;
            }
            return new PhoneSession(data, args);
        }

        /// <summary>Model 83 connected to its headset after a later start, on MainPage83.</summary>
        public static PhoneSession ConnectModel83(params string[] args)
        {
            var phone = LaterStart(args);
            phone.Send("tap AW-83");
            phone.WaitFor("ACCESS_COARSE_LOCATION");
            phone.Send("allow");
            phone.WaitFor("[page] MainPage83");
            return phone;
        }

        void Add(string line)
        {
            // A null line marks the end of a stream and is not stored.
            if (line == null)
            {
                return;
            }
            lock (lines)
            {
                lines.Add(line);
                // Wakes any WaitFor blocked in Monitor.Wait so it rescans the new line.
                Monitor.PulseAll(lines);
            }
        }

        public string Output
        {
            get
            {
                lock (lines)
                {
                    return string.Join("\n", lines);
                }
            }
        }

        public void Send(string command)
        {
            process.StandardInput.WriteLine(command);
            process.StandardInput.Flush();
        }

        /// <summary>Waits for a line containing text after the last one found, and returns it.</summary>
        public string WaitFor(string text, int seconds = 30)
        {
            var deadline = DateTime.Now.AddSeconds(seconds);
            lock (lines)
            {
                while (true)
                {
                    // Only lines from mark onward are searched; a match moves mark past it, so the
                    // same line is never returned twice.
                    for (int i = mark; i < lines.Count; i++)
                    {
                        if (lines[i].Contains(text))
                        {
                            mark = i + 1;
                            return lines[i];
                        }
                    }
                    var left = deadline - DateTime.Now;
                    if (left <= TimeSpan.Zero)
                    {
                        throw new TimeoutException("no line with \"" + text + "\" in:\n" + string.Join("\n", lines));
                    }
                    // Monitor.Wait gives up the lock until Add pulses or the remaining time runs
                    // out, and the loop then rescans.
                    Monitor.Wait(lines, left);
                }
            }
        }

        /// <summary>The screen as the show command prints it now.</summary>
        public string Show()
        {
            // The phone echoes each command with "> ", so the echo of this numbered wait marks the
            // end of the dump and cannot match an earlier Show's.
            var end = "> wait " + (++marker);
            Send("show");
            Send("wait " + marker);
            // Waiting for the show echo leaves mark on the first line of the dump.
            WaitFor("> show");
            lock (lines)
            {
                int start = mark;
                WaitFor(end);
                // After WaitFor(end), mark is one past the end echo. With the dump at 11..14 and
                // the echo at 15, mark is 16 and 16 - 1 - 11 = 4 lines are taken.
                return string.Join("\n", lines.Skip(start).Take(mark - 1 - start));
            }
        }

        /// <summary>Waits until the screen shows text.</summary>
        public string ShowUntil(string text, int seconds = 30)
        {
            var deadline = DateTime.Now.AddSeconds(seconds);
            while (true)
            {
                var screen = Show();
                if (screen.Contains(text))
                {
                    return screen;
                }
                if (DateTime.Now > deadline)
                {
                    throw new TimeoutException("the screen never showed \"" + text + "\":\n" + screen + "\n--- output:\n" + Output);
                }
                // Polls the screen every 200 ms until the deadline.
                Thread.Sleep(200);
            }
        }

        public void Dispose()
        {
            try
            {
                // If the process has already ended, writing quit throws IOException, which is
                // ignored so the exit check still runs.
                Send("quit");
            }
            catch (IOException)
            {
            }
            // Waits up to five seconds; if the phone is still running, its process tree is killed
            // and Dispose throws so the test fails.
            bool ended = process.WaitForExit(5000);
            if (!ended)
            {
                process.Kill(true);
            }
            process.Dispose();
            if (!ended)
            {
                throw new TimeoutException("the phone did not end on quit:\n" + Output);
            }
        }
    }
}
