/*
 * Carries the settings for drawing a line (colour, integer width, dash cap, dash style, optional
 * dash pattern and anti-aliasing) as plain read-write properties with no validation. Every
 * constructor sets a flat cap, a solid style and a null pattern; only the three-argument one
 * assigns AntiAlias.
 */
namespace CalnoRen.CalbeNia.Plot.Wrappers
{
    using System.Drawing;

    public class PenWrapper
    {
        private Color color;
        private int lineWidth;
        private PenWrapperDashCap dashCap;
        private PenWrapperDashStyle dashStyle;
        private float[] dashPattern;
        /// <summary>
        /// Stays at the bool default of false when either of the first two constructors is used,
        /// since neither assigns it.
        /// </summary>
        private bool antiAlias;

        public enum PenWrapperDashCap
        {
            Flat,
            Round,
            Triangle,
        }

        public enum PenWrapperDashStyle
        {
            Custom,
            Dash,
            DashDot,
            DashDotDot,
            Dot,
            Solid,
        }

        /// <summary>
        /// Yields a black, one-wide, solid pen with flat caps, no pattern and no anti-aliasing.
        /// </summary>
        public PenWrapper()
        {
            Color = Color.Black;
            LineWidth = 1;
            DashCap = PenWrapperDashCap.Flat;
            DashStyle = PenWrapperDashStyle.Solid;
            DashPattern = null;
        }

        public PenWrapper(Color color)
        {
            Color = color;
            LineWidth = 1;
            DashCap = PenWrapperDashCap.Flat;
            DashStyle = PenWrapperDashStyle.Solid;
            DashPattern = null;
        }

        
        /// <summary>
        /// Because antiAlias is optional, PenWrapper(Color.Red, 2) builds a two-wide solid red pen
        /// with anti-aliasing off.
        /// </summary>
        public PenWrapper(Color color, int lineWidth, bool antiAlias = false)
        {
            Color = color;
            LineWidth = lineWidth;
            DashCap = PenWrapperDashCap.Flat;
            DashStyle = PenWrapperDashStyle.Solid;
            DashPattern = null;
            AntiAlias = antiAlias;
        }

        public Color Color
        {
            get
            {
                return color;
            }
            set
            {
                color = value;
            }
        }

        public int LineWidth
        {
            get
            {
                return lineWidth;
            }
            set
            {
                // Any int is stored as given, including zero or negative widths.
                lineWidth = value;
            }
        }

        public PenWrapperDashCap DashCap
        {
            get
            {
                return dashCap;
            }
            set
            {
                dashCap = value;
            }
        }

        public PenWrapperDashStyle DashStyle
        {
            get
            {
                return dashStyle;
            }
            set
            {
                dashStyle = value;
            }
        }

        public float[] DashPattern
        {
            get
            {
                return dashPattern;
            }
            set
            {
                // The array reference is stored unchanged, and nothing links it to DashStyle.
                dashPattern = value;
            }
        }

        public bool AntiAlias
        {
            get
            {
                return antiAlias;
            }
            set
            {
                antiAlias = value;
            }
        }
    }
}
