using System;
using System.Drawing;
using System.Linq;

using CalnoRen.Plottables;
using CalnoRen.CalbeNia.Plot.UIAdapter;

namespace CalnoRen.CalbeNia.Plot
{
    #region select curvepoint delegate classes

    /// <summary>
    /// Adapter used by select curve point and curve line tool.
    /// </summary>
    public class SelectCurvePointOrLineDefaultAdapter<T> : ISelectCurvePointOrLineAdapter<T> where T : PlotGeneratorUIAdapterBase<ICurvesGenerator>, ICurvesGeneratorUIAdapter
    {
        #region members & Construction
        /// <summary>
        /// CurvesGenerator to adapt
        /// </summary>
        protected CurvesGenerator<T> CurvesGenerator;

        /// <summary>
        /// Constructor
        /// </summary>
        public SelectCurvePointOrLineDefaultAdapter(CurvesGenerator<T> curvesGenerator)
        {
            CurvesGenerator = curvesGenerator;
            // -1 means no point is selected; every method here treats any value above -1 as a live
            // selection.
            PointSelectedIndex = -1;

            if (CurvesGenerator != null)
            {
                // SetCurvesGenerator moves these handlers to a generator set later.
                CurvesGenerator.PointClicked += CurvesGeneratorOnPointClicked;
                CurvesGenerator.SelectedCurveChanged += CurvesGeneratorOnSelectedCurveChanged;
            }
        }
        #endregion

        #region properties & events

        /// <summary>
        /// Gets or sets the selected point index.
        /// </summary>
        public int PointSelectedIndex { get; set; }
        #endregion

        #region drawn methods

        /// <summary>
        /// Sets curve generator to adapt. 
        /// </summary>
        public virtual void SetCurvesGenerator(CurvesGenerator<T> curvesGenerator)
        {
            // PointSelectedIndex is left as it was; the event handlers move to the new generator.
            if (CurvesGenerator != null)
            {
                CurvesGenerator.PointClicked -= CurvesGeneratorOnPointClicked;
                CurvesGenerator.SelectedCurveChanged -= CurvesGeneratorOnSelectedCurveChanged;
            }
            CurvesGenerator = curvesGenerator;
            if (CurvesGenerator != null)
            {
                CurvesGenerator.PointClicked += CurvesGeneratorOnPointClicked;
                CurvesGenerator.SelectedCurveChanged += CurvesGeneratorOnSelectedCurveChanged;
            }
        }

        /// <summary>
        /// Selects the next point in selected curve.
        /// </summary>
        public virtual void SelectNextPoint()
        {
            if (CurvesGenerator.SelectedCurve != null)
            {
                if (PointSelectedIndex != -1)
                {
                    if (PointSelectedIndex < CurvesGenerator.SelectedCurve.NPoints - 1)
                    {
                        SelectPoint(PointSelectedIndex + 1, CurvesGenerator.SelectedCurve);
                        return;
                    }
                }
                // Reached both with no selection and on the last point, so stepping past the end
                // wraps to index 0. The secondary-axis flag is not passed, so it resets to false.
                SelectPoint(0, CurvesGenerator.SelectedCurve);
            }
        }

        /// <summary>
        /// Selects the previous point in selected curve
        /// </summary>
        public virtual void SelectPreviousPoint()
        {
            if (CurvesGenerator.SelectedCurve != null)
            {
                if (PointSelectedIndex != -1)
                {
                    if (PointSelectedIndex > 0)
                    {
                        // At index 0 or with no selection nothing happens; unlike SelectNextPoint
                        // there is no wrap-around.
                        SelectPoint(PointSelectedIndex - 1, CurvesGenerator.SelectedCurve, CurvesGenerator.SelectedCurveIsSecondaryYAxis);
                    }
                }
            }
        }

        /// <summary>
        /// Selects the specified curve point in the specified curve.
        /// </summary>
        /// <param name="pointIndex">Point index in curve to select</param>
        /// <param name="curve">Curve that contains the point</param>
        /// <param name="secondaryYAxis">Selected curve is secondary y-axis curve</param>
        public virtual void SelectPoint(int pointIndex, CurveWithSettings curve, bool secondaryYAxis = false)
        {
            // Set before the range checks, so the flag changes even when the index is out of range
            // and nothing is selected.
            CurvesGenerator.SelectedCurveIsSecondaryYAxis = secondaryYAxis;
            // Indexes below 0 or at or above NPoints are ignored silently, without clearing the
            // current selection or raising an event.
            if (pointIndex > -1)
            {
                if (pointIndex < curve.NPoints)
                {
                    // Peak and existing point labels are cleared without redrawing, so that the
                    // single Redraw below covers every change.
                    CurvesGenerator.PeakAdapter.DeselectPeak(false);
                    CurvesGenerator.CurvePointLabelAdapter.RemoveAllCurvePointLabels();

                    // False is passed here to avoid a second redraw; this method redraws itself
                    // below.
                    CurvesGenerator.SetSelectedCurve(curve, false);
                    PointSelectedIndex = pointIndex;
                    float xValue = (float)curve.GetXValue(PointSelectedIndex);
                    float yValue = (float)curve.GetYValue(PointSelectedIndex);

                    // Shown index is one-based: pointIndex 0 appears as "index 1".
                    string labeltext = string.Format("index {0}, ", PointSelectedIndex + 1);
                    labeltext += string.Format("X {0} {1}, ", xValue, curve.XAxis.Unit2);
                    labeltext += string.Format("Y {0} {1}", yValue, curve.YAxis.Unit2);

                    CurvesGenerator.CurvePointLabelAdapter.AddCurvePointLabel(new Marker(labeltext, xValue, yValue, curve.XAxis, curve.YAxis, curve));
                    CurvesGenerator.Redraw(false, false, true);

                    OnCurvePointSelected();
                }
            }
        }

        /// <summary>
        /// Deselects the selected curve point of selected curve.
        /// </summary>
        /// <param name="redraw">Indicates whether to redraw after deselect.</param>
        public virtual void DeselectPoint(bool redraw = true)
        {
            // Point labels are removed even when no point is selected.
            CurvesGenerator.CurvePointLabelAdapter.RemoveAllCurvePointLabels();
            if (PointSelectedIndex > -1)
            {
                CurvesGenerator.PeakAdapter.DeselectPeak(false);
                PointSelectedIndex = -1;
                if (redraw)
                {
                    CurvesGenerator.Redraw(false, false, true);
                }
                OnCurvePointDeSelected();
            }
            else
            {
                // With no point selected, only the peak is cleared, and the caller's redraw choice
                // passes through to the peak adapter.
                CurvesGenerator.PeakAdapter.DeselectPeak(redraw);
            }
        }
        #endregion

        #region Protected methods

        /// <summary>
        /// Find nearest curve to point and nereast point in the nearest curve. Select the nearest point within range from pixel to value select.
        /// </summary>
        /// <param name="point">Point for search for nearest datapoint</param>
        /// <param name="selectedCurveOnly">Search within selected curve.</param>
        protected virtual void SelectNearestCurvePoint(PointF point, bool selectedCurveOnly = false)
        {
            if (CurvesGenerator.CurvesCount > 0)
            {
                CurveWithSettings nearestCurve;
                var nearestDatapointIndex = -1;
                var nearestDatapoint = -1;

                //calculate max distance from pixel to select.
                var pixelToValueSelect = (CurvesGenerator.UIAdapter.Width >= CurvesGenerator.UIAdapter.Height) ? CurvesGenerator.UIAdapter.Height / 4 : CurvesGenerator.UIAdapter.Width / 4;

                // Looks for the nearest curve first; the point search below then runs again on
                // that curve to get the index and the secondary-axis flag.
                if (!selectedCurveOnly)
                {
                    nearestCurve = CurvesGenerator.GetNearestCurve(Convert.ToInt32(Math.Round(point.X)), Convert.ToInt32(Math.Round(point.Y)), ref nearestDatapointIndex, ref nearestDatapoint);
                }
                else
                {
                    nearestCurve = CurvesGenerator.SelectedCurve;
                }
                bool secondaryYAxis = false;
                if (nearestCurve != null)
                {
                    // If no curve is found, nearestDatapoint stays -1 and the click falls through
                    // to the deselect branch.
                    nearestDatapointIndex = CurvesGenerator.GetNearestDatapoint(nearestCurve, Convert.ToInt32(Math.Round(point.X)), Convert.ToInt32(Math.Round(point.Y)), ref nearestDatapoint, ref secondaryYAxis);
                }

                //select nearest point if within range.
                if (nearestDatapoint != -1 && nearestDatapoint <= pixelToValueSelect)
                {
                    CurvesGenerator.SetSelectedCurve(nearestCurve, true);
                    SelectPoint(nearestDatapointIndex, nearestCurve, secondaryYAxis);
                }
                else
                {
                    // A miss clears the point and peak but redraws once only, and only when
                    // something was actually cleared.
                    bool redraw = false;

                    //if there is already a selected point don't select. Deselect only.
                    if (PointSelectedIndex > -1)
                    {
                        redraw = true;
                        DeselectPoint(false);
                    }
                    if (CurvesGenerator.PeakAdapter.SelectedPeak != null)
                    {
                        redraw = true;
                        CurvesGenerator.PeakAdapter.DeselectPeak(false);
                    }

                    if (redraw)
                    {
                        CurvesGenerator.Redraw(false, false, true);
                    }
                }
            }
        }
        #endregion

        #region events Handlers

        /// <summary>
        /// Called when curves generator point is clicked
        /// </summary>
        protected virtual void CurvesGeneratorOnPointClicked(CurvesGenerator<T>.PointClickedEventArgs pointClickedEventArgs)
        {
            var visibleCurves = false;
            // Clicks are ignored while no curve is visible, so neither peaks nor points can be
            // picked then.
            foreach (var curve in CurvesGenerator.CurvesAndSettings)
            {
                if (curve.Visible)
                {
                    visibleCurves = true;
                    break;
                }
            }
            if (visibleCurves)
            {
                PeakWithSettings selectedPeak = null;

                //Check if peakLabel is Clicked
                if (!CurvesGenerator.PeakAdapter.IsPeakLabelClicked(new PointF(pointClickedEventArgs.X, pointClickedEventArgs.Y), ref selectedPeak))
                {
                    SelectNearestCurvePoint(new PointF(pointClickedEventArgs.X, pointClickedEventArgs.Y));
                }
                else
                {
                    // Point is cleared before the peak is selected; the cleared state is not
                    // redrawn here.
                    DeselectPoint(false);
                    CurvesGenerator.PeakAdapter.SelectPeak(selectedPeak);
                }
            }
        }

        /// <summary>
        /// Called when curves generator selected curve changed
        /// </summary>
        /// <param name="curve"></param>
        protected void CurvesGeneratorOnSelectedCurveChanged(CurveWithSettings curve)
        {
            // Any change of selected curve drops the point selection, so the index never refers to
            // a curve other than the one it was picked on.
            DeselectPoint(false);
        }

        /// <summary>
        /// Delegate for signaling a curve point selection changed.
        /// </summary>
        public delegate void CurvePointSelectedEvent();

        /// <summary>
        /// Occurs when a curve point selection changed.
        /// </summary>
        public event CurvePointSelectedEvent CurvePointSelected;

        /// <summary>
        /// Notifies that curve point selection changed.
        /// </summary>
        public void OnCurvePointSelected()
        {
            if (CurvePointSelected != null)
            {
                CurvePointSelected();
            }
        }

        /// <summary>
        /// Delegate for signaling a curve point is unselected.
        /// </summary>
        public delegate void CurvePointDeSelectedEvent();

        /// <summary>
        /// Occurs when a curve point is unselected.
        /// </summary>
        public event CurvePointDeSelectedEvent CurvePointDeSelected;

        /// <summary>
        /// Notifies that a curve point is unselected.
        /// </summary>
        public void OnCurvePointDeSelected()
        {
            if (CurvePointDeSelected != null)
            {
                CurvePointDeSelected();
            }
        }
        #endregion
    }
    #endregion
}
