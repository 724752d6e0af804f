/*
 * Holds a bounding rectangle and an array of colours for a gradient, exposing the array's first
 * and last entries as its end colours.
 */
namespace CalnoRen.CalbeNia.Plot.Wrappers
{
    using System.Drawing;

    public class GradientWrapper
    {
        private Rectangle rectangle;
        private Color[] colors;
        
        public GradientWrapper(Color[] colors)
        {
            // new Rectangle() is zero-sized at the origin until Rectangle is assigned.
            Rectangle = new Rectangle();
            Colors = colors;
        }

        public GradientWrapper(Rectangle rectangle, Color[] colors)
        {
            Rectangle = rectangle;
            Colors = colors;
        }

        public Rectangle Rectangle
        {
            get
            {
                return rectangle;
            }
            set
            {
                rectangle = value;
            }
        }

        public Color[] Colors
        {
            get
            {
                return colors;
            }
            set
            {
                // The array is kept by reference, so a one-colour array makes Color1 and Color2
                // equal and an empty array makes both throw.
                colors = value;
            }
        }
    
        /// <summary>The colour the gradient starts with.</summary>
        public Color Color1 => colors[0];

        /// <summary>The colour the gradient ends with.</summary>
        public Color Color2 => colors[colors.Length - 1];
    }
}
