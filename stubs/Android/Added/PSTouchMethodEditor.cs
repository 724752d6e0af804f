// Stand-in for the Mono.Android members PSTouch's method editor calls: smooth scroll, table
// rows, text alignment, the window manager's display size, the browsable intent category, the
// parent activity, a view parent's parent, the selected position of any adapter view, and the text
// input flags for multi-line and capitalised words. Views keep their state; nothing is drawn.
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public partial class ScrollView
    {
        public int ScrollX { get; private set; }
        public int ScrollY { get; private set; }
        public void SmoothScrollTo(int x, int y) { ScrollX = x; ScrollY = y; }
    }

    public partial class TableRow : LinearLayout
    {
        public TableRow(Context context) : base(context) { }
        public TableRow(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public partial class TextView
    {
        public TextAlignment TextAlignment { get; set; }
    }

    public abstract partial class AdapterView
    {
        /// <summary>The selected position, read through the base type (the typed adapter view keeps it).</summary>
        public int SelectedItemPosition => SelectedPositionCore;
        public void SetSelection(int position) => SetSelectionCore(position);
        internal virtual int SelectedPositionCore => InvalidPosition;
        internal virtual void SetSelectionCore(int position) { }
    }

    public abstract partial class AdapterView<T>
    {
        internal override int SelectedPositionCore => selected;
        internal override void SetSelectionCore(int position) => SetSelection(position);
    }
}

namespace Android.Views
{
    public enum TextAlignment { Inherit = 0, Gravity = 1, TextStart = 2, TextEnd = 3, Center = 4, ViewStart = 5, ViewEnd = 6 }

    public partial class Display : Java.Lang.Object
    {
        /// <summary>The stand-in's screen: a 1280 x 800 tablet in landscape.</summary>
        public void GetSize(Android.Graphics.Point size) { size.X = 1280; size.Y = 800; }
    }

    public partial interface IWindowManager : Android.Runtime.IJavaObject
    {
        Display DefaultDisplay { get; }
    }

    public partial class WindowManagerStandIn : Java.Lang.Object, IWindowManager
    {
        public Display DefaultDisplay { get; } = new Display();
    }

    public static partial class ViewParentExtensions
    {
        extension(IViewParent viewParent)
        {
            /// <summary>The parent of a view parent (a view group's own parent).</summary>
            public IViewParent Parent => (viewParent as View)?.Parent;
        }
    }
}

namespace Android.App
{
    public partial class Activity
    {
        IWindowManager windowManager;
        public IWindowManager WindowManager => windowManager ??= new WindowManagerStandIn();
        /// <summary>The embedding activity (none: activities here are not embedded).</summary>
        public Activity Parent => null;
    }
}

namespace Android.Content
{
    public partial class Intent
    {
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
    }
}

namespace Android.Graphics
{
    public partial class Point : Java.Lang.Object
    {
        public Point() { }
        public Point(int x, int y) { X = x; Y = y; }
        public int X { get; set; }
        public int Y { get; set; }
    }
}

namespace Android.Text
{
    public static partial class InputTypesExtensions
    {
        extension(InputTypes)
        {
            public static InputTypes TextFlagCapWords => (InputTypes)0x2000;
            public static InputTypes TextFlagMultiLine => (InputTypes)0x20000;
        }
    }
}

namespace Android.StandIn
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Xml.Linq;

    public static partial class AppResources
    {
        /// <summary>
        /// Builds the views of the app's Resources/layout/NAME.xml (the layout with this id) under root, nested as the
        /// file nests them: element name gives the view type (Android.Widget/Views/Webkit or a full class name),
        /// android:id the id, android:text, android:tag, android:visibility and android:orientation their values. Fragments are
        /// left to the activity. Does nothing when the app has no such file.
        /// </summary>
        public static void InflateLayout(ViewGroup root, int layoutRes)
        {
            var name = NameOf("Layout", layoutRes);
            if (name == null) return;
            foreach (var dir in Roots())
            {
                var file = Path.Combine(dir, "layout", name + ".xml");
                if (!File.Exists(file)) continue;
                var view = MakeView(XDocument.Load(file).Root, root.Context);
                if (view != null) root.AddView(view);
                return;
            }
        }

        static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        static Dictionary<string, int> layoutIds;

        static View MakeView(XElement e, Context context)
        {
            if (e.Name.LocalName == "fragment") return null;
            var type = FindViewType(e.Name.LocalName);
            if (type == null || !typeof(View).IsAssignableFrom(type)) return null;
            var view = ViewFactory.Make(type, context);
            var idRef = (string)e.Attribute(AndroidNs + "id");
            if (idRef != null) view.Id = int.TryParse(idRef, out var n) ? n : LayoutId(idRef.Split('/').Last());
            if (view is Android.Widget.TextView text && (string)e.Attribute(AndroidNs + "text") is string s) text.Text = s;
            if ((string)e.Attribute(AndroidNs + "tag") is string tag) view.Tag = new Java.Lang.String(tag);
            switch ((string)e.Attribute(AndroidNs + "visibility"))
            {
                case "gone": view.Visibility = ViewStates.Gone; break;
                case "invisible": view.Visibility = ViewStates.Invisible; break;
            }
            if (view is Android.Widget.LinearLayout linear && (string)e.Attribute(AndroidNs + "orientation") == "vertical")
                linear.Orientation = Android.Widget.Orientation.Vertical;
            if (view is ViewGroup group)
                foreach (var child in e.Elements())
                    if (MakeView(child, context) is View c) group.AddView(c);
            return view;
        }

        /// <summary>The app's Resource.Id value of name (0 when it has none), read once from the loaded Resource classes.</summary>
        static int LayoutId(string name)
        {
            lock (AndroidNs)
            {
                if (layoutIds == null)
                {
                    layoutIds = new Dictionary<string, int>();
                    foreach (var asm in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
                    {
                        Type[] types;
                        try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException x) { types = x.Types.Where(t => t != null).ToArray(); }
                        foreach (var t in types.Where(t => t.Name == "Id" && t.DeclaringType?.Name == "Resource"))
                            foreach (var f in t.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                                layoutIds.TryAdd(f.Name, (int)f.GetValue(null));
                    }
                }
                return layoutIds.TryGetValue(name, out var id) ? id : 0;
            }
        }
    }
}
