// Stand-in hook, not Android API: the stand-in phone's main thread, its display and its settings,
// shared by the stand-ins; stubs/Phone sets it up and feeds it the user's input.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;

namespace StandIn
{
    public static class Phone
    {
        public static float Density = 3f;
        public static int WidthPixels = 1080;
        public static int HeightPixels = 1920;
        /// <summary>Folder beside the app's build output that holds Droid/Resources, Droid/Assets and the manifest.</summary>
        public static string AppDir = AppContext.BaseDirectory;
        public static string DataDir = Path.Combine(Path.GetTempPath(), "earphone-data");
        public static string MicFile;
        public static Assembly AppAssembly;
        public static readonly HashSet<string> GrantedPermissions = new HashSet<string>();

        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static Thread mainThread;

        public static bool IsMainThread => Thread.CurrentThread == mainThread;

        public static void Print(string line)
        {
            lock (queue)
            {
                Console.WriteLine(line);
            }
        }

        public static void Post(Action action)
        {
            if (!queue.IsAddingCompleted)
            {
                queue.Add(action);
            }
        }

        public static void PostDelayed(Action action, TimeSpan delay)
        {
            Timer timer = null;
            timer = new Timer(_ => { timer.Dispose(); Post(action); }, null, delay, Timeout.InfiniteTimeSpan);
        }

        /// <summary>Runs the UI loop on the calling thread until Quit.</summary>
        public static void Loop()
        {
            mainThread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(new LoopContext());
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Print("[crash] " + e);
                }
            }
        }

        public static void Quit()
        {
            queue.CompleteAdding();
        }

        class LoopContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Phone.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsMainThread)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    Phone.Post(() => { try { d(state); } finally { done.Set(); } });
                    done.Wait();
                }
            }
            public override SynchronizationContext CreateCopy() => this;
        }

        class Question
        {
            public string Text;
            public string[] Answers;
            public Action<string> OnAnswer;
        }

        static readonly List<Question> questions = new List<Question>();

        /// <summary>The prompt or dialog waiting for the user, as the screen shows it, or null.</summary>
        public static string CurrentQuestion
        {
            get
            {
                lock (questions)
                {
                    return questions.Count == 0 ? null : questions[0].Text + " (" + string.Join("|", questions[0].Answers) + ")";
                }
            }
        }

        /// <summary>Shows a prompt; the user's answer (one of answers) comes back on the main thread.</summary>
        public static void Ask(string text, string[] answers, Action<string> onAnswer)
        {
            var q = new Question { Text = text, Answers = answers, OnAnswer = onAnswer };
            bool first;
            lock (questions)
            {
                questions.Add(q);
                first = questions.Count == 1;
            }
            if (first)
            {
                Print("[prompt] " + CurrentQuestion);
            }
        }

        /// <summary>Answers the prompt on top with word; false when it takes no such answer.</summary>
        public static bool Answer(string word)
        {
            Question q;
            string next;
            lock (questions)
            {
                if (questions.Count == 0 || Array.IndexOf(questions[0].Answers, word) < 0)
                {
                    return false;
                }
                q = questions[0];
                questions.RemoveAt(0);
                next = questions.Count == 0 ? null : CurrentQuestion;
            }
            Post(() => q.OnAnswer(word));
            if (next != null)
            {
                Print("[prompt] " + next);
            }
            return true;
        }

        /// <summary>Native dialogs on the screen (Android Dialog), newest last.</summary>
        public static readonly List<Android.App.Dialog> Dialogs = new List<Android.App.Dialog>();
    }
}
