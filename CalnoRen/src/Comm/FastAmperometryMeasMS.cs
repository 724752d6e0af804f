/*
 * Parses hardware-triggered fast amperometry through the inherited potential-versus-time parsing.
 * It adds only the fast flag and a one-time ADC gain step tied to the pretreatment check.
 */
using CalnoRen.Data;
using CalnoRen.Devices;
using CalnoRen.Plottables;
using CalnoRen.Techniques;
using System;

namespace CalnoRen.Comm
{
    /// <summary>
    /// Generic class for hardware-triggered fast measurements.
    /// </summary>
    public class FastAmperometryMeasMS : PotTimeMeasMS, FastMeasMS
    {
        /// <summary>
        /// Set by the first successful pretreatment poll, so the FA ADC gain is applied only once.
        /// </summary>
        private bool HasAppliedADCGain = false;

        internal FastAmperometryMeasMS(ClientConnection conn, Method method, int muxChannel, MeasType measType, Buffer measBuff)
            : base(conn, method, muxChannel, measType, measBuff)
        { }
        internal FastAmperometryMeasMS(ClientConnection conn, Method method, int muxChannel, MeasType measType, Buffer measBuff, TaskBarrier beforeResultOutputBarrier)
            : base(conn, method, muxChannel, measType, measBuff, beforeResultOutputBarrier)
        { }

        protected override bool IsFast => true;

        public override bool IsPretreatmentDone
        {
            get
            {
                //still busy with the commands that set up the pretreatment
                if (_activePreMeasurementState != PreMeasurementStates.None) return false;
                
                // Reading IsPretreatmentDone changes state: the first read after the
                // pre-measurement commands finish applies the gain, and later reads only return
                // true.
                if (HasAppliedADCGain == false)
                {
                    HasAppliedADCGain = true;
                    ApplyADCGain(MethodScriptDeviceCapabilities.DeviceCapabilityCode.FA);
                }
                
                return true;
            }
        }
    }
}
