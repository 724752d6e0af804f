namespace CalnoRen.CalbeNia.Plot.Wrappers
{
    using System.Drawing;
    using Android.Graphics;
    using Java.Lang;

    /// <summary>
    /// Extension methods for the <see cref="PenWrapper"/> class.
    /// </summary>
    internal static class PenWrapperExtensions
    {

        /// <summary>
        /// Returns a new instance of <see cref="Paint"/> that is initialized for the given <see cref="PenWrapper"/>.
        /// </summary>
        /// <param name="penWrapper"></param>
        /// <returns></returns>
        internal static Paint CreateAndroidPen(this PenWrapper penWrapper)
        {
            var paint = new Paint();
            paint.Color = new Android.Graphics.Color(penWrapper.Color.ToArgb());
            paint.StrokeWidth = penWrapper.LineWidth;
            paint.AntiAlias = penWrapper.AntiAlias;

            // A pen always strokes. Filled shapes need a different paint.
            paint.SetStyle(Paint.Style.Stroke);

            switch (penWrapper.DashStyle)
            {
                // set dash pattern depending on dash style.
                case PenWrapper.PenWrapperDashStyle.Custom:
                // A dash effect is applied only when a pattern is set. Without a pattern these
                // styles draw a solid line.
                case PenWrapper.PenWrapperDashStyle.Dash:
                case PenWrapper.PenWrapperDashStyle.DashDot:
                case PenWrapper.PenWrapperDashStyle.DashDotDot:
                case PenWrapper.PenWrapperDashStyle.Dot:
                    if (penWrapper.DashPattern != null)
                        paint.SetPathEffect(new DashPathEffect(penWrapper.DashPattern, 0));
                    break;
                case PenWrapper.PenWrapperDashStyle.Solid:
                default:
                    break;
            }

            return paint;
        }

    }

}
