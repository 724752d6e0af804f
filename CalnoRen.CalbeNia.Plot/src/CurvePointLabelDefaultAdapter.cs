using System;
using System.Collections.Generic;
using System.Drawing;
using CalnoRen.CalbeNia.Plot.UIAdapter;
using CalnoRen.CalbeNia.Plot.CurveSettings;

namespace CalnoRen.CalbeNia.Plot
{
    /// <summary>
    /// Keeps a list of markers and draws every one of them each time the curves generator raises
    /// Drawing, so markers stay on screen until they are removed.
    /// </summary>
    public class CurvePointLabelDefaultAdapter<T> : ICurvePointLabelAdapter<T>
        where T : PlotGeneratorUIAdapterBase<ICurvesGenerator>, ICurvesGeneratorUIAdapter
    {
        /// <summary>
        /// Replacing this through SetCurvesGenerator moves the Drawing handler to the new
        /// generator, so drawing is triggered by that generator.
        /// </summary>
        private CurvesGenerator<T> CurvesGenerator;
        private List<Marker> CurvePointLabels;

        /// <summary>
        /// Vertical distance in pixels from the data point to the edge of the label box, also the
        /// length of the pointer tip.
        /// </summary>
        private int MarkerArrowHeight = 25;
        /// <summary>
        /// Half the width of the pointer base in pixels, so the base is 10 pixels wide.
        /// </summary>
        private int MarkerArrowWidth = 5;

        #region Constructors
		/// <summary>
        /// Adapter to handle the drawing of curve point labels.
        /// </summary>
        /// <param name="curvesGenerator">CurvesGenerator used for generating plot.</param>
        public CurvePointLabelDefaultAdapter(CurvesGenerator<T> curvesGenerator)
        {
            CurvePointLabels = new List<Marker>();

            this.CurvesGenerator = curvesGenerator;
            this.CurvesGenerator.Drawing += CurvesGeneratorOnDrawing;
        }
        #endregion

        #region Methods -> Public
		/// <summary>
        /// Sets the CurvesGenerator used for generating plot.
        /// </summary>
        /// <param name="curvesGenerator">CurvesGenerator</param>
        public void SetCurvesGenerator(CurvesGenerator<T> curvesGenerator)
        {
            if (this.CurvesGenerator != null)
                this.CurvesGenerator.Drawing -= CurvesGeneratorOnDrawing;
            this.CurvesGenerator = curvesGenerator;
            if (this.CurvesGenerator != null)
                this.CurvesGenerator.Drawing += CurvesGeneratorOnDrawing;
        }

		/// <summary>
        /// Adds a curve point label to be drawn on the next drawing phase.
        /// </summary>
        /// <param name="label">The marker to add to the next drawing phase.</param>
        public void AddCurvePointLabel(Marker label)
        {
            CurvePointLabels.Add(label);
        }

        /// <summary>
        /// Removes any curve point labels belonging to a specific curve object.
        /// </summary>
        /// <param name="curve">The owner curve of the markers</param>
        public void RemoveCurvePointLabelsByCurve(CurveWithSettings curve)
        {
            // Compares by reference, so only markers holding this exact curve instance are
            // removed.
            CurvePointLabels.RemoveAll(marker => marker.Curve == curve);
        }

		/// <summary>
        /// Removes all curve point labels added by AddCurvePointLabel
        /// </summary>
        public void RemoveAllCurvePointLabels()
        {
            CurvePointLabels.Clear();
        }
        #endregion
        #region Methods -> Private
		/// <summary>
        /// Draws the added curve point labels using DrawCurvePointLabel. 
        /// </summary>
        public void DrawCurvePointLabels()
        {
            // Draws in insertion order, so a later label is painted over an earlier one where they
            // overlap.
            foreach (var label in CurvePointLabels)
            {
                DrawCurvePointLabel(label);
            }
        }
		/// <summary>
        /// Draws the given curve point label by drawing the text and an indicator marker.
        /// </summary>
        /// <param name="label"></param>
        public void DrawCurvePointLabel(Marker label)
        {
            //retrieve the coordinates where we want to put the marker on.
            var screenCoordinates = PlotGeneratorUtils.ConvertAxisValuesToScreenCoordinates(label.X, label.Y,
                                                                                            label.Xaxis, label.Yaxis,
                                                                                            this.CurvesGenerator.UIAdapter.Size,
                                                                                            this.CurvesGenerator.UIAdapter.LeftAxisOffset,
                                                                                            this.CurvesGenerator.UIAdapter.RightAxisOffset,
                                                                                            this.CurvesGenerator.UIAdapter.TopAxisOffset,
                                                                                            this.CurvesGenerator.UIAdapter.BottomAxisOffset);

            //*********measure text and determine the up/down determination*********
            SizeF stringSize = this.CurvesGenerator.UIAdapter.MeasureString(label.Text, CurveFonts.PeakLabelFont, PlotFonts.None);
            // 1 puts the callout above the point, -1 below. With the point at Y 120, a 25 pixel
            // tip and 20 pixel text, 120 - 45 = 75 is greater than a top offset of 50, so it goes
            // above; at Y 60 it would be 15, so it flips below.
            int Ydetermination = ((screenCoordinates.Y - (MarkerArrowHeight + stringSize.Height)) > CurvesGenerator.UIAdapter.TopAxisOffset) ? 1 : -1;

            //*********building background path*********
            int ArrowLeftX, ArrowRightX, Yend;
            int RectTop, RectLeft, RectRight;
            // Multiplying by the direction makes the same formulas build the shape upward or
            // downward.
            Yend = (int)(screenCoordinates.Y - MarkerArrowHeight * Ydetermination);
            // When the callout flips, left and right swap, so the polygon is traced in the
            // opposite direction.
            ArrowLeftX = Convert.ToInt32(Math.Round((screenCoordinates.X - MarkerArrowWidth * Ydetermination)));
            ArrowRightX = Convert.ToInt32(Math.Round((screenCoordinates.X + MarkerArrowWidth * Ydetermination)));

            // Box height is the text height plus twice the outline width, measured past the tip
            // end. With Y 120, 25 tip, 20 text and outline 3, RectTop is 120 - 51 = 69.
            RectTop = (int)(screenCoordinates.Y - (MarkerArrowHeight + stringSize.Height + (CurveSettings.CurveSettings.LabelOutLineLineWidth * 2)) * Ydetermination);
            RectLeft = (int)(screenCoordinates.X - stringSize.Width / 2 - CurveSettings.CurveSettings.LabelOutLineLineWidth);
            // The cast comes before the outline width is added here, unlike RectLeft, so rounding
            // can differ by a pixel between the two sides.
            RectRight = (int)(screenCoordinates.X + stringSize.Width / 2) + CurveSettings.CurveSettings.LabelOutLineLineWidth;

            // Traced from the point up one side of the tip, around the box, then back down to the
            // point, closing the shape on the point it started from.
            List<PointF> PolygonPath = new List<PointF>() { screenCoordinates,
                new PointF(ArrowLeftX, Yend), new PointF(RectLeft, Yend),
                new PointF(RectLeft, RectTop), new PointF(RectRight, RectTop),   //start polygon
                new PointF(RectRight,Yend),new PointF(ArrowRightX, Yend),new PointF(screenCoordinates.X, screenCoordinates.Y)}; //continue polygon

            float Xstart = RectLeft + CurveSettings.CurveSettings.LabelOutLineLineWidth;
            float Ystart;

            // Text starts at whichever box edge is higher on screen: RectTop when above the point,
            // Yend when flipped below.
            if (RectTop > Yend)
                Ystart = Yend + CurveSettings.CurveSettings.LabelOutLineLineWidth;
            else
                Ystart = RectTop + CurveSettings.CurveSettings.LabelOutLineLineWidth;
            PointF textStartPoint = new PointF(Xstart, Ystart);
            // The background is drawn before the text so the text stays visible on top.
            this.CurvesGenerator.UIAdapter.DrawPolygonCurvesCanvas(PolygonPath, CurveColors.MarkerBackColor, PlotColors.None, true);
            this.CurvesGenerator.UIAdapter.DrawStringCurvesCanvas(label.Text, textStartPoint, CurveFonts.PeakLabelFont, PlotFonts.None);
        }
        
        #endregion

        #region Event Handlers
        /// <summary>
        /// Runs on every Drawing event, so labels are drawn again on each redraw of the plot.
        /// </summary>
        private void CurvesGeneratorOnDrawing()
        {
            DrawCurvePointLabels();
        }
        #endregion
    }
}
