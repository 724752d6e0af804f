using System.Linq;
using System.Drawing;
using CalnoRen.CalbeNia.Plot.Wrappers;

namespace CalnoRen.CalbeNia.Plot.CurveSettings
{
    /// <summary>
    /// Class containing curve settings.
    /// </summary>
    public static class CurveSettings 
    {
        #region Default Ints
        /// <summary>
		/// The line width to use when it's unable to detect from Canvas
		/// </summary>
        public static int DefaultLineWidth = 1;

        /// <summary>
        /// Default value for distance between peak and peak label.
        /// </summary>
        public static int PeakLabelOffsetY = 4;

        /// <summary>
        /// Default value for level line width.
        /// </summary>
        public static int LevelLineWidth = 15;

        /// <summary>
        /// Pen width for point symbol.
        /// </summary>
        public static int SymbolSize = 5;

        /// <summary>
        /// Symbol type for point symbol.
        /// </summary>
        public static int SymbolType = 0;

        /// <summary>
        /// Text of the labels marking the two boundary points of a selected peak.
        /// </summary>
        public static string PeakLabelAnchor = "Peak boundary";

        /// <summary>
        /// Default value for label outline width.
        /// </summary>
        public static int LabelOutLineLineWidth = 3;

        #endregion
        #region Default Bool
        /// <summary>
        /// Default state for peak label shadow effect.
        /// </summary>
        public static bool PeakLabelShadow = false;

        /// <summary>
        /// Default state for symbol is filled.
        /// </summary>
        public static bool SymbolIsFilled = true;

        /// <summary>
        /// Default state for displaying point symbols.
        /// </summary>
        public static bool ShowCurvePointSymbols = false;

        /// <summary>
        /// Default state for hide curve line.
        /// </summary>
        public static bool HideCurveLine = false;

        /// <summary>
        /// Default state for inverted axes.
        /// </summary>
        public static bool NoInvertedAxes = false;

        /// <summary>
        /// Default state for display plot window when peak finding.
        /// </summary>
        public static bool NoPlotWindow = false;

        /// <summary>
        /// Default state for autoscaling y-axis.
        /// </summary>
        public static bool AutoScaleY = true;

        /// <summary>
        /// Default state for autoscaling x-axis.
        /// </summary>
        public static bool AutoScaleX = false;

        /// <summary>
        /// Default state for switching x and y-axis.
        /// </summary>
        public static bool SwitchXYaxes = false;

        /// <summary>
        /// The display the legend when creating the snapshot image.
        /// </summary>
        public static bool SnapshotIncludeLegend = false;

        /// <summary>
        /// Default state for symbol fill.
        /// </summary>
        public static bool SymbolFill = true;

        /// <summary>
        /// Smart scaling of Multiple curve on different axes.
        /// </summary>
        public static bool SmartScaling = false;
        #endregion
        #region Defaults Colors

        /// <summary>
        /// Default font for curve title.
        /// </summary>
        public static FontWrapper TitleFont = new FontWrapper("Arial", 16, Color.Black);

        /// <summary>
        /// Default font for peak label.
        /// </summary>
        public static FontWrapper PeakLabelFont = new FontWrapper("Arial", 16, Color.White);


        /// <summary>
        /// Default curve pen.
        /// </summary>
        public static PenWrapper CurvePen = new PenWrapper(Color.Black, 1, true);

        /// <summary>
        /// Default level line pen.
        /// </summary>
        public static PenWrapper PenLevelLines = new PenWrapper(Color.FromArgb(150, 150, 150)) { DashStyle = PenWrapper.PenWrapperDashStyle.Solid, Color = Color.Black, LineWidth = 2 };
        /// <summary>
        /// Default filled polygon pen.
        /// </summary>
        public static PenWrapper FilledPolygonPen = new PenWrapper(Color.Black, 1, false);
        #endregion

        #region Defaults for new curve settings
        /// <summary>
        /// Default color for UI control.
        /// </summary>
        public static Color UIControlBackColor = Color.White;

        /// <summary>
        /// Color of the curve in case of limit failure that have no color specified
        /// </summary>
        public static Color LimitValueColor = Color.Red;

        /// <summary>
        /// Default color for peak label outline color.
        /// </summary>
        public static Color PeakLabelOutlineColor = Color.Black;

        /// <summary>
        /// Default color for peak label background color.
        /// </summary>
        public static Color PeakLabelBackColor = Color.Black;

        /// <summary>
        /// Default color for peak label front color.
        /// </summary>
        public static Color PeakLabelFrontColor = Color.White;

        /// <summary>
        /// Default front color for other marker label color.
        /// </summary>
        public static Color MarkerFrontColor = Color.White;

        /// <summary>
        /// Default color for curve to subtract background color.
        /// </summary>
        public static Color BlankCurveColor = Color.Gray;

        /// <summary>
        /// Default color for other marker label color.
        /// </summary>
        public static Color MarkerBackColor = Color.FromArgb(170, 50, 50, 50);

        /// <summary>
        /// Color for peak search window.
        /// </summary>
        public static Color PeakSearchWindowColor = Color.FromArgb(30, Color.SlateBlue);

        /// <summary>
        /// Default color for curve color.
        /// </summary>
        public static Color CurveBlue = Color.Blue;

        /// <summary>
        /// Default color for curve color.
        /// </summary>
        public static Color CurveRed = Color.Red;

        /// <summary>
        /// Default color for curve color.
        /// </summary>
        public static Color CurveGreen = Color.Green;

        /// <summary>
        /// Default color for curve color.
        /// </summary>
        public static Color CurveOrange = Color.Orange;

        /// <summary>
        /// Default color for curve color.
        /// </summary>
        public static Color CurvePurple = Color.Purple;

        /// <summary>
        /// Default color for curve color.
        /// </summary>
        public static Color CurveDarkBlue = Color.DarkBlue;

        /// <summary>
        /// Default color for curve color.
        /// </summary>
        public static Color CurveOrangeRed = Color.OrangeRed;

        /// <summary>
        /// Default color for curve color.
        /// </summary>
        public static Color CurveDarkKhaki = Color.DarkKhaki;

        /// <summary>
        /// Default color for curve color.
        /// </summary>
        public static Color CurveDarkOliveGreen = Color.DarkOliveGreen;

        /// <summary>
        /// Default color for curve color.
        /// </summary>
        public static Color CurveTeal = Color.Teal;

        /// <summary>
        /// Default color for curve color.
        /// </summary>
        public static Color CurveDarkOrchid = Color.DarkOrchid;

        /// <summary>
        /// Default color for curve color.
        /// </summary>
        public static Color CurveDeepSkyBlue = Color.DeepSkyBlue;

        /// <summary>
        /// Default color for curve color.
        /// </summary>
        public static Color CurveDarkSalmon = Color.DarkSalmon;

        /// <summary>
        /// Default color for curve color.
        /// </summary>
        public static Color CurveDarkSeaGreen = Color.DarkSeaGreen;

        /// <summary>
        /// Default color for curve color.
        /// </summary>
        public static Color CurveDeepPink = Color.DeepPink;

        /// <summary>
        /// Default color for curve color.
        /// </summary>
        public static Color CurveFirebrick = Color.Firebrick;

        /// <summary>
        /// Despite the name, this holds DimGray, not black.
        /// </summary>
        public static Color Black = Color.DimGray;
        #endregion
        #region Snapshot Saving
        /// <summary>
        /// Size of the snapshot of the curve
        /// </summary>
        public static Size SnapshotSize = new Size(800, 600);
        #endregion
    }
}
