using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CalnoRen.Analysis;
using CalnoRen.Calculations;
using CalnoRen.Data;
using CalnoRen.Fitting;
using CalnoRen.Plottables;

namespace CalnoRen.Analysis {
    /// <summary>
    /// This class implements a semiderivative based peak detection and separation method.
    /// </summary>
    public class SemiDerivativePeakDetection : IDisposable {

        #region fields and properties

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Curve currentCurve;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Dictionary<Curve, double> curveMinHeights = new Dictionary<Curve, double>();
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double currentMinPeakHeight = 0;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CancellationTokenSource cancellationTokenSource;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<Curve> disposingCurves = new List<Curve>();
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private PeakDetectReporter progressReporter;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool isReversible = true; //Reversible curve?
        #endregion

        #region constructors

        /// <summary>
        /// Empty constructor for using this class.
        /// </summary>
        public SemiDerivativePeakDetection() {
        }

        /// <summary>
        /// Constructor for internal use.
        /// </summary>
        /// <param name="c"></param>
        /// <param name="minPeakHeight"></param>
        public SemiDerivativePeakDetection(Curve c, double minPeakHeight) {
            // Sets the curve and height that SeparateCurves and CreatePeakList read.
            currentCurve = c;
            currentMinPeakHeight = minPeakHeight;
        }
        #endregion

        #region methods

        /// <summary>
        /// Drops references and the cancellation source. Handlers still attached to curves are not
        /// detached here.
        /// </summary>
        public void Dispose() {
            currentCurve = null;
            curveMinHeights?.Clear();
            curveMinHeights = null;
            disposingCurves?.Clear();
            disposingCurves = null;
            cancellationTokenSource?.Dispose();
            progressReporter = null;
        }

        /// <summary>
        /// Detects and separates peaks for the provided curves.
        /// The curves and minimum peak height are provided via the Dictionary.
        /// Where the double is the minimum peak height for that curve.
        /// </summary>
        /// <param name="curves"></param>
        public void GetNonOverlappingPeaks(Dictionary<Curve, double> curves) {
            curveMinHeights = curves;
            foreach (Curve c in curveMinHeights.Keys) {
                c.Disposing += Curve_Disposing;
            }

            var detectedPeaks = DetectPeaks(CancellationToken.None);
            ApplyPeaks(detectedPeaks);
            foreach (Curve c in curveMinHeights.Keys) {
                // Curves that raised Disposing during the run keep their handler; only the others
                // are detached.
                if (!(disposingCurves.Contains(c))) {
                    c.Disposing -= Curve_Disposing;
                }
            }
        }

        /// <summary>
        /// Detects and separates peaks for the provided curves.
        /// The curves and minimum peak height are provided via the Dictionary.
        /// Where the double is the minimum peak height for that curve.
        /// This method allows the progress and cancellation of the algorithm.
        /// </summary>
        /// <param name="curves"></param>
        /// <param name="peakDetectProgress"></param>
        public void GetNonOverlappingPeaks(Dictionary<Curve, double> curves, PeakDetectProgress peakDetectProgress) {
            curveMinHeights = curves;
            foreach (Curve c in curveMinHeights.Keys) {
                c.Disposing += Curve_Disposing;
            }
            cancellationTokenSource = new CancellationTokenSource();
            var cancellationToken = cancellationTokenSource.Token;
            peakDetectProgress.CancelAction = () => { CancelDetection(); };
            progressReporter = new PeakDetectReporter(peakDetectProgress, curves.Count);
            // Returns at once; completion is signalled only through ReportFinished or
            // ReportCancelled. Any other exception inside the task is reported as cancelled.
            Task.Run(() => {
                try {
                    var detectedPeaks = DetectPeaks(cancellationToken);
                    ApplyPeaks(detectedPeaks);
                    foreach (Curve c in curveMinHeights.Keys) {
                        // The lock guards against Curve_Disposing adding to the list from another
                        // thread while it is read.
                        lock (disposingCurves) {
                            if (!(disposingCurves.Contains(c))) {
                                c.Disposing -= Curve_Disposing;
                            }
                        }
                    }
                    progressReporter?.ReportFinished();
                } catch (OperationCanceledException) {
                    //Function cancelled.
                    progressReporter?.ReportCancelled();
                } catch (Exception) {
                    progressReporter?.ReportCancelled();
                }
            });
        }

        /// <summary>
        /// Detects and separates peaks for the provided curves.
        /// The curves and minimum peak height are provided via the Dictionary.
        /// Where the double is the minimum peak height for that curve.
        /// This method allows the progress and cancellation of the algorithm.
        /// </summary>
        /// <param name="curves"></param>
        /// <param name="peakDetectProgress"></param>
        /// <returns></returns>
        public async Task GetNonOverlappingPeaksAsync(Dictionary<Curve, double> curves, PeakDetectProgress peakDetectProgress = null) {
            curveMinHeights = curves;
            foreach (Curve c in curveMinHeights.Keys) {
                c.Disposing += Curve_Disposing;
            }
            if (peakDetectProgress != null) {
                cancellationTokenSource = new CancellationTokenSource();
                peakDetectProgress.CancelAction = () => { CancelDetection(); };
                progressReporter = new PeakDetectReporter(peakDetectProgress, curves.Count);
            }
            await Task.Run(() => {
                try {
                    // Without a progress object there is no source, and the run cannot be
                    // cancelled.
                    CancellationToken cancellationToken = cancellationTokenSource != null ? cancellationTokenSource.Token : CancellationToken.None;
                    var detectedPeaks = DetectPeaks(cancellationToken);
                    ApplyPeaks(detectedPeaks);
                    foreach (Curve c in curveMinHeights.Keys) {
                        lock (disposingCurves) {
                            if (!(disposingCurves.Contains(c))) {
                                c.Disposing -= Curve_Disposing;
                            }
                        }
                    }
                    progressReporter?.ReportFinished();
                } catch (OperationCanceledException) {
                    //Function cancelled.
                    progressReporter?.ReportCancelled();
                }
            });
        }

        private void CancelDetection() {
            // Guards against cancelling twice when the cancel action fires more than once.
            if (cancellationTokenSource != null && !cancellationTokenSource.IsCancellationRequested) {
                cancellationTokenSource.Cancel();
            }
        }

        /// <summary>
        /// Detection only collects results here; nothing is written to a curve until ApplyPeaks
        /// runs after this returns. A cancellation thrown below therefore leaves every curve
        /// without new peaks, even ones that were already processed.
        /// </summary>
        private Dictionary<Curve, List<Peak>> DetectPeaks(CancellationToken cancellationToken) {
            bool isSkipped = false;
            var detectedPeaks = new Dictionary<Curve, List<Peak>>();
            foreach (KeyValuePair<Curve, double> kvp in curveMinHeights) {
                currentCurve = kvp.Key;
                isSkipped = !currentCurve.ValidHash;
                progressReporter?.ReportMessage(currentCurve.Title);
                int peakCount = 0;
                //Check if we are already terminating: this also ensures there is no 'leak' if previous call is finished already by the time the event handler is invoked.
                lock (disposingCurves) {
                    if (!isSkipped && disposingCurves.Contains(currentCurve)) {
                        isSkipped = true;
                    }
                }
                if (!isSkipped) {
                    // FindManualPeak reads currentMinPeakHeight and currentCurve, so both must be
                    // set for the curve being processed before DetectCurvePeaks runs.
                    currentMinPeakHeight = kvp.Value; //Use the correct minimum peak height
                    var curvePeaks = DetectCurvePeaks(cancellationToken);
                    peakCount = curvePeaks.Count;
                    detectedPeaks.Add(currentCurve, curvePeaks);
                }
                // Skipped curves still report with a count of 0, so the number of processed
                // reports always matches curves.Count given to the reporter.
                progressReporter?.ReportCurveProcessed(peakCount);
                // Cancellation is checked only after a whole curve is done, so a long curve always
                // runs to the end before the run stops.
                cancellationToken.ThrowIfCancellationRequested();
            }
            return detectedPeaks;
        }

        private void ApplyPeaks(Dictionary<Curve, List<Peak>> detectedPeaks) {
            foreach (KeyValuePair<Curve, double> kvp in curveMinHeights) {
                List<Peak> peaks = null;
                Curve curve = kvp.Key;
                // Curves that were skipped have no entry and are left unchanged.
                if (!detectedPeaks.TryGetValue(curve, out peaks)) {
                    continue;
                }
                if (peaks != null) {
                    AddPeaksToCurve(curve, peaks);
                }
            }
        }

        /// <summary>
        /// Only records the curve; the detection loops check this list under the same lock and stop
        /// work on it.
        /// </summary>
        private void Curve_Disposing(object sender, EventArgs e) {
            var s = sender as Curve;
            if (s != null) {
                lock (disposingCurves) {
                    disposingCurves.Add(s);
                }
            }
        }

        private void AddPeaksToCurve(Curve curve, List<Peak> peaks) {
            Peak P;
            if (curve.Peaks == null) {
                curve.Peaks = new PeakList(curve);
            }
            int shift = 0;
            if (curve.HasMultipleDirections) {
                var vertices = curve.GetVertexIndicesForCV();
                //Check if the first or last direction is the ascending direction
                if (curve.GetDirection(EnumAxes.Xaxis, vertices[0] + 1) != EnumDirection.Ascending) {
                    shift = vertices[1];
                } else {
                    shift = vertices[0];
                }
            }
            for (int j = 0; j < peaks.Count; j++) {
                P = peaks[j];
                int peakInd = 0;
                if (curve.HasMultipleDirections) {
                    if ((curve.GetXDirection() != EnumDirection.Descending)) {
                        // Peaks are mapped back to curve indices by adding the vertex shift and
                        // wrapping past NPoints. For example, NPoints 200, shift 100 and PeakIndex
                        // 120 give 221, which becomes 21 on this branch and 20 on the descending
                        // one.
                        peakInd = ((shift + P.PeakIndex + 1) >= curve.NPoints) ? (shift + P.PeakIndex + 1) - curve.NPoints : (shift + P.PeakIndex + 1);
                    } else {
                        peakInd = ((shift + P.PeakIndex + 1) >= curve.NPoints) ? (shift + P.PeakIndex) - curve.NPoints : (shift + P.PeakIndex);
                    }
                } else {
                    peakInd = P.PeakIndex;
                }
                // Each peak is rebuilt as a ManualPeak on the target curve with the remapped
                // index. The left and right points are kept.
                P = new ManualPeak(curve, P.LeftX, P.LeftY, peakInd, P.RightX, P.RightY, false);
                curve.Peaks.AddPeak(P);
            }
        }

        public Curve[] SeparateCurves(List<int> peaks, double order, int windowSize, bool reversible) {
            var output = SeparateCurves(peaks, order, windowSize, reversible, CancellationToken.None);
            return output;
        }

        /// <summary>
        /// Provide the peaks as a list with the indices in the SignalCurve
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <param name="peaks"></param>
        /// <param name="order"></param>
        /// <param name="reversible"></param>
        /// <returns></returns>
        public Curve[] SeparateCurves(List<int> peaks, double order, int windowSize, bool reversible, CancellationToken cancellationToken) {
            Curve[] output;
            int numPeaks = peaks.Count;
            // Needs currentCurve, so the instance must come from the constructor that takes a
            // curve. An empty peaks list returns null rather than an empty array.
            if (numPeaks == 0 || !currentCurve.ValidHash) {
                return null;
            }

            // Must be set before fitting: both the fitting model and EvaluatePeakShape read
            // isReversible.
            isReversible = reversible;
            double[] x = currentCurve.GetXValues();
            double[] y = currentCurve.GetYValues(false);
            double[] avg = MathFunctions.MovingAverage(y, windowSize);
            cancellationToken.ThrowIfCancellationRequested();
            double[] semiDeriv = MathFunctions.ComputeFractionalDerivative(x, avg, order);
            cancellationToken.ThrowIfCancellationRequested();
            // A single peak yields one curve only, titled "-Convolved". Several peaks yield N+2
            // curves.
            output = new Curve[numPeaks > 1 ? numPeaks + 2 : numPeaks];
            output[0] = CreateCurve(currentCurve, semiDeriv, cancellationToken, order);

            var peakShapes = FitPeakShapes(peaks, x, semiDeriv, cancellationToken);

            var separatedSemiDerivs = SeparateSemiDerivatives(x, semiDeriv, order, peakShapes, cancellationToken);
            // With several peaks, the first N+1 slots take the N separated curves plus the
            // convolved one, and the last slot is left for the normalized curve. With 3 peaks,
            // output has 5 curves: 0..2 separated, 3 convolved, 4 normalized.
            int depConvCount = numPeaks > 1 ? output.Length - 1 : output.Length; //Skip last convolved curve if non-overlapping
            for (int i = 0; i < depConvCount; i++) { //Skip the last convolved curve
                output[i] = CreateCurve(currentCurve, separatedSemiDerivs[i], cancellationToken, double.NaN);
                output[i].Appearance.AutoAssignColor = true;
            }
            if (numPeaks > 1) {
                cancellationToken.ThrowIfCancellationRequested();
                output[output.Length - 1] = NormalizeSemiDerivatives(separatedSemiDerivs, cancellationToken);
                cancellationToken.ThrowIfCancellationRequested();

                // Only the separated curves get peak lists. peakShapes[i] matches
                // separatedSemiDerivs[i] because both keep the order of the peaks argument.
                for (int i = 0; i < output.Length - 2; i++) {
                    output[i].Peaks = CreatePeakList(output[i], peakShapes[i], cancellationToken);
                    output[i].Title = string.Format("{0} - {1}", currentCurve.Title, i + 1);
                }
                output[output.Length - 2].Title = currentCurve.Title + "-Convolved";
                output[output.Length - 1].Title = currentCurve.Title + "-Normalized";
            } else {
                output[0].Title = currentCurve.Title + "-Convolved";
            }
            return output;
        }

        //Normalize the separated semiderivatives
        private Curve NormalizeSemiDerivatives(double[][] N, CancellationToken cancellationToken) {
            // The result is the sum of all separated rows minus (count - 1) times the last row.
            // For example, separated values 3 and 5 with a convolved value 7 give 7 + (3 - 7) + (5
            // - 7) = 1. The last row must be the convolved curve, and N needs at least two rows.
            var N_t = (double[])(N[N.Length - 1]).Clone();
            for (int i = 0; i < N.Length - 1; i++) {
                for (int j = 0; j < N_t.Length; ++j) {
                    N_t[j] += N[i][j] - N[N.Length - 1][j]; //Each point of each individual semiderivs minus the original semiderivative
                }
            }
            var normalized = CreateCurve(currentCurve, N_t, cancellationToken, double.NaN);
            normalized.Appearance.AutoAssignColor = true;
            return normalized;
        }

        /// <summary>
        /// x = x-axis, value. semiDeriv = the measured convolved semiderivative. order = order of the semiderivative transformation.
        /// peakShapes = list of each fitted peak shape.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="semiDeriv"></param>
        /// <param name="order"></param>
        /// <param name="peakShapes"></param>
        /// <returns></returns>
        private double[][] SeparateSemiDerivatives(double[] x, double[] semiDeriv, double order, List<PeakCandidate> peakShapes, CancellationToken cancellationToken) {
            int np = peakShapes.Count;
            double[][] semiDerivs;
            if (np == 1) { //Skip 'convolved' curve
                semiDerivs = new double[np][];
                //Return each individual semiderivative
                var semiDerivSubst = SubtractNeighbors(x, semiDeriv, peakShapes, cancellationToken, null, null); //Only fit one peak
                semiDerivs[0] = MathFunctions.ComputeFractionalDerivative(x, semiDerivSubst, -order);
            } else {
                // Slots 0..np-1 hold each peak with the others removed, and slot np holds the
                // curve with all peaks fitted. Each row goes back through the negative order to
                // leave semiderivative space.
                semiDerivs = new double[np + 1][];
                var semiDerivConvolved = SubtractNeighbors(x, semiDeriv, peakShapes, cancellationToken); //Fit all peaks
                semiDerivs[np] = MathFunctions.ComputeFractionalDerivative(x, semiDerivConvolved, -order);
                for (int i = 0; i < np; i++) {
                    List<PeakCandidate> remainingIntegralParams = new List<PeakCandidate>();
                    if (i < np) {
                        remainingIntegralParams.AddRange(peakShapes);
                        remainingIntegralParams.Remove(peakShapes[i]);
                        // Each peak's pass gets the convolved fit, because SubtractNeighbors reads
                        // fit whenever a peak of interest is given.
                        var semiDerivSubst = SubtractNeighbors(x, semiDeriv, remainingIntegralParams, cancellationToken, peakShapes[i], semiDerivConvolved);
                        semiDerivs[i] = MathFunctions.ComputeFractionalDerivative(x, semiDerivSubst, -order);
                    }
                }
            }
            return semiDerivs;
        }

        //x = x values, y = semiDeriv, A = semiderivs, pIC = all the integral params, a0, a, iC = the fitted integral params of the peak of interest => peakShapes, gIC = the integral params of interest => fit.
        private double[] SubtractNeighbors(double[] x, double[] y, List<PeakCandidate> peakParams, CancellationToken cancellationToken, PeakCandidate peakParam = null, double[] fit = null) {
            //variables
            var nn = GetNearestNeighbors(x, y, peakParams, peakParam); //Nearest neighbors for each peak. If only 1 peak, then it does not find the neighbors.
            // Works on a copy so the semiderivative passed in stays unchanged for the next peak.
            var dataCopy = new double[y.Length];
            y.CopyTo(dataCopy, 0);
            if (peakParam != null) { //Only a spceicif peak peakParam is being used in this step, therefore we will have the fit and an array.
                var nnTop = GetNearestNeighbors(x, y, peakParams, peakParam, true)[0]; //Get the neighbors for the top curve.
                for (int i = 0; i < nn.Length; i++) {
                    // The cases below are tested in this order because a peak range that fully
                    // contains nn[i] also meets the second test. If nn[i] lies wholly left or
                    // right of nnTop, no branch matches and that stretch of the data copy keeps
                    // the input values.
                    if (nnTop[0] < nn[i][0] && nnTop[1] > nn[i][1]) {//If this is the top NN, then fit the bottom NN to sub the top.
                        // The substituted values are the peak shape plus the convolved fit, moved
                        // down by the gap between shape and fit at the neighbour's first index.
                        double shiftY = EvaluatePeakShape(x[nn[i][0]], peakParam) - fit[nn[i][0]];
                        for (int j = nn[i][0]; j <= nn[i][1]; j++) {
                            dataCopy[j] = EvaluatePeakShape(x[j], peakParam) + fit[j] - shiftY;
                        }
                        cancellationToken.ThrowIfCancellationRequested();
                    } else if (nnTop[0] < nn[i][0] && nnTop[1] > nn[i][0]) {//If this is the bottom NN, then fit the top NN partially to sub the bottom, and fit the nn in the non-overlap with zeros
                        // nnTop overlaps the start of nn[i]. The linear term makes the values run
                        // from y at nn[i][0] (term 0) to fit at nnTop[1] (term sf). For example,
                        // with nn[i][0] = 40, nnTop[1] = 50 and sf = 2, index 45 gets a term of 1.
                        double sy = EvaluatePeakShape(x[nn[i][0]], peakParam) - y[nn[i][0]];
                        double sf = fit[nnTop[1]] - (EvaluatePeakShape(x[nnTop[1]], peakParam) - sy);
                        for (int j = nn[i][0]; j < nnTop[1]; j++) {
                            dataCopy[j] = EvaluatePeakShape(x[j], peakParam) - sy + ((j - nn[i][0]) * (sf / (nnTop[1] - nn[i][0])));
                        }
                        cancellationToken.ThrowIfCancellationRequested();
                        for (int j = nnTop[1]; j <= nn[i][1]; j++) {
                            dataCopy[j] = fit[j];
                        }
                        cancellationToken.ThrowIfCancellationRequested();
                    } else if (nnTop[0] < nn[i][1] && nnTop[1] > nn[i][1]) { //If this is the top NN, then fit the bottom NN partilaly to sub the top, and fit the nn in the non-overlap with zeros
                        // nnTop overlaps the end of nn[i]. Here the ramp runs from fit at nnTop[0]
                        // to y at nn[i][1].
                        double sy = EvaluatePeakShape(x[nnTop[0]], peakParam) - fit[nnTop[0]];
                        double sf = y[nn[i][1]] - (EvaluatePeakShape(x[nn[i][1]], peakParam) - sy);
                        for (int j = nn[i][0]; j < nnTop[0]; j++) {
                            dataCopy[j] = fit[j];
                        }
                        cancellationToken.ThrowIfCancellationRequested();
                        for (int j = nnTop[0]; j <= nn[i][1]; j++) {
                            dataCopy[j] = EvaluatePeakShape(x[j], peakParam) - sy + ((j - nnTop[0]) * (sf / (nn[i][1] - nnTop[0])));
                        }
                        cancellationToken.ThrowIfCancellationRequested();
                    } else if (nnTop[0] >= nn[i][0] && !(nnTop[1] > nn[i][1])) { //Ensure the NN does not 'cover' another NN.
                        double shiftY = EvaluatePeakShape(x[nnTop[0]], peakParam) - fit[nnTop[0]];
                        double sf = fit[nn[i][1]] - (EvaluatePeakShape(x[nn[i][1]], peakParam) - shiftY);
                        for (int j = nn[i][0]; j < nnTop[0]; j++) {
                            dataCopy[j] = fit[j];
                        }
                        cancellationToken.ThrowIfCancellationRequested();
                        for (int j = nnTop[0]; j <= nnTop[1]; j++) {
                            dataCopy[j] = EvaluatePeakShape(x[j], peakParam) - shiftY + ((j - nnTop[0]) * (sf / (nn[i][1] - nnTop[0])));
                        }
                        cancellationToken.ThrowIfCancellationRequested();
                        for (int j = nnTop[1] + 1; j < nn[i][1]; j++) {
                            dataCopy[j] = fit[j];
                        }
                        cancellationToken.ThrowIfCancellationRequested();
                    }
                }
            } else { //The peakParam is null, all the nns are fitted, and no NN.
                // Without a peak of interest, each neighbour range (one per group of peaks that
                // lie apart) is replaced by a straight line between its end values. For example,
                // with range 10..20, y[10] = 2 and y[20] = 4, index 15 becomes 3.
                for (int k = 0; k < nn.Length; k++) {
                    double cr = y[nn[k][0]];
                    double re = y[nn[k][1]];
                    for (int i = nn[k][0]; i <= nn[k][1]; i++) {
                        dataCopy[i] = cr + (i - nn[k][0]) * ((re - cr) / (nn[k][1] - nn[k][0]));
                    }
                }
            }
            return dataCopy;
        }

        private double EvaluatePeakShape(double value, PeakCandidate peakParameters) {
            double fx;
            if (!isReversible) {
                fx = EvaluateSemiDerivativeShape(value, peakParameters);
            } else {
                // At value == GetPosition() the cosh term is 1, so the shape peaks at GetOffset() + GetAmplitude(). It
                // falls off symmetrically on both sides.
                double dump = 1.763 * Math.Pow(2 * peakParameters.GetWidth(), -1.0);
                double subFit = peakParameters.GetOffset() + peakParameters.GetAmplitude() * Math.Pow(Math.Cosh(dump * (value - peakParameters.GetPosition())), -2.0);
                fx = subFit;
            }
            return fx;
        }

        /// <summary>
        /// Function that returns the separated semiderivative with the integral parameters.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="peakParam"></param>
        private double EvaluateSemiDerivativeShape(double x, PeakCandidate peakParam) {
            //https://www.wolframalpha.com/input/?i=2*C*cosh(1.763*2*pi*b*(x-a))%5E-2+%3D+B%2F2*(0.5+tanh(1.544*2*pi*b*(x-a-0.171%2F(2*pi*b))))-0.5
            double h = peakParam.GetAmplitude() / 1.047; //Height in the semiderivative space.
            var dump = 1.42333 / (2.0 * peakParam.GetWidth());
            var b = peakParam.GetPosition() + 0.171 / dump; //Position in the semiderivative space.
            // At x == b each exponential is 1, so the bracket is 2 and the value is GetOffset() + h.
            double result = peakParam.GetOffset() + 4 * h * Math.Pow(Math.Exp(1.544 * dump * (x - b)) + (Math.Exp(-dump * (x - b))), -2); //Value in the semiderivative space
            return result;
        }

        //Function that obtains the NN for all the peaks including the extremes.
        private int[][] GetNeighborBounds(double[] x, double[] peakParameters, int[][] np, List<PeakCandidate> IC, PeakCandidate psp) { //needs the peakParam to not fit the singular NN.
            var dump = new List<int[]>();
            bool increasing = x[0] < x[1];
            int count = 0;
            int dip = 0;
            int prevB = np[0][1];
            for (int i = 1; i < np.Length; i++) {
                if (prevB < np[i][0]) {
                    double lb = increasing ? IC[count].GetPosition() - 5 * IC[count].GetWidth() : IC[count].GetPosition() + 5 * IC[count].GetWidth();
                    double lt = increasing ? IC[count].GetPosition() - 2 * IC[count].GetWidth() : IC[count].GetPosition() + 2 * IC[count].GetWidth();
                    double rt = increasing ? IC[dip].GetPosition() + 2 * IC[dip].GetWidth() : IC[dip].GetPosition() - 2 * IC[dip].GetWidth();
                    double rb = increasing ? IC[dip].GetPosition() + 5 * IC[dip].GetWidth() : IC[dip].GetPosition() - 5 * IC[dip].GetWidth();
                    var bounds = FindPeakBoundaries(x, peakParameters, lb, lt, rt, rb);
                    dump.Add(new int[] { bounds[0], bounds[1] });
                    prevB = np[i][1];
                    count = i;
                    dip = i;
                } else {
                    if (i < np.Length - 1) {
                        prevB = np[i][1];
                        dip = i;
                        continue;
                    }
                    dip = i;
                    //No peak to the right? Need to fit the peak and integral params to the dip value.
                    double lb = increasing ? IC[count].GetPosition() - 5 * IC[count].GetWidth() : IC[count].GetPosition() + 5 * IC[count].GetWidth();
                    double lt = increasing ? IC[count].GetPosition() - 2 * IC[count].GetWidth() : IC[count].GetPosition() + 2 * IC[count].GetWidth();
                    double rt = increasing ? IC[dip].GetPosition() + 2 * IC[dip].GetWidth() : IC[dip].GetPosition() - 2 * IC[dip].GetWidth();
                    double rb = increasing ? IC[dip].GetPosition() + 5 * IC[dip].GetWidth() : IC[dip].GetPosition() - 5 * IC[dip].GetWidth();
                    var bounds = FindPeakBoundaries(x, peakParameters, lb, lt, rt, rb);
                    dump.Add(new int[] { bounds[0], bounds[1] });
                }
            }
            return dump.ToArray();
        }

        private int[][] SortNeighbors(int[][] nn, List<PeakCandidate> peakShapes, out List<PeakCandidate> IC) {
            var dump = new List<int[]>();
            IC = new List<PeakCandidate>();
            dump.Add(nn[0]);
            IC.Add(peakShapes[0]);
            for (int i = 1; i < nn.Length; i++) {
                int prev = dump.Count;
                for (int j = 0; j < prev; j++) {
                    if (nn[i][0] < dump[j][0]) {
                        dump.Insert(j, nn[i]);
                        IC.Insert(j, peakShapes[i]);
                        break;
                    } else {
                        if (j == prev - 1) {
                            dump.Add(nn[i]);
                            IC.Add(peakShapes[i]);
                        }
                    }
                }
            }
            return dump.ToArray();
        }

        //x - xvalues
        //y - yvalues
        //peakShapes - all peak shapes
        //peakShape - the peak shape of interest
        //findOneNN - if we want the top and bottom NN of an individual peak
        private int[][] GetNearestNeighbors(double[] x, double[] y, List<PeakCandidate> peakShapes, PeakCandidate peakShape, bool findOneNN = false) {
            bool increasing = x[0] < x[1];
            List<PeakCandidate> sortedPeakShapes = new List<PeakCandidate>();
            if (peakShapes.Count == 1) //single peak.
            {
                int[][] output = new int[1][];
                if (peakShape == null) //the peakShape is null => no IC value fit possible
                {
                    double lb = increasing ? peakShapes[0].GetPosition() - 5 * (peakShapes[0].GetWidth()) : peakShapes[0].GetPosition() + 5 * (peakShapes[0].GetWidth());
                    double lt = increasing ? peakShapes[0].GetPosition() - 2 * (peakShapes[0].GetWidth()) : peakShapes[0].GetPosition() + 2 * (peakShapes[0].GetWidth());
                    double rt = increasing ? peakShapes[0].GetPosition() + 2 * (peakShapes[0].GetWidth()) : peakShapes[0].GetPosition() - 2 * (peakShapes[0].GetWidth());
                    double rb = increasing ? peakShapes[0].GetPosition() + 5 * (peakShapes[0].GetWidth()) : peakShapes[0].GetPosition() - 5 * (peakShapes[0].GetWidth());
                    output[0] = FindPeakBoundaries(x, y, lb, lt, rt, rb);
                } else { //The specific peak is being used.
                    if (!findOneNN) //it is the bottom NN
                    {
                        output[0] = GetNeighborOfPeak(new PeakCandidate[] { peakShapes[0] }, peakShape, x, y);
                    } else { // if findOneNN is true, it is the top NN. Fit just the peakShapes[0].
                        output[0] = GetNeighborOfPeak(new PeakCandidate[] { peakShape }, peakShapes[0], x, y);
                    }
                }
                return output;
            }
            sortedPeakShapes.Add(peakShapes[0]); //Ensure the peakShapes are in order from first to last.
            for (int i = 1; i < peakShapes.Count; i++) {
                double lb = increasing ? peakShapes[i].GetPosition() - 5 * peakShapes[i].GetWidth() : peakShapes[i].GetPosition() + 5 * peakShapes[i].GetWidth();
                int lbi = MathFunctions.GetNearestIndex(x, lb, increasing);
                int sortedCount = sortedPeakShapes.Count;
                for (int j = 0; j < sortedCount; j++) {
                    double sortedScan = increasing ? sortedPeakShapes[j].GetPosition() - 5 * sortedPeakShapes[j].GetWidth() : sortedPeakShapes[j].GetPosition() + 5 * sortedPeakShapes[j].GetWidth();
                    int sortedScanInd = MathFunctions.GetNearestIndex(x, sortedScan, increasing);
                    // Insertion sort by the index of each shape's left bound (position minus or
                    // plus 5 times GetWidth()). On equal indices the later shape goes after, so input
                    // order is kept.
                    if (lbi < sortedScanInd) {
                        sortedPeakShapes.Insert(j, peakShapes[i]);
                        break;
                    } else {
                        if (j == sortedPeakShapes.Count - 1) {
                            sortedPeakShapes.Add(peakShapes[i]);
                        }
                    }
                }
            }
            //We now have peakShapes in order
            if (!findOneNN) { //Logic to find the neighbor of the peakShape provided to the function. After the NN of the peakShape is found, then the NN's of the IC peaks are calculated using another function above to provide the general NN extremas (index 0).
                double y1b = peakShape == null ? double.NaN : increasing ? peakShape.GetPosition() - 5 * peakShape.GetWidth() : peakShape.GetPosition() + 5 * peakShape.GetWidth();
                double y1t = peakShape == null ? double.NaN : increasing ? peakShape.GetPosition() + 5 * peakShape.GetWidth() : peakShape.GetPosition() - 5 * peakShape.GetWidth();
                int y1bInd = peakShape == null ? -1 : MathFunctions.GetNearestIndex(x, y1b, increasing);
                int y1tInd = peakShape == null ? -1 : MathFunctions.GetNearestIndex(x, y1t, increasing);
                double y2b = increasing ? sortedPeakShapes[0].GetPosition() - 5 * (sortedPeakShapes[0].GetWidth()) : sortedPeakShapes[0].GetPosition() + 5 * (sortedPeakShapes[0].GetWidth());
                double y2t = increasing ? sortedPeakShapes[0].GetPosition() + 5 * (sortedPeakShapes[0].GetWidth()) : sortedPeakShapes[0].GetPosition() - 5 * (sortedPeakShapes[0].GetWidth());
                int y2bInd = MathFunctions.GetNearestIndex(x, y2b, increasing);
                int y2tInd = MathFunctions.GetNearestIndex(x, y2t, increasing);
                PeakCandidate firstScan = sortedPeakShapes[0];
                PeakCandidate lastScan = sortedPeakShapes[0];
                List<int[]> NN = new List<int[]>();
                for (int i = 1; i < sortedPeakShapes.Count; ++i) {
                    double y3b = increasing ? sortedPeakShapes[i].GetPosition() - 5 * (sortedPeakShapes[i].GetWidth()) : sortedPeakShapes[i].GetPosition() + 5 * (sortedPeakShapes[i].GetWidth());
                    double y3t = increasing ? sortedPeakShapes[i].GetPosition() + 5 * (sortedPeakShapes[i].GetWidth()) : sortedPeakShapes[i].GetPosition() - 5 * (sortedPeakShapes[i].GetWidth());
                    int y3bInd = MathFunctions.GetNearestIndex(x, y3b, increasing);
                    int y3tInd = MathFunctions.GetNearestIndex(x, y3t, increasing);
                    // A peak whose left bound index is past the current group's right bound starts
                    // a new group. Otherwise it joins the group and extends its right bound.
                    if (y2tInd < y3bInd) {
                        // With no peak of interest, y1bInd and y1tInd are -1, so this test always
                        // holds and every group goes through FindPeakBoundaries.
                        if (y2bInd >= y1tInd || !(y2tInd > y1bInd)) {
                            double lb = y2b;
                            double lt = increasing ? firstScan.GetPosition() - 2 * (firstScan.GetWidth()) : firstScan.GetPosition() + 2 * (firstScan.GetWidth());
                            double rt = increasing ? lastScan.GetPosition() + 2 * (lastScan.GetWidth()) : lastScan.GetPosition() - 2 * (lastScan.GetWidth());
                            double rb = y2t;
                            NN.Add(FindPeakBoundaries(x, y, lb, lt, rt, rb));
                        } else {
                            bool oneFit = (object)firstScan == (object)lastScan;
                            if (oneFit) {
                                NN.Add(GetNeighborOfPeak(new PeakCandidate[1] { firstScan }, peakShape, x, y));
                            } else {
                                NN.Add(GetNeighborOfPeak(new PeakCandidate[2] { firstScan, lastScan }, peakShape, x, y));
                            }
                        }
                        firstScan = sortedPeakShapes[i];
                        lastScan = sortedPeakShapes[i];
                        y2b = y3b;
                        y2t = y3t;
                        y2bInd = y3bInd;
                        y2tInd = y3tInd;
                        if (i == sortedPeakShapes.Count - 1) {
                            // When the last peak opens a new group, the loop steps back once. The
                            // repeat visit then takes the else branch, because a group's own start
                            // index never exceeds its end index, and that branch closes the group
                            // at the last element.
                            i -= 1;
                        }
                    } else {//Check y2b and y3b range. if first or last lower bound is within another lower and upper bound, then it will not make its own NN.
                        lastScan = sortedPeakShapes[i];
                        y2t = y3t;
                        y2tInd = y3tInd;
                        if (i >= sortedPeakShapes.Count - 1) {
                            if (y2bInd >= y1tInd || !(y2tInd > y1bInd)) {
                                double lb = y2b;
                                double lt = increasing ? firstScan.GetPosition() - 2 * (firstScan.GetWidth()) : firstScan.GetPosition() + 2 * (firstScan.GetWidth());
                                double rt = increasing ? lastScan.GetPosition() + 2 * (lastScan.GetWidth()) : lastScan.GetPosition() - 2 * (lastScan.GetWidth());
                                double rb = y2t;
                                NN.Add(FindPeakBoundaries(x, y, lb, lt, rt, rb));
                            } else {
                                bool oneFit = (object)firstScan == (object)lastScan;
                                if (oneFit) {
                                    NN.Add(GetNeighborOfPeak(new PeakCandidate[1] { firstScan }, peakShape, x, y));
                                } else {
                                    NN.Add(GetNeighborOfPeak(new PeakCandidate[2] { firstScan, lastScan }, peakShape, x, y));
                                }
                            }
                        }
                    }
                }
                return NN.ToArray();
            } else {
                //Get the specific NN of the one peakShape.
                int[][] output = new int[1][];
                double lb = increasing ? peakShape.GetPosition() - 5 * (peakShape.GetWidth()) : peakShape.GetPosition() + 5 * (peakShape.GetWidth());
                double lt = increasing ? peakShape.GetPosition() - 2 * (peakShape.GetWidth()) : peakShape.GetPosition() + 2 * (peakShape.GetWidth());
                double rt = increasing ? peakShape.GetPosition() + 2 * (peakShape.GetWidth()) : peakShape.GetPosition() - 2 * (peakShape.GetWidth());
                double rb = increasing ? peakShape.GetPosition() + 5 * (peakShape.GetWidth()) : peakShape.GetPosition() - 5 * (peakShape.GetWidth());
                int lbInd = MathFunctions.GetNearestIndex(x, lb, increasing);
                int rbInd = MathFunctions.GetNearestIndex(x, rb, increasing);
                // Groups are computed without findOneNN, and each bound of this peak is then
                // checked against them. A bound strictly inside a group keeps its raw index;
                // otherwise the flattest-gradient search picks it.
                var NNY = GetNearestNeighbors(x, y, peakShapes, peakShape);
                bool lbIn = false;
                bool rbIn = false;
                for (int i = 0; i < NNY.Length; i++) {
                    if (lbInd > NNY[i][0] && lbInd < NNY[i][1]) {
                        lbIn = true;
                    }
                    if (rbInd > NNY[i][0] && rbInd < NNY[i][1]) {
                        rbIn = true;
                    }
                }
                if (lbIn && rbIn) {
                    output[0] = new int[] { lbInd, rbInd };
                } else if (lbIn) {
                    output[0] = new int[] { lbInd, FindPeakBoundaries(x, y, lb, lt, rt, rb)[1] };
                } else if (rbIn) {
                    output[0] = new int[] { FindPeakBoundaries(x, y, lb, lt, rt, rb)[0], rbInd };
                } else {
                    output[0] = FindPeakBoundaries(x, y, lb, lt, rt, rb);
                }
                return output;
            }
        }

        //Function that finds the nearest neighbor of a single peak to another peak
        private int[] GetNeighborOfPeak(PeakCandidate[] source, PeakCandidate extern_, double[] x, double[] y) {
            //Some variables we need to find the nearest neighbor to the external scan.
            int[] dump = new int[2];
            bool increasing = x[1] > x[0];
            //Find the boundaries of the external scan
            double exLb = increasing ? extern_.GetPosition() - 5 * (extern_.GetWidth()) : extern_.GetPosition() + 5 * (extern_.GetWidth());
            double exRb = increasing ? extern_.GetPosition() + 5 * (extern_.GetWidth()) : extern_.GetPosition() - 5 * (extern_.GetWidth());
            int exLbInd = MathFunctions.GetNearestIndex(x, exLb, increasing);//Index of where the external scan begins in x.
            int exRbInd = MathFunctions.GetNearestIndex(x, exRb, increasing);//Index of where the external scan ends in x
            //Find the boundaries of the neighboor.
            int firstInd = 0;
            int secondInd = source.Length - 1;
            // L and R come from the first source shape, S and T from the last, so two shapes give
            // one range spanning both.
            double L = increasing ? source[firstInd].GetPosition() - 5 * (source[firstInd].GetWidth()) : source[firstInd].GetPosition() + 5 * (source[firstInd].GetWidth());
            double R = increasing ? source[firstInd].GetPosition() - 2 * (source[firstInd].GetWidth()) : source[firstInd].GetPosition() + 2 * (source[firstInd].GetWidth());
            double S = increasing ? source[secondInd].GetPosition() + 2 * (source[secondInd].GetWidth()) : source[secondInd].GetPosition() - 2 * (source[secondInd].GetWidth());
            double T = increasing ? source[secondInd].GetPosition() + 5 * (source[secondInd].GetWidth()) : source[secondInd].GetPosition() - 5 * (source[secondInd].GetWidth());
            int LInd = MathFunctions.GetNearestIndex(x, L, increasing);
            int RInd = MathFunctions.GetNearestIndex(x, R, increasing);
            int SInd = MathFunctions.GetNearestIndex(x, S, increasing);
            int TInd = MathFunctions.GetNearestIndex(x, T, increasing);
            //1.scenario - Simplest scenario - if the external scan is completely in the nearest neighbor.
            if (LInd > exLbInd && TInd < exRbInd) {
                dump = new int[] { LInd, TInd };
            } else if (LInd > exLbInd && LInd <= exRbInd && TInd >= exRbInd) { //2.scenario =- if the lb covers the external scan, but not the entire nearest neighbor.
                // The two tests are exclusive. When S falls inside the external range, the right
                // search starts at its right bound so the minimum is not taken inside the external
                // peak.
                if (SInd > exRbInd) {
                    dump = new int[] { LInd, FindPeakBoundaries(x, y, L, R, S, T)[1] };
                }
                if (SInd <= exRbInd) {
                    dump = new int[] { LInd, FindPeakBoundaries(x, y, L, R, exRb, T)[1] };
                }
            } else if (LInd < exLbInd && TInd > exLbInd && TInd < exRbInd) { //3.scenario - if the rb covers the external scan, but not the entire nearest neighbor.
                if (RInd < exLbInd) {
                    dump = new int[] { FindPeakBoundaries(x, y, L, R, S, T)[0], TInd };
                }
                if (RInd >= exLbInd) {
                    dump = new int[] { FindPeakBoundaries(x, y, L, exLb, S, T)[0], TInd };
                }
            } else { //4. scenario - nearest neighbor is larger than the external scan.
                dump = FindPeakBoundaries(x, y, L, R, S, T);
            }
            return dump;
        }

        /// <summary>
        /// Returns the index of the flattest gradient within [L,R) and within [S,T). If an end
        /// index is not past its start, that start index is returned unchanged.
        /// </summary>
        private int[] FindPeakBoundaries(double[] x, double[] y, double L, double R, double S, double T) {
            //Some variables we need to find the bottom and top of the peak.
            int[] topPeak;
            int[] botPeak;
            int n, m;
            bool increasing = x[0] < x[1];
            // Uses x[1] - x[0] as the spacing for all points. Only magnitudes are compared below,
            // so a negative spacing on descending x gives the same indices.
            double[] gradient = MathFunctions.MovingAverage(MathFunctions.Gradient(x[1] - x[0], y), 3);
            // [0] = index of lb of top peak, [1] index to rb of top peak. [0] = index to lb of bot peak, [1] index to the rb of bot peak.
            topPeak = new int[2] { MathFunctions.GetNearestIndex(x, L, increasing), MathFunctions.GetNearestIndex(x, R, increasing) };
            botPeak = new int[2] { MathFunctions.GetNearestIndex(x, S, increasing), MathFunctions.GetNearestIndex(x, T, increasing) };
            int j = topPeak[0];
            int k = botPeak[0];
            for (n = topPeak[0] + 1; n < topPeak[1]; n++) {
                if (Math.Abs(gradient[n]) < Math.Abs(gradient[j])) {
                    j = n;
                }
            }
            for (m = botPeak[0] + 1; m < botPeak[1]; m++) {
                if (Math.Abs(gradient[m]) < Math.Abs(gradient[k])) {
                    k = m;
                }
            }
            var dump = new int[] { j, k };
            return dump;
        }

        //Picks all the integral parameters from all the scans (x,y).
        private List<PeakCandidate> FitPeakShapes(List<int> peaks, double[] x, double[] y, CancellationToken cancellationToken) {
            // Peak indices refer to positions in x and y, which must have the same length.
            int numPeaks = peaks.Count;
            List<PeakCandidate> IC = new List<PeakCandidate>();
            //Get the IC params for the peaks provided via the x and y.
            double[] peakParameters = new double[numPeaks * 3];
            for (int i = 0; i < numPeaks; i++) {
                var peakParam = EstimatePeak(peaks[i], x, y, cancellationToken);
                IC.Add(peakParam);
                int baseIndex = i * 3;
                double[] tempData_peakParameters = peakParam.GetParameters();
                peakParameters[baseIndex] = tempData_peakParameters[0];
                peakParameters[baseIndex + 1] = tempData_peakParameters[1];
                peakParameters[baseIndex + 2] = tempData_peakParameters[2];
            }
            cancellationToken.ThrowIfCancellationRequested();
            //Use the first guess params obtained from this function and optimize them more.
            FittingModel singlePs = isReversible ? new FittingModel(numPeaks, y) : new LevelFitModel(numPeaks, y);
            var fitOptions = new FitOptions(x, y, singlePs, peakParameters);
            // Tighter tolerance than the default, with a cap of 1000 iterations.
            fitOptions.MinimumDeltaErrorTerm /= 1000;
            fitOptions.MaxIterations = 1000;
            FitAlgorithm levenberg = new LevenbergMarquardt(fitOptions);
            FitResult fitResults = levenberg.ApplyFit();
            cancellationToken.ThrowIfCancellationRequested();

            //Now save the optimized values for the integral parameters
            for (int i = 0; i < numPeaks; i++) {
                int baseIndex = i * 3;
                IC[i].SetPosition(fitResults.FinalParameters[baseIndex]);
                IC[i].SetAmplitude(fitResults.FinalParameters[baseIndex + 1]);
                IC[i].SetWidth(fitResults.FinalParameters[baseIndex + 2]);
                // Every peak gets the same SelectedValue from the shared model.
                IC[i].SetOffset(singlePs.SelectedValue);
            }

            return IC;
        }

        //Function that provides a weighted average for the a0 in each fit.
        private double GetWeightedOffset(List<PeakCandidate> list) {
            double wauxi, wsum, wi, a0;
            if (list.Count == 1) {
                a0 = list[0].GetParameters()[3];
            } else {
                wauxi = 0;
                wsum = 0;
                foreach (PeakCandidate gp in list) {
                    wi = gp.GetParameters()[3];
                    wauxi = wauxi + ((1 / Math.Abs(wi)) * wi);
                    wsum = wsum + (1 / Math.Abs(wi));
                }
                a0 = wauxi / wsum;
            }
            return a0;
        }

        /// <summary>
        /// Convert any curve into a semiderivative
        /// </summary>
        /// <param name="c"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public static Curve GetSemiDerivative(Curve c, double order) {
            var output = GetSemiDerivative(c, order, CancellationToken.None);
            return output;
        }

        /// <summary>
        /// Convert any curve into a semiderivative.
        /// Returns the function with a cancellation token to be able to cancel at any time.
        /// </summary>
        /// <param name="c"></param>
        /// <param name="order"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static Curve GetSemiDerivative(Curve c, double order, CancellationToken cancellationToken) {
            double[] x = c.GetXValues();
            double[] y = c.GetYValues(false);
            double[] semiDeriv = MathFunctions.ComputeFractionalDerivative(x, y, order);
            var output = CreateCurve(c, semiDeriv, cancellationToken, order);
            // The derived curve keeps the source colour instead of taking an automatic one.
            output.Appearance.Color = c.Appearance.Color;
            output.Appearance.AutoAssignColor = false;
            return output;
        }

        /// <summary>
        /// Applies a moving average to any curve.
        /// Returns the function with a cancellation token to be able to cancel at any time.
        /// </summary>
        /// <param name="c"></param>
        /// <param name="windowSize"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public static Curve GetMovingAverage(Curve c, int windowSize, CancellationToken cancellationToken) {
            double[] y = c.GetYValues(false);
            double[] avg = MathFunctions.MovingAverage(y, windowSize);
            var output = CreateCurve(c, avg, cancellationToken, double.NaN);
            output.Appearance.Color = c.Appearance.Color;
            output.Appearance.AutoAssignColor = false;
            return output;
        }

        private static Curve CreateCurve(Curve ogCurve, double[] ydata, CancellationToken cancellationToken, double semiOrder) {
            var yAxis = new CalnoRen.Data.DataArray(string.Format("SemiDeriv_{0}", semiOrder), ogCurve.YUnit, ogCurve.YArrayType);
            var ydatatemp = new List<IDataValue>();
            for (int i = 0; i < ydata.Length; i++) {
                // Each Y value object of the source curve is copied and given the new value. ydata
                // must not be longer than the source curve.
                IDataValue datatemp = ogCurve.YAxisDataArray[i].Copy();
                datatemp.Value = ydata[i];
                ydatatemp.Add(datatemp);
            }
            cancellationToken.ThrowIfCancellationRequested();
            yAxis.AddRange(ydatatemp);

            // The source's X data array is passed in. NaN as the order keeps the source title, and
            // the axis name then reads "SemiDeriv_NaN".
            var output = new CalnoRen.Plottables.Curve(ogCurve.XAxisDataArray, yAxis,
                double.IsNaN(semiOrder) ? ogCurve.Title : ogCurve.Title + " " + semiOrder,
                true);

            return output;
        }

        private List<Peak> DetectCurvePeaks(CancellationToken cancellationToken) {
            List<Peak> output = new List<Peak>();
            CurveDirectionSplitter curveExtension = new CurveDirectionSplitter(currentCurve);
            double[] x = curveExtension.ForwardXValues();
            double[] forward = curveExtension.ForwardYValues();
            // Fewer than 15 points in a direction gives no peaks for it.
            if (x.Length < 15 || x.Length != forward.Length) {
                return output;
            }
            var forwardPeaks = DetectPeaksInDirection(x, forward, cancellationToken, 0);
            foreach (var p in forwardPeaks) {
                output.Add(p);
            }
            // A curve disposed during the forward pass keeps its forward peaks and skips the
            // reverse pass.
            lock (disposingCurves) { //Check if we are already terminating this detection.
                if (disposingCurves.Contains(currentCurve)) {
                    return output;
                }
            }
            if (curveExtension.IsMultiDirection()) { //We also need to perform the reverse-direction detection.
                double[] reversed = curveExtension.ReverseXValues();
                double[] revf = curveExtension.ReverseYValues();
                if (reversed.Length < 15 || reversed.Length != revf.Length) {
                    return output;
                }
                // Reverse indices start after the forward ones, so one list can hold both
                // directions.
                var reversedPeaks = DetectPeaksInDirection(reversed, revf, cancellationToken, x.Length);
                foreach (var p in reversedPeaks) {
                    output.Add(p);
                }
            }

            return output;
        }

        /// <summary>
        /// The minimum height applied is currentMinPeakHeight as last set by the constructor or by
        /// a detection run.
        /// </summary>
        internal PeakList CreatePeakList(Curve curve, PeakCandidate shape, CancellationToken cancellationToken) {
            var output = new PeakList(curve);
            CurveDirectionSplitter curveExtension = new CurveDirectionSplitter(curve);
            double[] x = curveExtension.ForwardXValues();
            double[] fx = curveExtension.ForwardYValues();
            var p = FindManualPeak(x, fx, shape.GetPosition(), shape.GetWidth(), cancellationToken, 0, curve);
            output.AddPeak(p);
            return output;
        }

        private List<ManualPeak> DetectPeaksInDirection(double[] x, double[] y, CancellationToken cancellationToken, int offset) {
            List<ManualPeak> output = new List<ManualPeak>();
            //1. Determine the peak positions and a first guess for the integral parameters.
            double[] fx = MathFunctions.ComputeFractionalDerivative(x, y, 0.5);
            // The window is x.Length / 50 in integer division, so Math.Round gets a whole number.
            // For example, 749 points give 14, and fewer than 50 points give 0.
            fx = MathFunctions.MovingAverage(fx, (int)Math.Round((double)(x.Length / 50))); //w should be ha 2% of the data points.
            List<PeakCandidate> estimatedPeaks = EstimatePeaks(x, fx, cancellationToken);
            if (estimatedPeaks == null) {
                return output;
            }
            foreach (var ep in estimatedPeaks) {
                cancellationToken.ThrowIfCancellationRequested();
                lock (disposingCurves) { //Check if we are already terminating this detection.
                    if (disposingCurves.Contains(currentCurve)) {
                        return output;
                    }
                }
                double[] ipv = ep.GetParameters();
                var ps = new CoshPeakModel(); //The new peak shape
                FitOptions fo = new FitOptions(x, fx, ps, ipv);
                // Each candidate is fitted on its own against the smoothed semiderivative. Only
                // the position (parameter 0) and width (parameter 2) are passed on.
                fo.MinimumDeltaErrorTerm /= 100000000;

                FitAlgorithm overallFit = new LevenbergMarquardt(fo);
                FitResult overallResults = overallFit.ApplyFit();
                // The peak is located on the original y, not on fx, and offset moves
                // reverse-direction indices past the forward points.
                var p = FindManualPeak(x, y, overallResults.FinalParameters[0], overallResults.FinalParameters[2], cancellationToken, offset);
                if (p != null) {
                    output.Add(p);
                    // The stage count counts only accepted peaks, not candidates.
                    progressReporter?.ReportStage(output.Count);
                }
            }
            return output;
        }

        private List<PeakCandidate> EstimatePeaks(double[] x, double[] fx, CancellationToken cancellationToken) {
            double[] derivSmoothed = MathFunctions.Gradient(Math.Abs(x[1] - x[0]), fx);
            if (derivSmoothed == null) { //The gradient failed.
                return null;
            }
            derivSmoothed = MathFunctions.MovingAverage(derivSmoothed, 4);
            List<PeakCandidate> peakEstimates = GetPeakCandidates(x, fx, derivSmoothed);
            if (peakEstimates == null) { //There were no peaks found.
                return null;
            }
            bool increasing = x[1] - x[0] > 0; //Direction
            // Noise level from 15 segments of the smoothed semiderivative.
            double sdOld = CalculateNoiseLevel(fx, 15);
            // The starting value lies a full x range outside the data, so the first candidate is
            // never tested against a previous peak.
            double prevPeakX = increasing ? x[0] - x.Last() : x[0] + x.Last();

            // Indices gathered here are the ones removed, not the ones kept.
            List<int> remainingPeaks = new List<int>();

            //This algorithm determines whether an 'est' peak offset corponds to a 'real' peak. 
            //i.e. If the top and bottom measurements in the peak width are steady then it's a real peak.
            if (increasing) {
                for (int i = 0; i < peakEstimates.Count; i++) {
                    peakEstimates[i].SetWidth(CalculateBaselineWidth(x, derivSmoothed, peakEstimates[i], cancellationToken));
                    peakEstimates[i].SetAmplitude(CalculateAmplitude(x, fx, peakEstimates[i], cancellationToken));
                    // A candidate is dropped when its GetAmplitude() is below the noise level and its
                    // extent test against prevPeakX holds. A dropped candidate can only move
                    // prevPeakX forward, while a kept one replaces it.
                    if (peakEstimates[i].GetAmplitude() < sdOld && peakEstimates[i].GetPosition() - peakEstimates[i].GetWidth() * 1.96 < prevPeakX) {
                        remainingPeaks.Add(i);
                        prevPeakX = peakEstimates[i].GetWidth() * 1.96 + peakEstimates[i].GetPosition() > prevPeakX ? (peakEstimates[i].GetWidth() * 1.96 + peakEstimates[i].GetPosition()) : prevPeakX;
                        continue;
                    }
                    prevPeakX = peakEstimates[i].GetWidth() * 1.96 + peakEstimates[i].GetPosition();
                }
            } else {
                for (int i = 0; i < peakEstimates.Count; i++) {
                    peakEstimates[i].SetWidth(CalculateBaselineWidth(x, derivSmoothed, peakEstimates[i], cancellationToken));
                    peakEstimates[i].SetAmplitude(CalculateAmplitude(x, fx, peakEstimates[i], cancellationToken));
                    if (peakEstimates[i].GetAmplitude() > (-1 * sdOld) && peakEstimates[i].GetWidth() * 1.96 + peakEstimates[i].GetPosition() > prevPeakX) {
                        remainingPeaks.Add(i);
                        prevPeakX = peakEstimates[i].GetWidth() * 1.96 - peakEstimates[i].GetPosition() < prevPeakX ? (peakEstimates[i].GetWidth() * 1.96 - peakEstimates[i].GetPosition()) : prevPeakX;
                        continue;
                    }
                    prevPeakX = peakEstimates[i].GetWidth() * 1.96 - peakEstimates[i].GetPosition();
                }
            }
            //Remove backwards, that way the index of the removed elements isn't changed.
            for (int i = remainingPeaks.Count - 1; i >= 0; i--) {
                peakEstimates.RemoveAt(remainingPeaks[i]);
            }
            return peakEstimates;
        }

        private PeakCandidate EstimatePeak(int i, double[] x, double[] fyx, CancellationToken cancellationToken) { //Gives the curve stats for a peak with index i
            var scan = new PeakCandidate(i, x[i], fyx[i]);
            double[] gradient = MathFunctions.Gradient(Math.Abs((x[1] - x[0])), fyx);
            cancellationToken.ThrowIfCancellationRequested();
            double[] gradientsmoothed = MathFunctions.MovingAverage(gradient, 3);
            cancellationToken.ThrowIfCancellationRequested();
            scan.SetWidth(CalculateBaselineWidth(x, gradientsmoothed, scan, cancellationToken));
            scan.SetAmplitude(CalculateAmplitude(x, fyx, scan, cancellationToken));
            return scan;
        }

        private double CalculateAmplitude(double[] x, double[] dyx, PeakCandidate peak, CancellationToken cancellationToken) {
            bool increasing = x[1] - x[0] > 0;
            double[] ampBounds = new double[2] { 0, 0 };
            double[] ampLimit = new double[2] {
                increasing ? peak.GetPosition() - 1.96 * (peak.GetWidth()) : peak.GetPosition() + 1.96 * (peak.GetWidth()),
                increasing ? peak.GetPosition() + 1.96 * (peak.GetWidth()) : peak.GetPosition() - 1.96 * (peak.GetWidth())
            };


            int[] indices = new int[2] { MathFunctions.GetNearestIndex(x, ampLimit[0], increasing), MathFunctions.GetNearestIndex(x, ampLimit[1], increasing) };

            // Takes the largest drop from the peak value on each side within the limits, and
            // returns their mean. For example, drops of 4 and 2 give 3. A side with no drop beyond
            // 0 contributes 0.
            for (int i = indices[0]; i < peak.GetIndex(); i++) {
                if ((increasing && (dyx[peak.GetIndex()] - dyx[i]) > ampBounds[0]) || (!increasing && (dyx[peak.GetIndex()] - dyx[i]) < ampBounds[0])) {
                    ampBounds[0] = dyx[peak.GetIndex()] - dyx[i];
                }
            }
            cancellationToken.ThrowIfCancellationRequested();
            for (int i = peak.GetIndex(); i < indices[1]; i++) {
                if ((increasing && (dyx[peak.GetIndex()] - dyx[i]) > ampBounds[1]) || (!increasing && (dyx[peak.GetIndex()] - dyx[i]) < ampBounds[1])) {
                    ampBounds[1] = dyx[peak.GetIndex()] - dyx[i];
                }
            }
            var width = (ampBounds[0] + ampBounds[1]) / 2;
            return width;
        }
        /// <summary>
        /// Calculates the baseline-width at any peak in the dataset
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="peak"></param>
        /// <returns></returns>
        private double CalculateBaselineWidth(double[] x, double[] y, PeakCandidate peak, CancellationToken cancellationToken) {
            double w = Math.Abs(x[0] - x[x.Length - 1]) / 4;
            int start = 0;
            int end = x.Length - 1;
            // Walks out from the peak to the first local extremum on each side. Without one, the
            // ends of the data are used.
            for (int j = peak.GetIndex(); j > 1; j--) {
                if (y[j - 1] > y[j] && y[j - 1] > y[j - 2] || (y[j - 1] < y[j] && y[j - 1] < y[j - 2])) {
                    start = j - 1;
                    break;
                }
            }
            cancellationToken.ThrowIfCancellationRequested();
            for (int j = peak.GetIndex(); j < x.Length - 2; j++) {
                if (y[j + 1] > y[j] && y[j + 1] > y[j + 2] || (y[j + 1] < y[j] && y[j + 1] < y[j + 2])) {
                    end = j + 1;
                    break;
                }
            }
            // The result is half the distance between the extrema, unless that distance reaches a
            // quarter of the x span. For example, with x spanning 100, extrema 20 apart give 10,
            // and 80 apart give 25.
            var winPPSH = w > Math.Abs(x[start] - x[end]) ? Math.Abs(x[start] - x[end]) / 2 : w;
            return winPPSH;
        }

        //This methodly basically sets a single est peak for several values with the same data.
        //peaks = the est peak values (ord)
        private List<PeakCandidate> GetPeakCandidates(double[] x, double[] fx, double[] deriv_smoothed) {
            var dump = new List<PeakCandidate>();
            if (deriv_smoothed == null) { // This means the gradient has failed.
                return null;
            }
            bool increasing = x[1] - x[0] > 0;//x values are not always increasing nor decreasing. Depends on the experiment. Which is why I did not include it as the argument.
            // Null, not an empty list, signals that no sign change was found.
            var pks = FindGradientSignChanges(deriv_smoothed, increasing); // Get the ord that have maximum gradients.
            if (pks.Count == 0) {
                return null;
            }
            foreach (int pk in pks) {
                dump.Add(new PeakCandidate(pk, x[pk], fx[pk]));
            }
            // The scan already yields ascending indices; sorting keeps that order for the filters
            // that follow.
            dump.Sort((a, b) => a.GetIndex().CompareTo(b.GetIndex()));
            return dump;
        }

        private double CalculateNoiseLevel(double[] y, int segments) {
            int i;
            int len = y.Length;
            // Segment 0 is never sampled and any remainder after the last segment is ignored. For
            // example, 300 points give segments of 20, and indices 20..299 feed 14 standard
            // deviations.
            int lenOfSegment = (int)Math.Floor((double)(len / segments));
            double[] sdOfSegments = new double[segments - 1];
            //Loop through and calculate the SD of each segment of x.
            var subData = new double[lenOfSegment];
            for (i = 1; i < segments; i++) {
                // Copy section of the "Parent" into the "Child" array
                int startIndex = i * lenOfSegment;
                Array.Copy(y, startIndex, subData, 0, lenOfSegment);
                // Calculate the SD of this segment
                sdOfSegments[i - 1] = MathFunctions.SD(subData);
            }
            // The noise level is the spread of the segment standard deviations, scaled by 1.96.
            var output_ = MathFunctions.SD(sdOfSegments) * 1.96;
            return output_;
        }

        // Returns values where the gradient is maximal
        private List<int> FindGradientSignChanges(double[] shape, bool increasing) {
            int i;
            var output = new List<int>();
            if (increasing) { //increasing
                for (i = 0; i < shape.Length - 1; i++) {
                    // Only a strict sign change counts, so a gradient that passes through exactly
                    // zero is not reported. The index is the last point before the change.
                    if (shape[i] > 0 && shape[i + 1] < 0) {
                        output.Add(i);
                    }
                }
            } else {
                for (i = 0; i < shape.Length - 1; i++) { //decreasing
                    if (shape[i] < 0 && shape[i + 1] > 0) {
                        output.Add(i);
                    }
                }
            }
            return output;
        }


        //Find a manual peak based on a single integral parameter
        private ManualPeak FindManualPeak(double[] x, double[] y, double position, double sd, CancellationToken cancellationToken, int offset, Curve Curve = null) {
            double[] fit;
            int n, j;
            bool increasing = x[1] - x[0] > 0;
            double prevShiftX = increasing ? position - sd * (1.28) : position + sd * (1.28);
            double botBound = increasing ? position - sd * (3.5) : position + sd * (3.5);
            double topBound = increasing ? position + sd : position - sd;
            int indRightofLim = MathFunctions.GetNearestIndex(x, prevShiftX, increasing);
            cancellationToken.ThrowIfCancellationRequested();
            int indLeftOfLim = MathFunctions.GetNearestIndex(x, botBound, increasing);
            cancellationToken.ThrowIfCancellationRequested();
            int indNextTopLim = MathFunctions.GetNearestIndex(x, topBound, increasing);
            cancellationToken.ThrowIfCancellationRequested();
            double[] yGradient = MathFunctions.Gradient(Math.Abs(x[1] - x[0]), y);
            cancellationToken.ThrowIfCancellationRequested();
            yGradient = MathFunctions.MovingAverage(yGradient, 4);
            cancellationToken.ThrowIfCancellationRequested();
            // The left point is the flattest gradient between 3.5 and 1.28 widths before the
            // position. Signs are mirrored for descending x, so index order is the same either
            // way.
            int peakIndex = indLeftOfLim;
            for (int i = indLeftOfLim + 1; i <= indRightofLim; i++) {
                if ((yGradient[peakIndex] * yGradient[peakIndex]) > (yGradient[i] * yGradient[i])) {
                    peakIndex = i;
                }
            }
            cancellationToken.ThrowIfCancellationRequested();
            int arW;
            // The line-fit window shrinks near the start of the data: peakIndex 12 gives 5, 7
            // gives 2, 3 gives 1, and 0 gives 0.
            if (peakIndex - 10 < 0) {
                if (peakIndex - 5 < 0) {
                    if (peakIndex - 1 < 0) {
                        arW = 0;
                    } else {
                        arW = 1;
                    }
                } else {
                    arW = 2;
                }
            } else {
                arW = 5;
            }
            fit = MathFunctions.FitLine(arW, peakIndex, x, y);
            cancellationToken.ThrowIfCancellationRequested();
            // This offset moves the line through (x[peakIndex], y[peakIndex]), so the stored left
            // Y equals y[peakIndex].
            double fixedOffset = y[peakIndex] - ((fit[0] * x[peakIndex]) + fit[1]);
            cancellationToken.ThrowIfCancellationRequested();
            n = peakIndex;
            // The top is the point up to one width past the position that sits furthest above the
            // line, or furthest below it for descending x.
            if (increasing) {
                for (j = peakIndex; j <= indNextTopLim; j++) {
                    if ((y[j] - ((fit[0] * x[j]) + fit[1])) > (y[n] - ((fit[0] * x[n]) + fit[1]))) {
                        n = j;
                    }
                }
            } else {
                for (j = peakIndex; j <= indNextTopLim; j++) {
                    if ((y[j] - ((fit[0] * x[j]) + fit[1])) < (y[n] - ((fit[0] * x[n]) + fit[1]))) {
                        n = j;
                    }
                }
            }
            // Height is measured from the unshifted line, while the stored Y values use the
            // shifted one.
            var pHeight = Math.Abs(y[n] - ((fit[0] * x[n]) + fit[1]));
            // Rejected when no top distinct from the left point is found, when the top is the
            // first or last point, or when the height is below currentMinPeakHeight.
            if (peakIndex == n || n == 0 || n == x.Length - 1 || pHeight < currentMinPeakHeight) {
                return null;
            } else {
                // The peak index is n + offset, while both X values come from this direction's
                // arrays.
                var dump = new ManualPeak(Curve == null ? currentCurve : Curve,
                                    x[peakIndex], ((fit[0] * x[peakIndex]) + (fit[1]) + (fixedOffset)), n + offset,
                                    x[n], ((fit[0] * x[n]) + (fit[1]) + (fixedOffset)), false);
                return dump;
            }
        }
        #endregion
    }
}
