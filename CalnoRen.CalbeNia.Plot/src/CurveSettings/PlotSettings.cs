using System.Drawing;
using CalnoRen.CalbeNia.Plot.Wrappers;

namespace CalnoRen.CalbeNia.Plot.CurveSettings
{
    #region Default Values
    /// <summary>
    /// Class containing plot settings.
    /// </summary>
    public static class PlotSettings
    {
        /// <summary>
        /// Default value for distance between top axis and top of plot.
        /// </summary>
        public static int TopAxisOffset = 50;

        /// <summary>
        /// Default value for distance between bottom axis and bottom of plot.
        /// </summary>
        public static int BottomAxisOffset = 80;

        /// <summary>
        /// Default value for distance between left axis and left of plot.
        /// </summary>
        public static int LeftAxisOffset = 90;

        /// <summary>
        /// Default value for distance between right axis and right of plot.
        /// </summary>
        public static int RightAxisOffset = 40;

        /// <summary>
        /// Default value for length of major ticker.
        /// </summary>
        public static int MajorTickerLineLength = 5;

        /// <summary>
        /// Default value for length of minor ticker.
        /// </summary>
        public static int MinorTickerLineLength = 3;

        /// <summary>
        /// Default value for distance of axis value labels and respective axis).
        /// </summary>
        public static int AxisValuesLabelsOffset = 4;

        /// <summary>
        /// Default value for distance of left axis labels and respective axis).
        /// </summary>
        public static int LeftAxisUnitLabelOffset = 50;

        /// <summary>
        /// Default value for distance of bottom axis labels and respective axis).
        /// </summary>
        public static int BottomAxisUnitLabelOffset = 15;

        /// <summary>
        /// Default state of background gradient.
        /// </summary>
        public static bool ShowGradientBackground = true;

        /// <summary>
        /// Default state of showing the grid.
        /// </summary>
        public static bool ShowGrid = true;

        /// <summary>
        /// Default state of show origins.
        /// </summary>
        public static bool ShowOrigins = false;

        /// <summary>
        /// Default state of allow inverted axes.
        /// </summary>
        public static bool AllowInvertedAxes = true;

        /// <summary>
        /// Default state of invert axis if X=I.
        /// </summary>
        public static bool InvertAxesWhenPlottingIvsE = false;
        #endregion


        #region Default Colors

        /// <summary>
        /// Default font.
        /// </summary>
        public static FontWrapper DefaultFont = new FontWrapper("Arial", 16, Color.Black);

        /// <summary>
        /// axisLabelsFont font.
        /// </summary>
        public static FontWrapper AxisLabelsFont = new FontWrapper("Arial", 16, Color.DimGray) { Bold = true };

        /// <summary>
        /// axisLabelsFontActive font.
        /// </summary>
        public static FontWrapper AxisLabelsFontActive = new FontWrapper("Arial", 16, Color.Black) { Bold = true };

        /// <summary>
        /// axisValuesFont font.
        /// </summary>
        public static FontWrapper AxisValuesFont = new FontWrapper("Arial", 12, Color.Black);

        /// <summary>
        /// Default pen.
        /// </summary>
        public static PenWrapper DefaultPen = new PenWrapper(Color.Black);

        /// <summary>
        /// Zoombox pen.
        /// </summary>
        public static PenWrapper PenZoomBox = new PenWrapper(Color.Black) { DashStyle = PenWrapper.PenWrapperDashStyle.Dot, DashCap = PenWrapper.PenWrapperDashCap.Round, DashPattern = new float[] { 1, 1 } };

        /// <summary>
        /// Selection line pen.
        /// </summary>
        public static PenWrapper PenSelectionLine = new PenWrapper(Color.FromArgb(50, 50, 50)) { DashStyle = PenWrapper.PenWrapperDashStyle.Dot, DashPattern = new float[] { 1, 2 }};

        /// <summary>
        /// Grid line pen.
        /// </summary>
        public static PenWrapper PenGridLine = new PenWrapper(Color.FromArgb(150, 150, 150)) { DashStyle = PenWrapper.PenWrapperDashStyle.Dash, DashPattern = new float[] { 2, 2 } };

        /// <summary>
        /// Grid line pen for secondary axis.
        /// </summary>
        public static PenWrapper PenGridLineSecondaryAxis = new PenWrapper(Color.FromArgb(150, 150, 150)) { DashStyle = PenWrapper.PenWrapperDashStyle.DashDot, DashPattern = new float[] { 2, 5, 1, 5 } };

        /// <summary>
        /// Ticker line pen.
        /// </summary>
        public static PenWrapper PenTickerLine = new PenWrapper(Color.Black);


        /// <summary>
        /// Default color.
        /// </summary>
        public static Color DefaultColor = Color.Black;

        /// <summary>
        /// Default background color.
        /// </summary>
        public static Color BackgroundColor = Color.Black;

        /// <summary>
        /// ActiveAxisLabelColor.
        /// </summary>
        public static Color ActiveAxisLabelColor = Color.Black;

        /// <summary>
        /// InActiveAxisLabelColor.
        /// </summary>
        public static Color InActiveAxisLabelColor = Color.Gray;

        /// <summary>
        /// Warning color.
        /// </summary>
        public static Color WarningColor = Color.Red;

        /// <summary>
        /// Color of origins.
        /// </summary>
        public static Color ShowOriginsColor = Color.SteelBlue;

        /// <summary>
        /// Grid line color.
        /// </summary>
        public static Color GridLineColor = Color.FromArgb(150, 150, 150);

        /// <summary>
        /// Background gradient color 1.
        /// </summary>
        public static Color GradientColor1 = Color.White;

        /// <summary>
        /// Background gradient color 2.
        /// </summary>
        public static Color GradientColor2 = Color.FromArgb(250, 250, 250);

        /// <summary>
        /// Default background gradient pen.
        /// </summary>
        public static GradientWrapper PenBackgroundGradient = new GradientWrapper(new Color[] { GradientColor2, GradientColor1 });
        #endregion
    }
}
