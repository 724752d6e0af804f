/*
 * Reports peak detection progress to a sink: an initial update with the curve total, status text,
 * a remaining-curve count after each processed curve, a time estimate, and a final cancelled or
 * finished update.
 */
using System;
using CalnoRen.Analysis;

sealed class PeakDetectReporter
{
    private readonly IProgress<PeakDetectProgressUpdate> progressReporter;
    private readonly int totalItems;
    private int decreasing;

    internal PeakDetectReporter(PeakDetectProgress progress, int total)
    {
        progressReporter = progress;
        totalItems = total;
        // Counts down from the total: with a total of 3, three ReportCurveProcessed calls report
        // 2, 1 and 0.
        decreasing = total;

        progressReporter.Report(new PeakDetectProgressUpdate(totalItems));
    }

    internal void ReportMessage(string text)
    {
        progressReporter.Report(new PeakDetectProgressUpdate(EnumPeakDetectProgress.SetText, text));
    }

    internal void ReportCurveProcessed(int n)
    {
        decreasing--;
        // Sends the count left after this curve, not the number done, and the argument n is not
        // part of the report.
        progressReporter.Report(new PeakDetectProgressUpdate(EnumPeakDetectProgress.CurveProcessed, decreasing));
    }

    internal void ReportCancelled()
    {
        progressReporter.Report(new PeakDetectProgressUpdate(EnumPeakDetectProgress.Cancelled));
    }

    internal void ReportFinished()
    {
        progressReporter.Report(new PeakDetectProgressUpdate(EnumPeakDetectProgress.Finished));
    }

    internal void ReportStage(int seconds)
    {
        progressReporter.Report(new PeakDetectProgressUpdate(EnumPeakDetectProgress.SetTotalTimeEstimate, seconds));
    }
}
