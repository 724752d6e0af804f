using CalnoRen.Devices;
using System.Linq;

namespace CalnoRen.Comm
{
    /// <summary>
    /// End result of the automatic versus OCPMeasurement.
    /// </summary>
    public class VersusOCPResult
    {
        /// <summary>
        /// The measured open circuit potential in V.
        /// </summary>
        public readonly float OCP;

        /// <summary>
        /// Flag indicating the main measurement should be peformed right away.
        /// </summary>
        public readonly bool ProceedWithMeasurement;

        /// <summary>
        /// Flag indicating the OCPMeasurement is aborted.
        /// </summary>
        public readonly bool IsAborted;

        /// <summary>
        /// The original CalnoRen.Method that the OCPMeasurement was created with.
        /// </summary>
        public readonly Method OriginalMethod;

        /// <summary>
        /// The muxer channel used if muliplex was enabled.
        /// </summary>
        public readonly int MuxChannel;

        /// <summary>
        /// The original CalnoRen.MeasType that the OCPMeasurement was created with.
        /// </summary>
        public readonly MeasType MeasType;

        /// <summary>
        /// The CalnoRen.Comm.TaskBarrier copied from the OCPMeasurement.
        /// </summary>
        public readonly TaskBarrier TaskBarrier;

        /// <summary>
        /// Values are stored as given. Nothing here stops proceed and aborted from both being true,
        /// so callers must decide which one wins. MuxChannel is only meaningful when multiplexing
        /// was enabled. The method, measurement type and task barrier are held as passed in.
        /// </summary>
        public VersusOCPResult(float ocp, bool proceed, bool aborted, Method original, int muxChannel, MeasType measType, TaskBarrier taskBarrier)
        {
            OCP = ocp;
            ProceedWithMeasurement = proceed;
            IsAborted = aborted;
            OriginalMethod = original;
            MuxChannel = muxChannel;
            MeasType = measType;
            TaskBarrier = taskBarrier;
        }
    }
}
