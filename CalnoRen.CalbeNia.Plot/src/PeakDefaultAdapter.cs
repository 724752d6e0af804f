/*
 * Draws peak baselines, peak offset lines, numbered peak labels and level labels for curves onto
 * the curves canvas of a plot generator, and lets the user select a peak by clicking its label.
 * The adapter listens to the generator's Drawing, DrawingCurve and PeakRemoved events.
 * DrawingCurve draws the lines of each visible, in-plot curve. Drawing rebuilds the list of label
 * hotspots and draws the labels, with the selected curve drawn last. Clicks are hit-tested against
 * the hotspots of the last Drawing pass, and selecting a peak stores it, selects its curve,
 * redraws and raises PeakLabelSelected.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using CalnoRen.CalbeNia.Plot.CurveSettings;
using CalnoRen.CalbeNia.Plot.UIAdapter;

namespace CalnoRen.CalbeNia.Plot
{
    /// <summary>
    /// Plain data holder for a text placed at the axis values X, Y of a curve; the peak anchor
    /// markers are built from it and handed to the curve point label adapter.
    /// </summary>
    public class Marker
    {
        public Marker(string text, double x, double y, Axis xAxis, Axis yAxis, CurveWithSettings curve)
        {
            Text = text;
            X = x;
            Y = y;
            Xaxis = xAxis;
            Yaxis = yAxis;
            Curve = curve;
        }

        public Axis Xaxis;
        public Axis Yaxis;
        public CurveWithSettings Curve;
        public double X;
        public double Y;
        public string Text;
    }

    public class PeakDefaultAdapter<T> : IPeakAdapter<T> where T : PlotGeneratorUIAdapterBase<ICurvesGenerator>, ICurvesGeneratorUIAdapter
    {
        /// <summary>
        /// Source of the canvas, axis offsets and curves; it may be null after construction, but
        /// every drawing and selection method uses it without a null check.
        /// </summary>
        protected CurvesGenerator<T> CurvesGenerator;
        /// <summary>
        /// Each entry pairs a label rectangle in screen pixels with its peak and curve; it is
        /// cleared and refilled on every DrawPeakAndLevelLabels call, so it only describes the
        /// labels of the last drawing pass.
        /// </summary>
        protected List<Tuple<Rectangle, PeakWithSettings>> PeakMouseHotSpots = new List<Tuple<Rectangle, PeakWithSettings>>();


        /// <summary>
        /// Drawing code compares this wrapper by its Peak reference, because the wrappers stored in
        /// the hotspots are recreated on each pass.
        /// </summary>
        private PeakWithSettings selectedPeak = null;
        public PeakWithSettings SelectedPeak
        {
            get { return selectedPeak; }
            set { selectedPeak = value; }
        }

        public delegate void PeakLabelSelectedEvent();
        public event PeakLabelSelectedEvent PeakLabelSelected;
        public delegate void PeakLabelDeselectedEvent();
        public event PeakLabelDeselectedEvent PeakLabelDeselected;

        /// <summary>
        /// A null generator is accepted, and then no handlers are attached until SetCurvesGenerator
        /// is called.
        /// </summary>
        public PeakDefaultAdapter(CurvesGenerator<T> curvesGenerator)
        {
            this.CurvesGenerator = curvesGenerator;
            if (this.CurvesGenerator != null)
            {
                this.CurvesGenerator.Drawing += CurvesGeneratorOnDrawing;
                this.CurvesGenerator.DrawingCurve += CurvesGeneratorOnDrawingCurve;
                this.CurvesGenerator.PeakRemoved += CurvesGeneratorOnPeakRemoved;
            }
        }

        /// <summary>
        /// Counts the label hotspots of the last pass, not the peaks on the curves, so peaks whose
        /// labels fell outside the plot grid are not included.
        /// </summary>
        public virtual int PeaksCount
        {
            get
            {
                return this.PeakMouseHotSpots.Count;
            }
        }

        /// <summary>
        /// Replaces the reference and moves the event handlers to the new generator.
        /// </summary>
        public virtual void SetCurvesGenerator(CurvesGenerator<T> curvesGenerator)
        {
            // Detaching from the old generator first stops it from triggering drawing on this
            // adapter; passing the same generator again ends with exactly one subscription per
            // event.
            if (this.CurvesGenerator != null)
            {
                this.CurvesGenerator.Drawing -= CurvesGeneratorOnDrawing;
                this.CurvesGenerator.DrawingCurve -= CurvesGeneratorOnDrawingCurve;
                this.CurvesGenerator.PeakRemoved -= CurvesGeneratorOnPeakRemoved;
            }
            this.CurvesGenerator = curvesGenerator;
            if (this.CurvesGenerator != null)
            {
                this.CurvesGenerator.Drawing += CurvesGeneratorOnDrawing;
                this.CurvesGenerator.DrawingCurve += CurvesGeneratorOnDrawingCurve;
                this.CurvesGenerator.PeakRemoved += CurvesGeneratorOnPeakRemoved;
            }
        }

        /// <summary>
        /// For each non-null peak, a non-linear baseline is drawn as a polyline, and any other
        /// baseline as a straight line between its left and right points. Only linear-baseline
        /// peaks get the half-width line, when selected. Every peak gets a vertical line at PeakX
        /// from OffsetY up to PeakY.
        /// </summary>
        public virtual void DrawPeaks(CurveWithSettings curve)
        {
            CalnoRen.Analysis.Peak peak = null;
            CalnoRen.Analysis.NonLinearBaseLinePeak nonLinearPeak = null;

            // Repeats the check made in the DrawingCurve handler, so direct calls also skip hidden
            // curves.
            if (!curve.Visible || !curve.IsInPlot)
            {
                return;
            }

            if (curve.Peaks != null)
            {
                foreach (var item in curve.Peaks)
                {
                    if (item == null) continue;
                    peak = item;

                    CalnoRen.Analysis.NonLinearBaseLinePeak nlPeak = peak as CalnoRen.Analysis.NonLinearBaseLinePeak;

                    if (nlPeak != null)
                    {
                        nonLinearPeak = nlPeak;

                        DrawHelpLines(nonLinearPeak.NlBlineX, nonLinearPeak.NlBlineY, curve.XAxis, curve.YAxis, curve.CurveColor);
                    }
                    else
                    {
                        //Draw baseline
                        this.CurvesGenerator.UIAdapter.DrawLineCurvesCanvas(PlotGeneratorUtils.ConvertAxisValuesToScreenCoordinates(peak.LeftX, peak.LeftY, curve.XAxis, curve.YAxis, this.CurvesGenerator.UIAdapter.Size, this.CurvesGenerator.UIAdapter.LeftAxisOffset, this.CurvesGenerator.UIAdapter.RightAxisOffset, this.CurvesGenerator.UIAdapter.TopAxisOffset, this.CurvesGenerator.UIAdapter.BottomAxisOffset), PlotGeneratorUtils.ConvertAxisValuesToScreenCoordinates(peak.RightX, peak.RightY, curve.XAxis, curve.YAxis, this.CurvesGenerator.UIAdapter.Size, this.CurvesGenerator.UIAdapter.LeftAxisOffset, this.CurvesGenerator.UIAdapter.RightAxisOffset, this.CurvesGenerator.UIAdapter.TopAxisOffset, this.CurvesGenerator.UIAdapter.BottomAxisOffset), curve.CurveColor, true);
                        // Compares the underlying Peak, not the wrapper, since a new
                        // PeakWithSettings is built for every hotspot.
                        if (SelectedPeak != null && peak == SelectedPeak.Peak)
                        {
                            DrawPeakHalfWidthLine(curve, peak, curve.CurveColor);
                        }
                    }

                    // Draw line from peak to peak offset
                    this.CurvesGenerator.UIAdapter.DrawLineCurvesCanvas(PlotGeneratorUtils.ConvertAxisValuesToScreenCoordinates(peak.PeakX, peak.OffsetY, curve.XAxis, curve.YAxis, this.CurvesGenerator.UIAdapter.Size, this.CurvesGenerator.UIAdapter.LeftAxisOffset, this.CurvesGenerator.UIAdapter.RightAxisOffset, this.CurvesGenerator.UIAdapter.TopAxisOffset, this.CurvesGenerator.UIAdapter.BottomAxisOffset), PlotGeneratorUtils.ConvertAxisValuesToScreenCoordinates(peak.PeakX, peak.PeakY, curve.XAxis, curve.YAxis, this.CurvesGenerator.UIAdapter.Size, this.CurvesGenerator.UIAdapter.LeftAxisOffset, this.CurvesGenerator.UIAdapter.RightAxisOffset, this.CurvesGenerator.UIAdapter.TopAxisOffset, this.CurvesGenerator.UIAdapter.BottomAxisOffset), curve.CurveColor, true);
                }
            }
        }

        /// <summary>
        /// Joins consecutive points with segments, so three points give two segments and fewer than
        /// two points draw nothing; Y must be at least as long as X.
        /// </summary>
        protected virtual void DrawHelpLines(double[] X, double[] Y, Axis xAxis, Axis yAxis, CurveSettings.CurveColors color)
        {
            for (int j = 1; j < X.Length; j++)
            {
                this.CurvesGenerator.UIAdapter.DrawLineCurvesCanvas(PlotGeneratorUtils.ConvertAxisValuesToScreenCoordinates(X[j - 1], Y[j - 1], xAxis, yAxis, this.CurvesGenerator.UIAdapter.Size, this.CurvesGenerator.UIAdapter.LeftAxisOffset, this.CurvesGenerator.UIAdapter.RightAxisOffset, this.CurvesGenerator.UIAdapter.TopAxisOffset, this.CurvesGenerator.UIAdapter.BottomAxisOffset), PlotGeneratorUtils.ConvertAxisValuesToScreenCoordinates(X[j], Y[j], xAxis, yAxis, this.CurvesGenerator.UIAdapter.Size, this.CurvesGenerator.UIAdapter.LeftAxisOffset, this.CurvesGenerator.UIAdapter.RightAxisOffset, this.CurvesGenerator.UIAdapter.TopAxisOffset, this.CurvesGenerator.UIAdapter.BottomAxisOffset), color, true);
            }
        }

        public virtual void DrawPeakAndLevelLabels()
        {
            // Cleared first so that rectangles from an earlier layout can no longer catch clicks.
            this.PeakMouseHotSpots.Clear();

            foreach (CurveWithSettings item in this.CurvesGenerator.CurvesAndSettings)
            {
                CurveWithSettings curve = item;

                if (!curve.IsInPlot) continue;

                if (curve.Visible && curve.Peaks != null)
                {
                    // The selected curve is skipped here and drawn after the loop, so its labels
                    // are painted over the others; its hotspots also come last, and
                    // IsPeakLabelClicked returns the first match, so an overlapping label of
                    // another curve wins the hit test.
                    if (curve != this.CurvesGenerator.SelectedCurve)
                    {
                        DrawPeakLabels(curve);
                    }
                }
            }

            if (this.CurvesGenerator.SelectedCurve != null && this.CurvesGenerator.SelectedCurve.Visible && this.CurvesGenerator.SelectedCurve.Peaks != null)
            {
                DrawPeakLabels(this.CurvesGenerator.SelectedCurve);
            }
        }

        /// <summary>
        /// Labels are numbered from 1 in the order of the non-null peaks. The number is incremented
        /// before the grid check, so peaks outside the visible grid still use up their number and
        /// the visible labels keep their numbers when the view changes.
        /// </summary>
        protected virtual void DrawPeakLabels(CurveWithSettings curve, bool addHotSpot = true)
        {
            CalnoRen.Analysis.Peak peak = null;
            int labelNumber = 0;
            Axis xAxis = curve.XAxis;
            Axis yAxis = curve.YAxis;

            foreach (var item in curve.Peaks)
            {
                if (item == null) continue;
                peak = item;

                labelNumber++;

                string label = labelNumber.ToString();

                // For example, the third peak with Label "A" gets the text "3|A".
                string htmlLabel = string.Format("{0}|{1}", label, peak.Label);

                PointF p = PlotGeneratorUtils.ConvertAxisValuesToScreenCoordinates(peak.PeakX, peak.PeakY, xAxis, yAxis, this.CurvesGenerator.UIAdapter.Size, this.CurvesGenerator.UIAdapter.LeftAxisOffset, this.CurvesGenerator.UIAdapter.RightAxisOffset, this.CurvesGenerator.UIAdapter.TopAxisOffset, this.CurvesGenerator.UIAdapter.BottomAxisOffset);
                // A label whose peak point lies outside the plot grid is neither drawn nor given a
                // hotspot.
                if (!PlotGeneratorUtils.IsInsidePlotGridRectangle(new PointF(p.X, p.Y), this.CurvesGenerator.UIAdapter.LeftAxisOffset, this.CurvesGenerator.UIAdapter.RightAxisOffset, this.CurvesGenerator.UIAdapter.TopAxisOffset, this.CurvesGenerator.UIAdapter.BottomAxisOffset, this.CurvesGenerator.UIAdapter.Width, this.CurvesGenerator.UIAdapter.Height))
                    continue;

                PointF pOffset = PlotGeneratorUtils.ConvertAxisValuesToScreenCoordinates(peak.PeakX, peak.OffsetY, xAxis, yAxis, this.CurvesGenerator.UIAdapter.Size, this.CurvesGenerator.UIAdapter.LeftAxisOffset, this.CurvesGenerator.UIAdapter.RightAxisOffset, this.CurvesGenerator.UIAdapter.TopAxisOffset, this.CurvesGenerator.UIAdapter.BottomAxisOffset);
                // Screen Y grows downward, so this case is a peak whose offset point lies above
                // its tip on screen. The label is moved below the point: with text height 12,
                // PeakLabelOffsetY 5 and outline width 1, p.Y 100 becomes 117, and the drawn
                // rectangle spans 98 to 112.
                if (pOffset.Y < p.Y)
                {
                    //offset to remove overlapping texts
                    p.Y += (this.CurvesGenerator.UIAdapter.MeasureString(htmlLabel, CurveFonts.PeakLabelFont).Height + CurveSettings.CurveSettings.PeakLabelOffsetY);
                }

                // The returned rectangle is the drawn label box and becomes the click hotspot.
                Rectangle hotSpot = DrawPeakOrLevelLabel(htmlLabel, p, curve.CurveColor, SelectedPeak != null && peak == SelectedPeak.Peak);

                if (addHotSpot)
                {
                    // An entry is skipped when a hotspot with the same position and size and the
                    // same Peak already exists, so drawing the same curve twice in one pass adds
                    // no duplicates.
                    bool rectFound = false;
                    for (int i = 0; i < this.PeakMouseHotSpots.Count; i++)
                    {
                        var rect = this.PeakMouseHotSpots[i].Item1;
                        if (rect.Location == hotSpot.Location && rect.Bottom == hotSpot.Bottom && rect.Height == hotSpot.Height &&
                            rect.Left == hotSpot.Left && rect.Right == hotSpot.Right && rect.Top == hotSpot.Top &&
                            rect.Width == hotSpot.Width && rect.X == hotSpot.X && rect.Y == hotSpot.Y &&
                            this.PeakMouseHotSpots[i].Item2.Peak == peak)
                        {
                            rectFound = true;
                        }
                    }

                    if (!rectFound)
                    {
                        var tmpItem = new PeakWithSettings(curve, peak);
                        this.PeakMouseHotSpots.Add(new Tuple<Rectangle, PeakWithSettings>(hotSpot, tmpItem));
                    }

                }

                // Reads the selection through the generator's PeakAdapter rather than this
                // instance, which matches SelectedPeak only when this adapter is that PeakAdapter.
                if (this.CurvesGenerator.PeakAdapter.SelectedPeak != null && peak == this.CurvesGenerator.PeakAdapter.SelectedPeak.Peak)
                {
                    DrawPeakAnchorMarkers(peak, curve);
                }
            }

        }

        /// <summary>
        /// Draws each non-null level's Label at LevelX, LevelY without a highlight, without a grid
        /// check and without a hotspot, so level labels cannot be clicked.
        /// </summary>
        protected virtual void DrawLevelLabels(CurveWithSettings Curve)
        {
            CalnoRen.Analysis.Level level = null;
            Axis xAxis = Curve.XAxis;
            Axis yAxis = Curve.YAxis;


            foreach (CalnoRen.Analysis.Level item in Curve.Levels)
            {
                if (item == null) continue;
                level = item;

                string label = level.Label;


                PointF p = PlotGeneratorUtils.ConvertAxisValuesToScreenCoordinates(level.LevelX, level.LevelY, xAxis, yAxis, this.CurvesGenerator.UIAdapter.Size, this.CurvesGenerator.UIAdapter.LeftAxisOffset, this.CurvesGenerator.UIAdapter.RightAxisOffset, this.CurvesGenerator.UIAdapter.TopAxisOffset, this.CurvesGenerator.UIAdapter.BottomAxisOffset);

                DrawPeakOrLevelLabel(label, p, Curve.CurveColor, false);
            }
        }

        /// <summary>
        /// The label box is centred horizontally on p, with its bottom edge PeakLabelOffsetY above
        /// p. For example, text 30x12 with outline width 1, offset 5 and p = (100, 200) gives a box
        /// at (84, 181) of size 32x14, whose bottom is at 195.
        /// </summary>
        protected virtual Rectangle DrawPeakOrLevelLabel(string text, PointF p, CurveSettings.CurveColors backcolor, bool highlighted)
        {
            SizeF textSize = (SizeF)this.CurvesGenerator.UIAdapter.MeasureString(text, CurveFonts.PeakLabelFont);

            p.X -= (textSize.Width / 2 + CurveSettings.CurveSettings.LabelOutLineLineWidth);
            p.Y -= (textSize.Height + CurveSettings.CurveSettings.LabelOutLineLineWidth * 2 + CurveSettings.CurveSettings.PeakLabelOffsetY);

            // The position is rounded, but the text size is truncated when cast to int.
            Rectangle rect = new Rectangle(Convert.ToInt32(Math.Round(p.X)), Convert.ToInt32(Math.Round(p.Y)), (int)textSize.Width + CurveSettings.CurveSettings.LabelOutLineLineWidth * 2, (int)textSize.Height + CurveSettings.CurveSettings.LabelOutLineLineWidth * 2);
            this.CurvesGenerator.UIAdapter.DrawRectangleCurvesCanvas(rect, backcolor, CurveSettings.PlotColors.None, true);

            // A highlighted label gets a second draw of the same rectangle, with the final flag
            // false.
            if (highlighted)
            {
                this.CurvesGenerator.UIAdapter.DrawRectangleCurvesCanvas(rect, backcolor, CurveSettings.PlotColors.None, false);
            }

            PointF P2 = p;
            P2.Y += CurveSettings.CurveSettings.LabelOutLineLineWidth;
            P2.X += CurveSettings.CurveSettings.LabelOutLineLineWidth;

            // Every comma in the label text is drawn as a dot.
            this.CurvesGenerator.UIAdapter.DrawStringCurvesCanvas(text.Replace(',', '.'), P2, CurveFonts.PeakLabelFont);


            return rect;
        }

        /// <summary>
        /// Takes the baseline through the left and right points and shifts it up by half of
        /// PeakValue. It then searches the samples from PeakIndex toward each boundary index,
        /// boundaries excluded, for the sample whose Y lies closest to that line, and joins the two
        /// samples it finds. If RightX equals LeftX the slope is not finite, no distance compares
        /// below double.MaxValue, and nothing is drawn.
        /// </summary>
        protected virtual void DrawPeakHalfWidthLine(CurveWithSettings curve, CalnoRen.Analysis.Peak p, CurveSettings.CurveColors color)
        {
            //line equation from left and right y coordinates
            double slope = (p.RightY - p.LeftY) / (p.RightX - p.LeftX);
            // Example: left (0, 2) and right (10, 4) give a slope of 0.2 and an intercept of 2;
            // with PeakValue 6 the intercept becomes 5, so the target Y at x = 5 is 6.
            double intercept = p.LeftY - slope * p.LeftX;

            //y value of line at half peak height
            intercept = intercept + p.PeakValue / 2;


            double diff = double.MaxValue;

            // find x index for half width line and draw line
            double currentY = 0;
            // int.MaxValue marks "not found"; upperIndex receives the sample found while walking
            // toward lower indices, and lowerIndex the one toward higher indices.
            int upperIndex = int.MaxValue;
            int lowerIndex = int.MaxValue;

            // find nearest lower x index at half width line
            double predY;
            int lowerHalfwidthBoudary = Math.Min(p.LeftIndex, p.RightIndex);
            int upperHalfwidthBoudary = Math.Max(p.LeftIndex, p.RightIndex);
            // When PeakIndex is at or below the lower boundary, this loop does not run, the index
            // stays unset, and no line is drawn.
            for (int i = p.PeakIndex; i > lowerHalfwidthBoudary; i--)
            {
                predY = curve.GetXValue(i) * slope + intercept;
                currentY = Math.Abs(curve.GetYValue(i) - predY);

                if (currentY < diff)
                {
                    diff = currentY;
                    upperIndex = i; //upper
                }
            }

            // find nearest upper x index at half width line
            diff = double.MaxValue;
            for (int i = p.PeakIndex; i < upperHalfwidthBoudary; i++)
            {
                predY = curve.GetXValue(i) * slope + intercept;
                currentY = Math.Abs(curve.GetYValue(i) - predY);

                if (currentY < diff)
                {
                    diff = currentY;
                    lowerIndex = i; //lover
                }
            }

            // Both sides must have produced a sample, otherwise GetXValue would be called with
            // int.MaxValue.
            if (upperIndex != int.MaxValue && lowerIndex != int.MaxValue)
            {
                this.CurvesGenerator.UIAdapter.DrawLineCurvesCanvas(PlotGeneratorUtils.ConvertAxisValuesToScreenCoordinates(curve.GetXValue(upperIndex), curve.GetYValue(upperIndex), curve.XAxis, curve.YAxis, this.CurvesGenerator.UIAdapter.Size, this.CurvesGenerator.UIAdapter.LeftAxisOffset, this.CurvesGenerator.UIAdapter.RightAxisOffset, this.CurvesGenerator.UIAdapter.TopAxisOffset, this.CurvesGenerator.UIAdapter.BottomAxisOffset), PlotGeneratorUtils.ConvertAxisValuesToScreenCoordinates(curve.GetXValue(lowerIndex), curve.GetYValue(lowerIndex), curve.XAxis, curve.YAxis, this.CurvesGenerator.UIAdapter.Size, this.CurvesGenerator.UIAdapter.LeftAxisOffset, this.CurvesGenerator.UIAdapter.RightAxisOffset, this.CurvesGenerator.UIAdapter.TopAxisOffset, this.CurvesGenerator.UIAdapter.BottomAxisOffset), color, true);
            }


        }

        protected virtual void DrawPeakAnchorMarkers(CalnoRen.Analysis.Peak peak, CurveWithSettings curve)
        {
            // Removes every curve point label, not only earlier peak anchors, before adding one
            // anchor at each baseline endpoint.
            this.CurvesGenerator.CurvePointLabelAdapter.RemoveAllCurvePointLabels();
            this.CurvesGenerator.CurvePointLabelAdapter.AddCurvePointLabel(new Marker(CurveSettings.CurveSettings.PeakLabelAnchor, peak.LeftX, peak.LeftY, curve.XAxis, curve.YAxis, curve));
            this.CurvesGenerator.CurvePointLabelAdapter.AddCurvePointLabel(new Marker(CurveSettings.CurveSettings.PeakLabelAnchor, peak.RightX, peak.RightY, curve.XAxis, curve.YAxis, curve));
            this.CurvesGenerator.CurvePointLabelAdapter.DrawCurvePointLabels();

        }

        /// <summary>
        /// The point is rounded to whole pixels, and the hotspots are searched in the order they
        /// were added. The ref argument is only written on a hit and is left unchanged when false
        /// is returned.
        /// </summary>
        public virtual bool IsPeakLabelClicked(PointF point, ref PeakWithSettings peak)
        {
            foreach (var item in this.PeakMouseHotSpots)
            {
                Rectangle area = item.Item1;
                if (area.Contains(Convert.ToInt32(Math.Round(point.X)), Convert.ToInt32(Math.Round(point.Y))))
                {
                    //overlapping peaks are not drawn, check if peak is on drawing area
                    if (item.Item2.Curve == null) continue;

                    peak = item.Item2;
                    return true;
                }
            }

            return false;

        }

        /// <summary>
        /// A null peak is ignored, and selecting the same Peak again, even through another wrapper,
        /// causes no redraw and no event. The selection is stored before Redraw so that the redraw
        /// draws the highlight, the half-width line and the anchor markers.
        /// </summary>
        public virtual void SelectPeak(PeakWithSettings peak)
        {
            if (peak == null) return;
            if (SelectedPeak == null || SelectedPeak.Peak != peak.Peak)
            {
                SelectedPeak = peak;
                this.CurvesGenerator.SetSelectedCurve(peak.Curve);
                this.CurvesGenerator.Redraw(false, false, true);

                OnPeakLabelSelected();
            }
        }

        /// <summary>
        /// Does nothing when no peak is selected. Otherwise it removes all curve point labels,
        /// which takes away the anchors, and raises PeakLabelDeselected even when the redraw is
        /// suppressed.
        /// </summary>
        public virtual void DeselectPeak(bool redraw = true)
        {
            if (SelectedPeak != null)
            {
                SelectedPeak = null;
                this.CurvesGenerator.CurvePointLabelAdapter.RemoveAllCurvePointLabels();
                if (redraw)
                {
                    this.CurvesGenerator.Redraw(false, false, true);
                }
                OnPeakLabelDeselected();
            }

        }

        /* Event handler */
        protected virtual void CurvesGeneratorOnPlotCleared()
        {
            DeselectPeak();
        }

        protected virtual void CurvesGeneratorOnDrawing()
        {
            DrawPeakAndLevelLabels();
        }

        /// <summary>
        /// Draws only the lines of the peaks; the labels are drawn in the Drawing handler so that
        /// they can be collected as hotspots in one pass.
        /// </summary>
        protected virtual void CurvesGeneratorOnDrawingCurve(CurveWithSettings curve)
        {
            if (!curve.IsInPlot) return;
            if (!curve.Visible) return;

            DrawPeaks(curve);
        }

        protected virtual void CurvesGeneratorOnPeakRemoved(PeakWithSettings peak)
        {
            // Compares the wrappers with ==, not their Peak as SelectPeak does.
            if (SelectedPeak == peak)
            {
                // Deselects without redrawing, because the handler redraws once below in either
                // case.
                DeselectPeak(false);
            }

            this.CurvesGenerator.Redraw(false, false, true);
        }

        protected void OnPeakLabelSelected()
        {
            // The event is raised only when it has subscribers, which avoids invoking a null
            // delegate.
            if (this.PeakLabelSelected != null)
            {
                this.PeakLabelSelected();
            }
        }

        protected void OnPeakLabelDeselected()
        {
            if (this.PeakLabelDeselected != null)
            {
                this.PeakLabelDeselected();
            }
        }


    }

}
