// Stand-in for the Mono.Android members PSTouch's main screen, file/folder pickers and help
// call: media player, web view, share provider, shape drawable shader, PointF, saved view state,
// JavaCast. Views keep their state; nothing is rendered or played.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Runtime;

namespace Android.Media
{
    /// <summary>A sound player: keeps the source it was given; the stand-in plays nothing.</summary>
    public partial class MediaPlayer : Java.Lang.Object
    {
        public bool IsPlaying { get; private set; }
        /// <summary>
        /// Context and resid are ignored and a player is always returned; Android's Create loads
        /// that raw resource and returns null when it cannot.
        /// </summary>
        public static MediaPlayer Create(Context context, int resid) => new MediaPlayer();
        public void Start() => IsPlaying = true;
        public void Stop() => IsPlaying = false;
        public void Release() => IsPlaying = false;
    }
}

namespace Android.Webkit
{
    public partial class WebViewClient : Java.Lang.Object
    {
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;
    }

    /// <summary>Shows a page: keeps the url loaded (a host prints it as the view's text).</summary>
    public partial class WebView : Android.Views.View
    {
        WebViewClient client;
        public WebView(Context context) : base(context) { }
        public string Url { get; private set; }
        public WebSettings Settings { get; } = new WebSettings();
        public void SetWebViewClient(WebViewClient c) => client = c;
        public void LoadUrl(string url)
        {
            Url = url;
        }
        /// <summary>Host: the user follows a link on the page.</summary>
        public void FollowLink(string url)
        {
            if (client == null || !client.ShouldOverrideUrlLoading(this, url)) Url = url;
        }
    }
}

namespace Android.Webkit
{
    public partial class WebSettings : Java.Lang.Object
    {
        public bool AllowFileAccessFromFileURLs { get; set; }
        public bool JavaScriptEnabled { get; set; }
        public bool BuiltInZoomControls { get; set; }
    }
}

namespace Android.Widget
{
    public partial class ShareActionProvider : Java.Lang.Object
    {
        public Intent ShareIntent { get; private set; }
        public void SetShareIntent(Intent intent) => ShareIntent = intent;
    }
}

namespace Android.Graphics.Drawables
{
    public partial class ShapeDrawable : Drawable
    {
        public abstract partial class ShaderFactory : Java.Lang.Object
        {
            public abstract Android.Graphics.Shader Resize(int width, int height);
        }
    }
}

namespace Android.Views
{
    public partial class View
    {
        protected virtual Android.Content.IParcelable OnSaveInstanceState() => null;
        protected virtual void OnRestoreInstanceState(Android.Content.IParcelable state) { }
    }
}

namespace Android.OS
{
    public sealed partial class Bundle : Android.Content.IParcelable { }
}

namespace Android.Graphics
{
    public partial class PointF : Java.Lang.Object
    {
        public PointF() { }
        public PointF(float x, float y) { X = x; Y = y; }
        public float X { get; set; }
        public float Y { get; set; }
    }
}

namespace Android.Runtime
{
    public static partial class Extensions
    {
        /// <summary>
        /// A plain C# cast that throws InvalidCastException unless the managed object already is a
        /// T; Mono.Android's JavaCast checks the Java object and can wrap it in a new peer.
        /// </summary>
        public static T JavaCast<T>(this IJavaObject instance) where T : class, IJavaObject => (T)instance;
    }
}

namespace Java.IO
{
    /// <summary>java.io.BufferedInputStream over a stream: Read gives -1 at the end, as Java's does.</summary>
    public partial class BufferedInputStream : Java.Lang.Object
    {
        readonly System.IO.Stream inner;
        public BufferedInputStream(System.IO.Stream input, int size) { inner = new System.IO.BufferedStream(input, size); }
        public int Read(byte[] buffer, int offset, int length) { var n = inner.Read(buffer, offset, length); return n == 0 && length > 0 ? -1 : n; }
        public void Close() => inner.Dispose();
    }
}

namespace Java.Util.Zip
{
    public partial class ZipEntry : Java.Lang.Object
    {
        public ZipEntry(string name) { Name = name; }
        public string Name { get; }
    }

    /// <summary>java.util.zip.ZipOutputStream, written with System.IO.Compression.</summary>
    public partial class ZipOutputStream : Java.Lang.Object
    {
        readonly System.IO.Compression.ZipArchive archive;
        System.IO.Stream current;
        public ZipOutputStream(System.IO.Stream output) { archive = new System.IO.Compression.ZipArchive(output, System.IO.Compression.ZipArchiveMode.Create); }
        /// <summary>
        /// Duplicate names are accepted, as ZipArchive allows them; Java's putNextEntry throws
        /// ZipException on a duplicate entry.
        /// </summary>
        public void PutNextEntry(ZipEntry entry) { current?.Dispose(); current = archive.CreateEntry(entry.Name).Open(); }
        /// <summary>
        /// Before the first PutNextEntry, current is null, so this throws NullReferenceException
        /// where Java throws ZipException.
        /// </summary>
        public void Write(byte[] buffer, int offset, int count) => current.Write(buffer, offset, count);
        public void Close() { current?.Dispose(); current = null; archive.Dispose(); }
    }
}

namespace Android.Content
{
    public static partial class PSTouchContextExtensions
    {
        /// <summary>The inflater of the context (an activity's own, else one for the context).</summary>
        public static Android.Views.LayoutInflater GetLayoutInflater(this Context context)
            => context is Android.App.Activity a ? a.LayoutInflater : Android.Views.LayoutInflater.From(context);
    }
}

namespace Android.Widget
{
    /// <summary>Tabs: each spec has a tag, an indicator view and an intent whose activity is the tab's content.</summary>
    public partial class TabHost
    {
        readonly System.Collections.Generic.List<TabSpec> tabs = new System.Collections.Generic.List<TabSpec>();
        TabWidget widget;
        public TabWidget TabWidget => widget ??= new TabWidget(Context);
        public string CurrentTabTag => CurrentTab >= 0 && CurrentTab < tabs.Count ? tabs[CurrentTab].Tag : null;
        public int CurrentTab { get; private set; } = -1;
        public System.Collections.Generic.IReadOnlyList<TabSpec> Tabs => tabs;
        public event EventHandler<TabChangeEventArgs> TabChanged;

        public TabSpec NewTabSpec(string tag) => new TabSpec(tag);

        public void AddTab(TabSpec spec)
        {
            tabs.Add(spec);
            if (spec.Indicator != null) TabWidget.AddView(spec.Indicator);
            if (CurrentTab < 0) SetCurrentTab(0);
        }

        public void SetCurrentTabByTag(string tag)
        {
            var i = tabs.FindIndex(t => t.Tag == tag);
            if (i >= 0) SetCurrentTab(i);
        }

        /// <summary>Shows tab index: its activity is made (once) inside the tab host's activity and, when the
        /// host is resumed, resumed in place of the tab shown before (as LocalActivityManager does).</summary>
        public void SetCurrentTab(int index)
        {
            if (index == CurrentTab || index < 0 || index >= tabs.Count) return;
            var before = CurrentTab >= 0 ? tabs[CurrentTab].Activity : null;
            CurrentTab = index;
            var spec = tabs[index];
            if (spec.Content != null && spec.Activity == null && Context is Android.App.Activity host)
            {
                spec.Activity = Android.App.ActivityManager.MakeChild(host, spec.Content);
                // the tab's window goes into the tab host, so the host activity finds its views too
                if (spec.Activity.ContentRoot != null) AddView(spec.Activity.ContentRoot);
            }
            if (before?.ContentRoot != null) before.ContentRoot.Visibility = Android.Views.ViewStates.Gone;
            if (spec.Activity?.ContentRoot != null) spec.Activity.ContentRoot.Visibility = Android.Views.ViewStates.Visible;
            if (Context is Android.App.Activity h && h.State == Android.App.Activity.LifeState.Resumed)
            {
                before?.PerformPause();
                Android.App.ActivityManager.ResumeChild(spec.Activity);
            }
            TabChanged?.Invoke(this, new TabChangeEventArgs(spec.Tag));
        }

        /// <summary>The activity of the tab shown (null before the first tab).</summary>
        public Android.App.Activity CurrentActivity => CurrentTab >= 0 ? tabs[CurrentTab].Activity : null;

        public partial class TabChangeEventArgs : EventArgs
        {
            public TabChangeEventArgs(string tabId) { TabId = tabId; }
            public string TabId { get; }
        }

        public partial class TabSpec : Java.Lang.Object
        {
            internal TabSpec(string tag) { Tag = tag; }
            public string Tag { get; }
            public Android.Views.View Indicator { get; private set; }
            public Intent Content { get; private set; }
            /// <summary>The tab's activity once it was shown.</summary>
            public Android.App.Activity Activity { get; internal set; }
            public TabSpec SetIndicator(Android.Views.View view) { Indicator = view; return this; }
            public TabSpec SetIndicator(string label) { Indicator = new TextView(Android.App.Application.Context) { Text = label }; return this; }
            /// <summary>
            /// The icon is dropped and only the label shows; Android shows both.
            /// </summary>
            public TabSpec SetIndicator(string label, Android.Graphics.Drawables.Drawable icon) => SetIndicator(label);
            public TabSpec SetContent(Intent intent) { Content = intent; return this; }
        }
    }

    public partial class TabWidget : LinearLayout
    {
        public TabWidget(Context context) : base(context) { }
        public int TabCount => ChildCount;
        public Android.Views.View GetChildTabViewAt(int index) => GetChildAt(index);
    }

    public partial class Spinner
    {
        /// <summary>
        /// mode is ignored here, and so are defStyleRes and popupTheme below; Android uses mode to
        /// choose a dialog or dropdown popup.
        /// </summary>
        public Spinner(Context context, Android.Util.IAttributeSet attrs, int defStyleAttr, SpinnerMode mode) : base(context, attrs, defStyleAttr) { }
        public Spinner(Context context, Android.Util.IAttributeSet attrs, int defStyleAttr, int defStyleRes, SpinnerMode mode) : base(context, attrs, defStyleAttr) { }
        public Spinner(Context context, Android.Util.IAttributeSet attrs, int defStyleAttr, int defStyleRes, SpinnerMode mode, Android.Content.Res.Resources.Theme popupTheme) : base(context, attrs, defStyleAttr) { }
    }
}

namespace Android.App
{
    public enum ActionBarDisplayOptions { UseLogo = 1, ShowHome = 2, HomeAsUp = 4, ShowTitle = 8, ShowCustom = 16 }

    public partial class ActionBar
    {
        public ActionBarDisplayOptions DisplayOptions { get; set; }
        public bool HomeButtonEnabled { get; private set; }
        public Android.Graphics.Drawables.Drawable BackgroundDrawable { get; private set; }
        public void SetHomeButtonEnabled(bool enabled) => HomeButtonEnabled = enabled;
        public void SetBackgroundDrawable(Android.Graphics.Drawables.Drawable d) => BackgroundDrawable = d;
    }

    public static partial class ActivityManager
    {
        /// <summary>Makes the activity of intent as a child of host (a tab's content): created only, not put on the stack.</summary>
        internal static Activity MakeChild(Activity host, Intent intent)
        {
            var a = (Activity)Activator.CreateInstance(intent.Component.Type);
            a.Intent = intent;
            a.PerformCreate(null);
            return a;
        }

        internal static void ResumeChild(Activity a)
        {
            if (a == null || a.State == Activity.LifeState.Resumed) return;
            if (a.State == Activity.LifeState.Created) a.PerformStart();
            else a.PerformRestartIfStopped();
            a.PerformResume();
        }
    }

    /// <summary>A tab activity passes its lifecycle on to the activity of the tab shown.</summary>
    public partial class TabActivity
    {
        protected override void OnResume()
        {
            base.OnResume();
            ActivityManager.ResumeChild(TabHost.CurrentActivity);
        }

        protected override void OnPause()
        {
            base.OnPause();
            TabHost.CurrentActivity?.PerformPause();
        }
    }
}

namespace Android.Provider
{
    public static partial class Settings
    {
        public const string ActionManageAppAllFilesAccessPermission = "android.settings.MANAGE_APP_ALL_FILES_ACCESS_PERMISSION";
    }
}

namespace Android.Content.PM
{
    public partial class ApplicationInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
    }
}

namespace Android.Content
{
    public abstract partial class Context
    {
        public virtual Android.Content.PM.ApplicationInfo ApplicationInfo => new Android.Content.PM.ApplicationInfo { PackageName = PackageName };
    }

    public partial class Intent
    {
        public string DataString => Data?.ToString();
    }
}

namespace Android.Views
{
    public static partial class PSTouchViewExtensions
    {
        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<IMenuItem, object> icons = new System.Runtime.CompilerServices.ConditionalWeakTable<IMenuItem, object>();
        public static IMenuItem SetIcon(this IMenuItem item, int iconRes) { icons.AddOrUpdate(item, iconRes); return item; }
        /// <summary>The icon resource last set on item (0: none).</summary>
        public static int IconOf(this IMenuItem item) => icons.TryGetValue(item, out var o) ? (int)o : 0;
        /// <summary>
        /// Empty here; Android stops the parent and its ancestors from intercepting the rest of the
        /// gesture.
        /// </summary>
        public static void RequestDisallowInterceptTouchEvent(this IViewParent parent, bool disallow) { }
    }

    public partial class View
    {
        public bool Pressed { get; set; }
        public bool FocusableInTouchMode { get; set; }
        /// <summary>
        /// Does nothing; Android recomputes the drawable state and applies it to the view's
        /// drawables.
        /// </summary>
        public void RefreshDrawableState() { }
        /// <summary>
        /// Gives only Left and Top, the position inside the parent; Android adds every ancestor's
        /// offset and the window's position.
        /// </summary>
        public void GetLocationOnScreen(int[] location) { location[0] = Left; location[1] = Top; }
    }

    public partial class Window
    {
        View decor;
        public View DecorView => decor ??= new Android.Widget.FrameLayout(Android.App.Application.Context);
    }

    public partial class MotionEvent
    {
        /// <summary>
        /// Treats a pointer id as its own index; Android maps ids to indices, which differ once an
        /// earlier pointer lifts.
        /// </summary>
        public int FindPointerIndex(int pointerId) => pointerId >= 0 && pointerId < PointerCount ? pointerId : -1;
    }

    public partial class ViewConfiguration : Java.Lang.Object
    {
        public static ViewConfiguration Get(Context context) => new ViewConfiguration();
        /// <summary>
        /// Fixed at 8 pixels; Android scales the slop by display density.
        /// </summary>
        public int ScaledTouchSlop => 8;
    }

    /// <summary>Finds the next focusable view below root in the direction: the next EditText/focusable view in tree order.</summary>
    public partial class FocusFinder : Java.Lang.Object
    {
        public static FocusFinder Instance { get; } = new FocusFinder();
        /// <summary>
        /// Tree order replaces Android's geometric search: Down gives the next visible focusable
        /// view, and any other direction gives the previous one. A focused view that is not found
        /// gives the first view for Down and null otherwise.
        /// </summary>
        public View FindNextFocus(ViewGroup root, View focused, Android.Widget.FocusSearchDirection direction)
        {
            var all = new System.Collections.Generic.List<View>();
            void walk(View v) { if (v.Focusable && v.Visibility == ViewStates.Visible) all.Add(v); if (v is ViewGroup g) foreach (var c in g.Children) walk(c); }
            walk(root);
            var i = all.IndexOf(focused);
            if (direction == Android.Widget.FocusSearchDirection.Down) return i + 1 < all.Count ? all[i + 1] : null;
            return i > 0 ? all[i - 1] : null;
        }
    }
}

namespace Android.Views.InputMethods
{
    public sealed partial class InputMethodInfo
    {
        /// <summary>
        /// Always one subtype, with index ignored; Android reports the input method's own subtypes.
        /// </summary>
        public int SubtypeCount => 1;
        public InputMethodSubtype GetSubtypeAt(int index) => new InputMethodSubtype();
        public string ServiceName => "com.android.inputmethod.latin.LatinIME";
    }

    public sealed partial class InputMethodSubtype
    {
        public int NameResId => 0;
    }
}

namespace Android.Graphics
{
    [Flags]
    public enum PaintFlags { AntiAlias = 1, FilterBitmap = 2, Dither = 4 }

    public partial class Paint
    {
        public Paint(PaintFlags flags) { }
    }

    public static partial class BitmapFactory
    {
        /// <summary>
        /// Ignores res and id and gives a new 32 x 32 bitmap; Android decodes the resource and
        /// returns null when it cannot.
        /// </summary>
        public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id) => Bitmap.CreateBitmap(32, 32, Bitmap.Config.Argb8888);
    }
}

namespace Android.Graphics.Drawables
{
    public partial class PaintDrawable : ShapeDrawable
    {
        public Android.Graphics.Drawables.Shapes.Shape Shape { get; set; }
        public ShaderFactory Factory { get; private set; }
        public void SetShaderFactory(ShaderFactory factory) => Factory = factory;
    }
}

namespace Android.Graphics.Drawables.Shapes
{
    public partial class Shape : Java.Lang.Object { }
    public partial class RectShape : Shape { }
}

namespace Java.Lang
{
    public sealed partial class String
    {
        /// <summary>Splits around matches of the regular expression, dropping trailing empty strings (as Java's does).</summary>
        public string[] Split(string regex)
        {
            // Unlike Java, Regex.Split also puts captured groups into the result.
            var parts = System.Text.RegularExpressions.Regex.Split(ToString(), regex);
            int n = parts.Length;
            while (n > 0 && parts[n - 1].Length == 0) n--;
            // For example, "a,b,," split on "," gives a, b, "", "" and is trimmed to a, b; an
            // empty string gives an empty array, where Java gives one empty string.
            return parts[..n];
        }
    }
}

namespace Android.StandIn
{
    public static partial class AppResources
    {
        /// <summary>The fragments a layout declares (Resources/layout/NAME.xml, &lt;fragment android:name android:id&gt;): (container id, class name).</summary>
        public static IEnumerable<(int id, string className)> FragmentsOf(int layoutRes)
        {
            var name = NameOf("Layout", layoutRes);
            if (name == null) yield break;
            XNamespace android = "http://schemas.android.com/apk/res/android";
            foreach (var root in Roots())
            {
                var file = Path.Combine(root, "layout", name + ".xml");
                if (!File.Exists(file)) continue;
                foreach (var f in XDocument.Load(file).Descendants("fragment"))
                    yield return (IdOf(((string)f.Attribute(android + "id") ?? "").Split('/').Last()), (string)f.Attribute(android + "name"));
                yield break;
            }
        }

        static Type FindViewType(string name)
        {
            var names = name.Contains('.') ? new[] { name } : new[] { "Android.Widget." + name, "Android.Views." + name, "Android.Webkit." + name };
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                foreach (var n in names)
                    if (asm.GetType(n, false, true) is Type t) return t;
            return null;
        }
    }
}
