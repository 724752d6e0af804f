/*
 * Draws the frame of a plot (background gradient, axes, tickers, grid, axis values and names,
 * origin lines) through the primitives of the UI adapter it is given, and turns that adapter's
 * mouse events into panning and zooming. Mouse down stores the button and start point, each move
 * or wheel event changes the Min2/Max2 of the bottom axis and the selected Y axis, and every
 * change ends in DrawPlot(true). The view of each Method is kept in a static weak table:
 * SavePlotPositionToMethod writes it, and SetMethod reads it back when the same method object is
 * set again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.CompilerServices;
using CalnoRen.Plottables;
using CalnoRen.Units;
using CalnoRen.CalbeNia.Events.Wrappers;
using CalnoRen.CalbeNia.Plot.CurveSettings;
using CalnoRen.CalbeNia.Plot.UIAdapter;

namespace CalnoRen.CalbeNia.Plot
{
    /// <summary>
    /// The plot engine: it holds the four axes and the method, draws the plot frame (background,
    /// axes, tickers, grid, values and axis names) through the UI adapter's primitives, turns the
    /// adapter's mouse events into panning and zooming, and tells listeners when it is busy,
    /// resized or given another method.
    /// </summary>
    public class PlotGenerator<T, U> : IPlotGenerator, IDisposable where T : PlotGeneratorUIAdapterBase<U> where U : IPlotGenerator
    {
        /// <summary>The axis positions last set by an autoscale, per method (Min2/Max2 of the four axes).</summary>
        private static readonly ConditionalWeakTable<Method, double[]> PlotPositions = new ConditionalWeakTable<Method, double[]>();

        /// <summary>
        /// The adapter's four mouse events are hooked here, so pan and zoom work from construction
        /// on.
        /// </summary>
        public PlotGenerator(T uIAdapter, bool touchScreenMode = false)
        {
            this.UIAdapter = uIAdapter;
            this.TouchScreenMode = touchScreenMode;

            // All four axes start ascending from 0 to 1, with volts on the X axes and microamperes
            // on the Y axes, until SetMethod supplies the method's default units.
            this.XAxisBottom = new Axis(new Volt(), CurveDirection.Ascending, 0, 1, Axis.enumAxisOrientation.Bottom, true);
            this.XAxisTop = new Axis(new Volt(), CurveDirection.Ascending, 0, 1, Axis.enumAxisOrientation.Top, true);
            this.YAxisLeft = new Axis(new MicroAmpere(), CurveDirection.Ascending, 0, 1, Axis.enumAxisOrientation.Left, true);
            this.YAxisRight = new Axis(new MicroAmpere(), CurveDirection.Ascending, 0, 1, Axis.enumAxisOrientation.Right, true);
            // Pan and zoom always move XAxisBottom, but the Y axis they move is YAxisSelected, so
            // pointing it at YAxisRight moves the right axis instead of the left.
            this.XAxisSelected = this.XAxisBottom;
            this.YAxisSelected = this.YAxisLeft;
            // Both start from the global PlotSettings; after this they change only through
            // SetShowGrid and SetShowOrigins.
            this.ShowGrid = PlotSettings.ShowGrid;
            this.ShowOrigins = PlotSettings.ShowOrigins;

            uIAdapter.MouseDown += e => this.OnMouseDown(e);
            uIAdapter.MouseMove += e => this.OnMouseMove(e);
            uIAdapter.MouseUp += e => this.OnMouseUp(e);
            uIAdapter.MouseWheel += e => this.OnMouseWheel(e);
        }

        /// <summary>The adapter that draws this plot.</summary>
        public T UIAdapter { get; }

        /// <summary>The method of the data shown.</summary>
        public Method Method { get; private set; }

        /// <summary>
        /// With this set, every mouse move pans, whether or not a button is down.
        /// </summary>
        protected bool TouchScreenMode;
        /// <summary>
        /// Set on mouse down and cleared on mouse up; only MouseIsDownRight drives panning in this
        /// class.
        /// </summary>
        protected bool MouseIsDownLeft;
        protected bool MouseIsDownRight;
        /// <summary>Where the last drag step started, in plot (DIP) coordinates.</summary>
        protected Point PointDragStart;

        public Axis XAxisTop { get; set; }
        public Axis XAxisBottom { get; set; }
        public Axis YAxisLeft { get; set; }
        public Axis YAxisRight { get; set; }
        public Axis XAxisSelected { get; set; }
        public Axis YAxisSelected { get; set; }
        public bool HideXAxisTexts { get; set; }
        public bool HideYAxisTexts { get; set; }
        public bool HideXAxisValues { get; set; }
        public bool HideYAxisValues { get; set; }
        public bool DrawSecondaryXAxis { get; set; }
        public bool DrawSecondaryYAxis { get; set; }
        public bool SwitchXYAxes { get; set; }
        public bool ShowGrid { get; private set; }
        public bool ShowOrigins { get; private set; }

        public delegate void EventPlotGenerator();

        /// <summary>Fires when a touch or mouse action starts working on the plot.</summary>
        public event EventPlotGenerator Busy;
        /// <summary>Fires when that action is done.</summary>
        public event EventPlotGenerator NotBusy;
        /// <summary>Fires after the plot was redrawn for a new size.</summary>
        public event EventPlotGenerator Resize;
        /// <summary>Fires when another method is set.</summary>
        public event EventPlotGenerator MethodChanged;

        public void OnBusy() { this.Busy?.Invoke(); }
        public void OnNotBusy() { this.NotBusy?.Invoke(); }
        public void OnResize() { this.Resize?.Invoke(); }

        public virtual void Dispose()
        {
            // The adapter passed to the constructor is disposed with the generator, so it must not
            // be shared with another live plot.
            this.UIAdapter.Dispose();
        }

        /// <summary>
        /// Sets the method of the data: the bottom and left axes take its default units and the
        /// position last saved for it, if any.
        /// </summary>
        public virtual void SetMethod(Method method, bool redraw = true)
        {
            // The old method's handler is removed first, so a replaced method no longer calls into
            // this generator.
            if (this.Method != null)
                this.Method.PropertyChanged -= this.Method_PropertyChanged;
            this.Method = method;
            if (method != null)
            {
                method.PropertyChanged += this.Method_PropertyChanged;
                // Null default units leave the current unit of the axis unchanged.
                if (method.DefaultXUnit != null) this.XAxisBottom.Unit2 = method.DefaultXUnit;
                if (method.DefaultYUnit != null) this.YAxisLeft.Unit2 = method.DefaultYUnit;
                // The indices must match the array order written in SavePlotPositionToMethod:
                // bottom, left, top, right, each as min then max.
                if (PlotPositions.TryGetValue(method, out double[] p))
                {
                    this.XAxisBottom.SetAxisValues(p[0], p[1]);
                    this.YAxisLeft.SetAxisValues(p[2], p[3]);
                    this.XAxisTop.SetAxisValues(p[4], p[5]);
                    this.YAxisRight.SetAxisValues(p[6], p[7]);
                }
            }
            // Fires even when the new method is null.
            this.MethodChanged?.Invoke();
            if (redraw)
                this.DrawPlot(true);
        }

        internal virtual void Method_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        }

        /// <summary>Stores the current axis positions for the method, so setting it again shows the same view.</summary>
        protected void SavePlotPositionToMethod()
        {
            if (this.Method == null) return;
            // The table holds its key weakly, so an entry goes away with its Method object and
            // never keeps it alive.
            PlotPositions.AddOrUpdate(this.Method, new[] { XAxisBottom.Min2, XAxisBottom.Max2, YAxisLeft.Min2, YAxisLeft.Max2, XAxisTop.Min2, XAxisTop.Max2, YAxisRight.Min2, YAxisRight.Max2 });
        }

        public virtual void Redraw()
        {
            this.DrawPlot(true);
        }

        public virtual void SetShowOrigins(bool showOrigins, bool redraw = true)
        {
            this.ShowOrigins = showOrigins;
            if (redraw) this.DrawPlot(true);
        }

        public virtual void SetShowGrid(bool showGrid, bool redraw = true)
        {
            this.ShowGrid = showGrid;
            if (redraw) this.DrawPlot(true);
        }

        /// <summary>
        /// These go through CurveColorUsage's static members, so the pool of colors is shared with
        /// every other user of that type.
        /// </summary>
        protected CurveColors GetNextColor() { return CurveColorUsage.GetNextColor(); }
        protected void ReclaimColor(CurveColors color) { CurveColorUsage.ReleaseColor(color); }
        protected void ResetColors() { CurveColorUsage.ResetColors(); }

        #region Drawing

        /// <summary>
        /// Draws the frame of the plot on a cleared canvas: background, grid, tickers with their
        /// values, the axes and their names. With render the canvas is shown at once.
        /// </summary>
        public void DrawPlot(bool render)
        {
            // The grid rectangle runs from (left, top) to (right, bottom) in canvas pixels; for
            // example, width 500 with offsets of 60 and 20 gives left 60 and right 480.
            int left = this.UIAdapter.LeftAxisOffset, top = this.UIAdapter.TopAxisOffset;
            int right = this.UIAdapter.Width - this.UIAdapter.RightAxisOffset;
            int bottom = this.UIAdapter.Height - this.UIAdapter.BottomAxisOffset;

            this.UIAdapter.ClearCanvas();
            // A gradient is drawn only when the grid rectangle has a positive size; a canvas
            // smaller than its offsets gets none.
            if (PlotSettings.ShowGradientBackground && right > left && bottom > top)
                this.UIAdapter.DrawGradient(new RectangleF(left, top, right - left, bottom - top), PlotGradients.BackgroundGradient);

            // A positive ticker length points down from the bottom axis; the top axis gets the
            // negated length, so its tickers point up.
            this.DrawHorizontalAxis(this.XAxisBottom, bottom, PlotSettings.MajorTickerLineLength, this.ShowGrid);
            // Grid lines come only from the bottom and left axes, since the secondary axes are
            // always drawn with grid off.
            if (this.DrawSecondaryXAxis)
                this.DrawHorizontalAxis(this.XAxisTop, top, -PlotSettings.MajorTickerLineLength, false);
            // The left axis gets a negative length, so its tickers point left, out of the grid.
            this.DrawVerticalAxis(this.YAxisLeft, left, -PlotSettings.MajorTickerLineLength, this.ShowGrid);
            if (this.DrawSecondaryYAxis)
                this.DrawVerticalAxis(this.YAxisRight, right, PlotSettings.MajorTickerLineLength, false);

            // Origin lines are placed by the bottom and left axes and drawn only when zero lies
            // inside the grid rectangle.
            if (this.ShowOrigins)
            {
                PointF o = this.ToScreen(0, 0, this.XAxisBottom, this.YAxisLeft);
                // For example, a bottom axis from -1 to 1 puts a vertical origin line in the
                // middle of the grid, while one from 2 to 5 draws none.
                if (o.X >= left && o.X <= right)
                    this.UIAdapter.DrawLine(new PointF(o.X, top), new PointF(o.X, bottom), PlotColors.ShowOriginsColor);
                if (o.Y >= top && o.Y <= bottom)
                    this.UIAdapter.DrawLine(new PointF(left, o.Y), new PointF(right, o.Y), PlotColors.ShowOriginsColor);
            }

            if (render)
                this.UIAdapter.RenderCanvas();
        }

        private PointF ToScreen(double x, double y, Axis xAxis, Axis yAxis)
        {
            return PlotGeneratorUtils.ConvertAxisValuesToScreenCoordinates(x, y, xAxis, yAxis, this.UIAdapter.Size, this.UIAdapter.LeftAxisOffset, this.UIAdapter.RightAxisOffset, this.UIAdapter.TopAxisOffset, this.UIAdapter.BottomAxisOffset);
        }

        private void DrawHorizontalAxis(Axis axis, int y, int tickLength, bool grid)
        {
            int left = this.UIAdapter.LeftAxisOffset, right = this.UIAdapter.Width - this.UIAdapter.RightAxisOffset;
            this.UIAdapter.DrawLine(new PointF(left, y), new PointF(right, y), PlotPens.Default);
            foreach (double v in TickValues(axis))
            {
                float x = this.ToScreen(v, 0, axis, this.YAxisLeft).X;
                if (grid)
                    this.UIAdapter.DrawLine(new PointF(x, this.UIAdapter.TopAxisOffset), new PointF(x, this.UIAdapter.Height - this.UIAdapter.BottomAxisOffset), PlotPens.PenGridLine);
                this.UIAdapter.DrawLine(new PointF(x, y), new PointF(x, y + tickLength), PlotPens.PenTickerLine);
                if (!this.HideXAxisValues)
                {
                    string s = axis.Format2(v);
                    Size size = this.UIAdapter.MeasureString(s, PlotFonts.AxisValuesFont);
                    // On the bottom axis the value goes one offset plus one text height below the
                    // ticker end; on the top axis it goes one offset above it.
                    float ty = tickLength > 0 ? y + tickLength + PlotSettings.AxisValuesLabelsOffset + size.Height : y + tickLength - PlotSettings.AxisValuesLabelsOffset;
                    this.UIAdapter.DrawString(s, new PointF(x - size.Width / 2f, ty), PlotFonts.AxisValuesFont);
                }
            }
            if (!this.HideXAxisTexts)
            {
                string label = axis.Label;
                Size size = this.UIAdapter.MeasureString(label, PlotFonts.AxisLabelsFont);
                // The axis name is centred between the grid's left and right edges and drawn with
                // the active font when it belongs to XAxisSelected.
                float ty = tickLength > 0 ? y + PlotSettings.BottomAxisUnitLabelOffset + 2 * size.Height : y - 2 * size.Height;
                this.UIAdapter.DrawString(label, new PointF((left + right - size.Width) / 2f, ty), axis == this.XAxisSelected ? PlotFonts.AxisLabelsFontActive : PlotFonts.AxisLabelsFont);
            }
        }

        private void DrawVerticalAxis(Axis axis, int x, int tickLength, bool grid)
        {
            int top = this.UIAdapter.TopAxisOffset, bottom = this.UIAdapter.Height - this.UIAdapter.BottomAxisOffset;
            this.UIAdapter.DrawLine(new PointF(x, top), new PointF(x, bottom), PlotPens.Default);
            foreach (double v in TickValues(axis))
            {
                // Only the Y part of the converted point is used, so passing XAxisBottom just
                // fills the call.
                float y = this.ToScreen(0, v, this.XAxisBottom, axis).Y;
                if (grid)
                    this.UIAdapter.DrawLine(new PointF(this.UIAdapter.LeftAxisOffset, y), new PointF(this.UIAdapter.Width - this.UIAdapter.RightAxisOffset, y), axis == this.YAxisLeft ? PlotPens.PenGridLine : PlotPens.PenGridLineSecondaryAxis);
                this.UIAdapter.DrawLine(new PointF(x, y), new PointF(x + tickLength, y), PlotPens.PenTickerLine);
                if (!this.HideYAxisValues)
                {
                    string s = axis.Format2(v);
                    Size size = this.UIAdapter.MeasureString(s, PlotFonts.AxisValuesFont);
                    // On the left axis the value ends one offset left of the ticker end, so values
                    // line up to the right; on the right axis they start one offset beyond it.
                    float tx = tickLength < 0 ? x + tickLength - PlotSettings.AxisValuesLabelsOffset - size.Width : x + tickLength + PlotSettings.AxisValuesLabelsOffset;
                    this.UIAdapter.DrawString(s, new PointF(tx, y + size.Height / 2f), PlotFonts.AxisValuesFont);
                }
            }
            if (!this.HideYAxisTexts)
            {
                // The axis name is written along the axis: the canvas is turned a quarter for it.
                string label = axis.Label;
                Size size = this.UIAdapter.MeasureString(label, PlotFonts.AxisLabelsFont);
                float along = (top + bottom + size.Width) / 2f;
                // On the left the result never drops below one text height. On the right x equals
                // Width minus RightAxisOffset, so the name sits one text height in from the
                // canvas's right edge.
                float across = tickLength < 0 ? Math.Max(size.Height, x - PlotSettings.LeftAxisUnitLabelOffset) : x + this.UIAdapter.RightAxisOffset - size.Height;
                // The turn back by +90 below must follow the DrawString call, or everything drawn
                // later would stay rotated.
                this.UIAdapter.RotateCanvas(-90);
                this.UIAdapter.DrawString(label, new PointF(-along, across), axis == this.YAxisSelected ? PlotFonts.AxisLabelsFontActive : PlotFonts.AxisLabelsFont);
                this.UIAdapter.RotateCanvas(90);
            }
        }

        /// <summary>
        /// Values for the tickers of an axis: multiples of a step of 1, 2 or 5 times a power of
        /// ten that gives about five to ten tickers between Min2 and Max2.
        /// </summary>
        private static List<double> TickValues(Axis axis)
        {
            var values = new List<double>();
            double min = axis.Min2, max = axis.Max2, span = max - min;
            // An empty, inverted, NaN or infinite span yields no tickers.
            if (!(span > 0) || double.IsInfinity(span))
                return values;
            // For example, span 1 gives step 1, and 1 / 1 < 2 cuts it to 0.2, so 0 to 1 gets the
            // tickers 0, 0.2, ..., 1. Span 37 gives step 10, cut to 5, so 0 to 37 gets 0, 5, ...,
            // 35.
            double step = Math.Pow(10, Math.Floor(Math.Log10(span)));
            if (span / step < 2) step /= 5;
            else if (span / step < 5) step /= 2;
            // The first ticker is the first multiple of step at or above min; the tiny tolerance
            // keeps the last one when repeated addition overshoots max by rounding.
            for (double v = Math.Ceiling(min / step) * step; v <= max + step * 1e-9; v += step)
                values.Add(Math.Abs(v) < step * 1e-9 ? 0 : v);
            return values;
        }

        #endregion

        #region Mouse

        internal virtual void OnMouseDown(CustomMouseEventArgs e)
        {
            // Each press sets both flags, so at most one of them is true.
            this.MouseIsDownLeft = e.Button == CustomMouseEventArgs.MouseButtons.Left;
            this.MouseIsDownRight = e.Button == CustomMouseEventArgs.MouseButtons.Right;
            this.PointDragStart = new Point(e.X, e.Y);
        }

        internal virtual void OnMouseMove(CustomMouseEventArgs e)
        {
            // Only moves are handled here; press and release just set state.
            if (this.MouseIsDownRight || this.TouchScreenMode)
                this.PanOnMouseMove(e);
        }

        internal virtual void OnMouseUp(CustomMouseEventArgs e)
        {
            // Both flags are cleared whatever button is released.
            this.MouseIsDownLeft = this.MouseIsDownRight = false;
        }

        internal virtual void OnMouseWheel(CustomMouseEventArgs e)
        {
            this.ZoomOnMouseWheel(e);
        }

        /// <summary>
        /// Moves the bottom axis and the selected Y axis with the pointer: the values under the
        /// drag start move to where the pointer is now.
        /// </summary>
        internal virtual void PanOnMouseMove(CustomMouseEventArgs e)
        {
            // Both points are read with XAxisBottom and the selected Y axis, the same axes that
            // are moved below.
            PointF from = this.ToAxisValues(this.PointDragStart, this.YAxisSelected);
            PointF to = this.ToAxisValues(new PointF(e.X, e.Y), this.YAxisSelected);
            // For example, with an X axis from 0 to 10 and a drag from the point at value 5 to the
            // point at value 6, dx is -1, the axis becomes -1 to 9, and value 5 is now under the
            // pointer.
            double dx = from.X - to.X, dy = from.Y - to.Y;
            this.XAxisBottom.SetAxisValues(this.XAxisBottom.Min2 + dx, this.XAxisBottom.Max2 + dx);
            this.YAxisSelected.SetAxisValues(this.YAxisSelected.Min2 + dy, this.YAxisSelected.Max2 + dy);
            // The start point moves on with every step, so each move shifts the axes only by the
            // distance since the previous event.
            this.PointDragStart = new Point(e.X, e.Y);
            this.RedrawOnPan();
        }

        /// <summary>
        /// Overridable hooks for pan and zoom; here both do a full redraw and render.
        /// </summary>
        internal virtual void RedrawOnPan()
        {
            this.Redraw();
        }

        /// <summary>
        /// Zooms the bottom axis and the selected Y axis around the pointer: a wheel step of +120
        /// scales by 1.1 (zooms in), -120 by 0.9. An adapter that sets its own scale factors
        /// (curves adapters) has those applied.
        /// </summary>
        internal virtual void ZoomOnMouseWheel(CustomMouseEventArgs e)
        {
            // A step of 240 gives 0.9 + 360 / 240 * 0.2 = 1.2, and a step of -360 gives 0.7; a
            // zero delta leaves that axis at scale 1.
            double scaleX = e.DeltaX == 0 ? 1 : 0.9 + (e.DeltaX + 120) / 240.0 * 0.2;
            double scaleY = e.DeltaY == 0 ? 1 : 0.9 + (e.DeltaY + 120) / 240.0 * 0.2;
            // A curves adapter's factors replace the computed ones completely, even when the wheel
            // delta is zero.
            if (this.UIAdapter is ICurvesGeneratorUIAdapter curvesAdapter)
            {
                scaleX = curvesAdapter.XAxisBottomScaleFactor;
                scaleY = curvesAdapter.YAxisLeftScaleFactor;
            }
            // The pointer's axis values stay fixed on screen while the range shrinks or grows
            // around them.
            PointF at = this.ToAxisValues(new PointF(e.X, e.Y), this.YAxisSelected);
            // A factor of zero or less leaves that axis alone. For example, range 0 to 10 with the
            // pointer at 5 and scale 1.1 becomes about 0.45 to 9.55.
            if (scaleX > 0)
                this.XAxisBottom.SetAxisValues(at.X - (at.X - this.XAxisBottom.Min2) / scaleX, at.X + (this.XAxisBottom.Max2 - at.X) / scaleX);
            if (scaleY > 0)
                this.YAxisSelected.SetAxisValues(at.Y - (at.Y - this.YAxisSelected.Min2) / scaleY, at.Y + (this.YAxisSelected.Max2 - at.Y) / scaleY);
            this.RedrawOnScale();
        }

        internal virtual void RedrawOnScale()
        {
            this.Redraw();
        }

        private PointF ToAxisValues(PointF p, Axis yAxis)
        {
            // The X value always comes from XAxisBottom, whichever X axis is selected.
            return PlotGeneratorUtils.ConvertScreenCoordinatesToAxisValues(p, this.XAxisBottom, yAxis, this.UIAdapter.Size, false, this.UIAdapter.LeftAxisOffset, this.UIAdapter.RightAxisOffset, this.UIAdapter.TopAxisOffset, this.UIAdapter.BottomAxisOffset);
        }

        #endregion
    }
}
