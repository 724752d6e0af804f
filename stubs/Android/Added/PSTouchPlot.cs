// Stands in for the Android members that PSTouch's plot and analysis screens call:
// LinearLayout gravity, colour filters on image views and the GradientDrawable border of the
// curve icons. State is kept so the host can read it; nothing is drawn.
namespace Android.Graphics
{
    public partial class ColorFilter : Java.Lang.Object { }

    public partial class LightingColorFilter : ColorFilter
    {
        public int Mul { get; }
        public int Add { get; }
        public LightingColorFilter(int mul, int add) { Mul = mul; Add = add; }
    }
}

namespace Android.Graphics.Drawables
{
    public partial class GradientDrawable : Drawable
    {
        public int Color { get; private set; }
        public float CornerRadius { get; private set; }
        public int StrokeWidth { get; private set; }
        public int StrokeColor { get; private set; }
        public void SetColor(int argb) => Color = argb;
        public void SetCornerRadius(float radius) => CornerRadius = radius;
        public void SetStroke(int width, Android.Graphics.Color color) { StrokeWidth = width; StrokeColor = color; }
    }
}

namespace Android.Widget
{
    using Android.Views;

    public partial class LinearLayout
    {
        public GravityFlags Gravity { get; private set; }
        public void SetGravity(GravityFlags gravity) => Gravity = gravity;
    }

    public partial class ImageView
    {
        public Android.Graphics.ColorFilter AppliedColorFilter { get; private set; }
        public void SetColorFilter(Android.Graphics.ColorFilter filter) => AppliedColorFilter = filter;
        public void ClearColorFilter() { AppliedColorFilter = null; ColorFilter = null; }
    }
}
