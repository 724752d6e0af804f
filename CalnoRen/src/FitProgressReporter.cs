/*
 * Wraps a fit progress sink and reports a start update on construction, a numbered update for each
 * iteration, and a final cancelled or finished update carrying the fit result.
 */
using System;
using CalnoRen.Fitting;

sealed class FitProgressReporter
{
    private readonly IProgress<FitProgressUpdate> progress;
    private int step;

    internal FitProgressReporter(FitProgress progress)
    {
        this.progress = progress;
        this.step = 0;
        this.progress.Report(new FitProgressUpdate());
    }

    internal void ReportIteration()
    {
        // The counter is incremented before reporting, so the first iteration reports step 1.
        step++;
        this.progress.Report(new FitProgressUpdate(step));
    }

    internal void ReportCancelled(FitResult result)
    {
        this.progress.Report(new FitProgressUpdate(result, EnumFitProgress.Cancelled));
    }

    internal void ReportFinished(FitResult result)
    {
        this.progress.Report(new FitProgressUpdate(result, EnumFitProgress.Finished));
    }
}
