// Stand-in for Mono.Android's Android.Graphics: Color, Paint (text width from a fixed per-character
// advance, as no font is rendered), and the Canvas/Bitmap/Drawable types views refer to.
using System;
using Android.Runtime;

namespace Android.Graphics
{
    public struct Color
    {
        readonly uint argb;
        public Color(int argb) { this.argb = unchecked((uint)argb); }
        public Color(int r, int g, int b) : this(r, g, b, 255) { }
        public Color(int r, int g, int b, int a) { argb = ((uint)a << 24) | ((uint)(r & 255) << 16) | ((uint)(g & 255) << 8) | (uint)(b & 255); }
        public byte A => (byte)(argb >> 24);
        public byte R => (byte)(argb >> 16);
        public byte G => (byte)(argb >> 8);
        public byte B => (byte)argb;
        public int ToArgb() => unchecked((int)argb);
        public static Color Argb(int a, int r, int g, int b) => new Color(r, g, b, a);
        /// <summary>
        /// Only hex is read. With six digits the alpha is forced to opaque, and other lengths are
        /// used as given. Color names such as "red" throw a .NET FormatException, whereas Android
        /// accepts a set of names and throws IllegalArgumentException for unknown input.
        /// </summary>
        public static Color ParseColor(string colorString)
        {
            var s = colorString.TrimStart('#');
            var v = Convert.ToUInt32(s, 16);
            if (s.Length == 6) v |= 0xff000000;
            return new Color(unchecked((int)v));
        }
        public static implicit operator int(Color c) => c.ToArgb();
        public static Color Black => new Color(0, 0, 0);
        public static Color White => new Color(255, 255, 255);
        public static Color Red => new Color(255, 0, 0);
        public static Color Green => new Color(0, 255, 0);
        public static Color Blue => new Color(0, 0, 255);
        public static Color Gray => new Color(136, 136, 136);
        public static Color LightGray => new Color(204, 204, 204);
        public static Color LightBlue => new Color(173, 216, 230);
        public static Color Transparent => new Color(0);
        public override string ToString() => "#" + argb.ToString("X8");
    }

    public partial class RectF : Java.Lang.Object
    {
        public RectF() { }
        public RectF(float left, float top, float right, float bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public float Left, Top, Right, Bottom;
        public float Width() => Right - Left;
        public float Height() => Bottom - Top;
        public bool Contains(float x, float y) => Left < Right && Top < Bottom && x >= Left && x < Right && y >= Top && y < Bottom;
        public override string ToString() => $"RectF({Left}, {Top}, {Right}, {Bottom})";
    }

    public partial class Rect : Java.Lang.Object
    {
        public Rect() { }
        public Rect(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public int Left, Top, Right, Bottom;
        public int Width() => Right - Left;
        public int Height() => Bottom - Top;
        public bool Contains(int x, int y) => Left < Right && Top < Bottom && x >= Left && x < Right && y >= Top && y < Bottom;
    }

    public enum TypefaceStyle { Normal = 0, Bold = 1, Italic = 2, BoldItalic = 3 }

    public partial class Typeface : Java.Lang.Object
    {
        public static readonly Typeface Default = new Typeface();
        public static readonly Typeface DefaultBold = new Typeface();
        /// <summary>
        /// The style is ignored and the family comes back unchanged, while Android returns a
        /// typeface in the requested style.
        /// </summary>
        public static Typeface Create(Typeface family, TypefaceStyle style) => family;
    }

    public partial class Paint : Java.Lang.Object
    {
        public Paint() { }
        public Paint(Paint paint) { Set(paint); }
        public float TextSize { get; set; } = 12;
        public Color Color { get; set; } = Color.Black;
        public float StrokeWidth { get; set; }
        public bool AntiAlias { get; set; }
        public Typeface Typeface { get; set; }
        public void Set(Paint src) { TextSize = src.TextSize; Color = src.Color; StrokeWidth = src.StrokeWidth; AntiAlias = src.AntiAlias; Typeface = src.Typeface; }
        /// <summary>Width of text: 0.55 em a character (no font is rendered here).</summary>
        public float MeasureText(string text) => (text?.Length ?? 0) * TextSize * 0.55f;
    }

    public partial class Bitmap : Java.Lang.Object
    {
        public int Width { get; protected set; }
        public int Height { get; protected set; }
    }

    public partial class Canvas : Java.Lang.Object
    {
        public Canvas() { }
        public Canvas(Bitmap bitmap) { Bitmap = bitmap; }
        public Bitmap Bitmap { get; }
    }
}

namespace Android.Graphics.Drawables
{
    public partial class Drawable : Java.Lang.Object { }

    public partial class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color) { Color = color; }
        public Color Color { get; set; }
    }
}
