// Stand-in for Mono.Android's Android.OS: Build (reports API 33), Bundle, Handler/Looper on the
// stand-in's main thread, PowerManager wake locks, Environment's storage paths, ParcelUuid.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Runtime;
using Android.StandIn;

namespace Android.OS
{
    /// <summary>
    /// Mimics Android.OS: the API level can be set and starts at 33, Bundle keeps its values in a
    /// dictionary, and wake locks only count acquires.
    /// </summary>
    public enum BuildVersionCodes
    {
        Base = 1, Kitkat = 19, Lollipop = 21, M = 23, N = 24, O = 26, P = 28, Q = 29, R = 30, S = 31, SV2 = 32, Tiramisu = 33, UpsideDownCake = 34,
    }

    public static partial class Build
    {
        public static string Manufacturer => "stand-in";

        public static partial class VERSION
        {
            /// <summary>The API level the stand-in behaves as.</summary>
            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.Tiramisu;
            /// <summary>
            /// Release stays 13 whatever SdkInt is set to.
            /// </summary>
            public static string Release => "13";
        }
    }

    public sealed partial class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> map = new Dictionary<string, object>();
        public Bundle() { }
        public Bundle(Bundle b) { foreach (var kv in b.map) map[kv.Key] = kv.Value; }

        internal void Put(string key, object value) => map[key] = value;
        public object Get(string key) => map.TryGetValue(key, out var v) ? v : null;
        public bool ContainsKey(string key) => map.ContainsKey(key);
        public ICollection<string> KeySet() => map.Keys.ToList();

        T Get<T>(string key, T def) => map.TryGetValue(key, out var v) && v is T t ? t : def;
        public string GetString(string key) => Get<string>(key, null);
        public string GetString(string key, string defaultValue) => Get(key, defaultValue);
        public void PutString(string key, string value) => map[key] = value;
        public int GetInt(string key) => Get(key, 0);
        public int GetInt(string key, int defaultValue) => Get(key, defaultValue);
        public void PutInt(string key, int value) => map[key] = value;
        public float GetFloat(string key, float defaultValue = 0) => Get(key, defaultValue);
        public void PutFloat(string key, float value) => map[key] = value;
        public double GetDouble(string key) => Get(key, 0.0);
        public double GetDouble(string key, double defaultValue) => Get(key, defaultValue);
        public void PutDouble(string key, double value) => map[key] = value;
        public bool GetBoolean(string key) => Get(key, false);
        public bool GetBoolean(string key, bool defaultValue) => Get(key, defaultValue);
        public void PutBoolean(string key, bool value) => map[key] = value;
        public string[] GetStringArray(string key) => Get<string[]>(key, null);
        public Java.Lang.Object GetParcelable(string key) => Get<Java.Lang.Object>(key, null);
        public void PutParcelable(string key, Android.Content.IParcelable value) => map[key] = value;
    }

    [Flags]
    public enum WakeLockFlags { Partial = 1, ScreenDim = 6, ScreenBright = 10, Full = 26, AcquireCausesWakeup = 0x10000000, OnAfterRelease = 0x20000000 }

    public sealed partial class PowerManager : Java.Lang.Object
    {
        internal PowerManager() { }
        public static PowerManager FromContext(Android.Content.Context context) => (PowerManager)context.GetSystemService(Android.Content.Context.PowerService);
        /// <summary>
        /// The level and flags are ignored; the lock only counts Acquire and Release and wakes
        /// nothing.
        /// </summary>
        public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag) => new WakeLock(tag);

        public sealed partial class WakeLock : Java.Lang.Object
        {
            int count;
            internal WakeLock(string tag) { Tag = tag; }
            public string Tag { get; }
            public bool IsHeld => count > 0;
            public void Acquire() => count++;
            public void Release() { if (count == 0) throw new Java.Lang.RuntimeException("WakeLock under-locked " + Tag); count--; }
        }
    }

    public sealed partial class ParcelUuid : Java.Lang.Object, Android.Content.IParcelable
    {
        public ParcelUuid(Java.Util.UUID uuid) { Uuid = uuid; }
        public Java.Util.UUID Uuid { get; }
        public override string ToString() => Uuid.ToString();
    }

    public static partial class Environment
    {
        public const string MediaMounted = "mounted";
        /// <summary>
        /// Always reports mounted storage.
        /// </summary>
        public static string ExternalStorageState => MediaMounted;
        public static Java.IO.File ExternalStorageDirectory
        {
            get { System.IO.Directory.CreateDirectory(Host.ExternalDir); return new Java.IO.File(Host.ExternalDir); }
        }
        /// <summary>The app holds "all files access" in the stand-in.</summary>
        public static bool IsExternalStorageManager => true;
    }
}
