/*
 * Turns each step of a level detection into a LevelDetectProgressUpdate and reports it through the
 * LevelDetectProgress it was built with, which also supplies the cancellation token. Construction
 * reports the first update, carrying the curve count when one is given. Each ReportCurveProcessed
 * lowers the remaining count that travels with its update.
 */
using System;

namespace CalnoRen.Analysis
{
    /// <summary>
    /// Sends the steps of a level detection to a <see cref="LevelDetectProgress"/> and passes on
    /// its cancellation.
    /// </summary>
    internal sealed class LevelDetectReporter
    {
        private readonly LevelDetectProgress progress;
        /// <summary>
        /// The same object as progress, held through the IProgress interface so that Report can be
        /// called on it.
        /// </summary>
        private readonly IProgress<LevelDetectProgressUpdate> reporter;
        /// <summary>
        /// Curves still to process. It starts at 1 or nCurves and goes below zero if
        /// ReportCurveProcessed is called more often than that.
        /// </summary>
        private int remaining;

        /// <summary>
        /// Single-curve form: one curve remains, and an update without a count is reported at once.
        /// </summary>
        internal LevelDetectReporter(LevelDetectProgress progress)
        {
            this.progress = progress;
            reporter = progress;
            remaining = 1;
            reporter.Report(new LevelDetectProgressUpdate());
        }

        /// <summary>
        /// Reports nCurves as the total before any curve is processed.
        /// </summary>
        internal LevelDetectReporter(LevelDetectProgress progress, int nCurves)
        {
            this.progress = progress;
            reporter = progress;
            remaining = nCurves;
            reporter.Report(new LevelDetectProgressUpdate(nCurves));
        }

        internal void ReportMessage(string curveTitle) => reporter.Report(new LevelDetectProgressUpdate(curveTitle));

        internal void ReportBinsInitialised() => reporter.Report(new LevelDetectProgressUpdate(EnumLevelDetectProgress.InitialisedBins));

        internal void ReportPossibleLevel() => reporter.Report(new LevelDetectProgressUpdate(EnumLevelDetectProgress.PossibleLevelDetected));

        internal void ReportMergingLevels() => reporter.Report(new LevelDetectProgressUpdate(EnumLevelDetectProgress.MergingPossibleLevels));

        internal void ReportCurveProcessed(int levelsFound)
        {
            // The count drops before the report, so the update carries what is left after this
            // curve. With 3 curves, the first call reports 2.
            remaining--;
            reporter.Report(new LevelDetectProgressUpdate(levelsFound, remaining, EnumLevelDetectProgress.CurveProcessed));
        }

        internal void ReportError(Exception error) => reporter.Report(new LevelDetectProgressUpdate(EnumLevelDetectProgress.Error, error));

        internal void ReportCancelled() => reporter.Report(new LevelDetectProgressUpdate(EnumLevelDetectProgress.Cancelled));

        internal void ReportFinished() => reporter.Report(new LevelDetectProgressUpdate(EnumLevelDetectProgress.Finished));

        /// <summary>Throws <see cref="OperationCanceledException"/> once the detection was cancelled.</summary>
        internal void ThrowIfCancelled() => progress.Token.ThrowIfCancellationRequested();
    }
}
