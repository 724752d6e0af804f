/*
 * Draws peak labels and peak boundary markers as Android views over a plot, and lets the user tap
 * or drag a boundary marker to change the selected peak. The curves generator given through
 * SetCurvesGenerator drives everything. On Drawing, PlotCleared and panning or zooming, all label
 * and marker views are removed. DrawPeakAndLevelLabels then rebuilds the labels, and it adds two
 * anchor markers for the selected peak. A touch on a marker starts a background wait of 200 ms
 * that decides between a tap and a drag. A drag shows a faint cursor and builds one drop zone per
 * curve point. The release, queued on the thread manager, either selects the tapped marker or
 * replaces the peak with one whose boundary is at the dropped point. The flags MouseDownDone,
 * CheckingDragOrTap and ReadyToAcceptTouch are shared across these threads and set the order in
 * which the steps may run.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using CalnoRen;
using CalnoRen.Analysis;
using CalnoRen.Plottables;
using CalnoRen.CalbeNia.Plot;
using CalnoRen.CalbeNia.Plot.CurveSettings;
using CalnoRen.CalbeNia.Plot.UIAdapters;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using Axis = CalnoRen.CalbeNia.Plot.Axis;
using Color = Android.Graphics.Color;
using PointF = System.Drawing.PointF;

namespace CalnoRen.Core.Plot
{
    /// <summary>
    /// T must be an Activity so work can be posted with RunOnUiThread, and an IPlotActivity so the
    /// adapter can set PeakPointEditPointSelectedIndex and IgnorePeakSelected on it.
    /// </summary>
    public class PeakAndroidAdapter<T> : PeakDefaultAdapter<CurvesGeneratorAndroidUIAdapter> where T : Activity, IPlotActivity
    {
        /// <summary>
        /// Multiplier from the plot coordinates returned by ConvertAxisValuesToScreenCoordinates to
        /// container pixels; sizes such as 32 or 64 are also multiplied by it.
        /// </summary>
        private float DPIScaleFactor;
        private ViewGroup PlotContainer;
        private T UIActivity;
        /// <summary>
        /// Maps each drawn peak to its label anchor point (in plot coordinates, after the vertical
        /// shift) and its label view. HideAllPeakLabels keeps the keys but sets the view to null.
        /// </summary>
        private Dictionary<Peak, Tuple<PointF, LinearLayout>> PeakLabels;
        /// <summary>
        /// This flag and the next refer to the marker shown on the left or right side of the
        /// screen, not to LeftIndex or RightIndex; DrawPeakAnchorMarkers maps between the two using
        /// the axis direction.
        /// </summary>
        public bool AnchorMarkerLeftAddLabel;
        public bool AnchorMarkerRightAddLabel;

        // Item 1 indicates View, item 2 indicates if the anchor marker shows the label of its curve point
        private List<Tuple<View, bool>> AnchorMarkers;

        /// <summary>
        /// True from an accepted Down until DetectDragOrTap decides, or until a release clears it
        /// first.
        /// </summary>
        public bool CheckingDragOrTap;
        /// <summary>
        /// Time of the accepted Down; compared with 200 ms both in DetectDragOrTap and in
        /// ReleasePeakAnchorMarker.
        /// </summary>
        private DateTime PeakAnchorMarkerDownTime;
        /// <summary>
        /// Hit rectangles in container pixels, one per point of the selected curve, paired with the
        /// point index. ShowDragCursor fills it, and it is cleared when markers are redrawn and
        /// after each drag release.
        /// </summary>
        private List<Tuple<RectF, int>> DropZones;
        /// <summary>
        /// Non-null only while a drag is in progress, which is what lets Move events through.
        /// </summary>
        private ImageView DragCursor;
        /// <summary>
        /// Curve point index of the marker last selected by a tap, or -1 when none is selected.
        /// </summary>
        public int SelectedPeakAnchorMarkerIndex;
        /// <summary>
        /// False while ReleasePeakAnchorMarker runs, so a new Down does not start another
        /// detection.
        /// </summary>
        private bool ReadyToAcceptTouch;
        /// <summary>
        /// Set by an accepted Down and consumed by the next Up, so an Up with no accepted Down is
        /// ignored.
        /// </summary>
        public bool MouseDownDetected;
        /// <summary>
        /// False from an accepted Down until detection finishes; Move handling and the drag release
        /// spin-wait on it.
        /// </summary>
        public bool MouseDownDone;

        /// <summary>Labels and markers are views added to plotContainer; the generator is given through SetCurvesGenerator.</summary>
        public PeakAndroidAdapter(ViewGroup plotContainer, T activity, float dPIScaleFactor) : base(null)
        {
            PlotContainer = plotContainer;
            UIActivity = activity;
            DPIScaleFactor = dPIScaleFactor;
            PeakLabels = new Dictionary<Peak, Tuple<PointF, LinearLayout>>();
            AnchorMarkers = new List<Tuple<View, bool>>();
            DropZones = new List<Tuple<RectF, int>>();
            // -1 means no marker is selected; MouseDownDone and ReadyToAcceptTouch start true so
            // that the first Down is accepted.
            SelectedPeakAnchorMarkerIndex = -1;
            ReadyToAcceptTouch = true;
            MouseDownDone = true;
        }

        /// <summary>
        /// Counts only entries that still hold a view. After HideAllPeakLabels the keys remain with
        /// null views, so the count is 0 even though the dictionary is not empty.
        /// </summary>
        public virtual int PeaksCount
        {
            get
            {
                int count = 0;
                foreach (var item in PeakLabels)
                {
                    if (item.Value != null && item.Value.Item2 != null)
                        count++;
                }
                return count;
            }
        }

        /// <summary>
        /// The constructor passes null to the base, so every drawing and touch method relies on the
        /// generator assigned here; it must be called before any drawing.
        /// </summary>
        public override void SetCurvesGenerator(CurvesGenerator<CurvesGeneratorAndroidUIAdapter> curvesGenerator)
        {
            CurvesGenerator = curvesGenerator;
            CurvesGenerator.PlotCleared += CurvesGeneratorOnPlotCleared;
            CurvesGenerator.Drawing += CurvesGeneratorOnDrawing;
            CurvesGenerator.DrawingCurve += CurvesGeneratorOnDrawingCurve;
            CurvesGenerator.DrawingWhilePanningOrZooming += CurvesGeneratorOnDrawingWhilePanningOrZooming;
            CurvesGenerator.PeakRemoved += CurvesGeneratorOnPeakRemoved;
            CurvesGenerator.CurveVisibilityChanged += CurvesGeneratorOnCurveVisibilityChanged;
        }


        #region DrawPeaks

        /// <summary>
        /// Removes all label and marker views on the UI thread while keeping each peak key with its
        /// stored point. The new entries are collected first and written in a second pass, so the
        /// dictionary is not changed while it is being enumerated.
        /// </summary>
        private void HideAllPeakLabels()
        {
            var backupPeakLabels = new Dictionary<Peak, Tuple<PointF, LinearLayout>>();

            foreach(var peakLabel in PeakLabels)
            {
                if (PeakLabels[peakLabel.Key].Item2 != null)
                {
                    // Copied to a local so that the posted lambda still holds this label's view
                    // after the entry is set to null below.
                    var peaklabelvar = peakLabel.Value.Item2;
                    UIActivity.RunOnUiThread(() =>
                    {
                        peaklabelvar.SetOnTouchListener(null);
                        peaklabelvar.SetBackgroundColor(Color.Black);
                        PlotContainer.RemoveView(peaklabelvar);
                    });
                }               
                backupPeakLabels.Add(peakLabel.Key, new Tuple<PointF, LinearLayout>(peakLabel.Value.Item1, null));
            }

            foreach(var item in backupPeakLabels)
            {
                PeakLabels[item.Key] = item.Value;
            }

            // The list is copied before it is cleared on this thread; the posted removal then
            // works on the copy.
            var backupAnchorMarkers = new List<Tuple<View, bool>>(AnchorMarkers);

            DropZones.Clear();
            AnchorMarkers.Clear();

            UIActivity.RunOnUiThread(() =>
            {
                foreach (var view in backupAnchorMarkers)
                {
                    view.Item1.Touch -= PeakAnchorMarkerOnTouch;
                    view.Item1.ClearAnimation();
                    PlotContainer.RemoveView(view.Item1);
                }
            });
        }

        /// <summary>
        /// Unlike HideAllPeakLabels, this also drops the keys, so PeakLabels ends up empty.
        /// </summary>
        public void RemoveAllPeakLabels()
        {
             HideAllPeakLabels();            
            PeakLabels.Clear();
            
        }

        /// <summary>
        /// Ignores null and the peak that is already selected (compared by Peak). It resets the
        /// marker selection, makes the peak's curve the selected one, redraws, and then raises the
        /// selection event.
        /// </summary>
        public override void SelectPeak(PeakWithSettings peak)
        {
            if (peak != null && (SelectedPeak == null || SelectedPeak.Peak != peak.Peak))
            {
                SelectedPeakAnchorMarkerIndex = -1;
                CurvesGenerator.SetSelectedCurve(peak.Curve);
                SelectedPeak = peak;
                CurvesGenerator.Redraw();
                OnPeakLabelSelected();
            }
        }

        /// <summary>
        /// Clears both label flags so that the next selected peak starts with plain triangle
        /// markers; CurvesGeneratorOnPeakRemoved passes false because it redraws by itself
        /// afterwards.
        /// </summary>
        public override void DeselectPeak(bool redraw = true)
        {
            if (SelectedPeak != null)
            {
                SelectedPeakAnchorMarkerIndex = -1;
                SelectedPeak = null;

                AnchorMarkerLeftAddLabel = false;
                AnchorMarkerRightAddLabel = false;

                CurvesGenerator.CurvePointLabelAdapter.RemoveAllCurvePointLabels();
                if (redraw)
                    CurvesGenerator.Redraw();
                OnPeakLabelDeselected();
            }
        }

        /// <summary>
        /// The selected curve is drawn first, so its hot spots come first in PeakMouseHotSpots. The
        /// loop skips it to avoid drawing it twice. For the selected curve only Visible is checked,
        /// not IsInPlot.
        /// </summary>
        public override void DrawPeakAndLevelLabels()
        {
            PeakMouseHotSpots.Clear();
            if (CurvesGenerator.SelectedCurve != null && CurvesGenerator.SelectedCurve.Visible && CurvesGenerator.SelectedCurve.Peaks != null)
            {
                DrawPeakLabels(CurvesGenerator.SelectedCurve);
            }
            foreach (CurveWithSettings curve in CurvesGenerator.CurvesAndSettings)
            {
                if (curve.IsInPlot && curve.Visible)
                {
                    if (curve.Peaks != null && curve != CurvesGenerator.SelectedCurve)
                        DrawPeakLabels(curve);
                }
            }
        }


        /// <summary>
        /// Numbering counts only non-null peaks: for peaks [A, null, B] the texts are "(1) A.Label"
        /// and "(2) B.Label". Peaks whose top falls outside the plot grid get no label, no hot spot
        /// and no markers.
        /// </summary>
        protected override void DrawPeakLabels(CurveWithSettings curve, bool addHotSpot = true)
        {
            Peak peak = null;
            int peakCounter = 0;

            Axis xAxis = curve.XAxis;
            Axis yAxis = curve.YAxis;

            string text;

            foreach (Peak item in curve.Peaks)
            {
                peak = item;
                if (peak == null)
                    continue;
                peakCounter++;
                string peaknrasstring = peakCounter.ToString();
                text = string.Format("({0}) {1}", peaknrasstring, peak.Label);

                // For these EIS measurement types a non-empty analyte name replaces the running
                // number in brackets.
                if (curve.InputCurve.MeasType == MeasType.EISnyquist || curve.InputCurve.MeasType == MeasType.EISbode || curve.InputCurve.MeasType == MeasType.EISnyBode || curve.InputCurve.MeasType == MeasType.EISMoott || curve.InputCurve.MeasType == MeasType.EISnyMoott)
                {
                    if (!string.IsNullOrEmpty(peak.AnalyteName))
                    {
                        text = string.Format("({0}) {1}", peak.AnalyteName, peak.Label);
                    }
                }


                // Peak top in plot coordinates, before DPI scaling; the grid test below uses the
                // same unscaled units.
                PointF p = PlotGeneratorUtils.ConvertAxisValuesToScreenCoordinates(peak.PeakX, peak.PeakY, xAxis, yAxis, CurvesGenerator.UIAdapter.Size, CurvesGenerator.UIAdapter.LeftAxisOffset, CurvesGenerator.UIAdapter.RightAxisOffset, CurvesGenerator.UIAdapter.TopAxisOffset, CurvesGenerator.UIAdapter.BottomAxisOffset);
                if (PlotGeneratorUtils.IsInsidePlotGridRectangle(new PointF(p.X, p.Y), CurvesGenerator.UIAdapter.LeftAxisOffset, CurvesGenerator.UIAdapter.RightAxisOffset, CurvesGenerator.UIAdapter.TopAxisOffset, CurvesGenerator.UIAdapter.BottomAxisOffset, CurvesGenerator.UIAdapter.Width, CurvesGenerator.UIAdapter.Height))
                {
                    // The label is highlighted when its peak is the one held in SelectedPeak.
                    Rectangle rect = DrawPeakOrLevelLabel(text, p, curve.CurveColor, SelectedPeak != null && peak == SelectedPeak.Peak, peak, curve);
                    if (addHotSpot)
                    {
                        PeakWithSettings pws = new PeakWithSettings(curve, peak);
                        PeakMouseHotSpots.Add(new Tuple<Rectangle, PeakWithSettings>(rect, pws));
                    }
                    if (CurvesGenerator.PeakAdapter.SelectedPeak != null && peak == CurvesGenerator.PeakAdapter.SelectedPeak.Peak)
                    {
                        DrawPeakAnchorMarkers(peak, curve);
                    }
                }
            }
        }

        /// <summary>
        /// Builds an outer frame around an inner layout that holds a TextView. When highlighted,
        /// the colors are swapped and the frame's one-scaled-pixel padding shows as a curve-colored
        /// border. Returns the hit rectangle; empty text adds no view and returns an all-zero
        /// rectangle.
        /// </summary>
        protected Rectangle DrawPeakOrLevelLabel(string text, PointF p, CurveColors backcolor, bool highlighted, Peak peak, CurveWithSettings curve)
        {
            Rectangle rect = new Rectangle(0, 0, 0, 0);

            if (!string.IsNullOrEmpty(text))
            {
                //Setup default colors
                Color frontColor = Color.White;
                Color backColor = AndroidResources.CurveColors[backcolor];
                Color containerBackColor = AndroidResources.PlotColors[PlotColors.Default];

                // Setup linearlayout1
                var frame = new LinearLayout(UIActivity);

                // Setup linearlayout2
                LinearLayout linearLayout;

                //other highlighting color 
                if (highlighted)
                {
                    frame.SetPadding(Convert.ToInt32(Math.Round(DPIScaleFactor)), Convert.ToInt32(Math.Round(DPIScaleFactor)), Convert.ToInt32(Math.Round(DPIScaleFactor)), Convert.ToInt32(Math.Round(DPIScaleFactor)));
                    frontColor = AndroidResources.CurveColors[backcolor];
                    backColor = Color.White;
                    containerBackColor = AndroidResources.CurveColors[backcolor];
                }

                frame.SetBackgroundColor(containerBackColor);

                // Setup the linearlayout for the label
                linearLayout = new LinearLayout(UIActivity);
                linearLayout.SetBackgroundColor(backColor);

                // Create the textview
                var textView = new TextView(UIActivity);
                textView.Text = text;
                textView.SetTextColor(frontColor);
                textView.SetPadding(Convert.ToInt32(Math.Round(5 * DPIScaleFactor)), Convert.ToInt32(Math.Round(1 * DPIScaleFactor)), Convert.ToInt32(Math.Round(5 * DPIScaleFactor)), Convert.ToInt32(Math.Round(2 * DPIScaleFactor)));
                // -2 is WrapContent for both width and height.
                LinearLayout.LayoutParams textViewLayoutParams = new LinearLayout.LayoutParams(-2, -2);
                linearLayout.AddView(textView, textViewLayoutParams);

                //Add back color to linearlayout and let the linearLayout be the child of the new frame 
                frame.AddView(linearLayout, textViewLayoutParams);


                //Measure new view that is added to the peak layout
                frame.Measure(-2, -2);
                // Kept invisible until the UI thread has positioned it, so it is never shown at
                // its default position.
                frame.Visibility = ViewStates.Invisible;

                //Place the label below or above the point depending on the position of the peak offset
                PointF screenCoord = PlotGeneratorUtils.ConvertAxisValuesToScreenCoordinates(peak.PeakX, peak.OffsetY, curve.XAxis, curve.YAxis, CurvesGenerator.UIAdapter.Size, CurvesGenerator.UIAdapter.LeftAxisOffset, CurvesGenerator.UIAdapter.RightAxisOffset, CurvesGenerator.UIAdapter.TopAxisOffset, CurvesGenerator.UIAdapter.BottomAxisOffset);

                // If the offset point lies above the peak on screen (smaller Y), the label goes
                // below the peak, otherwise above it. Example with DPI 2 and a measured height of
                // 40 px: p.Y grows by 40/2 + 20 = 40; in the other case it shrinks by 20.
                if (screenCoord.Y < p.Y)
                {
                    p.Y += frame.MeasuredHeight / DPIScaleFactor + 10 * DPIScaleFactor;
                }
                else
                {
                    p.Y -= 10 * DPIScaleFactor;
                }

                frame.SetOnTouchListener(new PlotTouchListener(CurvesGenerator));

                UIActivity.RunOnUiThread(() =>
                {
                    // Index 1 places the label above the container's first child and below views
                    // later appended at ChildCount, such as the anchor markers.
                    PlotContainer.AddView(frame, 1, textViewLayoutParams);
                    // Centers the label horizontally on the point and puts its bottom edge at p.Y,
                    // both in pixels.
                    frame.SetX(p.X * DPIScaleFactor - frame.MeasuredWidth / 2f);
                    frame.SetY(p.Y * DPIScaleFactor - frame.MeasuredHeight);
                    frame.Visibility = ViewStates.Visible;
                });

                // Replacing any existing entry keeps one label per peak.
                if (PeakLabels.ContainsKey(peak))
                {
                    PeakLabels.Remove(peak);
                }
                PeakLabels.Add(peak, new Tuple<PointF, LinearLayout>(p, frame));

                int offset = Convert.ToInt32(Math.Round(5 * DPIScaleFactor));
                // Centered on p.X with its bottom at p.Y, extended upward by 5 scaled pixels.
                // Example: p = (100, 50), size 60 x 30, DPI 2 gives offset 10 and the rectangle
                // (70, 10, 60, 40).
                rect = new Rectangle(Convert.ToInt32(Math.Round(p.X - frame.MeasuredWidth / 2f)), Convert.ToInt32(Math.Round(p.Y - frame.MeasuredHeight)) - offset, frame.MeasuredWidth, frame.MeasuredHeight + offset);
            }
            return rect;
        }

        /// <summary>
        /// Removes the previous markers and drop zones, then draws one marker per boundary.
        /// Boundary indices are read from SelectedPeak, while the positions come from the peak
        /// argument.
        /// </summary>
        protected override void DrawPeakAnchorMarkers(Peak peak, CurveWithSettings curve)
        {
            var backupAnchorMarkers = new List<Tuple<View, bool>>(AnchorMarkers);

            DropZones.Clear();
            AnchorMarkers.Clear();

            UIActivity.RunOnUiThread(() =>
            {
                foreach (var view in backupAnchorMarkers)
                {
                    view.Item1.Touch -= PeakAnchorMarkerOnTouch;
                    view.Item1.ClearAnimation();
                    PlotContainer.RemoveView(view.Item1);
                }
            });

            float leftXValue = (float)curve.InputCurve.GetXValue(SelectedPeak.Peak.LeftIndex);
            float rightXValue = (float)curve.InputCurve.GetXValue(SelectedPeak.Peak.RightIndex);
            CurveDirection direction = curve.XAxis.Direction;

            // Determines which anchor marker is drawn at the left side of the plot
            bool leftIndexFirst = false;
            // Example: ascending axis with left x 0.2 and right x 0.5 gives true, so the LeftIndex
            // marker uses AnchorMarkerLeftAddLabel. A descending axis with 0.5 and 0.2 also gives
            // true. Any other direction leaves false.
            if (direction == CurveDirection.Ascending)
                leftIndexFirst = leftXValue <= rightXValue;
            if (direction == CurveDirection.Descending)
                leftIndexFirst = leftXValue >= rightXValue;

            PointF leftLocation = PlotGeneratorUtils.ConvertAxisValuesToScreenCoordinates(peak.LeftX, peak.LeftY, curve.XAxis, curve.YAxis, CurvesGenerator.UIAdapter.Size, CurvesGenerator.UIAdapter.LeftAxisOffset, CurvesGenerator.UIAdapter.RightAxisOffset, CurvesGenerator.UIAdapter.TopAxisOffset, CurvesGenerator.UIAdapter.BottomAxisOffset);
            // Posted before the right marker, so on the UI thread it is added first. Each marker
            // view's Tag holds its curve point index, which ReleasePeakAnchorMarker reads.
            DrawPeakAnchorMarker(leftLocation, leftIndexFirst ? AnchorMarkerLeftAddLabel : AnchorMarkerRightAddLabel, curve, peak.LeftIndex);

            PointF rightLocation = PlotGeneratorUtils.ConvertAxisValuesToScreenCoordinates(peak.RightX, peak.RightY, curve.XAxis, curve.YAxis, CurvesGenerator.UIAdapter.Size, CurvesGenerator.UIAdapter.LeftAxisOffset, CurvesGenerator.UIAdapter.RightAxisOffset, CurvesGenerator.UIAdapter.TopAxisOffset, CurvesGenerator.UIAdapter.BottomAxisOffset);
            DrawPeakAnchorMarker(rightLocation, leftIndexFirst ? AnchorMarkerRightAddLabel : AnchorMarkerLeftAddLabel, curve, peak.RightIndex);
        }

        /// <summary>
        /// Skips points outside the plot grid. When addLabel is false it draws a bobbing triangle
        /// in a 64-pixel box; otherwise it draws a box with the point's values above a triangle and
        /// a small circle.
        /// </summary>
        private void DrawPeakAnchorMarker(PointF location, bool addLabel, CurveWithSettings curve, int curvePointIndex)
        {
            if (PlotGeneratorUtils.IsInsidePlotGridRectangle(location, CurvesGenerator.UIAdapter.LeftAxisOffset, CurvesGenerator.UIAdapter.RightAxisOffset, CurvesGenerator.UIAdapter.TopAxisOffset, CurvesGenerator.UIAdapter.BottomAxisOffset, CurvesGenerator.UIAdapter.Size.Width, CurvesGenerator.UIAdapter.Size.Height))
            {
                // From here on the location is in container pixels.
                location.X *= DPIScaleFactor;
                location.Y *= DPIScaleFactor;

                if (!addLabel)
                {
                    // Add the triangle
                    ImageView imageView = new ImageView(UIActivity);
                    imageView.SetImageResource(Resource.Drawable.triangle);
                    imageView.SetColorFilter(AndroidResources.CurveColors[curve.CurveColor], PorterDuff.Mode.Multiply);
                    Android.Widget.RelativeLayout.LayoutParams imageViewLayoutParams = new Android.Widget.RelativeLayout.LayoutParams(Convert.ToInt32(Math.Round(32 * DPIScaleFactor)), Convert.ToInt32(Math.Round(32 * DPIScaleFactor)));

                    // Create a relativelayout
                    RelativeLayout rLayout = new RelativeLayout(UIActivity);
                    rLayout.Visibility = ViewStates.Invisible;
                    rLayout.AddView(imageView, imageViewLayoutParams);
                    rLayout.SetGravity(GravityFlags.Center);
                    rLayout.Touch += PeakAnchorMarkerOnTouch;
                    rLayout.Tag = curvePointIndex;

                    RelativeLayout.LayoutParams rLayoutLayoutParams = new Android.Widget.RelativeLayout.LayoutParams(Convert.ToInt32(Math.Round(64 * DPIScaleFactor)), Convert.ToInt32(Math.Round(64 * DPIScaleFactor)));

                    // The views are built on the calling thread, but they are attached, positioned
                    // and recorded in AnchorMarkers on the UI thread.
                    UIActivity.RunOnUiThread(() =>
                    {
                        AnchorMarkers.Add(new Tuple<View, bool>(rLayout, addLabel));
                        // Appended at ChildCount so the marker draws above the peak labels
                        // inserted at index 1.
                        PlotContainer.AddView(rLayout, PlotContainer.ChildCount, rLayoutLayoutParams);
                        // Offset by half the 64-pixel box to the left and 36 scaled pixels up.
                        // MoveAnimation captures this Y as its start and moves to 44 up, so the
                        // marker bobs 8 scaled pixels.
                        rLayout.SetX(location.X - 32f * DPIScaleFactor);
                        rLayout.SetY(location.Y - 36f * DPIScaleFactor);
                        rLayout.Visibility = ViewStates.Visible;
                        MoveAnimation mAnimation = new MoveAnimation(rLayout, location.Y - 44f * DPIScaleFactor);

                        mAnimation.Duration = 1000;
                        mAnimation.FillAfter = true;
                        // -1 repeats without end; Reverse makes each second alternate between up
                        // and down.
                        mAnimation.RepeatCount = -1;
                        mAnimation.RepeatMode = RepeatMode.Reverse;

                        rLayout.StartAnimation(mAnimation);
                    });
                }
                else
                {
                    LinearLayout topLayout = new LinearLayout(UIActivity);
                    topLayout.Orientation = Orientation.Vertical;
                    topLayout.SetBackgroundColor(AndroidResources.CurveColors[curve.CurveColor]);

                    float xValue = (float)curve.InputCurve.GetXValue(curvePointIndex);
                    float yValue = (float)curve.InputCurve.GetYValue(curvePointIndex);
                    // Three lines separated by '|': a 1-based point number, then x and y with
                    // their axis units, so index 4 reads "Point 5". "u_A" is replaced with "µA"
                    // before the split.
                    string sXYValues = string.Concat(string.Format("Point {0}|", curvePointIndex + 1), string.Format("{0} {1}|", xValue, curve.XAxis.Unit2), string.Format("{0} {1}", yValue, curve.YAxis.Unit2));
                    foreach (var item in sXYValues.Replace("u_A", "µA").Split('|'))
                    {
                        var textView = new TextView(UIActivity);
                        textView.Text = item;
                        textView.SetTextColor(Color.White);
                        // Add the textview
                        LinearLayout.LayoutParams textViewLayoutParams = new LinearLayout.LayoutParams(-2, -2);
                        topLayout.AddView(textView, textViewLayoutParams);
                    }
                    // So we are able to get a value for the baseHeight of linearlayout1 measuring is neccessary
                    topLayout.SetPadding(Convert.ToInt32(Math.Round(7 * DPIScaleFactor)), Convert.ToInt32(Math.Round(1 * DPIScaleFactor)), Convert.ToInt32(Math.Round(7 * DPIScaleFactor)), Convert.ToInt32(Math.Round(4 * DPIScaleFactor)));

                    // Measured now so that MeasuredWidth and MeasuredHeight are known when the UI
                    // thread lays out the triangle, circle and frame.
                    topLayout.Measure(-2, -2);

                    // Add the imageView and set its colors
                    Android.Widget.ImageView imageView = new ImageView(UIActivity);
                    imageView.SetImageResource(Resource.Drawable.triangle);
                    imageView.SetColorFilter(AndroidResources.CurveColors[curve.CurveColor], PorterDuff.Mode.Multiply);

                    float imageWidth = 25 * DPIScaleFactor;
                    float imageHeight = 25 * DPIScaleFactor;

                    LinearLayout.LayoutParams imageViewLayoutParams = new Android.Widget.LinearLayout.LayoutParams(Convert.ToInt32(imageWidth), Convert.ToInt32(imageHeight));

                    LinearLayout imageLayout = new LinearLayout(UIActivity);
                    imageLayout.AddView(imageView, imageViewLayoutParams);

                    float circleDiameter = 8 * DPIScaleFactor;

                    // Create imageview that will serve as circle below the triangle
                    LinearLayout circlelayout = new LinearLayout(UIActivity);
                    circlelayout.SetBackgroundColor(AndroidResources.CurveColors[curve.CurveColor]);
                                        

                    FrameLayout frame = new FrameLayout(this.UIActivity);
                    frame.Visibility = ViewStates.Invisible;

                    // Set the layoutparams of the textview and imageview the same
                    LinearLayout.LayoutParams topLayoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);

                    frame.AddView(topLayout, topLayoutParams);
                    frame.AddView(imageLayout, topLayoutParams);

                    // Add the circle
                    LinearLayout.LayoutParams circleLayoutParams = new Android.Widget.LinearLayout.LayoutParams(Convert.ToInt32(circleDiameter), Convert.ToInt32(circleDiameter));
                    frame.AddView(circlelayout, circleLayoutParams);

                    frame.Touch += PeakAnchorMarkerOnTouch;
                    frame.Tag = curvePointIndex;

                    UIActivity.RunOnUiThread(() =>
                    {
                        // Add the anchor to a list so later it can be removed when the peak is no longer selected
                        AnchorMarkers.Add(new Tuple<View, bool>(frame, addLabel));

                        // Manually set the positions of the separate layers
                        imageLayout.SetX(topLayout.MeasuredWidth / 2f - imageWidth / 2f);
                        imageLayout.SetY(topLayout.MeasuredHeight);

                        circlelayout.SetX(topLayout.MeasuredWidth / 2f - circleDiameter / 2f);
                        circlelayout.SetY(topLayout.MeasuredHeight + imageHeight / 2f + circleDiameter);

                        FrameLayout.LayoutParams rllp = new FrameLayout.LayoutParams(topLayout.MeasuredWidth, (int)Math.Ceiling(topLayout.MeasuredHeight + imageHeight / 2f + circleDiameter * 2f));

                        PlotContainer.AddView(frame, PlotContainer.ChildCount, rllp);

                        frame.SetX(location.X - (topLayout.MeasuredWidth / 2f));
                        // This places the circle's center on the point. Example at DPI 1 with text
                        // height 40 and location Y 200: frame Y = 200 - 40 - 12.5 - 16 + 4 =
                        // 135.5, circle top 135.5 + 40 + 12.5 + 8 = 196, center 200.
                        frame.SetY(location.Y - (topLayout.MeasuredHeight + (imageHeight / 2f) + (circleDiameter * 2f)) + (circleDiameter / 2f));
                        frame.Visibility = ViewStates.Visible;
                    });
                }
            }
        }

        /// <summary>
        /// Down, Up and Move are handled independently. A Down is used only when MouseDownDone is
        /// set and the thread manager grants a thread; otherwise it is dropped. Up is used only
        /// after an accepted Down. Move is used only while a drag cursor exists.
        /// </summary>
        private void PeakAnchorMarkerOnTouch(object sender, View.TouchEventArgs touchEventArgs)
        {
            if (touchEventArgs.Event.Action == MotionEventActions.Down)
            {
                if (MouseDownDone)
                {
                    // A new object identifies this request to the thread manager.
                    object threadRequester = new object();
                    bool executeThread;
                    lock (CurvesGenerator.UIAdapter.ThreadManager.IsBusyLock)
                    {
                        executeThread = CurvesGenerator.UIAdapter.ThreadManager.RequestExecuteThread(threadRequester);
                        if (executeThread)
                        {
                            CurvesGenerator.UIAdapter.ThreadManager.IsBusy = true;
                            Log.Debug("CalnoRen.CalbeNia.PeakAdapter", "PeakAnchorMarkerOnTouch_Down started");
                        }
                    }
                    if (executeThread)
                    {
                        new Java.Lang.Thread(new Java.Lang.Runnable(() =>
                        {
                            // Ignored while a detection is still running or while a release is in
                            // progress, but IsBusy is cleared in either case.
                            if (!CheckingDragOrTap && ReadyToAcceptTouch)
                            {
                                MouseDownDone = false;
                                MouseDownDetected = true;
                                CheckingDragOrTap = true;
                                PeakAnchorMarkerDownTime = DateTime.Now;
                                // Detection runs on its own thread so that this thread can clear
                                // IsBusy right away.
                                new Java.Lang.Thread(new Java.Lang.Runnable(() => DetectDragOrTap(sender))).Start();
                            }
                            lock (CurvesGenerator.UIAdapter.ThreadManager.IsBusyLock)
                            {
                                CurvesGenerator.UIAdapter.ThreadManager.IsBusy = false;
                            }
                        })).Start();
                    }
                }
            }
            if (touchEventArgs.Event.Action == MotionEventActions.Up && MouseDownDetected)
            {
                MouseDownDetected = false;
                // Touch coordinates are relative to the marker view. Adding the view's position
                // converts them to container pixels. They are read now, before the event is
                // recycled.
                PointF locationOnPlot = new PointF(touchEventArgs.Event.GetX() + ((View)sender).GetX(), touchEventArgs.Event.GetY() + ((View)sender).GetY());
                CurvesGenerator.UIAdapter.ThreadManager.QueueThread(() => ReleasePeakAnchorMarker(sender, locationOnPlot), enumThreadType.Miscellaneous, true);
            }

            // dragging
            if (touchEventArgs.Event.Action == MotionEventActions.Move && DragCursor != null)
            {
                object threadRequester = new object();
                bool executeThread;
                lock (CurvesGenerator.UIAdapter.ThreadManager.IsBusyLock)
                {
                    executeThread = CurvesGenerator.UIAdapter.ThreadManager.RequestExecuteThread(threadRequester);
                    if (executeThread)
                    {
                        CurvesGenerator.UIAdapter.ThreadManager.IsBusy = true;
                        Log.Debug("CalnoRen.CalbeNia.PeakAdapter", "PeakAnchorMarkerOnTouch_Move started");
                    }
                }
                if (executeThread)
                {
                    // Read before starting the thread, as in the Up branch, so the event values
                    // are taken while they are valid.
                    PointF p = new PointF(touchEventArgs.Event.GetX() + ((View)sender).GetX(), touchEventArgs.Event.GetY() + ((View)sender).GetY());
                    new Java.Lang.Thread(new Java.Lang.Runnable(() =>
                    {
                        // Waits until ShowDragCursor has built the drop zones. UpdateDragCursor
                        // clears the IsBusy flag that was set above.
                        SpinWait.SpinUntil(() => MouseDownDone);
                        UIActivity.RunOnUiThread(() => UpdateDragCursor(sender, p));
                    })).Start();
                }
            }
        }

        /// <summary>
        /// Busy-waits until 200 ms have passed since the Down, or until a release clears
        /// CheckingDragOrTap. Example: an Up after 120 ms clears the flag, the loop exits, and only
        /// MouseDownDone is set. A hold of 200 ms or more starts a drag instead.
        /// </summary>
        private void DetectDragOrTap(object sender)
        {
            // Wait until the touch is held long enough to count as a drag or until it is released
            while ((DateTime.Now - PeakAnchorMarkerDownTime).TotalMilliseconds < 200.0 && CheckingDragOrTap)
            {
            }

            if (CheckingDragOrTap)
            {
                CheckingDragOrTap = false;
                UIActivity.RunOnUiThread(() => ShowDragCursor(sender));
                return;
            }
            MouseDownDone = true;
        }

        /// <summary>
        /// Runs on the UI thread and needs a selected peak. The new cursor is added before any old
        /// one is removed. The marker being dragged is hidden, and its triangle animation is
        /// stopped. MouseDownDone is set last, which releases the threads waiting for the drop
        /// zones.
        /// </summary>
        private void ShowDragCursor(object sender)
        {
            ImageView dragCursor = new ImageView(UIActivity);
            Android.Widget.RelativeLayout.LayoutParams dragCursorLayoutParams = new Android.Widget.RelativeLayout.LayoutParams(Convert.ToInt32(Math.Round(32 * DPIScaleFactor)), Convert.ToInt32(Math.Round(32 * DPIScaleFactor)));
            dragCursor.SetImageResource(Resource.Drawable.triangle);
            dragCursor.SetColorFilter(AndroidResources.CurveColors[SelectedPeak.Curve.CurveColor], PorterDuff.Mode.Multiply);
            // An alpha of 50 out of 255 makes the cursor faint.
            dragCursor.SetAlpha(50);

            PlotContainer.AddView(dragCursor, PlotContainer.ChildCount, dragCursorLayoutParams);

            if (DragCursor != null)
                PlotContainer.RemoveView(DragCursor);

            DragCursor = dragCursor;

            if (sender is FrameLayout)
            {
                ((View)sender).Visibility = ViewStates.Gone;
            }
            else
            {
                ((RelativeLayout)sender).ClearAnimation();
                ((RelativeLayout)sender).Visibility = ViewStates.Gone;
            }
            for (int index = 0; index < CurvesGenerator.SelectedCurve.InputCurve.NPoints; index++)
            {
                PointF screenCoord = PlotGeneratorUtils.ConvertAxisValuesToScreenCoordinates(CurvesGenerator.SelectedCurve.InputCurve.GetXValue(index), CurvesGenerator.SelectedCurve.InputCurve.GetYValue(index), CurvesGenerator.SelectedCurve.XAxis, CurvesGenerator.SelectedCurve.YAxis, CurvesGenerator.UIAdapter.Size, CurvesGenerator.UIAdapter.LeftAxisOffset, CurvesGenerator.UIAdapter.RightAxisOffset, CurvesGenerator.UIAdapter.TopAxisOffset, CurvesGenerator.UIAdapter.BottomAxisOffset);
                // Spans 5 scaled pixels on each side of the point, from 36 above it to 18 below.
                // Example: point (100, 80) at DPI 2 gives left 190, top 88, right 210, bottom 196.
                RectF tmpR = new RectF(screenCoord.X * DPIScaleFactor - 5f * DPIScaleFactor, screenCoord.Y * DPIScaleFactor - 36f * DPIScaleFactor, screenCoord.X * DPIScaleFactor + 5f * DPIScaleFactor, screenCoord.Y * DPIScaleFactor + 18f * DPIScaleFactor);
                DropZones.Add(new Tuple<RectF, int>(tmpR, index));
            }
            MouseDownDone = true;
        }

        /// <summary>
        /// Runs on the thread manager's queue. It blocks new Downs, ends any pending detection and
        /// removes the drag cursor. A release within 200 ms of the Down counts as a tap; a later
        /// one is treated as a drop.
        /// </summary>
        private void ReleasePeakAnchorMarker(object sender, PointF locationOnPlot)
        {
            ReadyToAcceptTouch = false;
            CheckingDragOrTap = false;
            UIActivity.RunOnUiThread(() =>
            {
                PlotContainer.RemoveView(DragCursor);
                DragCursor = null;
            });

            if ((DateTime.Now - PeakAnchorMarkerDownTime).TotalMilliseconds <= 200.0)
            {
                // A tap selects the anchor marker and shows the label of its curve point
                bool isLeftMarker = (int)((View)sender).Tag == SelectedPeak.Peak.LeftIndex;
                float leftXValue = (float)SelectedPeak.Curve.InputCurve.GetXValue(SelectedPeak.Peak.LeftIndex);
                float rightXValue = (float)SelectedPeak.Curve.InputCurve.GetXValue(SelectedPeak.Peak.RightIndex);
                CurveDirection direction = SelectedPeak.Curve.XAxis.Direction;

                bool leftIndexFirst = false;
                if (direction == CurveDirection.Ascending)
                    leftIndexFirst = leftXValue <= rightXValue;
                if (direction == CurveDirection.Descending)
                    leftIndexFirst = leftXValue >= rightXValue;

                int tappedIndex = isLeftMarker ? SelectedPeak.Peak.LeftIndex : SelectedPeak.Peak.RightIndex;
                // Tapping the marker that is already selected changes nothing.
                if (SelectedPeakAnchorMarkerIndex != tappedIndex)
                {
                    // Only the tapped marker gets a label. Example: with leftIndexFirst false and
                    // the LeftIndex marker tapped, that marker sits on the right side, so the
                    // right flag becomes true and the left flag false.
                    AnchorMarkerLeftAddLabel = leftIndexFirst ? isLeftMarker : !isLeftMarker;
                    AnchorMarkerRightAddLabel = leftIndexFirst ? !isLeftMarker : isLeftMarker;
                    RemoveAllPeakLabels();
                    DrawPeakAndLevelLabels();
                    UIActivity.PeakPointEditPointSelectedIndex = tappedIndex;
                    SelectedPeakAnchorMarkerIndex = tappedIndex;
                    OnPeakAnchorSelected();
                }
                ReadyToAcceptTouch = true;
                return;
            }

            // Drop path: waits for ShowDragCursor so the drop zones are complete before scanning
            // them.
            SpinWait.SpinUntil(() => MouseDownDone);

            int selectedIndex = -1;
            try
            {
                foreach (Tuple<RectF, int> dz in DropZones)
                {
                    // Uses the same 64-pixel upward shift as UpdateDragCursor, so the release
                    // picks the zone that was highlighted while hovering. Any exception during the
                    // scan is swallowed and leaves selectedIndex at -1.
                    if (dz.Item1.Contains(locationOnPlot.X, locationOnPlot.Y - 64f * DPIScaleFactor))
                    {
                        selectedIndex = dz.Item2;
                        break;
                    }
                }
            }
            catch (Exception)
            {
            }

            bool left = (int)((View)sender).Tag == SelectedPeak.Peak.LeftIndex;

            // After the user has determined the new location of the marker, replace the peak by one with the new boundaries
            if ((selectedIndex == -1 && SelectedPeakAnchorMarkerIndex == -1) || selectedIndex != SelectedPeakAnchorMarkerIndex)
            {
                CurvesGenerator.CurvePointLabelAdapter.RemoveAllCurvePointLabels();
                // The move is taken only if the new point is more than 3 points from the other
                // boundary. Example: with RightIndex 40, dragging the left marker to 37 redraws
                // the old markers, while 36 is accepted.
                if (selectedIndex > -1 && ((left && Math.Abs(SelectedPeak.Peak.RightIndex - selectedIndex) > 3) || (!left && Math.Abs(SelectedPeak.Peak.LeftIndex - selectedIndex) > 3)))
                {
                    bool leftAddLabel = AnchorMarkerLeftAddLabel;
                    bool rightAddLabel = AnchorMarkerRightAddLabel;

                    float left_xvalue = (float)SelectedPeak.Curve.InputCurve.GetXValue(SelectedPeak.Peak.LeftIndex);
                    float right_xvalue = (float)SelectedPeak.Curve.InputCurve.GetXValue(SelectedPeak.Peak.RightIndex);
                    float new_xvalue = (float)SelectedPeak.Curve.InputCurve.GetXValue(selectedIndex);

                    // A swap happens when the new point crosses the other boundary in x. Example:
                    // left x 1.0, right x 2.0, left marker dropped at x 2.5. The label flag then
                    // moves to the other side, so the label stays on the dragged marker.
                    bool doSwapLayout = false;
                    if (left && left_xvalue < right_xvalue && new_xvalue > right_xvalue)
                    {
                        doSwapLayout = true;
                    }
                    else if ((left && left_xvalue > right_xvalue && new_xvalue < right_xvalue))
                    {
                        doSwapLayout = true;
                    }
                    else if (!left && left_xvalue < right_xvalue && left_xvalue > new_xvalue)
                    {
                        doSwapLayout = true;
                    }
                    else if (!left && left_xvalue > right_xvalue && right_xvalue < new_xvalue)
                    {
                        doSwapLayout = true;
                    }


                    if (doSwapLayout && leftAddLabel)
                    {
                        rightAddLabel = true;
                        leftAddLabel = false;
                    }
                    else if (doSwapLayout && rightAddLabel)
                    {
                        rightAddLabel = false;
                        leftAddLabel = true;
                    }

                    AnchorMarkerLeftAddLabel = leftAddLabel;
                    AnchorMarkerRightAddLabel = rightAddLabel;


                    // If the dragged view was the one with the label, the activity's edit index
                    // follows the new point.
                    Tuple<View, bool> anchor = AnchorMarkers.Find(marker => marker.Item1 == sender);

                    if (anchor != null && anchor.Item2 == true)
                    {
                        // Select the moved point if indeed the label was dragged itself instead of its anchor 
                        UIActivity.PeakPointEditPointSelectedIndex = selectedIndex;
                    }

                    // The new peak spans from the dropped point to the unchanged opposite
                    // boundary. It is added before the old peak is removed, and the peak at index
                    // nPeaks - 1 is then selected as the new one.
                    float x = (float)SelectedPeak.Curve.InputCurve.GetXValue(selectedIndex);
                    float y = (float)SelectedPeak.Curve.InputCurve.GetYValue(selectedIndex);
                    float x2 = (float)SelectedPeak.Curve.InputCurve.GetXValue(left ? SelectedPeak.Peak.RightIndex : SelectedPeak.Peak.LeftIndex);
                    float y2 = (float)SelectedPeak.Curve.InputCurve.GetYValue(left ? SelectedPeak.Peak.RightIndex : SelectedPeak.Peak.LeftIndex);

                    CurvesGenerator.UIAdapter.SetBusy();
                    SelectedPeak.Curve.Peaks.AddManualPeakFree(x, y, x2, y2, true);
                    SelectedPeak.Curve.Peaks.Remove(CurvesGenerator.PeakAdapter.SelectedPeak.Peak);

                    UIActivity.IgnorePeakSelected = true;
                    SelectPeak(new PeakWithSettings(SelectedPeak.Curve, SelectedPeak.Curve.Peaks[SelectedPeak.Curve.Peaks.nPeaks - 1]));
                    CurvesGenerator.UIAdapter.SetNotBusy();
                }
                else
                {
                    // Redraws the markers at the current boundaries, which brings back the marker
                    // that ShowDragCursor hid.
                    DrawPeakAnchorMarkers(SelectedPeak.Peak, SelectedPeak.Curve);
                }
            }

            // Done after every drop, whether or not the peak changed.
            DropZones.Clear();
            ReadyToAcceptTouch = true;
        }

        /// <summary>
        /// Places the cursor 16 scaled pixels left (half its width) and 64 above the finger. It
        /// clears point labels, then labels the point whose zone is under the cursor and hides the
        /// cursor while that label shows. IsBusy is cleared at the end in every case.
        /// </summary>
        private void UpdateDragCursor(object sender, PointF p)
        {
            UIActivity.RunOnUiThread(() =>
            {
                DragCursor.SetX((p.X - 16f * DPIScaleFactor));
                DragCursor.SetY(p.Y - 64f * DPIScaleFactor);
                DragCursor.Visibility = ViewStates.Visible;
            });

            //make sure no labels from peaks of previous peaks are drawn as foreground views
            CurvesGenerator.CurvePointLabelAdapter.RemoveAllCurvePointLabels();

            foreach (Tuple<RectF, int> dropZone in DropZones)
            {
                if (dropZone.Item1.Contains(p.X, p.Y - 64f * DPIScaleFactor))
                {
                    int hoveringIndex = dropZone.Item2;

                    float hoveringXvalue = (float)CurvesGenerator.SelectedCurve.InputCurve.GetXValue(hoveringIndex);
                    float hoveringYvalue = (float)CurvesGenerator.SelectedCurve.InputCurve.GetYValue(hoveringIndex);

                    // You want the yvalue to be included so you can see it on his plot itself
                    Marker label = new Marker
                    (
                        string.Concat(
                            string.Format("Point {0}|", hoveringIndex + 1),
                            string.Format("{0} {1}|", hoveringXvalue, CurvesGenerator.SelectedCurve.XAxis.Unit2),
                            string.Format("{0} {1}", hoveringYvalue, CurvesGenerator.SelectedCurve.YAxis.Unit2)
                        ), hoveringXvalue, hoveringYvalue, CurvesGenerator.SelectedCurve.XAxis, CurvesGenerator.SelectedCurve.YAxis, CurvesGenerator.SelectedCurve
                    );
                    CurvesGenerator.CurvePointLabelAdapter.AddCurvePointLabel(label);
                    CurvesGenerator.CurvePointLabelAdapter.DrawCurvePointLabel(label);

                    UIActivity.RunOnUiThread(() =>
                    {
                        if (DragCursor != null && DragCursor.Visibility != ViewStates.Invisible)
                            DragCursor.Visibility = ViewStates.Invisible;
                    });
                    break;
                }
            }
            lock (CurvesGenerator.UIAdapter.ThreadManager.IsBusyLock)
            {
                CurvesGenerator.UIAdapter.ThreadManager.IsBusy = false;
            }
        }

        /// <summary>
        /// A removed selected peak is deselected without a redraw, so only the single redraw below
        /// runs.
        /// </summary>
        protected override void CurvesGeneratorOnPeakRemoved(PeakWithSettings peak)
        {
            if (SelectedPeak == peak)
                DeselectPeak(false);
            CurvesGenerator.Redraw();
        }

        /// <summary>
        /// Labels are removed before the base drawing, so each redraw starts with no label or
        /// marker views.
        /// </summary>
        protected override void CurvesGeneratorOnDrawing()
        {
            RemoveAllPeakLabels();
            base.CurvesGeneratorOnDrawing();
        }

        /// <summary>
        /// During panning or zooming the views are only removed, not rebuilt here.
        /// </summary>
        private void CurvesGeneratorOnDrawingWhilePanningOrZooming()
        {
            RemoveAllPeakLabels();
        }

        protected override void CurvesGeneratorOnPlotCleared()
        {
            RemoveAllPeakLabels();
            base.CurvesGeneratorOnPlotCleared();
        }

        /// <summary>
        /// Hiding the selected curve drops the peak selection and redraws.
        /// </summary>
        private void CurvesGeneratorOnCurveVisibilityChanged(CurveWithSettings curve)
        {
            if (curve == CurvesGenerator.SelectedCurve && SelectedPeak != null)
                DeselectPeak(true);
        }
        
        #endregion DrawPeaks

        #region CLASSES

        /// <summary>
        /// Moves a view's Y in a straight line from its Y at construction to a target Y by calling
        /// SetY on each frame, rather than through the Transformation.
        /// </summary>
        public class MoveAnimation : Animation
        {
            private float mY;
            private float mStartY;

            private View mView;

            public MoveAnimation(View view, float y)
            {
                mView = view;
                mY = y;
                mStartY = view.GetY();
            }

            protected override void ApplyTransformation(float interpolatedTime, Transformation t)
            {
                //update view 
                float newY = mStartY + (mY - mStartY) * interpolatedTime;
                mView.SetY(newY);
                mView.RequestLayout();
            }

            public override void Initialize(int width, int height, int parentWidth, int parentHeight)
            {
                base.Initialize(width, height, parentWidth, parentHeight);
            }

            public override Boolean WillChangeBounds()
            {
                return true;
            }

        }

        /// <summary>
        /// Attached to each peak label. It returns true, so the label consumes the touch while the
        /// plot control still receives it.
        /// </summary>
        public class PlotTouchListener : Java.Lang.Object, View.IOnTouchListener
        {
            private CurvesGenerator<CurvesGeneratorAndroidUIAdapter> CurvesGenerator;

            public PlotTouchListener(CurvesGenerator<CurvesGeneratorAndroidUIAdapter> curvesGenerator)
            {
                this.CurvesGenerator = curvesGenerator;
            }

            public virtual bool OnTouch(View v, MotionEvent e)
            {
                // Example: a touch at (10, 5) inside a label positioned at (200, 300) becomes
                // (210, 305). SetLocation changes the event itself before it is forwarded.
                PointF p = new PointF(e.GetX() + v.GetX(), e.GetY() + v.GetY());
                e.SetLocation(p.X, p.Y);

                // In case the PlotTouchlistener was first attached to the peak label, the mouse position needs to be adjusted towards the main image, thats all the listener does!
                CurvesGenerator.UIAdapter.UIControl.OnTouch(v, e); //directly to ui adapter

                return true;
            }
        }

        #endregion CLASSES

        #region Events

        /// <summary>
        /// Raised after a tap selects a marker that was not selected before.
        /// </summary>
        public event PeakAnchorSelectedEventHandler PeakAnchorSelected;

        public delegate void PeakAnchorSelectedEventHandler();

        protected void OnPeakAnchorSelected()
        {
            // Nothing happens when no handler is subscribed.
            if (PeakAnchorSelected != null)
                PeakAnchorSelected();
        }

        #endregion Events
    }
}
