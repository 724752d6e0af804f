// Stand-in for Mono.Android's Android.Views: View and ViewGroup keep their state (id, visibility,
// enabled, children, size) and raise click/touch events; a host taps with PerformClick/PerformTouch.
// Menus keep their items. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Runtime;
using Android.StandIn;
using Android.Util;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    [Flags]
    public enum SoftInput { StateHidden = 2, StateAlwaysHidden = 3, AdjustResize = 0x10, AdjustPan = 0x20, AdjustNothing = 0x30 }

    [Flags]
    public enum WindowManagerFlags { KeepScreenOn = 0x80, Fullscreen = 0x400 }

    public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3, Outside = 4, PointerDown = 5, PointerUp = 6, Mask = 0xff }

    public enum Keycode { Back = 4, Enter = 66, Del = 67 }

    public enum MeasureSpecMode { Unspecified = 0, Exactly = 0x40000000, AtMost = unchecked((int)0x80000000) }

    public enum KeyEventActions { Down = 0, Up = 1 }

    public enum GravityFlags { NoGravity = 0, Left = 3, Right = 5, Top = 48, Bottom = 80, CenterHorizontal = 1, CenterVertical = 16, Center = 17, Start = 0x800003, End = 0x800005, FillHorizontal = 7, FillVertical = 112 }

    public partial class MotionEvent : Java.Lang.Object
    {
        readonly float[] xs, ys;
        public MotionEvent(MotionEventActions action, float x, float y) { Action = action; xs = new[] { x }; ys = new[] { y }; }
        public MotionEvent(MotionEventActions action, float[] x, float[] y) { Action = action; xs = x; ys = y; }
        public MotionEventActions Action { get; }
        public int PointerCount => xs.Length;
        public float GetX() => xs[0];
        public float GetY() => ys[0];
        public float GetX(int pointerIndex) => xs[pointerIndex];
        public float GetY(int pointerIndex) => ys[pointerIndex];
        /// <summary>
        /// RawX and RawY equal the first pointer's X and Y here, whereas on Android they are screen
        /// coordinates that include the view's offset.
        /// </summary>
        public float RawX => xs[0];
        public float RawY => ys[0];
        public int GetPointerId(int pointerIndex) => pointerIndex;
        public void Recycle() { }
    }

    public partial class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code) { Action = action; KeyCode = code; }
        public KeyEventActions Action { get; }
        public Keycode KeyCode { get; }
    }

    public partial class Window : Java.Lang.Object
    {
        internal Window(Android.App.Activity a) { }
        public WindowManagerFlags Flags { get; private set; }
        public void AddFlags(WindowManagerFlags flags) => Flags |= flags;
        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) => Flags = (Flags & ~mask) | (flags & mask);
    }

    [Register("android/view/View", DoNotGenerateAcw = true)]
    public partial class View : Java.Lang.Object
    {
        public View(Context context) { Context = context; }
        public View(Context context, IAttributeSet attrs) : this(context) { }
        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context) { }
        public View(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : this(context) { }
        protected View(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Context Context { get; }
        public virtual int Id { get; set; } = -1;
        public virtual ViewStates Visibility { get; set; }
        public virtual bool Enabled { get; set; } = true;
        public virtual bool Selected { get; set; }
        public virtual bool Clickable { get; set; }
        public virtual bool Focusable { get; set; }
        public bool IsFocused { get; private set; }
        public Java.Lang.Object Tag { get; set; }
        public IViewParent Parent => parent;
        internal ViewGroup parent;
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public float Alpha { get; set; } = 1;
        public float TranslationX { get; set; }
        public float TranslationY { get; set; }
        public float GetX() => Left + TranslationX;
        public float GetY() => Top + TranslationY;
        public void SetX(float x) => TranslationX = x - Left;
        public void SetY(float y) => TranslationY = y - Top;
        public int PaddingLeft { get; private set; }
        public int PaddingTop { get; private set; }
        public int PaddingRight { get; private set; }
        public int PaddingBottom { get; private set; }
        public int Left { get; private set; }
        public int Top { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public int Right => Left + Width;
        public int Bottom => Top + Height;
        public int MeasuredWidth { get; private set; }
        public int MeasuredHeight { get; private set; }

        /// <summary>Host/layout: asks the view for its size (OnMeasure).</summary>
        public void Measure(int widthMeasureSpec, int heightMeasureSpec) => OnMeasure(widthMeasureSpec, heightMeasureSpec);
        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
            => SetMeasuredDimension(MeasureSpec.GetSize(widthMeasureSpec), MeasureSpec.GetSize(heightMeasureSpec));
        protected void SetMeasuredDimension(int measuredWidth, int measuredHeight) { MeasuredWidth = measuredWidth; MeasuredHeight = measuredHeight; }

        public static partial class MeasureSpec
        {
            public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & 0x3fffffff) | (int)mode;
            public static MeasureSpecMode GetMode(int measureSpec) => (MeasureSpecMode)(measureSpec & unchecked((int)0xc0000000));
            public static int GetSize(int measureSpec) => measureSpec & 0x3fffffff;
        }
        public Android.Graphics.Drawables.Drawable Background { get; set; }
        public int BackgroundColor { get; private set; }
        public Android.Content.Res.Resources Resources => Context.Resources;
        /// <summary>
        /// Android's IsShown also requires the view to be attached to a window; this stub only
        /// checks that every view up the parent chain is Visible.
        /// </summary>
        public bool IsShown { get { for (View v = this; v != null; v = v.parent) if (v.Visibility != ViewStates.Visible) return false; return true; } }

        public event EventHandler Click;
        public event EventHandler<TouchEventArgs> Touch;
        public event EventHandler<FocusChangeEventArgs> FocusChange;

        IOnClickListener clickListener;
        IOnTouchListener touchListener;
        IOnKeyListener keyListener;
        public void SetOnClickListener(IOnClickListener l) => clickListener = l;
        public void SetOnTouchListener(IOnTouchListener l) => touchListener = l;
        public void SetOnKeyListener(IOnKeyListener l) => keyListener = l;

        public void SetPadding(int left, int top, int right, int bottom) { PaddingLeft = left; PaddingTop = top; PaddingRight = right; PaddingBottom = bottom; }
        public virtual void SetBackgroundColor(Android.Graphics.Color color) => BackgroundColor = color.ToArgb();
        public virtual void SetBackgroundResource(int resid) => BackgroundResource = resid;
        public int BackgroundResource { get; private set; }
        public void SetBackgroundDrawable(Android.Graphics.Drawables.Drawable d) => Background = d;

        public virtual void Invalidate() { }
        /// <summary>
        /// Invalidate and RequestLayout do nothing here; on Android they schedule a redraw or a new
        /// layout pass.
        /// </summary>
        public virtual void RequestLayout() { }
        /// <summary>
        /// Unlike Android, this stub takes focus even when the view is not focusable and leaves any
        /// other focused view focused.
        /// </summary>
        public virtual bool RequestFocus() { IsFocused = true; FocusChange?.Invoke(this, new FocusChangeEventArgs(true)); return true; }
        public virtual void ClearFocus() { if (IsFocused) { IsFocused = false; FocusChange?.Invoke(this, new FocusChangeEventArgs(false)); } }
        public bool Post(Action action) { MainThread.Post(action); return true; }
        public bool Post(Java.Lang.IRunnable action) { MainThread.Post(action.Run); return true; }
        public bool PostDelayed(Action action, long delayMillis) { MainThread.PostDelayed(action, delayMillis); return true; }
        public void StartAnimation(Android.Views.Animations.Animation animation) => animation.Run(this);
        /// <summary>
        /// WindowToken is always null here, while Android gives a token once the view is attached
        /// to a window.
        /// </summary>
        public Android.Views.InputMethods.IBinder WindowToken => null;
        public void ClearAnimation() { }
        /// <summary>
        /// Empty here; Android moves the view to the top of its parent's children.
        /// </summary>
        public virtual void BringToFront() { }

        /// <summary>Host: gives the view its place and size (as layout would) and calls OnSizeChanged.</summary>
        public void Layout(int l, int t, int r, int b)
        {
            int ow = Width, oh = Height;
            Left = l; Top = t; Width = r - l; Height = b - t;
            if (ow != Width || oh != Height) OnSizeChanged(Width, Height, ow, oh);
            // The changed flag counts only size; Android also reports a move of the view's
            // position as changed.
            OnLayout(ow != Width || oh != Height, l, t, r, b);
        }

        protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh) { }
        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom) { }
        protected virtual void OnDraw(Android.Graphics.Canvas canvas) { }
        public virtual void Draw(Android.Graphics.Canvas canvas) => OnDraw(canvas);
        /// <summary>
        /// Android's default OnTouchEvent handles touches on clickable views and clicks on release;
        /// here it always returns false, and Tap performs the click instead.
        /// </summary>
        public virtual bool OnTouchEvent(MotionEvent e) => false;

        /// <summary>A tap: click listeners and the Click event, as Android does on a touch release.</summary>
        public virtual bool PerformClick()
        {
            // Android's PerformClick calls the click listener even on a disabled view; this stub
            // returns false and calls nothing.
            if (!Enabled) return false;
            bool handled = clickListener != null || Click != null;
            clickListener?.OnClick(this);
            Click?.Invoke(this, EventArgs.Empty);
            return handled;
        }

        /// <summary>Host: one touch event; the listener or Touch event, else OnTouchEvent.</summary>
        public bool DispatchTouchEvent(MotionEvent e)
        {
            if (touchListener != null && Enabled && touchListener.OnTouch(this, e)) return true;
            if (Touch != null)
            {
                var args = new TouchEventArgs(true, e);
                Touch(this, args);
                if (args.Handled) return true;
            }
            return OnTouchEvent(e);
        }

        public bool DispatchKeyEvent(KeyEvent e)
        {
            return keyListener != null && keyListener.OnKey(this, e.KeyCode, e);
        }

        /// <summary>Host: a tap at (x, y) within the view: down, up, and a click when nothing took the touch.</summary>
        public void Tap(float x = 1, float y = 1)
        {
            var down = DispatchTouchEvent(new MotionEvent(MotionEventActions.Down, x, y));
            var up = DispatchTouchEvent(new MotionEvent(MotionEventActions.Up, x, y));
            if (!down && !up) PerformClick();
        }

        /// <summary>
        /// On Android a missing id gives null; in this stub a group makes and adds a view of type T
        /// under that id.
        /// </summary>
        public T FindViewById<T>(int id) where T : View => this is ViewGroup g ? g.FindOrMake<T>(id) : (Id == id ? this as T : null);
        public View FindViewById(int id) => FindViewById<View>(id);

        public partial class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e) { Handled = handled; Event = e; }
            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }

        public partial class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus) { HasFocus = hasFocus; }
            public bool HasFocus { get; }
        }

        public interface IOnClickListener : IJavaObject { void OnClick(View v); }
        public interface IOnTouchListener : IJavaObject { bool OnTouch(View v, MotionEvent e); }
        public interface IOnKeyListener : IJavaObject { bool OnKey(View v, Keycode keyCode, KeyEvent e); }
        public interface IOnLongClickListener : IJavaObject { bool OnLongClick(View v); }

        public static int GenerateViewId() => System.Threading.Interlocked.Increment(ref nextId);
        static int nextId = 0x00100000;
    }

    public interface IViewParent : IJavaObject { }

    [Register("android/view/ViewGroup", DoNotGenerateAcw = true)]
    public partial class ViewGroup : View, IViewParent
    {
        readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context) { }
        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected ViewGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>The layout this group was inflated from (0: made in code).</summary>
        public int LayoutResourceId { get; set; }
        public int ChildCount { get { lock (children) return children.Count; } }
        public View GetChildAt(int index) { lock (children) return index >= 0 && index < children.Count ? children[index] : null; }
        public IReadOnlyList<View> Children { get { lock (children) return children.ToList(); } }
        public int IndexOfChild(View child) { lock (children) return children.IndexOf(child); }
        public virtual bool ShouldDelayChildPressedState() => true;
        protected void MeasureChild(View child, int parentWidthMeasureSpec, int parentHeightMeasureSpec) => child.Measure(parentWidthMeasureSpec, parentHeightMeasureSpec);

        /// <summary>The stand-in measures nothing: each child that is not gone is laid over the group's whole frame.</summary>
        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            foreach (var c in Children)
                if (c.Visibility != ViewStates.Gone) c.Layout(0, 0, right - left, bottom - top);
        }

        public virtual void AddView(View child) => AddView(child, -1);
        public virtual void AddView(View child, LayoutParams lp) { child.LayoutParameters = lp; AddView(child, -1); }
        public virtual void AddView(View child, int width, int height) { child.LayoutParameters = new LayoutParams(width, height); AddView(child, -1); }
        public virtual void AddView(View child, int index, LayoutParams lp) { child.LayoutParameters = lp; AddView(child, index); }
        public virtual void AddView(View child, int index)
        {
            // An index below zero or past the end appends the child, whereas Android throws for an
            // index past the end.
            if (child.parent != null) throw new Java.Lang.IllegalStateException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            // As Android's generateDefaultLayoutParams when the child comes without any.
            if (child.LayoutParameters == null) child.LayoutParameters = new MarginLayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
            lock (children) { if (index < 0 || index > children.Count) children.Add(child); else children.Insert(index, child); }
            child.parent = this;
        }
        public virtual void RemoveView(View child) { lock (children) { if (children.Remove(child)) child.parent = null; } }
        public virtual void RemoveAllViews() { lock (children) { foreach (var c in children) c.parent = null; children.Clear(); } }

        internal View Find(int id)
        {
            if (Id == id) return this;
            foreach (var c in Children)
            {
                if (c.Id == id) return c;
                if (c is ViewGroup g && g.Find(id) is View v) return v;
            }
            return null;
        }

        /// <summary>The view with this id below this group; when the layout's view is not yet made, a T is made and added.</summary>
        internal T FindOrMake<T>(int id) where T : View
        {
            var found = Find(id);
            if (found is T t) return t;
            if (id == 0 || id == -1) return null;
            var made = ViewFactory.Make<T>(Context);
            made.Id = id;
            if (found != null && found.parent != null)
            {
                var p = found.parent;
                var at = p.IndexOfChild(found);
                p.RemoveView(found);
                made.Visibility = found.Visibility;
                p.AddView(made, at);
            }
            else AddView(made);
            return made;
        }

        public partial class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1, FillParent = -1, WrapContent = -2;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public LayoutParams(LayoutParams source) { Width = source.Width; Height = source.Height; }
            public int Width { get; set; }
            public int Height { get; set; }
        }

        public partial class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }
            public MarginLayoutParams(LayoutParams source) : base(source) { }
            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
            public int BottomMargin { get; set; }
        }
    }

    /// <summary>Makes a view of a type as an inflater would: (Context), else (Context, IAttributeSet), else (Context, IAttributeSet, int).</summary>
    public static partial class ViewFactory
    {
        public static T Make<T>(Context context) where T : View => (T)Make(typeof(T), context);

        public static View Make(Type t, Context context)
        {
            var c1 = t.GetConstructor(new[] { typeof(Context) });
            if (c1 != null) return (View)c1.Invoke(new object[] { context });
            var c2 = t.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) });
            if (c2 != null) return (View)c2.Invoke(new object[] { context, null });
            var c3 = t.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet), typeof(int) });
            if (c3 != null) return (View)c3.Invoke(new object[] { context, null, 0 });
            throw new MissingMethodException(t + " has no view constructor");
        }
    }

    public partial class LayoutInflater : Java.Lang.Object
    {
        readonly Context context;
        LayoutInflater(Context context) { this.context = context; }
        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        /// <summary>A layout's root: a group that makes its views by id on first use.</summary>
        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);
        /// <summary>
        /// No layout XML is read: the result is always an empty FrameLayout tagged with the
        /// resource id, whatever root type the layout declares.
        /// </summary>
        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var v = new Android.Widget.FrameLayout(context) { LayoutResourceId = resource };
            if (root != null && attachToRoot) { root.AddView(v); return root; }
            return v;
        }
    }

    public interface IMenu : IJavaObject
    {
        IMenuItem Add(string title);
        IMenuItem Add(int groupId, int itemId, int order, string title);
        IMenuItem FindItem(int id);
        IMenuItem GetItem(int index);
        int Size();
        void Clear();
        void RemoveItem(int id);
    }

    public interface IMenuItem : IJavaObject
    {
        int ItemId { get; }
        string TitleFormatted { get; }
        bool IsVisible { get; }
        IMenuItem SetVisible(bool visible);
    }

    public partial class Menu : Java.Lang.Object, IMenu
    {
        internal readonly List<MenuItem> items = new List<MenuItem>();
        public Menu(Context context) { Context = context; }
        public Context Context { get; }
        public IMenuItem Add(string title) => Add(0, 0, 0, title);
        /// <summary>
        /// The group id and order are ignored, so items stay in the order they were added; Android
        /// sorts menu items by order.
        /// </summary>
        public IMenuItem Add(int groupId, int itemId, int order, string title) { var i = new MenuItem(this, groupId, itemId, order, title); items.Add(i); return i; }
        public IMenuItem FindItem(int id) => items.FirstOrDefault(i => i.ItemId == id);
        public IMenuItem GetItem(int index) => items[index];
        public int Size() => items.Count;
        public void Clear() => items.Clear();
        public void RemoveItem(int id) => items.RemoveAll(i => i.ItemId == id);
        public IReadOnlyList<IMenuItem> Items => items;
    }

    public partial class MenuItem : Java.Lang.Object, IMenuItem
    {
        internal MenuItem(Menu menu, int groupId, int itemId, int order, string title) { ItemId = itemId; TitleFormatted = title; }
        public int ItemId { get; }
        public string TitleFormatted { get; private set; }
        public bool IsVisible { get; private set; } = true;
        public IMenuItem SetVisible(bool visible) { IsVisible = visible; return this; }
    }

    /// <summary>Inflates a menu resource: its items come from Resources/menu/NAME.xml when the app has one.</summary>
    public partial class MenuInflater : Java.Lang.Object
    {
        readonly Context context;
        public MenuInflater(Context context) { this.context = context; }
        public void Inflate(int menuRes, IMenu menu)
        {
            foreach (var (id, title) in AppResources.MenuItems(menuRes))
                menu.Add(0, id, 0, title);
        }
    }
}

namespace Android.Views.Animations
{
    /// <summary>An animation runs at once here: a view's StartAnimation raises AnimationStart, applies the end
    /// state, then raises AnimationEnd (on the main thread, as Android ends one a few frames later).</summary>
    public partial class Animation : Java.Lang.Object
    {
        public long Duration { get; set; }
        public long StartOffset { get; set; }
        public bool FillAfter { get; set; }

        public event EventHandler<AnimationStartEventArgs> AnimationStart;
        public event EventHandler<AnimationEndEventArgs> AnimationEnd;


        protected virtual void ApplyTransformation(float interpolatedTime, Transformation t) { }
        internal void ApplyTransformationOf(float interpolatedTime, Transformation t) => ApplyTransformation(interpolatedTime, t);
        public virtual bool WillChangeBounds() => false;
        public virtual void Initialize(int width, int height, int parentWidth, int parentHeight) { }
        public virtual void Cancel() { }

        internal void Run(View view)
        {
            Initialize(view.Width, view.Height, (view.Parent as View)?.Width ?? 0, (view.Parent as View)?.Height ?? 0);
            AnimationStart?.Invoke(this, new AnimationStartEventArgs(this));
            var t = new Transformation();
            ApplyTransformation(1f, t);
            if (FillAfter && t.Alpha.HasValue) view.Alpha = t.Alpha.Value;
            MainThread.Post(() =>
            {
                AnimationEnd?.Invoke(this, new AnimationEndEventArgs(this));
            });
        }

        public partial class AnimationStartEventArgs : EventArgs { public AnimationStartEventArgs(Animation a) { Animation = a; } public Animation Animation { get; } }
        public partial class AnimationEndEventArgs : EventArgs { public AnimationEndEventArgs(Animation a) { Animation = a; } public Animation Animation { get; } }

    }

    public partial class AlphaAnimation : Animation
    {
        readonly float from, to;
        public AlphaAnimation(float fromAlpha, float toAlpha) { from = fromAlpha; to = toAlpha; }
        protected override void ApplyTransformation(float interpolatedTime, Transformation t) => t.Alpha = from + (to - from) * interpolatedTime;
    }

    public partial class AnimationSet : Animation
    {
        readonly System.Collections.Generic.List<Animation> parts = new System.Collections.Generic.List<Animation>();
        public AnimationSet(bool shareInterpolator) { }
        public void AddAnimation(Animation a) => parts.Add(a);
        /// <summary>
        /// Each part writes its alpha over the last, so the last alpha part wins; Android composes
        /// the parts' transformations and multiplies their alphas.
        /// </summary>
        protected override void ApplyTransformation(float interpolatedTime, Transformation t)
        {
            foreach (var p in parts) p.ApplyTransformationOf(interpolatedTime, t);
        }
    }

    public partial class Transformation : Java.Lang.Object
    {
        public float? Alpha { get; set; }
    }

}

namespace Android.Views.InputMethods
{
    public sealed partial class InputMethodInfo : Java.Lang.Object { }
    public sealed partial class InputMethodSubtype : Java.Lang.Object { public string Locale => "en_US"; public string Mode => "keyboard"; }

    public sealed partial class InputMethodManager : Java.Lang.Object
    {
        internal InputMethodManager() { }
        public bool IsSoftInputShown { get; private set; }
        public bool ShowSoftInput(View view, int flags) { IsSoftInputShown = true; return true; }
        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags) { IsSoftInputShown = false; return true; }
        public System.Collections.Generic.IList<InputMethodInfo> EnabledInputMethodList => new System.Collections.Generic.List<InputMethodInfo> { new InputMethodInfo() };
        public InputMethodSubtype CurrentInputMethodSubtype => new InputMethodSubtype();
    }

    [Flags] public enum HideSoftInputFlags { None = 0, ImplicitOnly = 1, NotAlways = 2 }
    public interface IBinder : IJavaObject { }
}
