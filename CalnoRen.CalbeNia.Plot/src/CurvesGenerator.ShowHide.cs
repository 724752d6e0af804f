namespace CalnoRen.CalbeNia.Plot
{
    public partial class CurvesGenerator<T>
    {
        /// <summary>
        /// Hides every curve, and with them their peaks and labels (peaks are drawn for visible
        /// curves only); a selected peak or point is let go first.
        /// </summary>
        public void HideAllCurvesAndPeaks()
        {
            this.PeakAdapter.DeselectPeak(false);
            this.SelectCurvePointOrLineAdapter.DeselectPoint(false);
            foreach (CurveWithSettings curve in this.CurvesAndSettings.ToArray())
                this.SetCurveVisibility(curve, false, false);
            this.Redraw(false, false, true);
        }

        /// <summary>
        /// Shows every curve with its peaks again and rescales the plot to them.
        /// </summary>
        public void ShowAllCurvesAndPeaks()
        {
            foreach (CurveWithSettings curve in this.CurvesAndSettings.ToArray())
                this.SetCurveVisibility(curve, true, false);
            this.Redraw(true, true, true);
        }
    }
}
