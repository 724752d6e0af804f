// Stand-in for Mono.Android's Android.Content: Context, Intent, IntentFilter, BroadcastReceiver and
// SharedPreferences (kept as an XML file under the app's data folder, as Android does).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.OS;
using Android.Runtime;
using Android.StandIn;

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 1, GrantWriteUriPermission = 2, ReceiverExported = 2,
        NoHistory = 0x40000000, SingleTop = 0x20000000, NewTask = 0x10000000, ClearTop = 0x04000000,
        ReorderToFront = 0x00020000, ClearTask = 0x00008000, NewDocument = 0x00080000,
    }

    [Flags]
    public enum ReceiverFlags { VisibleToInstantApps = 1, Exported = 2, NotExported = 4 }

    public enum FileCreationMode { Private = 0, Append = 0x8000, WorldReadable = 1, WorldWriteable = 2 }

    [Register("android/content/Context", DoNotGenerateAcw = true)]
    public abstract partial class Context : Java.Lang.Object
    {
        public const string UsbService = "usb";
        public const string BluetoothService = "bluetooth";
        public const string PowerService = "power";
        public const string InputMethodService = "input_method";
        public const string WindowService = "window";

        protected Context() { }
        protected Context(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public virtual Context ApplicationContext => Android.App.Application.Context;
        public virtual string PackageName => Host.PackageName;
        public virtual Android.Content.Res.Resources Resources => Android.Content.Res.Resources.System;
        public virtual Android.Content.Res.AssetManager Assets => Android.Content.Res.AssetManager.Instance;
        public virtual Java.IO.File FilesDir => Dir(Path.Combine(Host.DataDir, "files"));
        public virtual Android.Content.Res.Resources.Theme Theme => null;

        static Java.IO.File Dir(string path) { Directory.CreateDirectory(path); return new Java.IO.File(path); }


        /// <summary>
        /// WindowService is defined above but has no case in SystemServices.Get, so asking for it
        /// gives null here, while Android hands back a WindowManager.
        /// </summary>
        public virtual Java.Lang.Object GetSystemService(string name) => SystemServices.Get(name);

        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            if (receiver != null) Host.Register(receiver, filter, this);
            // The result is always null, whereas Android returns the current sticky broadcast that
            // matches the filter, if there is one.
            return null;
        }
        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter, ActivityFlags flags) => RegisterReceiver(receiver, filter);
        /// <summary>
        /// The flags are dropped in both overloads, so exported or not-exported registration has no
        /// effect here.
        /// </summary>
        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter, ReceiverFlags flags) => RegisterReceiver(receiver, filter);
        public virtual void UnregisterReceiver(BroadcastReceiver receiver) => Host.Unregister(receiver);

        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Open(name);

        public string GetString(int resId) => Resources.GetString(resId);
        public string GetString(int resId, params Java.Lang.Object[] formatArgs) => Resources.GetString(resId, formatArgs);

        public Android.Content.Res.TypedArray ObtainStyledAttributes(Android.Util.IAttributeSet set, int[] attrs, int defStyleAttr, int defStyleRes)
            => new Android.Content.Res.TypedArray(set, attrs);
        public Android.Content.Res.TypedArray ObtainStyledAttributes(Android.Util.IAttributeSet set, int[] attrs)
            => new Android.Content.Res.TypedArray(set, attrs);

        public virtual void StartActivity(Intent intent) => Android.App.ActivityManager.Start(this, intent, -1);
        public virtual Android.Content.PM.PackageManager PackageManager => Android.Content.PM.PackageManager.Instance;
        /// <summary>
        /// Every permission is reported as granted, while Android returns Denied for any permission
        /// the app does not hold.
        /// </summary>
        public virtual Android.Content.PM.Permission CheckSelfPermission(string permission) => Android.Content.PM.Permission.Granted;
    }

    public partial class ContextWrapper : Context
    {
        public ContextWrapper() { }
        protected ContextWrapper(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    /// <summary>The system services a Context hands out; one of each.</summary>
    public static partial class SystemServices
    {
        static readonly Dictionary<string, Java.Lang.Object> services = new Dictionary<string, Java.Lang.Object>();

        public static Java.Lang.Object Get(string name)
        {
            lock (services)
            {
                if (services.TryGetValue(name, out var s)) return s;
                s = name switch
                {
                    Context.UsbService => new Android.Hardware.Usb.UsbManager(),
                    Context.BluetoothService => new Android.Bluetooth.BluetoothManager(),
                    Context.PowerService => new PowerManager(),
                    Context.InputMethodService => new Android.Views.InputMethods.InputMethodManager(),
                    _ => null,
                };
                if (s != null) services[name] = s;
                return s;
            }
        }
    }

    public abstract partial class BroadcastReceiver : Java.Lang.Object
    {
        protected BroadcastReceiver() { }
        protected BroadcastReceiver(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public abstract void OnReceive(Context context, Intent intent);
    }

    public partial class IntentFilter : Java.Lang.Object
    {
        readonly List<string> actions = new List<string>();
        public IntentFilter() { }
        public IntentFilter(string action) { actions.Add(action); }
        public void AddAction(string action) => actions.Add(action);
        public bool HasAction(string action) => actions.Contains(action);
    }

    public partial class ComponentName : Java.Lang.Object
    {
        public ComponentName(Context context, Type type) { Type = type; ClassName = type.FullName; PackageName = context?.PackageName ?? Host.PackageName; }
        public ComponentName(string package, string className) { PackageName = package; ClassName = className; }
        public Type Type { get; }
        public string PackageName { get; }
        public string ClassName { get; }
    }

    public partial class Intent : Java.Lang.Object, IParcelable
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        Bundle extras;

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        public Intent(Context packageContext, Type type) { Component = new ComponentName(packageContext, type); }
        /// <summary>
        /// Categories are not copied, so the new intent starts with an empty list, unlike Android's
        /// copy constructor, which keeps them.
        /// </summary>
        public Intent(Intent o) { Action = o.Action; Data = o.Data; Type = o.Type; Flags = o.Flags; Component = o.Component; Package = o.Package; if (o.extras != null) extras = new Bundle(o.extras); }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string Type { get; set; }
        public ActivityFlags Flags { get; set; }
        public ComponentName Component { get; set; }
        public string Package { get; private set; }
        public List<string> Categories { get; } = new List<string>();
        public Bundle Extras => extras == null ? null : new Bundle(extras);

        Bundle E => extras ??= new Bundle();

        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetPackage(string packageName) { Package = packageName; return this; }
        public Intent SetType(string type) { Type = type; return this; }
        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent AddCategory(string category) { Categories.Add(category); return this; }

        public Intent PutExtra(string name, string value) { E.Put(name, value); return this; }
        public Intent PutExtra(string name, bool value) { E.Put(name, value); return this; }
        public Intent PutExtra(string name, int value) { E.Put(name, value); return this; }
        public Intent PutExtra(string name, long value) { E.Put(name, value); return this; }
        public Intent PutExtra(string name, float value) { E.Put(name, value); return this; }
        public Intent PutExtra(string name, double value) { E.Put(name, value); return this; }
        public Intent PutExtra(string name, string[] value) { E.Put(name, value); return this; }
        public Intent PutExtra(string name, IParcelable value) { E.Put(name, value); return this; }
        public Intent PutExtra(string name, Bundle value) { E.Put(name, value); return this; }
        public Intent PutExtras(Bundle extras) { foreach (var k in extras.KeySet()) E.Put(k, extras.Get(k)); return this; }

        public string GetStringExtra(string name) => extras?.GetString(name);
        public bool GetBooleanExtra(string name, bool defaultValue) => extras == null ? defaultValue : extras.GetBoolean(name, defaultValue);
        public int GetIntExtra(string name, int defaultValue) => extras == null ? defaultValue : extras.GetInt(name, defaultValue);
        public Java.Lang.Object GetParcelableExtra(string name) => extras?.Get(name) as Java.Lang.Object;
        /// <summary>
        /// The class argument is ignored, so any stored value comes back without Android's check
        /// against the requested type.
        /// </summary>
        public Java.Lang.Object GetParcelableExtra(string name, Java.Lang.Class clazz) => GetParcelableExtra(name);

        public static Intent CreateChooser(Intent target, string title) => new Intent("android.intent.action.CHOOSER").PutExtra("android.intent.extra.INTENT", target).PutExtra(ExtraTitle, title);
    }

    public interface IParcelable : IJavaObject { }

    public interface IDialogInterface : IJavaObject
    {
        void Dismiss();
        void Cancel();
    }

    public partial class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }

    public interface IDialogInterfaceOnClickListener : IJavaObject
    {
        void OnClick(IDialogInterface dialog, int which);
    }

    public interface IDialogInterfaceOnDismissListener : IJavaObject
    {
        void OnDismiss(IDialogInterface dialog);
    }

    public interface IDialogInterfaceOnCancelListener : IJavaObject
    {
        void OnCancel(IDialogInterface dialog);
    }

    public interface ISharedPreferences : IJavaObject
    {
        string GetString(string key, string defValue);
        int GetInt(string key, int defValue);
        float GetFloat(string key, float defValue);
        bool GetBoolean(string key, bool defValue);
        bool Contains(string key);
        IDictionary<string, object> All { get; }
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor : IJavaObject
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutFloat(string key, float value);
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor Remove(string key);
        ISharedPreferencesEditor Clear();
        bool Commit();
    }

    /// <summary>One preferences file: shared_prefs/NAME.xml under the app's data folder, in Android's format.</summary>
    internal sealed partial class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        static readonly Dictionary<string, SharedPreferences> open = new Dictionary<string, SharedPreferences>();
        readonly string path;
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        SharedPreferences(string path)
        {
            this.path = path;
            if (!File.Exists(path)) return;
            foreach (var e in XDocument.Load(path).Root.Elements())
            {
                var key = (string)e.Attribute("name");
                var v = (string)e.Attribute("value");
                // Each element's value is parsed by its tag. A string-set element falls to the
                // default case and keeps only its concatenated text, where Android reads it as a
                // set of strings.
                values[key] = e.Name.LocalName switch
                {
                    "string" => e.Value,
                    "int" => int.Parse(v, CultureInfo.InvariantCulture),
                    "long" => long.Parse(v, CultureInfo.InvariantCulture),
                    "float" => float.Parse(v, CultureInfo.InvariantCulture),
                    "boolean" => bool.Parse(v),
                    _ => e.Value,
                };
            }
        }

        internal static SharedPreferences Open(string name)
        {
            var path = Path.Combine(Host.DataDir, "shared_prefs", name + ".xml");
            lock (open)
            {
                if (!open.TryGetValue(path, out var p)) open[path] = p = new SharedPreferences(path);
                return p;
            }
        }

        /// <summary>Forgets the loaded files, as a restart of the app process would.</summary>
        internal static void Reset() { lock (open) open.Clear(); }

        /// <summary>
        /// A stored value of another type gives the default. For example, GetInt on a key saved as
        /// a string returns defValue, where Android throws ClassCastException.
        /// </summary>
        T Get<T>(string key, T def) { lock (values) return values.TryGetValue(key, out var v) && v is T t ? t : def; }
        public string GetString(string key, string defValue) => Get(key, defValue);
        public int GetInt(string key, int defValue) => Get(key, defValue);
        public float GetFloat(string key, float defValue) => Get(key, defValue);
        public bool GetBoolean(string key, bool defValue) => Get(key, defValue);
        public bool Contains(string key) { lock (values) return values.ContainsKey(key); }
        public IDictionary<string, object> All { get { lock (values) return new Dictionary<string, object>(values); } }
        public ISharedPreferencesEditor Edit() => new Editor(this);

        void Save()
        {
            XElement root;
            lock (values)
            {
                root = new XElement("map", values.Select(kv => kv.Value switch
                {
                    string s => new XElement("string", new XAttribute("name", kv.Key), s),
                    int i => new XElement("int", new XAttribute("name", kv.Key), new XAttribute("value", i)),
                    long l => new XElement("long", new XAttribute("name", kv.Key), new XAttribute("value", l)),
                    float f => new XElement("float", new XAttribute("name", kv.Key), new XAttribute("value", f.ToString("R", CultureInfo.InvariantCulture))),
                    bool b => new XElement("boolean", new XAttribute("name", kv.Key), new XAttribute("value", b ? "true" : "false")),
                    _ => new XElement("string", new XAttribute("name", kv.Key), kv.Value?.ToString()),
                }));
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            new XDocument(new XDeclaration("1.0", "utf-8", "yes"), root).Save(path);
        }

        sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            readonly SharedPreferences prefs;
            readonly Dictionary<string, object> changes = new Dictionary<string, object>();
            readonly HashSet<string> removed = new HashSet<string>();
            bool clear;
            public Editor(SharedPreferences prefs) { this.prefs = prefs; }
            ISharedPreferencesEditor Put(string k, object v) { changes[k] = v; removed.Remove(k); return this; }
            public ISharedPreferencesEditor PutString(string key, string value) => value == null ? Remove(key) : Put(key, value);
            public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);
            public ISharedPreferencesEditor PutFloat(string key, float value) => Put(key, value);
            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);
            public ISharedPreferencesEditor Remove(string key) { removed.Add(key); changes.Remove(key); return this; }
            public ISharedPreferencesEditor Clear() { clear = true; return this; }
            public bool Commit()
            {
                lock (prefs.values)
                {
                    if (clear) prefs.values.Clear();
                    foreach (var k in removed) prefs.values.Remove(k);
                    foreach (var kv in changes) prefs.values[kv.Key] = kv.Value;
                }
                // The file is written on every commit, even when nothing changed. An I/O error
                // surfaces as an exception from Save, and the result is always true, while
                // Android's commit returns false when the write fails.
                prefs.Save();
                return true;
            }
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }

    [Flags]
    public enum ConfigChanges { Orientation = 0x80, ScreenSize = 0x400 }

    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }

    public partial class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; set; } = "1.0";
        public int VersionCode { get; set; } = 1;
        public string PackageName { get; set; }
    }

    public partial class PackageManager : Java.Lang.Object
    {
        internal static readonly PackageManager Instance = new PackageManager();
        /// <summary>
        /// Any package name gets version "1.0" and code 1, where Android throws
        /// NameNotFoundException for a package that is not installed.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, int flags) => new PackageInfo { PackageName = packageName };
    }
}
