// Stand-in for Mono.Android's Android.Content.Res (Resources read from the app's values XML through
// Android.StandIn.AppResources, TypedArray of view attributes, assets from an Assets folder) and
// Android.Net.Uri, Android.Resource.
using System;
using System.IO;
using System.Linq;
using Android.StandIn;

namespace Android.Content.Res
{
    public enum Orientation { Undefined = 0, Portrait = 1, Landscape = 2 }

    public partial class Configuration : Java.Lang.Object
    {
        /// <summary>
        /// A new Configuration starts as Landscape here, while Android's constructor leaves the
        /// orientation undefined until the system fills it in.
        /// </summary>
        public Orientation Orientation { get; set; } = Orientation.Landscape;
    }

    public partial class Resources : Java.Lang.Object
    {
        /// <summary>
        /// This one instance also serves the app's own strings, arrays, colors, dimensions and
        /// booleans through AppResources, whereas Android's system Resources gives only framework
        /// resources and not the application's.
        /// </summary>
        public static readonly Resources System = new Resources();

        public partial class NotFoundException : Java.Lang.RuntimeException
        {
            public NotFoundException(string message) : base(message) { }
        }

        public sealed partial class Theme : Java.Lang.Object { }

        public Configuration Configuration { get; } = new Configuration();
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();

        public string GetString(int id) => AppResources.String(id);
        public string GetString(int id, params Java.Lang.Object[] formatArgs) => Format(AppResources.String(id), formatArgs);
        public string[] GetStringArray(int id) => AppResources.StringArray(id);
        public Android.Graphics.Color GetColor(int id) => new Android.Graphics.Color(AppResources.Color(id));
        public Android.Graphics.Color GetColor(int id, Theme theme) => GetColor(id);
        public float GetDimension(int id) => AppResources.Dimension(id);
        public bool GetBoolean(int id) => AppResources.Boolean(id);
        /// <summary>
        /// Every id yields a new blank Drawable, even one that names no drawable, where Android
        /// throws Resources.NotFoundException. The theme overload below does the same.
        /// </summary>
        public Android.Graphics.Drawables.Drawable GetDrawable(int id) => new Android.Graphics.Drawables.Drawable();
        public Android.Graphics.Drawables.Drawable GetDrawable(int id, Theme theme) => new Android.Graphics.Drawables.Drawable();

        /// <summary>Java's String.format for %s, %d, %1$s ... .</summary>
        static string Format(string format, Java.Lang.Object[] args)
        {
            int next = 0;
            return global::System.Text.RegularExpressions.Regex.Replace(format, @"%(?:(\d+)\$)?[-#+ 0,(]*\d*(?:\.\d+)?([sdfx%])", m =>
            {
                if (m.Groups[2].Value == "%") return "%";
                var i = m.Groups[1].Success ? int.Parse(m.Groups[1].Value) - 1 : next++;
                return i < args.Length ? args[i]?.ToString() ?? "null" : m.Value;
            });
        }
    }

    /// <summary>Attributes of a view made in code: none are set, so each read gives its default.</summary>
    public partial class TypedArray : Java.Lang.Object
    {
        internal TypedArray(Android.Util.IAttributeSet set, int[] attrs) { }
        public float GetDimension(int index, float defValue) => defValue;
        public int GetInt(int index, int defValue) => defValue;
        public bool GetBoolean(int index, bool defValue) => defValue;
        public float GetFloat(int index, float defValue) => defValue;
        public int GetColor(int index, int defValue) => defValue;
        public string GetString(int index) => null;
        public bool HasValue(int index) => false;
        public void Recycle() { }
    }

    /// <summary>The app's assets: files under an Assets folder beside the program.</summary>
    public partial class AssetManager : Java.Lang.Object
    {
        internal static readonly AssetManager Instance = new AssetManager();
        public static string Root { get; set; } = Path.Combine(AppContext.BaseDirectory, "Assets");
        public Stream Open(string fileName) => File.OpenRead(Path.Combine(Root, fileName));
        public string[] List(string path)
        {
            var dir = Path.Combine(Root, path);
            if (!Directory.Exists(dir)) return Array.Empty<string>();
            return Directory.GetFileSystemEntries(dir).Select(Path.GetFileName).OrderBy(s => s, StringComparer.Ordinal).ToArray();
        }
    }
}

namespace Android.Net
{
    public sealed partial class Uri : Java.Lang.Object, Android.Content.IParcelable
    {
        readonly global::System.Uri uri;
        readonly string text;
        Uri(string s) { text = s; global::System.Uri.TryCreate(s, UriKind.RelativeOrAbsolute, out uri); }
        public static Uri Parse(string uriString) => new Uri(uriString);
        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + global::System.IO.Path.GetFullPath(file.Path));
        public string Scheme => uri != null && uri.IsAbsoluteUri ? uri.Scheme : null;
        public string Path => uri != null && uri.IsAbsoluteUri ? global::System.Uri.UnescapeDataString(uri.AbsolutePath) : text;
        internal string LocalPath => Scheme == "file" ? Path : text;
        public override string ToString() => text;
        public override bool Equals(object o) => o is Uri u && u.text == text;
        public override int GetHashCode() => text.GetHashCode();
    }
}

namespace Android
{
    /// <summary>android.R: the framework's own ids.</summary>
    public static partial class Resource
    {
        public static partial class Id
        {
            public const int TabHost = 0x01020012;
            public const int Home = 0x0102002c;
        }

        public static partial class Drawable
        {
            public const int StatNotifyError = 0x01080078;
        }

        public static partial class Layout
        {
            public const int SimpleSpinnerItem = 0x01090008;
            public const int SimpleSpinnerDropDownItem = 0x01090009;
        }
    }
}
