/*
 * Pairs one Curve with the display state a plot needs for it: the x and y axes it is drawn
 * against, a color, a line width, dot and event flags, whether it is currently in the plot, and
 * optionally the EISData it belongs to. Peaks, Levels, Title, Visible, MeasType, the min/max
 * values, the point count and the value getters all read and write straight through to the wrapped
 * Curve. Changes made through them are therefore seen by every other holder of that same Curve
 * object. The axes, color and flags live only in this wrapper.
 */
using CalnoRen;
using CalnoRen.Analysis;
using CalnoRen.Plottables;

using Point = System.Drawing.Point;

using CalnoRen.CalbeNia.Plot.UIAdapter;

namespace CalnoRen.CalbeNia.Plot
{
    public class CurveWithSettings
    {
        /// <summary>
        /// Every forwarding member reads this curve, but no constructor checks it, so a null curve
        /// makes those members throw NullReferenceException.
        /// </summary>
        public Curve InputCurve;

        /// <summary>
        /// This class never assigns the buffer, so it stays null until other code in the assembly
        /// fills it.
        /// </summary>
        internal Point[] ScreenPointsBuffer;

        public bool NoDots;
        public bool RaisesEvents;

        public int LineWidth;

        /// <summary>
        /// Keeps the enum's default value unless the color constructor or the CurveColor setter
        /// assigns one.
        /// </summary>
        private CurveSettings.CurveColors _curveCol;
        private Axis _xAxis;
        private Axis _yAxis;
        private EISData _eisDataOwner;
        /// <summary>
        /// Starts as true, so a new wrapper counts as in the plot until IsInPlot is set to false.
        /// </summary>
        private bool _isInPlot = true;

        /// <summary>
        /// Every constructor sets LineWidth to 1 and RaisesEvents to true, and NoDots stays false.
        /// </summary>
        public CurveWithSettings(Curve curve, Axis xAxis, Axis yAxis)
        {
            this.LineWidth = 1;
            this.XAxis = xAxis;
            this.YAxis = yAxis;
            this.RaisesEvents = true;
            this.InputCurve = curve;
        }
        /// <summary>
        /// Only this constructor records an EISData owner, and its setter is private. The owner
        /// therefore cannot change later, and it stays null for wrappers built with the other
        /// constructors.
        /// </summary>
        public CurveWithSettings(Curve curve, Axis xAxis, Axis yAxis, EISData eisDataOwner)
        {
            this.LineWidth = 1;
            this.XAxis = xAxis;
            this.YAxis = yAxis;
            this.RaisesEvents = true;
            this.InputCurve = curve;
            this.EISDataOwner = eisDataOwner;
        }

        public CurveWithSettings(Curve curve, CurveSettings.CurveColors col, Axis xAxis, Axis yAxis)
        {
            this.LineWidth = 1;
            this.CurveColor = col;
            this.XAxis = xAxis;
            this.YAxis = yAxis;
            this.RaisesEvents = true;
            this.InputCurve = curve;
        }

        /// <summary>
        /// Whether the curve is in the plot currently.
        /// </summary>
        public bool IsInPlot
        {
            get { return _isInPlot; }
            set { _isInPlot = value; }
        }

        public CurveSettings.CurveColors CurveColor
        {
            get { return _curveCol; }
            set { _curveCol = value; }
        }

        /// <summary>
        /// The axis setters are private, so callers change the axes only through SetXAxis and
        /// SetYAxis, which store the axis as given with no null check.
        /// </summary>
        public void SetXAxis(Axis xAxis)
        {
            this.XAxis = xAxis;
        }

        public Axis XAxis
        {
            get { return _xAxis; }
            private set { _xAxis = value; }
        }

        public void SetYAxis(Axis yAxis)
        {
            this.YAxis = yAxis;
        }

        public Axis YAxis
        {
            get { return _yAxis; }
            private set { _yAxis = value; }
        }

        public Analysis.PeakList Peaks
        {
            get { return InputCurve.Peaks; }
            set { InputCurve.Peaks = value; }
        }

        public CFALevelList Levels
        {
            get { return InputCurve.Levels; }
            set { InputCurve.Levels = value; }
        }

        public double MaxX
        {
            get { return InputCurve.MaxX; }
        }

        public double MinX
        {
            get { return InputCurve.MinX; }
        }

        public double MaxY
        {
            get { return InputCurve.MaxY; }
        }

        public double MinY
        {
            get { return InputCurve.MinY; }
        }

        public int NPoints
        {
            get { return InputCurve.NPoints; }
        }

        public string Title
        {
            get { return InputCurve.Title; }
            set { InputCurve.Title = value; }
        }

        public bool Visible
        {
            get { return InputCurve.Visible; }
            set { InputCurve.Visible = value; }
        }

        public MeasType MeasType
        {
            get { return InputCurve.MeasType; }
            set { InputCurve.MeasType = value; }
        }
        public void ClearPeaks()
        {
            InputCurve.ClearPeaks();
        }

        /// <summary>
        /// Forwards the two thresholds and fixes the other two arguments of Curve.FindPeaks to
        /// false and true, so callers cannot choose those flags through this wrapper.
        /// </summary>
        public void FindPeaks(float minPeakWidth, float minPeakHeight)
        {
            InputCurve.FindPeaks(minPeakWidth, minPeakHeight, false, true);
        }

        public double GetYValue(int pointSelectedIndex)
        {
            return InputCurve.GetYValue(pointSelectedIndex);
        }

        public double GetXValue(int pointSelectedIndex)
        {
            return InputCurve.GetXValue(pointSelectedIndex);
        }

        public double[] GetXValues()
        {
            return InputCurve.GetXValues();
        }

        /// <summary>
        /// Always passes false to Curve.GetYValues, so this wrapper offers no way to request the
        /// other variant.
        /// </summary>
        public double[] GetYValues()
        {
            return InputCurve.GetYValues(false);
        }

        public EISData EISDataOwner
        {
            get { return _eisDataOwner; }
            private set { _eisDataOwner = value; }
        }
    }
}
