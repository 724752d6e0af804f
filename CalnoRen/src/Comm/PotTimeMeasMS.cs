/*
 * Pulsed amperometric and other potential-over-time measurements on a MethodSCRIPT connection.
 * TechniqueSpecificInit works out the potential the DAC will actually apply. SetPotentialOffset
 * may recompute that value for amperometric detection measured against OCP.
 * GetTechniqueSpecificPck falls back to it whenever a package carries no potential, so init has to
 * run before packages are read. Readings go to one channel, or to every selected mux channel when
 * multiplexing alternates.
 */
using CalnoRen.Comm;
using CalnoRen.Data;
using CalnoRen.Techniques;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalnoRen.Comm
{
    /// <summary>
    /// Pulsed Ampero Meas
    /// </summary>
    public class PotTimeMeasMS : TimeMeasMS
    {
        public PotTimeMeasMS(ClientConnection conn, Method method, int channel, MeasType measType, Buffer measBuff) : base(conn, method, channel, measType, measBuff, true) { }
        internal PotTimeMeasMS(ClientConnection conn, Method method, int channel, MeasType measType, Buffer measBuff, TaskBarrier barrier) : base(conn, method, channel, measType, true, measBuff, barrier) { }

        /// <summary>
        /// The corrected potential value.
        /// </summary>
        protected float _correctedPotential;

        /// <summary>
        /// Returns the method as a time method, or null if it is not one.
        /// </summary>
        private TimeMethod GetTimeMethod() => Method as TimeMethod;

        /// <summary>
        /// Calculates the corrected potential based on which part is changing (DC, Pulse or both for differential pulse).
        /// </summary>
        /// <param name="channel"></param>
        protected override void TechniqueSpecificInit(int channel)
        {

            base.TechniqueSpecificInit(channel);
            // Other methods take the else branch, which reads Potential through GetTimeMethod;
            // that needs a TimeMethod, because the cast gives null for anything else.
            if (Method is PulsedAmpDetection ad)
            {
                switch (ad.tMode)
                {
                    case PulsedAmpDetection.enumMode.DirectCurrent:
                        // Snaps the DC potential to the DAC grid. The magnitude is rounded to
                        // MethodSCRIPT precision, converted to raw DAC steps and scaled back by
                        // the step size, and then the sign is restored. With step size s, a
                        // potential of -p becomes -(ToRawBiPolar(p) * s).
                        _correctedPotential = Math.Sign(ad.DcPotential) * Conn.Capabilities.DACPotential.ToRawBiPolar((float)MethodScript.ConvertToMethodSCRIPTPrecision(Math.Abs(ad.DcPotential))) * Conn.Capabilities.DACPotential.StepSize;
                        break;
                    case PulsedAmpDetection.enumMode.Pulse:
                        _correctedPotential = Math.Sign(ad.PulsePotentialAD) * Conn.Capabilities.DACPotential.ToRawBiPolar((float)MethodScript.ConvertToMethodSCRIPTPrecision(Math.Abs(ad.PulsePotentialAD))) * Conn.Capabilities.DACPotential.StepSize;
                        break;
                    case PulsedAmpDetection.enumMode.Differential:
                        //Corrected potential is the difference between the pulsepotential and DC potential.
                        var pulsePotential = Math.Sign(ad.PulsePotentialAD) * Conn.Capabilities.DACPotential.ToRawBiPolar((float)MethodScript.ConvertToMethodSCRIPTPrecision(Math.Abs(ad.PulsePotentialAD))) * Conn.Capabilities.DACPotential.StepSize;
                        var DCPotential = _correctedPotential = Math.Sign(ad.DcPotential) * Conn.Capabilities.DACPotential.ToRawBiPolar((float)MethodScript.ConvertToMethodSCRIPTPrecision(Math.Abs(ad.DcPotential))) * Conn.Capabilities.DACPotential.StepSize;
                        // Each level is snapped to the grid on its own before subtracting, so the
                        // result is the difference of the two applied potentials.
                        _correctedPotential = pulsePotential - DCPotential;
                        break;
                }
            }
            else
            {
                _correctedPotential = Math.Sign(GetTimeMethod().Potential) * Conn.Capabilities.DACPotential.ToRawBiPolar((float)MethodScript.ConvertToMethodSCRIPTPrecision(Math.Abs(GetTimeMethod().Potential))) * Conn.Capabilities.DACPotential.StepSize;
            }
        }

        internal override float GetPotentialOffset()
            => base.GetPotentialOffset();

        internal override void SetPotentialOffset(float value)
        {
            base.SetPotentialOffset(value);
            // Only amperometric detection against OCP, with its first indexed parameter set, gets
            // the offset folded into the fallback potential; other methods keep the value set at
            // init.
            if ((Method is AmperometricDetection) && Method.IsVersusOCP && Method.OCPUseIndexedPar(0))
            {
                // The sum is clamped to the device range. With a maximum of 1.0 V, a potential of
                // 0.8 V and an offset of 0.5 V, Math.Min gives 1.0 and Math.Max keeps it.
                var newPotential = (float)MethodScript.ConvertToMethodSCRIPTPrecision(Math.Max(Math.Min(GetTimeMethod().Potential + GetPotentialOffset(), Conn.Capabilities.MaxPotential), Conn.Capabilities.MinPotential));
                _correctedPotential = Math.Sign(newPotential) * Conn.Capabilities.DACPotential.ToRawBiPolar(Math.Abs(newPotential)) * Conn.Capabilities.DACPotential.StepSize;
            }
        }

        /// <inheritdoc/>
        protected override void GetTechniqueSpecificPck(string[] pcks)
        {
            int i;
            var status = ReadingStatus.Unknown;
            CurrentReading cr;

            VoltageReading vr;
            // When the package holds no potential, the corrected potential from init or from
            // SetPotentialOffset stands in as the reading.
            if (!ClientConnectionMS.ReadPotential3(pcks, out vr, ReadingStatus.Unknown))
                vr = new VoltageReading(_correctedPotential, ReadingStatus.Unknown);

            // Without alternating multiplexing, only current id 1 is read and it is stored at
            // index 0; null data lists are skipped.
            if (Method.MuxMethod != MuxMethod.Alternatingly)
            {
                ClientConnectionMS.ReadCurrentById(pcks, out cr, status, 1);
                PotentialData[0]?.Add(vr);
                CurrentData[0]?.Add(cr);
            }
            else //Alternatingly
            {
                // In alternating mux, current ids 1 to MaxMuxChannelSelected fill lists 0 to n-1,
                // and all of them share one potential reading. For example, with 3 channels, ids
                // 1, 2 and 3 land in lists 0, 1 and 2.
                for (i = 0; i < Method.MaxMuxChannelSelected; i++)
                {
                    ClientConnectionMS.ReadCurrentById(pcks, out cr, status, i + 1);
                    PotentialData[i]?.Add(vr);
                    CurrentData[i]?.Add(cr);
                }
            }

            GetExtraValuePcks(pcks);
        }

        /// <inheritdoc/>
        protected override List<DataArray> GetTechniqueSpecificArrays()
        {
            var arrays = GetGenericTechniqueSpecificArrays();
            return arrays;
        }
    }
}
