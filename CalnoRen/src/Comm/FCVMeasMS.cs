/*
 * Extends CV parsing for hardware-triggered fast cyclic voltammetry. On all but the last scan,
 * packets past a fixed point count are dropped. A loop-depth counter decides which loop end closes
 * a CV iteration, and the first completed pretreatment poll applies the FCV ADC gain.
 */
using CalnoRen.Data;
using CalnoRen.Devices;
using CalnoRen.Plottables;
using CalnoRen.Techniques;
using System;

namespace CalnoRen.Comm
{
    /// <summary>
    /// Hardware-triggered fast cyclic voltammetry measurement.
    /// </summary>
    public class FCVMeasMS : CVMeasMS, FastMeasMS
    {
        /// <summary>
        /// Real point count minus one; for example, 100 real points give 99.
        /// </summary>
        private readonly int NDataAfterOverwrite;
        private int NextLoopID = 0;
        private bool HasAppliedADCGain = false;
        public FCVMeasMS(ClientConnection conn, Method method, int muxChannel, MeasType measType, Buffer measBuff)
            : base(conn, method, muxChannel, measType, measBuff)
        {
            NDataAfterOverwrite = (method as FastCyclicVoltammetry).GetRealNPoints(conn.Capabilities) - 1;
        }

        internal FCVMeasMS(ClientConnection conn, Method method, int muxChannel, MeasType measType, Buffer measBuff, TaskBarrier beforeResultOutputBarrier)
            : base(conn, method, muxChannel, measType, measBuff, beforeResultOutputBarrier)
        {
            NDataAfterOverwrite = (method as FastCyclicVoltammetry).GetRealNPoints(conn.Capabilities) - 1;
        }

        protected override bool IsFast => true;

        public override bool IsPretreatmentDone
        {
            get
            {
                //still busy with the commands that set up the pretreatment
                if (_activePreMeasurementState != PreMeasurementStates.None) return false;

                // The getter has a side effect: the first poll after the pre-measurement commands
                // finish applies the gain, and it does so only once.
                if (HasAppliedADCGain == false)
                {
                    HasAppliedADCGain = true;
                    ApplyADCGain(MethodScriptDeviceCapabilities.DeviceCapabilityCode.FCV);
                }

                return true;
            }
        }

        protected override void GetTechniqueSpecificPck(string[] pcks)
        {
            // On non-final scans, packets that arrive once (say) 99 points are stored are ignored.
            // The last scan, index nScans - 1, passes every packet on to the base.
            if (CurrentData[0].Count == NDataAfterOverwrite &&
                _iScan != Method.nScans - 1) return;

            base.GetTechniqueSpecificPck(pcks);
        }

        protected override void GenericLoopStarted()
        {
            NextLoopID++;
            base.GenericLoopStarted();
        }
        protected override void GenericLoopEnded(ref bool endOfCurveFound, ref bool doneParsing)
        {
            // Only the loop end that brings the depth back to 1 ends a CV iteration; no loop end
            // is passed on to the base.
            NextLoopID--;
            if (NextLoopID == 1)
                CyclicVoltammetryIterationEnded(ref endOfCurveFound, ref doneParsing);
        }
    }
}
