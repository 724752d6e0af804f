namespace CalnoRen.CalbeNia.Plot.UIAdapter
{
    using CalnoRen.Plottables;
    using System.Collections.Generic;
    using System.Drawing;

    /// <summary>
    /// Represents an interface between the <see cref="CurvesGenerator"/> and the UI class.
    /// </summary>
    public interface ICurvesGeneratorUIAdapter
    {
        /// <summary>
        /// Gets a value indicating whether this adapter overrides the panning and/or scaling of the <see cref="CurvesGenerator{T}"/> instance.
        /// </summary>
        bool OverridesCurvesGeneratorScalingAndOrPanning
        {
            get;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the panning is currently active.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is panning; otherwise, <c>false</c>.
        /// </value>
        bool IsPanning
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the curve pan left offset.
        /// </summary>
        /// <value>
        /// The curve pan left offset.
        /// </value>
        int CurvePanOffsetLeft
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the curve pan top offset.
        /// </summary>
        /// <value>
        /// The curve pan top offset.
        /// </value>
        int CurvePanOffsetTop
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the scaling is currently active.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is scaling; otherwise, <c>false</c>.
        /// </value>
        bool IsScaling
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the x axis bottom scale factor.
        /// </summary>
        double XAxisBottomScaleFactor
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the y axis left scale factor.
        /// </summary>
        double YAxisLeftScaleFactor
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the scale location.
        /// </summary>
        /// <value>
        /// The scale location.
        /// </value>
        PointF ScaleLocation
        {
            get;
            set;
        }

        /// <summary>
        /// Draws a symbol with the given <see cref="Symbol"/> <see cref="CurveColors"/> at the given <see cref="PointF"/>.
        /// </summary>
        void DrawSymbol(PointF start, CalnoRen.Plottables.VisualSettings.Symbol symbol, CurveSettings.CurveColors color);

        /// <summary>
        /// Draws the lines.
        /// </summary>
        void DrawLines(List<PointF> points, CurveSettings.CurveColors color);

        /// <summary>
        /// Draws the ellipse.
        /// </summary>
        void DrawEllipse(RectangleF rectangle, CurveSettings.CurveColors color, bool fill = false);

        /// <summary>
        /// Draws the line.
        /// </summary>
        void DrawLineCurvesCanvas(PointF start, PointF end, CurveSettings.CurvePens curvePen, CurveSettings.PlotPens plotPen = CurveSettings.PlotPens.None);

        /// <summary>
        /// Draws the line.
        /// </summary>
        /// <param name="start">The start.</param>
        /// <param name="end">The end.</param>
        /// <param name="color">The color.</param>
        /// <param name="dotted">if set to <c>true</c> [dotted].</param>
        void DrawLineCurvesCanvas(PointF start, PointF end, CurveSettings.CurveColors color, bool dotted = false);

        /// <summary>
        /// Draws the lines.
        /// </summary>
        void DrawLinesCurvesCanvas(List<PointF> points, CurveSettings.CurveColors color);

        /// <summary>
        /// Draws the rectangle.
        /// </summary>
        void DrawRectangleCurvesCanvas(RectangleF rectangle, CurveSettings.CurveColors color1, CurveSettings.PlotColors color2 = CurveSettings.PlotColors.None, bool fill = false);

        /// <summary>
        /// Draws the ellipse.
        /// </summary>
        void DrawEllipseCurvesCanvas(RectangleF rectangle, CurveSettings.CurveColors color1, CurveSettings.PlotColors color2 = CurveSettings.PlotColors.None, bool fill = false);

        /// <summary>
        /// Draws the polygon curves canvas.
        /// </summary>
        /// <param name="points">The points to draw between.</param>
        /// <param name="fillColor1">The fill color.</param>
        /// <param name="fillColor2"></param>
        /// <param name="fill">if set to <c>true</c> draws a shape.</param>
        void DrawPolygonCurvesCanvas(List<PointF> points, CurveSettings.CurveColors fillColor1, CurveSettings.PlotColors fillColor2 = CurveSettings.PlotColors.None, bool fill = false);

        /// <summary>
        /// Draws the string without clearing the canvas.
        /// </summary>
        void DrawStringCurvesCanvas(string s, PointF point, CurveSettings.CurveFonts curveFont, CurveSettings.PlotFonts plotFont = CurveSettings.PlotFonts.None);

        /// <summary>
        /// Measures the specified string.
        /// </summary>
        Size MeasureString(string s, CurveSettings.CurveFonts curveFont, CurveSettings.PlotFonts plotFont = CurveSettings.PlotFonts.None);

        /// <summary>
        /// Redraws this whole plot.
        /// </summary>
         void RedrawPlot();
    }
}
