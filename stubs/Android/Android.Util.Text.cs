// Stand-in for Mono.Android's Android.Util (Log to stderr, IAttributeSet, TypedValue units) and
// Android.Text (text change events, TextPaint, input types).
using System;
using Android.Runtime;

namespace Android.Util
{
    /// <summary>
    /// Mimics Android.Util and Android.Text; Log writes to standard error only when Quiet is off.
    /// </summary>
    public interface IAttributeSet : IJavaObject { }

    public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2, Pt = 3, In = 4, Mm = 5 }

    public partial class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; } = 1;
        public int WidthPixels { get; set; } = 1280;
        public int HeightPixels { get; set; } = 800;
    }

    public static partial class Log
    {
        /// <summary>
        /// Quiet starts true, so nothing is written by default, whereas Android's Log always writes
        /// to logcat.
        /// </summary>
        public static bool Quiet { get; set; } = true;
        static int Write(string level, string tag, string msg) { if (!Quiet) Console.Error.WriteLine($"{level}/{tag}: {msg}"); return 0; }
        public static int Debug(string tag, string msg) => Write("D", tag, msg);
        public static int Info(string tag, string msg) => Write("I", tag, msg);
        public static int Error(string tag, string msg) => Write("E", tag, msg);
        public static int Debug(string tag, string format, params object[] args) => Write("D", tag, string.Format(format, args));
        public static int Info(string tag, string format, params object[] args) => Write("I", tag, string.Format(format, args));
        public static int Error(string tag, string format, params object[] args) => Write("E", tag, string.Format(format, args));
    }
}

namespace Android.Text
{
    [Flags]
    public enum InputTypes { Null = 0, ClassText = 1, ClassNumber = 2, ClassPhone = 3, ClassDatetime = 4, NumberFlagSigned = 0x1000, NumberFlagDecimal = 0x2000, TextVariationPassword = 0x80 }

    public partial class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(Java.Lang.ICharSequence text, int start, int before, int after) { Text = text; Start = start; BeforeCount = before; AfterCount = after; }
        public Java.Lang.ICharSequence Text { get; }
        public int Start { get; }
        public int BeforeCount { get; }
        public int AfterCount { get; }
    }

    public partial class AfterTextChangedEventArgs : EventArgs
    {
        public AfterTextChangedEventArgs(IEditable editable) { Editable = editable; }
        public IEditable Editable { get; }
    }

    public interface IEditable : Java.Lang.ICharSequence { }

    public partial class TextPaint : Android.Graphics.Paint { }
}
