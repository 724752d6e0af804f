namespace CalnoRen.Comm
{
    /// <summary>
    /// MethodSCript: Base class for Measurement/Measurementloop for chronoX techniques (techniques that measure time ) with MixedMode.
    /// </summary>
    public class MixedModeCommMeasurementMS : TimeMeasMS
    {
        /// <summary>
        /// Passes false to the base so this measurement is not set up with the default flag; the
        /// order differs from the barrier overload below.
        /// </summary>
        internal MixedModeCommMeasurementMS(ClientConnection CC, Method meth, int channel, MeasType measType, Buffer block)
            : base(CC, meth, channel, measType, block, false)
        {
        }

        /// <summary>
        /// Same as above but shares a TaskBarrier, so several channels can be synchronised by the
        /// caller.
        /// </summary>
        internal MixedModeCommMeasurementMS(ClientConnection CC, Method meth, int channel, MeasType measType, Buffer block, TaskBarrier barrier)
            : base(CC, meth, channel, measType, false, block, barrier)
        {
        }
    }
}
