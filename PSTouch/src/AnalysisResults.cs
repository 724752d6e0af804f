/*
 * Computes calibration results for each analyte of a scan method from the session's sample and
 * standard curves, and fills the tables the analysis screen shows. ReCalcAll runs the steps in
 * order: Clear resets the shared static state, CalcAllAnalytes picks one peak per analyte per
 * curve and records its signal, position and nominal concentration, FillTableAllResults fits a
 * calibration curve through CreatePlot and writes the summary row, and ShowAnalyteResult writes
 * one row per point. Every member shares static arrays indexed by analyte (0 to 3) and by point,
 * where point 0 is the sample curve and later points are the standards in order. The calculations
 * read the selected measurement's method through Method and do not check it for null past the
 * entry points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalnoRen;
using CalnoRen.Analysis;
using CalnoRen.Plottables;
using CalnoRen.Techniques;
using static CalnoRen.Plottables.Curve;

namespace com.calnoren.pstouch
{
    public class AnalysisResults
    {
        /// <summary>
        /// Picks the row of VolumeConcentration that holds this analyte's standard volumes. A -1 in
        /// step 0 marks an analyte that shares a solution, so the first analyte with the same
        /// SolutionNr and a real value is used instead; if none exists, the analyte's own row is
        /// returned.
        /// </summary>
        private static int GetSolNr(int iAnalyte)
        {
            int solnr = iAnalyte;
            if (AnalysisResults.Method.VolumeConcentration[iAnalyte, 0] == -1.0f)
                for (int i = 0; i < NAnalytes; i++)
                {
                    if ((AnalysisResults.Method.SolutionNr[i] == AnalysisResults.Method.SolutionNr[iAnalyte]) && (AnalysisResults.Method.VolumeConcentration[i, 0] != -1.0f))
                    {
                        solnr = i;
                        break;
                    }
                }
            return solnr;
        }

        /// <summary>
        /// Evaluated on each access, so a change of selected measurement takes effect at once; null
        /// when nothing is selected or its method is not a ScanMethod.
        /// </summary>
        private static ScanMethod Method
        {
            get
            {
                if (AppSession.SelectedMeasurement != null &&
                    AppSession.SelectedMeasurement.Method is ScanMethod scanMethod)
                {
                    return scanMethod;
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// Rows are analytes and columns are points (0 the sample, 1 to 4 the standards); a false
        /// entry drops that point from the count and the fit, but the point still gets a row in the
        /// per-analyte table.
        /// </summary>
        public static bool[,] UseCurve = new bool[,] { { true, true, true, true, true }, { true, true, true, true, true }, { true, true, true, true, true }, { true, true, true, true, true } };
        private static int[] _nValidated;
        private static List<double>[] _conc;
        /// <summary>
        /// Signal per analyte and point, taken as peak height, area or summed slope. The sample
        /// point holds 0.0 when no peak is found, a standard point holds NaN, and NaN is what marks
        /// a point as unusable.
        /// </summary>
        public static List<double>[] _iSign;
        private static List<double>[] _EPeaks;
        /// <summary>
        /// One entry per standard step holding the total volume added to the cell up to and
        /// including that step, summed over all named analytes; all zeros unless volumes are added
        /// to the cell.
        /// </summary>
        private static List<double> _totalAddedStVol;
        private const int NAnalytes = 4;
        public static CalibrationCurve[] CC;
        /// <summary>
        /// Per point factor applied to the signal before fitting; filled by CreatePlot and shown by
        /// ShowAnalyteResult.
        /// </summary>
        private static float[] _dilfactor = new float[5];

        /// <summary>
        /// Five slots, one per point, so ShowAnalyteResult can assign by point index; a slot stays
        /// null until a row is written.
        /// </summary>
        public static List<AnalysisActivity.AllResultsTableItem> AllResultsTableItems = new List<AnalysisActivity.AllResultsTableItem>() { null, null, null, null, null };
        public static List<AnalysisActivity.AnalyteResultsTableItem> Analyte1ResultsTableItems = new List<AnalysisActivity.AnalyteResultsTableItem>() { null, null, null, null, null };
        public static List<AnalysisActivity.AnalyteResultsTableItem> Analyte2ResultsTableItems = new List<AnalysisActivity.AnalyteResultsTableItem>() { null, null, null, null, null };
        public static List<AnalysisActivity.AnalyteResultsTableItem> Analyte3ResultsTableItems = new List<AnalysisActivity.AnalyteResultsTableItem>() { null, null, null, null, null };
        public static List<AnalysisActivity.AnalyteResultsTableItem> Analyte4ResultsTableItems = new List<AnalysisActivity.AnalyteResultsTableItem>() { null, null, null, null, null };

        public static bool[] PlotVisible = new bool[NAnalytes] { true, true, true, true };

        /// <summary>
        /// Returns the first curve in the session collection with the given measurement type, or
        /// null.
        /// </summary>
        private static Curve GetCurve(MeasType type)
        {
            Curve curve = null;

            foreach (Curve c in AppSession.SessionManager.CurveCollection.Keys)
            {
                if (c.MeasType == type)
                {
                    curve = c;
                    break;
                }
            }

            return curve;
        }

        public static void ReCalcAll(bool clearUseChecked = true)
        {
            Clear(clearUseChecked);

            // The pass does not read mm itself: it uses the session's curves and the selected
            // method, so each qualifying measurement repeats the same computation and the tables
            // from the last pass remain.
            foreach (Measurement mm in AppSession.SessionManager)
            {
                if (mm.Method is ScanMethod && mm.nCurves > 0 && Method != null)
                {
                    CalcAllAnalytes();
                    for (int i = 0; i < NAnalytes; i++)
                    {
                        if (!string.IsNullOrEmpty(Method.AnalyteName[i]))
                            InitNewAnalyteResult(i);
                    }
                }
            }
        }

        public static void Clear(bool clearUseChecked = true)
        {
            AllResultsTableItems = new List<AnalysisActivity.AllResultsTableItem>() { null, null, null, null, null };
            Analyte1ResultsTableItems = new List<AnalysisActivity.AnalyteResultsTableItem>() { null, null, null, null, null };
            Analyte2ResultsTableItems = new List<AnalysisActivity.AnalyteResultsTableItem>() { null, null, null, null, null };
            Analyte3ResultsTableItems = new List<AnalysisActivity.AnalyteResultsTableItem>() { null, null, null, null, null };
            Analyte4ResultsTableItems = new List<AnalysisActivity.AnalyteResultsTableItem>() { null, null, null, null, null };

            if (clearUseChecked)
                UseCurve = new bool[,] { { true, true, true, true, true }, { true, true, true, true, true }, { true, true, true, true, true }, { true, true, true, true, true } };

            _iSign = new List<double>[] { new List<double>(4), new List<double>(4), new List<double>(4), new List<double>(4) };
            _EPeaks = new List<double>[] { new List<double>(4), new List<double>(4), new List<double>(4), new List<double>(4) };
            _conc = new List<double>[] { new List<double>(4), new List<double>(4), new List<double>(4), new List<double>(4) };
            _totalAddedStVol = new List<double>();
            CC = new CalibrationCurve[4];

            // Zeros, so a dilution factor not set by CreatePlot shows as 0 in the per-analyte
            // table.
            _dilfactor = new float[NAnalytes + 1];
            _nValidated = new int[4];
        }
        private static void CalcAllAnalytes()
        {
            // Resets only the per-point data and curves; the tables, UseCurve and _dilfactor keep
            // their values.
            _iSign = new List<double>[] { new List<double>(4), new List<double>(4), new List<double>(4), new List<double>(4) };
            _EPeaks = new List<double>[] { new List<double>(4), new List<double>(4), new List<double>(4), new List<double>(4) };
            _conc = new List<double>[] { new List<double>(4), new List<double>(4), new List<double>(4), new List<double>(4) };
            _totalAddedStVol = new List<double>();
            CC = new CalibrationCurve[4];

            Curve curve = GetCurve(MeasType.Sample);
            // Without a sample curve nothing is recorded and FillTableAllResults is not reached.
            if (curve == null || Method == null) { return; }

            Curve[] reversedCurves = new Curve[] { GetCurve(MeasType.Standard_1), GetCurve(MeasType.Standard_2), GetCurve(MeasType.Standard_3), GetCurve(MeasType.Standard_4) };
            // nref counts the standard curves present, and the later loop reads the first nref
            // standard slots.
            int nref = reversedCurves.Count(c => c != null);

            if (curve?.Peaks != null)
            {
                for (int i = 0; i < NAnalytes; i++)
                {
                    bool ispeakfound = false;

                    List<Peak> foundpeaks = new List<Peak>();
                    foreach (Peak p in curve.Peaks)
                    {
                        if (p != null)
                        {
                            // The window is open at both ends: a peak exactly PeakWindow away from
                            // the expected position is not taken.
                            if (p.PeakX > Method.EPeaks[i] - Method.PeakWindow && p.PeakX < Method.EPeaks[i] + Method.PeakWindow)
                                foundpeaks.Add(p);
                        }
                    }

                    if (foundpeaks.Count > 0)
                    {
                        double maxPeakValue = foundpeaks.Max(peak => peak.PeakValue);
                        // The highest PeakValue wins; on a tie the first such peak in the curve's
                        // order is kept.
                        Peak maxpeak = foundpeaks.Where(peak => peak.PeakValue == maxPeakValue).FirstOrDefault();

                        // Tags the chosen peak on the curve itself with the analyte name.
                        maxpeak.AnalyteName = Method.AnalyteName[i];
                        ispeakfound = true;
                        switch (Method.PeakValue)
                        {
                            case enumUsePeakValue.PeakHeight:
                                _iSign[i].Add(Math.Abs(maxpeak.PeakValue));
                                break;
                            case enumUsePeakValue.PeakArea:
                                _iSign[i].Add(maxpeak.Area);
                                break;
                            case enumUsePeakValue.PeakSumSlopes:
                                _iSign[i].Add(maxpeak.MaximumOfDerivativeSum);
                                break;
                        }
                        _EPeaks[i].Add(maxpeak.PeakX);
                    }
                    // The sample point always sits at concentration 0, so each analyte's lists
                    // start with exactly one sample entry.
                    _conc[i].Add(0.0);
                    if (!ispeakfound)
                    {
                        _iSign[i].Add(0.0);
                        _EPeaks[i].Add(double.NaN);
                    }
                }
            }
            else
            {
                for (int i = 0; i < NAnalytes; i++)
                {
                    _conc[i].Add(0.0);
                    _iSign[i].Add(0.0);
                    _EPeaks[i].Add(double.NaN);
                }

            }


            // totvolume is declared outside the step loop, so each entry is cumulative; with 0.05
            // added in each of two steps the entries are 0.05 and 0.1. A -1 counts as 0, so a
            // shared solution is counted once.
            float totvolume = 0;
            for (int i = 0; i < NAnalytes; i++)
            {
                if (Method.StandardsValues == enumStandardsValues.VolumesAddedToCell)
                {
                    for (int j = 0; j < NAnalytes; j++)
                    {
                        if (Method.AnalyteName[j] != "")
                        {
                            totvolume += Method.VolumeConcentration[j, i] == -1.0f ? 0.0f : Method.VolumeConcentration[j, i];
                        }
                    }
                    _totalAddedStVol.Add(totvolume);
                }
                else
                    _totalAddedStVol.Add(0.0);
            }



            for (int main = 0; main < NAnalytes; main++)
            {
                // solnr selects whose volumes are read, while main selects the analyte's own
                // standard concentration and peak window.
                int solnr = GetSolNr(main);
                bool ispeakfound = false;

                float totalstdvolume = 0;
                int std = -1;
                // Each step adds one concentration and one signal, so every list ends with 1 +
                // nref entries.
                for (int i = 0; i < nref; i++)
                {
                    std++;
                    ispeakfound = false;

                    // This adds up only the volumes of this analyte's solution (see GetSolNr) for
                    // steps 0..i, so conc is its cumulative added amount spread over the cell plus
                    // all added volume. Example:
                    // std 100, 0.05 then 0.05 added, cell 10 gives 100 × 0.1 / (10000 + 0.1).
                    totalstdvolume += Method.VolumeConcentration[solnr, i];

                    float conc;
                    if (Method.StandardsValues == enumStandardsValues.VolumesAddedToCell)
                    {
                        conc = float.Parse(Method.StandardConcentration[main].ToString()) *
                               totalstdvolume / ((Method.CellVolume * 1000) + (float)_totalAddedStVol[i]);
                    }
                    else
                    {
                        // Otherwise the table value is taken directly as the concentration of this
                        // step.
                        conc = Method.VolumeConcentration[solnr, std];
                    }

                    _conc[main].Add(conc);

                    // A missing curve or peak list leads to a NaN signal and position for this
                    // step, which FillTableAllResults and CreatePlot skip.
                    if (reversedCurves[i] != null && reversedCurves[i].Peaks != null)
                    {
                        List<Peak> foundpeaks = new List<Peak>();
                        foreach (Peak p in reversedCurves[i].Peaks)
                        {
                            if (p != null)
                            {
                                if (p.PeakX > Method.EPeaks[main] - Method.PeakWindow && p.PeakX < Method.EPeaks[main] + Method.PeakWindow)
                                    foundpeaks.Add(p);
                            }
                        }

                        if (foundpeaks.Count > 0)
                        {
                            double maxPeakValue = foundpeaks.Max(peak => peak.PeakValue);
                            Peak maxpeak = foundpeaks.Where(peak => peak.PeakValue == maxPeakValue).FirstOrDefault();

                            maxpeak.AnalyteName = Method.AnalyteName[main];
                            switch (Method.PeakValue)
                            {
                                case enumUsePeakValue.PeakHeight:
                                    _iSign[main].Add(Math.Abs(maxpeak.PeakValue));
                                    break;
                                case enumUsePeakValue.PeakArea:
                                    _iSign[main].Add(maxpeak.Area);
                                    break;
                                case enumUsePeakValue.PeakSumSlopes:
                                    _iSign[main].Add(maxpeak.MaximumOfDerivativeSum);
                                    break;
                            }
                            _EPeaks[main].Add(maxpeak.PeakX);
                            ispeakfound = true;
                        }
                    }
                    else
                    {
                        ispeakfound = false;
                    }

                    if (!ispeakfound)
                    {
                        _iSign[main].Add(double.NaN);
                        _EPeaks[main].Add(double.NaN);
                    }
                }

            }
            FillTableAllResults();
        }


        public static void FillTableAllResults()
        {
            // In standard addition mode the sample point is left out of the count and the fit and
            // is only used afterwards to read a concentration.
            bool isStandardAddition = Method.Determination == enumDetermination.StandardAddition;
            _nValidated = new int[NAnalytes];
            for (int i = 0; i < NAnalytes; i++)
            {
                if (Method.AnalyteName[i] != "")
                {
                    for (int j = isStandardAddition ? 1 : 0; j < _iSign[i].Count; j++)
                    {
                        if (!double.IsNaN(_iSign[i][j]) && UseCurve[i, j])
                            _nValidated[i]++;

                    }
                    if (_nValidated[i] > 0)
                    {
                        if (Method.AnalyteName[i] != "" && CreatePlot(i))
                        {
                            string conc1 = "-";
                            string conc = "-";
                            // A sample signal of exactly zero, which is also what a missing sample
                            // peak gives, leaves both concentrations as "-".
                            if ((float)_iSign[i][0] != 0)
                            {
                                // Standard addition reads the sample signal off the curve; the
                                // other mode takes minus the concentration at zero signal, the
                                // curve's crossing of the concentration axis.
                                float share = isStandardAddition ? (float)CC[i].CalculateConcentration((float)_iSign[i][0]) : -(float)CC[i].CalculateConcentration(0);
                                conc1 = share < 0 ? "-" : share.ToString("0.000E+0");
                                // conc1 is the value in the cell; conc scales it by CellVolume /
                                // SampleVolume, so 2.000E-3 with cell 10 and sample 1 gives
                                // 2.000E-2.
                                conc = share < 0 ? "-" : (share * (Method.CellVolume / Method.SampleVolume)).ToString("0.000E+0");
                            }

                            // Row values: analyte name, concentration in the sample, concentration
                            // in the cell, correlation coefficient with four decimals and slope.
                            AllResultsTableItems[i] = new AnalysisActivity.AllResultsTableItem(Method.AnalyteName[i], conc, conc1, CC[i].CorrCoef.ToString("0.0000"), CC[i].Slope.ToString("0.000E+0"));
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Builds CC[iAnalyte] from the usable points and returns false if the CalibrationCurve
        /// constructor throws. Needs _nValidated from FillTableAllResults for the array sizes.
        /// </summary>
        public static bool CreatePlot(int iAnalyte)
        {
            bool isStandardAddition = Method.Determination == enumDetermination.StandardAddition;
            // Standard addition adds a zero point when the session holds just one curve and
            // Standard_1 is present, or just two curves and Standard_2 is absent, or when standard
            // 1 or 2 is unchecked for this analyte.
            bool blancoincluded = isStandardAddition &&
                (!(AppSession.SessionManager.CurveCollection.Count != 1 || GetCurve(MeasType.Standard_1) == null) ||
                 !UseCurve[iAnalyte, 1] ||
                 !(AppSession.SessionManager.CurveCollection.Count != 2 || GetCurve(MeasType.Standard_2) != null) ||
                 !UseCurve[iAnalyte, 2]);

            // Array size is the validated count plus one for the zero point, matching the points
            // the loop below writes.
            int totalus = _nValidated[iAnalyte];
            if (blancoincluded)
                totalus++;
            float[] concs = new float[totalus];
            float[] peaks = new float[totalus];

            if (blancoincluded)
            {
                peaks[0] = 0.0F;
                concs[0] = 0.0F;
            }

            int v = blancoincluded ? 1 : 0;
            for (int i = isStandardAddition ? 1 : 0; i < _iSign[iAnalyte].Count; i++)
            {
                if (!double.IsNaN(_iSign[iAnalyte][i]) && UseCurve[iAnalyte, i])
                {
                    if (Method.StandardsValues == enumStandardsValues.VolumesAddedToCell)
                    {
                        // Point i follows standard step i - 1, so its factor uses the volume added
                        // up to then: with 100 added and cell 10 it is (0.1 + 10) / 10 = 1.01.
                        _dilfactor[i] = i > 0 ? (((float)_totalAddedStVol[i - 1]) / 1000 + Method.CellVolume) / Method.CellVolume : 1.0F;
                    }
                    else
                    {
                        _dilfactor[i] = 1.0F;
                    }

                    // The array named peaks receives concentrations and concs receives
                    // dilution-corrected signals; the double to float conversion goes through
                    // text.
                    peaks[v] = float.Parse(_conc[iAnalyte][i].ToString());
                    concs[v] = float.Parse(_iSign[iAnalyte][i].ToString()) * _dilfactor[i];

                    v++;
                }
            }

            // The loop skips the sample in standard addition mode, so its factor is set here for
            // the table.
            if (isStandardAddition)
                _dilfactor[0] = 1.0F;

            // Cleared first so a failed fit leaves null, which ShowAnalyteResult shows as "-".
            CC[iAnalyte] = null;
            try
            { CC[iAnalyte] = new CalibrationCurve(getYunit(iAnalyte), Method.ConcentrationUnit, concs, peaks); }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds the Y axis unit from the method's units for the chosen peak value: Y for height,
        /// Y followed by the X symbol for area, Y/X for summed slopes; any other setting gives a
        /// blank unit.
        /// </summary>
        private static CalnoRen.Units.Unit getYunit(int iAnalyte)
        {
            CalnoRen.Units.Unit yuniteq = new CalnoRen.Units.FixedUnit("", "", "");
            switch (Method.PeakValue)
            {
                case enumUsePeakValue.PeakHeight:
                    yuniteq = new CalnoRen.Units.FixedUnit(Method.DefaultYUnit + "", "IPeak", "");
                    break;
                case enumUsePeakValue.PeakArea:
                    yuniteq = new CalnoRen.Units.FixedUnit(Method.DefaultYUnit + Method.DefaultXUnit.Symbol, "APeak", "");
                    break;
                case enumUsePeakValue.PeakSumSlopes:
                    yuniteq = new CalnoRen.Units.FixedUnit(Method.DefaultYUnit + "/" + Method.DefaultXUnit.Symbol, "Slope", "");
                    break;
            }
            return yuniteq;
        }
        /// <summary>
        /// Forwards to ShowAnalyteResult.
        /// </summary>
        private static void InitNewAnalyteResult(int i)
        {
            ShowAnalyteResult(i);
        }

        public static void ShowAnalyteResult(int iAnalyte)
        {
            bool isStandardAddition = Method.Determination == enumDetermination.StandardAddition;
            // Writes one row per recorded point of the analyte, at most five, into that analyte's
            // table at the same index.
            for (int i = 0; i < _iSign[iAnalyte].Count; i++)
            {
                AnalysisActivity.AnalyteResultsTableItem atr;
                // A NaN signal gives a row of dashes marked NO PEAK; a sample with no peak has
                // signal 0.0 and still gets a numeric row.
                if (!double.IsNaN(_iSign[iAnalyte][i]))
                {
                    float conc;
                    if (CC[iAnalyte] != null)
                    {
                        // Without added volumes only the sample point is computed from the curve;
                        // the standards show their given concentrations.
                        if (Method.StandardsValues == enumStandardsValues.VolumesAddedToCell || (Method.StandardsValues == enumStandardsValues.ConcentrationsAddedToSample && i == 0))
                        {
                            if (isStandardAddition)
                                conc = CC[iAnalyte].CalculateConcentration((float)_iSign[iAnalyte][i]);
                            else
                                conc = i > 0 ? (float)_conc[iAnalyte][i] : -(float)CC[iAnalyte].CalculateConcentration(0);
                        }
                        else
                        {
                            conc = (float)_conc[iAnalyte][i];
                        }

                    }
                    else
                    {
                        // No curve, from too few points or a failed fit, gives -1, shown as "-"
                        // below.
                        conc = -1.0f;
                    }

                    string share1 = conc < 0 ? "-" : conc.ToString("0.000E+0");
                    // Volume shown for a point is the cumulative added volume of the step before
                    // it, 0 for the sample.
                    float totalstdvolume = i > 0 ? float.Parse(_totalAddedStVol[i - 1].ToString()) : 0.0F;
                    string share2 = totalstdvolume.ToString();
                    string share3 = string.Format("{0:0.000E+0}", float.Parse(_iSign[iAnalyte][i].ToString()));
                    string share4 = _dilfactor[i].ToString();
                    atr = new AnalysisActivity.AnalyteResultsTableItem(Method.AnalyteName[iAnalyte], UseCurve[iAnalyte, i], share1, _EPeaks[iAnalyte][i].ToString(), share3, share2, share4);
                }
                else
                    atr = new AnalysisActivity.AnalyteResultsTableItem(Method.AnalyteName[iAnalyte], UseCurve[iAnalyte, i], "-", "-", "NO PEAK", "-", "-");

                // Indexes 0 to 3 select the four analyte tables; other values write nothing.
                switch (iAnalyte)
                {
                    case 0:
                        AnalysisResults.Analyte1ResultsTableItems[i] = atr;
                        break;
                    case 1:
                        AnalysisResults.Analyte2ResultsTableItems[i] = atr;
                        break;
                    case 2:
                        AnalysisResults.Analyte3ResultsTableItems[i] = atr;
                        break;
                    case 3:
                        AnalysisResults.Analyte4ResultsTableItems[i] = atr;
                        break;
                    default:
                        break;
                }
            }
        }
    }
}
