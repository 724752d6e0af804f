/*
 * Stages reported while peak detection runs, with further members for passing on text and a time
 * estimate.
 */
namespace CalnoRen.Analysis
{
    public enum EnumPeakDetectProgress
    {
        Started,
        PeakDetected,
        ProcessingCurve,
        CurveProcessed,
        Cancelled,
        Finished,
        SetText,
        SetTotalTimeEstimate,
    }

}
