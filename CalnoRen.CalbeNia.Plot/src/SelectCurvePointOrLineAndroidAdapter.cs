/*
 * Handles point selection on Android curve plots. SetCurvesGenerator subscribes to the generator's
 * click and selected-curve events. Each click then goes either to a clicked peak label or to the
 * nearest data point within a distance limit. A selected point is shown as a single label with its
 * 1-based index and its x and y values; selecting a point clears any selected peak and any earlier
 * labels, and a click far from all curves clears the selection. ForceSelectPointOnSelectedCurve
 * limits one click to the selected curve and is reset by every selection call and after each
 * click.
 */
using System;
using CalnoRen.Plottables;

namespace CalnoRen.CalbeNia.Plot
{
    using CalnoRen.CalbeNia.Plot.UIAdapter;
    using System.Drawing;

    public class SelectCurvePointOrLineAndroidAdapter<T> : SelectCurvePointOrLineDefaultAdapter<T> where T : PlotGeneratorUIAdapterBase<ICurvesGenerator>, ICurvesGeneratorUIAdapter
    {
        /// <summary>
        /// When true, the next click skips peak-label hit testing and searches only the currently
        /// selected curve.
        /// </summary>
        public bool ForceSelectPointOnSelectedCurve;

        /// <summary>The generator is given later through SetCurvesGenerator.</summary>
        public SelectCurvePointOrLineAndroidAdapter() : base(null) { }

        /// <summary>
        /// Must be called before any other member, since they all read CurvesGenerator.
        /// </summary>
        public override void SetCurvesGenerator(CurvesGenerator<T> curvesGenerator)
        {
            CurvesGenerator = curvesGenerator;
            CurvesGenerator.PointClicked += CurvesGeneratorOnPointClicked;
            CurvesGenerator.SelectedCurveChanged += CurvesGeneratorOnSelectedCurveChanged;
        }

        /// <summary>
        /// PointSelectedIndex is reset to -1 first, so a null curve, a curve not in the plot or an
        /// index out of range leaves no point selected. For example, with NPoints 10 the valid
        /// indices are 0 to 9, and index 10 leaves -1.
        /// </summary>
        public override void SelectPoint(int pointIndex, CurveWithSettings curve, bool secondaryYAxis = false)
        {
            CurvesGenerator.SelectedCurveIsSecondaryYAxis = secondaryYAxis;
            ForceSelectPointOnSelectedCurve = false;
            PointSelectedIndex = -1;

            if (curve != null)
            {
                if (curve.IsInPlot)
                {
                    if (pointIndex > -1 && pointIndex < curve.NPoints)
                    {
                        PointSelectedIndex = pointIndex;
                        // Records whether a peak was shown before it is deselected without a
                        // redraw, so a single redraw below covers both changes.
                        bool peakSelected = CurvesGenerator.PeakAdapter.SelectedPeak != null;
                        CurvesGenerator.PeakAdapter.DeselectPeak(false);
                        CurvesGenerator.CurvePointLabelAdapter.RemoveAllCurvePointLabels();
                        CurvesGenerator.SetSelectedCurve(curve, false);
                        double x = curve.GetXValue(PointSelectedIndex);
                        double y = curve.GetYValue(PointSelectedIndex);
                        // Numbering is 1-based for display: index 0 is shown as "Point: 1".
                        string labelText = $"Point: {PointSelectedIndex + 1}";
                        labelText += $", x value: {x} {curve.XAxis.Unit2}";
                        labelText += $", y value: {y} {curve.YAxis.Unit2}";
                        CurvesGenerator.CurvePointLabelAdapter.AddCurvePointLabel(new Marker(labelText, x, y, curve.XAxis, curve.YAxis, curve));
                        // A peak that was on screen needs a full redraw to clear it; otherwise
                        // only the labels are drawn.
                        if (peakSelected)
                        {
                            CurvesGenerator.Redraw(false, false, true);
                        }
                        else
                        {
                            CurvesGenerator.CurvePointLabelAdapter.DrawCurvePointLabels();
                        }
                        OnCurvePointSelected();
                    }
                }
            }

        }

        public override void SelectNextPoint()
        {
            ForceSelectPointOnSelectedCurve = false;
            base.SelectNextPoint();
        }

        public override void SelectPreviousPoint()
        {
            ForceSelectPointOnSelectedCurve = false;
            base.SelectPreviousPoint();
        }

        /// <summary>
        /// The deselect event is raised only when a point was selected, so repeated calls notify
        /// listeners once.
        /// </summary>
        public override void DeselectPoint(bool redraw = true)
        {
            ForceSelectPointOnSelectedCurve = false;
            CurvesGenerator.CurvePointLabelAdapter.RemoveAllCurvePointLabels();
            if (CurvesGenerator.PeakAdapter.SelectedPeak != null)
            {
                CurvesGenerator.PeakAdapter.DeselectPeak(redraw);
            }
            if (PointSelectedIndex > -1)
            {
                PointSelectedIndex = -1;
                OnCurvePointDeSelected();
            }
        }

        protected override void SelectNearestCurvePoint(PointF point, bool selectedCurveOnly = false)
        {
            if (CurvesGenerator.CurvesCount > 0)
            {
                CurveWithSettings nearestCurve;

                int nearestDataPoint = -1;
                int nearestCurveDistance = -1;
                bool peakSelected;

                // A point counts as a hit only within a quarter of the plot's smaller side; for
                // example, an 800 wide by 600 high plot gives 150.
                var maxDistance = CurvesGenerator.UIAdapter.Width >= (CurvesGenerator.UIAdapter.Height) ? CurvesGenerator.UIAdapter.Height / 4 : CurvesGenerator.UIAdapter.Width / 4;

                if (!selectedCurveOnly)
                {
                    // The ref arguments start at -1, meaning nothing found, and the generator
                    // fills them in.
                    nearestCurve = CurvesGenerator.GetNearestCurve((int)Math.Round(point.X), (int)Math.Round(point.Y), ref nearestDataPoint, ref nearestCurveDistance);
                }
                else
                {
                    nearestCurve = CurvesGenerator.SelectedCurve;
                }
                bool selectedSecondaryYAxis = false;
                if (nearestCurve != null)
                {
                    // Recomputes the nearest point and its distance on the chosen curve, and
                    // records whether the hit used the secondary Y axis.
                    nearestDataPoint = CurvesGenerator.GetNearestDatapoint(nearestCurve, (int)Math.Round(point.X), (int)Math.Round(point.Y), ref nearestCurveDistance, ref selectedSecondaryYAxis);
                }

                if (nearestCurveDistance != -1 && nearestCurveDistance <= maxDistance)
                {
                    if (nearestCurve.IsInPlot)
                    {
                        CurvesGenerator.SetSelectedCurve(nearestCurve);

                        SelectPoint(nearestDataPoint, nearestCurve, selectedSecondaryYAxis);
                    }
                }
                else
                {
                    // On a miss, the point and the peak are each cleared without a redraw, and
                    // then one redraw runs if a peak had been shown.
                    peakSelected = false;
                    if (PointSelectedIndex > -1)
                    {
                        DeselectPoint(false);
                    }
                    if (CurvesGenerator.PeakAdapter.SelectedPeak != null)
                    {
                        peakSelected = true;
                        CurvesGenerator.PeakAdapter.DeselectPeak(false);
                    }
                    if (peakSelected)
                    {
                        CurvesGenerator.Redraw(false, false, true);
                    }
                }
            }
        }

        protected override void CurvesGeneratorOnPointClicked(CurvesGenerator<T>.PointClickedEventArgs pointClickedEventArgs)
        {
            // Clicks are ignored while no curve is visible, though the force flag is still reset
            // below.
            var hasVisibleCurve = false;
            foreach (CurveWithSettings curveSettings in CurvesGenerator.CurvesAndSettings)
            {
                if (curveSettings.Visible)
                {
                    hasVisibleCurve = true;
                    break;
                }
            }
            if (hasVisibleCurve)
            {
                if (!ForceSelectPointOnSelectedCurve)
                {
                    PeakWithSettings changedPeak = null;
                    // A hit on a peak label wins over point selection; changedPeak receives the
                    // clicked peak.
                    if (!CurvesGenerator.PeakAdapter.IsPeakLabelClicked(new PointF(pointClickedEventArgs.X, pointClickedEventArgs.Y), ref changedPeak))
                    {
                        SelectNearestCurvePoint(new PointF(pointClickedEventArgs.X, pointClickedEventArgs.Y));
                    }
                    else
                    {
                        DeselectPoint(false);
                        CurvesGenerator.PeakAdapter.SelectPeak(changedPeak);
                    }
                }
                else
                {
                    SelectNearestCurvePoint(new PointF(pointClickedEventArgs.X, pointClickedEventArgs.Y), true);
                }
            }
            // Cleared on every path, so the force flag affects exactly one click.
            ForceSelectPointOnSelectedCurve = false;
        }
    }
}
