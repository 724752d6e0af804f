// Stand-in for Mono.Android's drawing types the plot (CalnoRen.CalbeNia.Plot) uses: Canvas, Bitmap, Paint members,
// Path, Matrix, shaders, path effects, SurfaceTexture, TextureView and ScaleGestureDetector; and a few
// widget/thread members it calls (RelativeLayout, FrameLayout.LayoutParams, ImageView colour filter,
// MotionEvent.SetLocation, Animation repeat, Java thread name/priority, ResourceIdManager).
// Nothing is rendered: a Bitmap keeps a record of what was drawn on it (lines, rectangles, ovals,
// circles, paths, texts, in its own pixel coordinates), so a test or a host can read a plot back.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Runtime;

namespace Android.Graphics
{
    /// <summary>One thing drawn on a bitmap: Kind is line, rect, oval, circle, path or text.</summary>
    public sealed partial class Drawn
    {
        public string Kind;
        /// <summary>line: x0,y0,x1,y1; rect/oval: left,top,right,bottom; circle: cx,cy,r; text: x,y (baseline); path: its points.</summary>
        public float[] Coords;
        public Color Color;
        public string Text;
        public bool Filled;
        public float Rotation;

        internal Drawn Map(Func<float, float, (float, float)> f, float scale = 1)
        {
            var c = (float[])Coords.Clone();
            if (Kind == "circle")
            {
                (c[0], c[1]) = f(c[0], c[1]);
                c[2] *= scale;
            }
            else
                for (int i = 0; i + 1 < c.Length; i += 2)
                    (c[i], c[i + 1]) = f(c[i], c[i + 1]);
            return new Drawn { Kind = Kind, Coords = c, Color = Color, Text = Text, Filled = Filled, Rotation = Rotation };
        }

        internal (float l, float t, float r, float b) Bounds()
        {
            if (Kind == "circle") return (Coords[0] - Coords[2], Coords[1] - Coords[2], Coords[0] + Coords[2], Coords[1] + Coords[2]);
            float l = float.MaxValue, t = float.MaxValue, r = float.MinValue, b = float.MinValue;
            for (int i = 0; i + 1 < Coords.Length; i += 2)
            {
                l = Math.Min(l, Coords[i]); r = Math.Max(r, Coords[i]);
                t = Math.Min(t, Coords[i + 1]); b = Math.Max(b, Coords[i + 1]);
            }
            return (l, t, r, b);
        }

        public override string ToString() => $"{Kind} {Color} [{string.Join(", ", Coords.Select(v => v.ToString("0.#", System.Globalization.CultureInfo.InvariantCulture)))}]{(Text != null ? " \"" + Text + "\"" : "")}";
    }

    public partial class Bitmap
    {
        public enum Config { Alpha8, Rgb565, Argb4444, Argb8888 }

        static Bitmap Sized(int width, int height) => new Bitmap { Width = width, Height = height };
        public bool IsRecycled { get; private set; }
        /// <summary>The colour the bitmap was last erased to.</summary>
        public int ErasedColor { get; private set; }
        /// <summary>What was drawn since the last erase, in drawing order.</summary>
        public List<Drawn> Drawn { get; } = new List<Drawn>();

        public static Bitmap CreateBitmap(int width, int height, Config config)
        {
            if (width <= 0 || height <= 0) throw new Java.Lang.IllegalArgumentException("width and height must be > 0");
            return Sized(width, height);
        }

        /// <summary>The part of source from (x, y), width by height: what lies in it, moved to the new origin.</summary>
        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height)
            => CreateBitmap(source, x, y, width, height, null, false);

        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
        {
            if (x < 0 || y < 0 || width <= 0 || height <= 0 || x + width > source.Width || y + height > source.Height)
                throw new Java.Lang.IllegalArgumentException("x + width must be <= bitmap.width() and y + height <= bitmap.height()");
            float sx = m?.ScaleX ?? 1, sy = m?.ScaleY ?? 1;
            var bitmap = Sized((int)Math.Round(width * sx), (int)Math.Round(height * sy));
            bitmap.ErasedColor = source.ErasedColor;
            foreach (var d in source.Drawn)
            {
                var (l, t, r, b) = d.Bounds();
                if (r < x || l > x + width || b < y || t > y + height) continue;
                bitmap.Drawn.Add(d.Map((px, py) => ((px - x) * sx, (py - y) * sy), sx));
            }
            return bitmap;
        }

        public void EraseColor(int color) { ErasedColor = color; Drawn.Clear(); }
        public void Recycle() { IsRecycled = true; }
    }

    public partial class Canvas
    {
        float rotation;
        Bitmap target;
        /// <summary>The bitmap drawn on: the one given to the constructor or to SetBitmap.</summary>
        Bitmap Target => target ?? Bitmap;

        public void SetBitmap(Bitmap bitmap) { target = bitmap; rotation = 0; }

        /// <summary>Turns what is drawn next by degrees about the origin (clockwise, as on screen).</summary>
        public void Rotate(float degrees) { rotation += degrees; }

        (float, float) Turn(float x, float y)
        {
            if (rotation % 360 == 0) return (x, y);
            double a = rotation * Math.PI / 180;
            return ((float)(x * Math.Cos(a) - y * Math.Sin(a)), (float)(x * Math.Sin(a) + y * Math.Cos(a)));
        }

        void Add(string kind, Paint paint, string text, params float[] coords)
        {
            if (Target == null) return;
            var d = new Drawn { Kind = kind, Coords = coords, Color = paint?.Color ?? Color.Black, Text = text, Filled = paint != null && paint.GetStyle() != Paint.Style.Stroke, Rotation = rotation };
            Target.Drawn.Add(rotation % 360 == 0 || kind == "rect" || kind == "oval" ? d : d.Map(Turn));
        }

        public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint) => Add("line", paint, null, startX, startY, stopX, stopY);

        /// <summary>Each four values x0, y0, x1, y1 are one line.</summary>
        public void DrawLines(float[] pts, Paint paint)
        {
            for (int i = 0; i + 3 < pts.Length; i += 4)
                DrawLine(pts[i], pts[i + 1], pts[i + 2], pts[i + 3], paint);
        }

        public void DrawRect(RectF rect, Paint paint) => Add("rect", paint, null, rect.Left, rect.Top, rect.Right, rect.Bottom);
        public void DrawRect(float left, float top, float right, float bottom, Paint paint) => Add("rect", paint, null, left, top, right, bottom);
        public void DrawOval(RectF oval, Paint paint) => Add("oval", paint, null, oval.Left, oval.Top, oval.Right, oval.Bottom);
        public void DrawCircle(float cx, float cy, float radius, Paint paint) => Add("circle", paint, null, cx, cy, radius);
        public void DrawPath(Path path, Paint paint) => Add("path", paint, null, path.Points.ToArray());
        public void DrawText(string text, float x, float y, Paint paint) => Add("text", paint, text, x, y);
        public void DrawColor(Color color) => Target?.EraseColor(color.ToArgb());

        /// <summary>Copies what is on bitmap onto this canvas's bitmap, its origin at (left, top).</summary>
        public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint)
        {
            if (Target == null || bitmap == null) return;
            foreach (var d in bitmap.Drawn.ToArray())
                Target.Drawn.Add(d.Map((x, y) => (x + left, y + top)));
        }
    }

    public partial class Paint
    {
        public enum Style { Fill, Stroke, FillAndStroke }
        public enum Align { Left, Center, Right }

        Style style = Style.Fill;

        public Align TextAlign { get; set; }
        public PathEffect PathEffect { get; set; }
        public Shader Shader { get; set; }
        public void SetStyle(Style s) => style = s;
        public Style GetStyle() => style;
        public Typeface SetTypeface(Typeface typeface) => Typeface = typeface;
        public Shader SetShader(Shader shader) => Shader = shader;
        public PathEffect SetPathEffect(PathEffect effect) => PathEffect = effect;
        /// <summary>Bounds of text[start..end) from its baseline: MeasureText wide, 0.7 em above the line and 0.2 em below.</summary>
        public void GetTextBounds(string text, int start, int end, Rect bounds)
        {
            bounds.Left = 0;
            bounds.Right = (int)Math.Ceiling(MeasureText(text?.Substring(start, end - start)));
            bounds.Top = -(int)Math.Ceiling(TextSize * 0.7f);
            bounds.Bottom = (int)Math.Ceiling(TextSize * 0.2f);
        }
        public float Ascent() => -TextSize * 0.8f;
        public float Descent() => TextSize * 0.2f;
    }

    public partial class Path : Java.Lang.Object
    {
        public enum FillType { Winding, EvenOdd, InverseWinding, InverseEvenOdd }
        internal readonly List<float> Points = new List<float>();
        float startX, startY;
        public void MoveTo(float x, float y) { startX = x; startY = y; Points.Add(x); Points.Add(y); }
        public void LineTo(float x, float y) { Points.Add(x); Points.Add(y); }
        public void Close() { Points.Add(startX); Points.Add(startY); }
        public void SetFillType(FillType ft) { }
    }

    public partial class Matrix : Java.Lang.Object
    {
        internal float ScaleX = 1, ScaleY = 1;
        public bool PostScale(float sx, float sy) { ScaleX *= sx; ScaleY *= sy; return true; }
    }

    public partial class Shader : Java.Lang.Object
    {
        public enum TileMode { Clamp, Repeat, Mirror }
    }

    public partial class LinearGradient : Shader
    {
        public LinearGradient(float x0, float y0, float x1, float y1, Color color0, Color color1, TileMode tile) { Colors = new[] { color0.ToArgb(), color1.ToArgb() }; }
        public LinearGradient(float x0, float y0, float x1, float y1, int[] colors, float[] positions, TileMode tile) { Colors = colors; }
        public int[] Colors { get; }
    }

    public partial class PathEffect : Java.Lang.Object { }

    public partial class DashPathEffect : PathEffect
    {
        public DashPathEffect(float[] intervals, float phase) { Intervals = intervals; }
        public float[] Intervals { get; }
    }

    public partial class PorterDuff : Java.Lang.Object
    {
        public enum Mode { Clear, Src, Dst, SrcOver, DstOver, SrcIn, DstIn, SrcOut, DstOut, SrcAtop, DstAtop, Xor, Darken, Lighten, Multiply, Screen, Add, Overlay }
    }

    public partial class SurfaceTexture : Java.Lang.Object { }
}

namespace Android.Views
{
    using Android.Graphics;

    /// <summary>
    /// A view that shows frames drawn off the UI thread. It has its surface once it is laid out (the
    /// window's layout pass when its activity is shown, or a Layout call): then it tells its listener
    /// the surface is available, and later sizes as changed. What the last posted frame showed is kept
    /// in ScreenBitmap.
    /// </summary>
    public partial class TextureView : View
    {
        SurfaceTexture surface;

        public TextureView(Context context) : base(context) { }
        protected TextureView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public ISurfaceTextureListener SurfaceTextureListener { get; set; }
        public bool IsAvailable => surface != null;
        /// <summary>The frame on screen (what the last UnlockCanvasAndPost showed).</summary>
        public Bitmap ScreenBitmap { get; private set; }
        Bitmap frame;

        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            base.OnSizeChanged(w, h, oldw, oldh);
            if (w <= 0 || h <= 0) return;
            if (surface == null)
            {
                surface = new SurfaceTexture();
                SurfaceTextureListener?.OnSurfaceTextureAvailable(surface, w, h);
            }
            else
                SurfaceTextureListener?.OnSurfaceTextureSizeChanged(surface, w, h);
        }

        /// <summary>A canvas for the next frame; null while there is no surface.</summary>
        public Canvas LockCanvas()
        {
            if (surface == null) return null;
            frame = Bitmap.CreateBitmap(Math.Max(1, Width), Math.Max(1, Height), Bitmap.Config.Argb8888);
            return new Canvas(frame);
        }

        public void UnlockCanvasAndPost(Canvas canvas)
        {
            if (canvas != null && canvas.Bitmap == frame) ScreenBitmap = frame;
            SurfaceTextureListener?.OnSurfaceTextureUpdated(surface);
        }

        public interface ISurfaceTextureListener : IJavaObject
        {
            void OnSurfaceTextureAvailable(SurfaceTexture surface, int width, int height);
            bool OnSurfaceTextureDestroyed(SurfaceTexture surface);
            void OnSurfaceTextureSizeChanged(SurfaceTexture surface, int width, int height);
            void OnSurfaceTextureUpdated(SurfaceTexture surface);
        }
    }

    /// <summary>Pinch detection: with the one-finger events delivered here no pinch is ever in progress.</summary>
    public partial class ScaleGestureDetector : Java.Lang.Object
    {
        readonly IOnScaleGestureListener listener;
        public ScaleGestureDetector(Context context, IOnScaleGestureListener listener) { this.listener = listener; }
        public bool IsInProgress { get; private set; }
        public float CurrentSpan { get; private set; }
        public float CurrentSpanX { get; private set; }
        public float CurrentSpanY { get; private set; }
        public float PreviousSpan { get; private set; }
        public float PreviousSpanX { get; private set; }
        public float PreviousSpanY { get; private set; }
        public float FocusX { get; private set; }
        public float FocusY { get; private set; }
        public float ScaleFactor => PreviousSpan > 0 ? CurrentSpan / PreviousSpan : 1;

        public bool OnTouchEvent(MotionEvent e)
        {
            if (e.PointerCount < 2) { IsInProgress = false; return false; }
            float x0 = e.GetX(0), y0 = e.GetY(0), x1 = e.GetX(1), y1 = e.GetY(1);
            PreviousSpanX = CurrentSpanX; PreviousSpanY = CurrentSpanY; PreviousSpan = CurrentSpan;
            CurrentSpanX = Math.Abs(x1 - x0); CurrentSpanY = Math.Abs(y1 - y0);
            CurrentSpan = (float)Math.Sqrt(CurrentSpanX * CurrentSpanX + CurrentSpanY * CurrentSpanY);
            FocusX = (x0 + x1) / 2; FocusY = (y0 + y1) / 2;
            if (!IsInProgress) { IsInProgress = listener.OnScaleBegin(this); return true; }
            listener.OnScale(this);
            return true;
        }

        public interface IOnScaleGestureListener : IJavaObject
        {
            bool OnScale(ScaleGestureDetector detector);
            bool OnScaleBegin(ScaleGestureDetector detector);
            void OnScaleEnd(ScaleGestureDetector detector);
        }

        public partial class SimpleOnScaleGestureListener : Java.Lang.Object, IOnScaleGestureListener
        {
            public virtual bool OnScale(ScaleGestureDetector detector) => false;
            public virtual bool OnScaleBegin(ScaleGestureDetector detector) => true;
            public virtual void OnScaleEnd(ScaleGestureDetector detector) { }
        }
    }
}

namespace Android.Views
{
    public partial class MotionEvent
    {
        /// <summary>Moves the event's (first) pointer to x, y.</summary>
        public void SetLocation(float x, float y) { xs[0] = x; ys[0] = y; }
    }
}

namespace Android.Views.Animations
{
    public enum RepeatMode { Restart = 1, Reverse = 2 }

    public partial class Animation
    {
        public int RepeatCount { get; set; }
        public RepeatMode RepeatMode { get; set; } = RepeatMode.Restart;
    }
}

namespace Android.Widget
{
    using Android.Views;

    public partial class ImageView
    {
        public Android.Graphics.Color? ColorFilter { get; private set; }
        public int ImageAlpha { get; private set; } = 255;
        public void SetColorFilter(Android.Graphics.Color color, Android.Graphics.PorterDuff.Mode mode) => ColorFilter = color;
        public void SetAlpha(int alpha) => ImageAlpha = alpha;
    }

    public partial class FrameLayout
    {
        public new partial class LayoutParams : ViewGroup.MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }
    }

    public partial class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
        public GravityFlags Gravity { get; private set; }
        public void SetGravity(GravityFlags gravity) => Gravity = gravity;

        public new partial class LayoutParams : ViewGroup.MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }
    }
}

namespace Java.Lang
{
    public partial class InterruptedException : Exception
    {
        public InterruptedException() { }
    }

    public partial class Thread
    {
        public string Name { get; set; }
        public int Priority { get; set; } = 5;
        public static void Yield() => System.Threading.Thread.Yield();
    }
}

namespace Android.Runtime
{
    /// <summary>Resource ids are the generated constants here; nothing to update.</summary>
    public static partial class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }
}
