// Stand-in for Mono.Android's Android.OS: Build (reports API 33), Bundle, Handler/Looper on the
// stand-in's main thread, PowerManager wake locks, Environment's storage paths, ParcelUuid.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Runtime;
using Android.StandIn;

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        Base = 1, Kitkat = 19, Lollipop = 21, M = 23, N = 24, O = 26, P = 28, Q = 29, R = 30, S = 31, SV2 = 32, Tiramisu = 33, UpsideDownCake = 34,
    }

    public static class Build
    {
        public static string Manufacturer => "stand-in";
        public static string Model => "stand-in";

        public static class VERSION
        {
            /// <summary>The API level the stand-in behaves as.</summary>
            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.Tiramisu;
            public static string Release => "13";
        }
    }

    public sealed class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> map = new Dictionary<string, object>();
        public Bundle() { }
        public Bundle(Bundle b) { foreach (var kv in b.map) map[kv.Key] = kv.Value; }

        internal void Put(string key, object value) => map[key] = value;
        public object Get(string key) => map.TryGetValue(key, out var v) ? v : null;
        public bool ContainsKey(string key) => map.ContainsKey(key);
        public ICollection<string> KeySet() => map.Keys.ToList();
        public bool IsEmpty => map.Count == 0;
        public void Remove(string key) => map.Remove(key);

        T Get<T>(string key, T def) => map.TryGetValue(key, out var v) && v is T t ? t : def;
        public string GetString(string key) => Get<string>(key, null);
        public string GetString(string key, string defaultValue) => Get(key, defaultValue);
        public void PutString(string key, string value) => map[key] = value;
        public int GetInt(string key) => Get(key, 0);
        public int GetInt(string key, int defaultValue) => Get(key, defaultValue);
        public void PutInt(string key, int value) => map[key] = value;
        public long GetLong(string key, long defaultValue = 0) => Get(key, defaultValue);
        public void PutLong(string key, long value) => map[key] = value;
        public float GetFloat(string key, float defaultValue = 0) => Get(key, defaultValue);
        public void PutFloat(string key, float value) => map[key] = value;
        public double GetDouble(string key) => Get(key, 0.0);
        public double GetDouble(string key, double defaultValue) => Get(key, defaultValue);
        public void PutDouble(string key, double value) => map[key] = value;
        public bool GetBoolean(string key) => Get(key, false);
        public bool GetBoolean(string key, bool defaultValue) => Get(key, defaultValue);
        public void PutBoolean(string key, bool value) => map[key] = value;
        public string[] GetStringArray(string key) => Get<string[]>(key, null);
        public void PutStringArray(string key, string[] value) => map[key] = value;
        public Bundle GetBundle(string key) => Get<Bundle>(key, null);
        public void PutBundle(string key, Bundle value) => map[key] = value;
        public Java.Lang.Object GetParcelable(string key) => Get<Java.Lang.Object>(key, null);
        public void PutParcelable(string key, Android.Content.IParcelable value) => map[key] = value;
    }

    public sealed class Looper : Java.Lang.Object
    {
        public static Looper MainLooper { get; } = new Looper();
        public static Looper MyLooper() => MainThread.IsMainThread ? MainLooper : null;
        public static void Prepare() { }
        public Java.Lang.Thread Thread => null;
    }

    public class Handler : Java.Lang.Object
    {
        public Handler() { }
        public Handler(Looper looper) { }
        public Handler(Looper looper, Action<Message> handler) { this.handler = handler; }
        readonly Action<Message> handler;

        public bool Post(Action action) { MainThread.Post(action); return true; }
        public bool Post(Java.Lang.IRunnable r) { MainThread.Post(r.Run); return true; }
        public bool PostDelayed(Action action, long delayMillis) { MainThread.PostDelayed(action, delayMillis); return true; }
        public bool PostDelayed(Java.Lang.IRunnable r, long delayMillis) { MainThread.PostDelayed(r.Run, delayMillis); return true; }
        public bool SendMessage(Message msg) { MainThread.Post(() => HandleMessage(msg)); return true; }
        public virtual void HandleMessage(Message msg) => handler?.Invoke(msg);
        public void RemoveCallbacksAndMessages(Java.Lang.Object token) { }
    }

    public sealed class Message : Java.Lang.Object
    {
        public int What { get; set; }
        public int Arg1 { get; set; }
        public int Arg2 { get; set; }
        public Java.Lang.Object Obj { get; set; }
    }

    [Flags]
    public enum WakeLockFlags { Partial = 1, ScreenDim = 6, ScreenBright = 10, Full = 26, AcquireCausesWakeup = 0x10000000, OnAfterRelease = 0x20000000 }

    public sealed class PowerManager : Java.Lang.Object
    {
        internal PowerManager() { }
        public static PowerManager FromContext(Android.Content.Context context) => (PowerManager)context.GetSystemService(Android.Content.Context.PowerService);
        public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag) => new WakeLock(tag);

        public sealed class WakeLock : Java.Lang.Object
        {
            int count;
            internal WakeLock(string tag) { Tag = tag; }
            public string Tag { get; }
            public bool IsHeld => count > 0;
            public void Acquire() => count++;
            public void Release() { if (count == 0) throw new Java.Lang.RuntimeException("WakeLock under-locked " + Tag); count--; }
        }
    }

    public sealed class ParcelUuid : Java.Lang.Object, Android.Content.IParcelable
    {
        public ParcelUuid(Java.Util.UUID uuid) { Uuid = uuid; }
        public Java.Util.UUID Uuid { get; }
        public override string ToString() => Uuid.ToString();
    }

    public static class Environment
    {
        public const string MediaMounted = "mounted";
        public static string ExternalStorageState => MediaMounted;
        public static Java.IO.File ExternalStorageDirectory
        {
            get { System.IO.Directory.CreateDirectory(Host.ExternalDir); return new Java.IO.File(Host.ExternalDir); }
        }
        /// <summary>The app holds "all files access" in the stand-in.</summary>
        public static bool IsExternalStorageManager => true;
        public static string DirectoryDocuments => "Documents";
        public static string DirectoryDownloads => "Download";
        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            var p = System.IO.Path.Combine(Host.ExternalDir, type);
            System.IO.Directory.CreateDirectory(p);
            return new Java.IO.File(p);
        }
    }
}
