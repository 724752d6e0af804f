// Stand-in for the Android system around an app: the main thread's loop, broadcast delivery, the
// app's data folder, and a record of what the app showed (toasts, dialogs) for a host to print.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Android.Content;

namespace Android.StandIn
{
    /// <summary>The app's main (UI) thread: a loop that runs posted work in order.</summary>
    public static partial class MainThread
    {
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static readonly Thread thread;
        static int pending;

        static MainThread()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        static void Loop()
        {
            foreach (var work in queue.GetConsumingEnumerable())
            {
                try { work(); }
                catch (Exception e) { Host.Crash(e); }
                finally { Interlocked.Decrement(ref pending); }
            }
        }

        public static bool IsMainThread => Thread.CurrentThread == thread;

        public static void Post(Action work)
        {
            Interlocked.Increment(ref pending);
            queue.Add(work);
        }

        public static void PostDelayed(Action work, long delayMillis)
        {
            if (delayMillis <= 0) { Post(work); return; }
            Interlocked.Increment(ref pending);
            new Timer(_ => { queue.Add(work); }, null, delayMillis, Timeout.Infinite);
        }

        /// <summary>Runs work on the main thread and waits for it (inline when already there).</summary>
        public static void Invoke(Action work)
        {
            if (IsMainThread) { work(); return; }
            Exception error = null;
            using var done = new ManualResetEventSlim();
            Post(() => { try { work(); } catch (Exception e) { error = e; } finally { done.Set(); } });
            done.Wait();
            if (error != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
        }

        public static T Invoke<T>(Func<T> work)
        {
            T r = default;
            Invoke(() => { r = work(); });
            return r;
        }

        /// <summary>Waits until the loop has nothing left to run (or the timeout passes).</summary>
        public static bool WaitIdle(int timeoutMillis = 5000)
        {
            var end = Environment.TickCount64 + timeoutMillis;
            while (Volatile.Read(ref pending) > 0)
            {
                if (IsMainThread || Environment.TickCount64 > end) return false;
                Thread.Sleep(5);
            }
            return true;
        }
    }

    /// <summary>The system side: receivers, data folder, what the app showed.</summary>
    public static partial class Host
    {
        static readonly object gate = new object();
        static readonly List<(BroadcastReceiver receiver, IntentFilter filter, Context context)> receivers = new List<(BroadcastReceiver, IntentFilter, Context)>();

        /// <summary>Package name of the app (the manifest's).</summary>
        public static string PackageName { get; set; } = "com.calnoren.pstouch";

        /// <summary>The app's private folder (shared_prefs, files); kept across restarts of the stand-in.</summary>
        public static string DataDir
        {
            get => dataDir ??= Environment.GetEnvironmentVariable("ANDROID_STANDIN_DATA")
                ?? Path.Combine(Path.GetTempPath(), "android-standin", PackageName);
            set => dataDir = value;
        }
        static string dataDir;

        /// <summary>Folder of shared storage (what apps see as external storage).</summary>
        public static string ExternalDir
        {
            get => externalDir ??= Path.Combine(DataDir, "external");
            set => externalDir = value;
        }
        static string externalDir;

        /// <summary>Everything the app showed, in order: "toast: ...", "dialog: ...".</summary>
        public static readonly List<string> Shown = new List<string>();

        /// <summary>Raised for each line added to Shown.</summary>
        public static event Action<string> ShownLine;

        /// <summary>Exceptions thrown on the main thread (an app crash on Android).</summary>
        public static readonly List<Exception> Crashes = new List<Exception>();

        /// <summary>A new app process: loaded preferences, activities, receivers and the Application object are
        /// forgotten; files under DataDir stay.</summary>
        public static void Restart()
        {
            MainThread.WaitIdle();
            SharedPreferences.Reset();
            Android.App.ActivityManager.Reset();
            lock (gate) receivers.Clear();
            Android.App.Application.Context = null;
        }

        internal static void Show(string line)
        {
            lock (Shown) Shown.Add(line);
            ShownLine?.Invoke(line);
        }

        internal static void Crash(Exception e)
        {
            lock (Crashes) Crashes.Add(e);
            Console.Error.WriteLine("[main thread] " + e);
        }

        internal static void Register(BroadcastReceiver receiver, IntentFilter filter, Context context)
        {
            lock (gate) receivers.Add((receiver, filter, context));
        }

        internal static void Unregister(BroadcastReceiver receiver)
        {
            lock (gate)
            {
                if (receivers.RemoveAll(r => ReferenceEquals(r.receiver, receiver)) == 0)
                    throw new Java.Lang.IllegalArgumentException("Receiver not registered: " + receiver);
            }
        }

        /// <summary>Delivers intent on the main thread to each receiver whose filter has its action.</summary>
        public static void SendBroadcast(Intent intent)
        {
            List<(BroadcastReceiver receiver, IntentFilter filter, Context context)> targets;
            lock (gate) targets = receivers.Where(r => r.filter != null && r.filter.HasAction(intent.Action)).ToList();
            foreach (var t in targets)
            {
                MainThread.Post(() =>
                {
                    bool still;
                    lock (gate) still = receivers.Any(r => ReferenceEquals(r.receiver, t.receiver));
                    if (still) t.receiver.OnReceive(t.context, intent);
                });
            }
        }
    }
}
