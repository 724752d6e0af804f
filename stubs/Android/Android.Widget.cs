// Stand-in for Mono.Android's Android.Widget: text views keep their text and raise TextChanged,
// compound buttons keep Checked and raise CheckedChange, layouts hold children; Toast is recorded in
// Host.Shown.
using System;
using Android.Content;
using Android.Runtime;
using Android.StandIn;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public enum ToastLength { Short = 0, Long = 1 }

    public enum Orientation { Horizontal = 0, Vertical = 1 }

    public partial class Toast : Java.Lang.Object
    {
        readonly string text;
        Toast(string text) { this.text = text; }
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);
        public static Toast MakeText(Context context, int resId, ToastLength duration) => new Toast(context.GetString(resId));
        /// <summary>
        /// Android draws the toast on screen for the chosen ToastLength, but this stub drops the
        /// duration and only hands the text, prefixed with "toast: ", to Host.Show.
        /// </summary>
        public void Show() => Host.Show("toast: " + text);
        /// <summary>
        /// Gravity and offsets are ignored here, so the toast's position is never kept, unlike
        /// Android's Toast, which uses them when it shows the toast.
        /// </summary>
        public void SetGravity(GravityFlags gravity, int xOffset, int yOffset) { }
    }

    public partial class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected FrameLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public partial class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected LinearLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public Orientation Orientation { get; set; }
        public new partial class LayoutParams : ViewGroup.MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(int width, int height, float weight) : base(width, height) { Weight = weight; }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
            public float Weight { get; set; }
            public GravityFlags Gravity { get; set; }
        }
    }

    public partial class TabHost : FrameLayout
    {
        public TabHost(Context context) : base(context) { }
        public TabHost(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    [Register("android/widget/TextView", DoNotGenerateAcw = true)]
    public partial class TextView : View
    {
        string text = "";

        public TextView(Context context) : base(context) { }
        public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected TextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public event EventHandler<Android.Text.TextChangedEventArgs> TextChanged;

        /// <summary>The text; setting it raises TextChanged as Android's setText does.</summary>
        public virtual string Text
        {
            get => text;
            set
            {
                var old = text;
                var now = value ?? "";
                text = now;
                TextChanged?.Invoke(this, new Android.Text.TextChangedEventArgs(new Java.Lang.String(now), 0, old.Length, now.Length));
            }
        }

        public void SetText(int resId) => Text = Context.GetString(resId);
        public string Hint { get; set; }
        public float TextSize { get; set; } = 14;
        /// <summary>
        /// The unit is ignored and the number is stored as given, whereas Android converts it to
        /// pixels. After SetTextSize(Sp, 14) at a scaled density of 3, Android's TextSize reads 42,
        /// but this stub reads 14.
        /// </summary>
        public void SetTextSize(ComplexUnitType unit, float size) => TextSize = size;
        public Android.Text.TextPaint Paint { get; } = new Android.Text.TextPaint();
        public GravityFlags Gravity { get; set; }
        public int CurrentTextColor { get; private set; } = unchecked((int)0xff000000);
        public void SetTextColor(Android.Graphics.Color color) => CurrentTextColor = color.ToArgb();
        public Android.Text.InputTypes InputType { get; set; }
        public int Lines { get; set; }
        /// <summary>
        /// SetSingleLine and SetTypeface are empty here, so line mode and typeface stay unchanged,
        /// while Android's TextView applies them.
        /// </summary>
        public void SetSingleLine(bool singleLine) { }
        public void SetTypeface(Android.Graphics.Typeface tf, Android.Graphics.TypefaceStyle style) { }
        public int Length() => text.Length;
        public virtual bool OnKeyPreIme(Keycode keyCode, KeyEvent e) => false;

    }

    public partial class EditText : TextView
    {
        public EditText(Context context) : base(context) { Focusable = true; }
        public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { Focusable = true; }
        public EditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { Focusable = true; }
        protected EditText(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        /// <summary>
        /// There is no range check here. Android throws IndexOutOfBoundsException for an index past
        /// the text's length, while this stub stores any value, negative ones included.
        /// </summary>
        public void SetSelection(int index) { SelectionStart = index; }
        public int SelectionStart { get; private set; }

        /// <summary>Host: the user types (replaces) the text.</summary>
        public void Type(string value) { RequestFocus(); Text = value; }
    }

    public partial class Button : TextView
    {
        public Button(Context context) : base(context) { Clickable = true; }
        public Button(Context context, IAttributeSet attrs) : base(context, attrs) { Clickable = true; }
        public Button(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { Clickable = true; }
        protected Button(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public abstract partial class CompoundButton : Button
    {
        bool isChecked;
        protected CompoundButton(Context context) : base(context) { }
        protected CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected CompoundButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        /// <summary>Setting a new value raises CheckedChange, as setChecked does.</summary>
        public virtual bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value) return;
                isChecked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }

        public virtual void Toggle() => Checked = !Checked;

        /// <summary>A tap toggles the button and then runs the click listeners.</summary>
        public override bool PerformClick()
        {
            // Android's performClick does not look at Enabled and returns whether a click listener
            // handled the click. This stub returns false without toggling when disabled, and true
            // otherwise, even with no listener.
            if (!Enabled) return false;
            Toggle();
            base.PerformClick();
            return true;
        }

        public partial class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
            public bool IsChecked { get; }
        }
    }

    public partial class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context) { }
        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public CheckBox(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
    }

    public partial class RadioButton : CompoundButton
    {
        public RadioButton(Context context) : base(context) { }
        public RadioButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public override void Toggle() { if (!Checked) Checked = true; }
    }

    public partial class Switch : CompoundButton
    {
        public Switch(Context context) : base(context) { }
        public Switch(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public partial class ToggleButton : CompoundButton
    {
        public ToggleButton(Context context) : base(context) { }
        public ToggleButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public partial class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ImageView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        protected ImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public int ImageResource { get; private set; }
        public void SetImageResource(int resId) => ImageResource = resId;
    }

    public partial class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) { Clickable = true; }
        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { Clickable = true; }
    }
}
