/*
 * Turns a GradientWrapper's colors into an Android Paint that fills with a vertical linear
 * gradient spanning a given rectangle. The two overloads differ only in taking an integer or a
 * float rectangle, and their bodies match step for step. Every call builds a new Paint and shader,
 * so results are not shared between calls.
 */
namespace CalnoRen.CalbeNia.Plot.Wrappers
{
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using Android.Graphics;
    using Java.Lang;

    /// <summary>
    /// Extension methods for the <see cref="GradientWrapper"/> class.
    /// </summary>
    internal static class GradientWrapperExtensions
    {
        /// <summary>
        /// Returns the <see cref="Android.Graphics.Paint"/> instance that matches the current settings.
        /// </summary>
        /// <param name="rectangle"></param>
        /// <returns></returns>
        internal static Paint GetPaint(this GradientWrapper gradientWrapper, Rectangle rectangle)
        {
            Paint paint;
            // LinearGradient takes packed ARGB ints, so each System.Drawing color goes through
            // Android.Graphics.Color and is stored here as an int.
            List<int> colors = new List<int>();
            foreach (System.Drawing.Color c in gradientWrapper.Colors)
                colors.Add(new Android.Graphics.Color(c.ToArgb()));
            // Both ends use rectangle.Left, so the color changes only from Top to Bottom. Null
            // positions spread the colors evenly, and Mirror reflects the gradient beyond the
            // rectangle.
            Shader gradient = new LinearGradient(rectangle.Left, rectangle.Top, rectangle.Left, rectangle.Bottom, colors.ToArray(), null, Shader.TileMode.Mirror);
            paint = new Paint();
            paint.SetShader(gradient);
            paint.SetStyle(Paint.Style.Fill);
            paint.StrokeWidth = 1;
            paint.AntiAlias = false;
            return paint;
        }

        /// <summary>
        /// Returns the <see cref="Android.Graphics.Paint"/> instance that matches the current settings.
        /// </summary>
        /// <param name="rectangle"></param>
        /// <returns></returns>
        internal static Paint GetPaint(this GradientWrapper gradientWrapper, RectangleF rectangle)
        {
            Paint paint;
            List<int> colors = new List<int>();
            foreach (System.Drawing.Color c in gradientWrapper.Colors)
                colors.Add(new Android.Graphics.Color(c.ToArgb()));
            // This builds the same vertical gradient, with the float edges passed on unrounded.
            Shader gradient = new LinearGradient(rectangle.Left, rectangle.Top, rectangle.Left, rectangle.Bottom, colors.ToArray(), null, Shader.TileMode.Mirror);
            paint = new Paint();
            paint.SetShader(gradient);
            paint.SetStyle(Paint.Style.Fill);
            paint.StrokeWidth = 1;
            paint.AntiAlias = false;
            return paint;
        }

    }

}
