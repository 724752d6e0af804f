/*
 * Defines the differential pulse voltammetry technique on top of the shared pulse base. It
 * supplies the technique's names and identifier, and derives point rate, interval and duration
 * from the scan rate and step potential. It encodes the parameters into two binary method layouts
 * or a MethodSCRIPT object. Encoding, bounds and validation each use the versus-OCP begin or end
 * potential only when OCP mode is on, the indexed flag is set and the value is not NaN. Validation
 * appends warnings to the base error list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;
using Newtonsoft.Json;
using CalnoRen.Comm;
using CalnoRen.Devices;
using static System.Math;

namespace CalnoRen.Techniques
{
    public class DifferentialPulse : Pulse
    {
        public const int TechniqueNumber = 1;

        public const string Name = "Differential Pulse Voltammetry";

        public const string ShortName = "DPV";

        public const string MethodID = "dpv";

        public DifferentialPulse() : base(TechniqueNumber)
        {
            // Begin is registered before end. Elsewhere in this class, OCP index 0 is read with
            // the begin potential and index 1 with the end potential.
            RegisterOcpParameter(() => BeginPotential);
            RegisterOcpCorrectedParameter(() => VersusOCPBeginPotential);
            RegisterOcpParameter(() => EndPotential);
            RegisterOcpCorrectedParameter(() => VersusOCPEndPotential);
        }

        public override string ToString()
        {
            return Name;
        }

        public override string ToShortString()
        {
            return ShortName;
        }

        public override string GetMethodID()
        {
            return MethodID;
        }

        public override float GetMinimumEstimatedMeasurementDuration(DeviceCapabilities capab)
        {
            // Duration is the pretreatment time plus points times the interval, and 0 when the
            // scan rate is not positive. For example, 10 s + 100 × 0.1 s = 20 s.
            return Scanrate > 0 ? PretreatmentDuration + GetRealNPoints(capab) * GetIntervalTime(capab) : 0f;
        }

        protected override void ToHex0(EncodedMethodV0 m)
        {
            base.ToHex0(m);
            // Step 0.01 V at 0.05 V/s gives a 0.2 s step. A non-positive scan rate gives 0 instead
            // of dividing.
            float timestep = Scanrate > 0 ? StepPotential / Scanrate : 0; //timestep for pulse length 
            float pretime = PulseTime / 4;
            // AdjustMeasurementTime takes pretime by ref, so it may change it before posttime is
            // derived from it.
            AdjustMeasurementTime(ref pretime, m);
            // With a 0.2 s step and a 0.05 s pulse, pretime starts at 0.0125 s, so posttime = 0.2
            // − 0.05 − 0.0125 = 0.1375 s before the corrections below.
            float posttime = timestep - PulseTime - pretime;
            // A fixed current range subtracts less from posttime than autoranging does.
            if (Ranging.MaximumCurrentRange == Ranging.MinimumCurrentRange)
            {
                posttime -= 0.0005f;
            }
            else
            {
                posttime -= 0.0018f;
            }
            // Only a posttime above 0.01 s sets this flag and loses a further 0.003 s.
            if (posttime > 0.01)
            {
                m.SetBool(64, 2048);
                posttime -= 0.003f;
            }
            m.SetTime(2, posttime);
            // The cast keeps only the low 16 bits of the point count.
            m.SetInt16(34, (ushort)nPoints);
        }

        protected override float GetResponseTime(DeviceCapabilities capabilities)
        {
            // A 0.07 s pulse gives 0.01 s.
            float ntau = PulseTime / 7;
            return ntau;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [Description("E Pulse")]
        internal float EPulsePotential => PulsePotential;

        protected override void GetTechniqueOffsetBounds(out float min, out float max)
        {
            // For an increasing scan the upper bound grows by the pulse height, and for a
            // decreasing scan the lower bound drops by it. With begin −0.5, end 0.5 and pulse
            // 0.05, the bounds are −0.5 and 0.55. Equal potentials take the else branch.
            float beginPotential = IsVersusOCP && OCPUseIndexedPar(0) && !float.IsNaN(VersusOCPBeginPotential) ? VersusOCPBeginPotential : BeginPotential;
            float endPotential = IsVersusOCP && OCPUseIndexedPar(1) && !float.IsNaN(VersusOCPEndPotential) ? VersusOCPEndPotential : EndPotential;
            if (beginPotential < endPotential)
            {
                min = beginPotential;
                max = endPotential + PulsePotential;
            }
            else
            {
                min = endPotential - PulsePotential;
                max = beginPotential;
            }
        }

        protected override void ToHex1(EncodedMethodV1 m)
        {
            // Technique-specific fields are written before the base fields.
            ToHex1TechniqueSpecific(m);
            base.ToHex1(m);
            float timestep = Scanrate > 0 ? StepPotential / Scanrate : 0; //timestep for pulse length
            float beginPotential = IsVersusOCP && OCPUseIndexedPar(0) && !float.IsNaN(VersusOCPBeginPotential) ? VersusOCPBeginPotential : BeginPotential;
            float endPotential = IsVersusOCP && OCPUseIndexedPar(1) && !float.IsNaN(VersusOCPEndPotential) ? VersusOCPEndPotential : EndPotential;
            // On a bipot board the cell DAC starts at the bipot potential instead of the begin
            // potential.
            if (m.Capabilities.IsEmStatBipotBoard)
            {
                m.SetAnalog(EncodedMethodV1.Index.CellDAC, BiPotPotential);
            }
            else
            {
                m.SetAnalog(EncodedMethodV1.Index.CellDAC, beginPotential);
            }
            // Math.Sign gives the scan direction. If begin equals end, the sign is 0, so both step
            // and pulse encode as 0.
            m.SetAnalogDiff(EncodedMethodV1.Index.EStep, StepPotential * Sign(endPotential - beginPotential));
            m.SetAnalogDiff(EncodedMethodV1.Index.EPulse, PulsePotential * Sign(endPotential - beginPotential));
            m.SetInt32(EncodedMethodV1.Index.NPoints, GetRealNPoints(m.Capabilities));
            m.SetTimeCon(EncodedMethodV1.Index.TScan, timestep);
            float maxPretime = PulseTime / 4;
            // SetADTiming may shorten maxPretime, and TEOn below uses the adjusted value.
            SetADTiming(ref maxPretime, ref m);
            if (m.Capabilities is CalnoRen3Capabilities)
            {
                m.SetTimeCon(EncodedMethodV1.Index.TEOn, PulseTime - maxPretime);
                m.SetInt8(EncodedMethodV1.Index.IRange, m.Capabilities.ConvertPotentialToDacCode(GetResponseTime(m.Capabilities)));
                m.SetInt8(EncodedMethodV1.Index.ADCRangeEquivalent, (byte)m.Capabilities.ChannelCurrent);
            }
            else if (m.Capabilities.DeviceType == enumDeviceType.CalnoRen4)
            {
                m.SetTimeCon(EncodedMethodV1.Index.TEOn, PulseTime - maxPretime);
                m.SetInt8(EncodedMethodV1.Index.hwi1filt, m.Capabilities.ConvertPotentialToDacCode(GetResponseTime(m.Capabilities)));
                m.SetInt8(EncodedMethodV1.Index.hwqfilt, m.Capabilities.ConvertPotentialToDacCode(GetResponseTime(m.Capabilities)));
                m.SetInt8(EncodedMethodV1.Index.preRCFilt, m.Capabilities.ConvertCurrentToDacCode(GetResponseTime(m.Capabilities)));
                m.SetInt8(EncodedMethodV1.Index.ADCRangeEquivalent, (byte)m.Capabilities.ChannelCurrent);
            }
            else
            {
                // The on-time is divided by this constant, clamped to 0..65535 and then rounded by
                // Convert.ToUInt16. For example, 0.001 s gives about 65.8, which is stored as 66.
                double teOnTicks = (PulseTime - maxPretime) / 1.52E-05;
                ushort teOn = teOnTicks >= 65535d ? (ushort)65535 : teOnTicks <= 0d ? (ushort)0 : Convert.ToUInt16(teOnTicks);
                m.SetInt16(EncodedMethodV1.Index.TEOn, teOn);
            }
        }

        public override float GetPointsPerSecond(DeviceCapabilities capabilities = null)
        {
            // Without capabilities the raw step is used; with them, the device-adjusted step. For
            // example, 0.05 V/s ÷ 0.005 V = 10 points/s. A non-positive rate or step gives 0.
            if (capabilities == null)
            {
                return Scanrate > 0 && StepPotential > 0 ? Scanrate / StepPotential : 0f;
            }
            float value = GetRealStepPotential(capabilities);
            return Scanrate > 0 && value > 0 ? Scanrate / value : 0f;
        }

        public override float GetIntervalTime(DeviceCapabilities capab)
        {
            // For MethodSCRIPT devices the scan rate is first rounded to MethodSCRIPT precision,
            // so the interval matches what the script will run.
            var step = GetRealStepPotential(capab) / (float)(capab is MethodScriptDeviceCapabilities ? MethodScript.ConvertToMethodSCRIPTPrecision(Scanrate) : Scanrate);
            return step;
        }

        public override MethodScript ToMethodScript(MethodScriptDeviceCapabilities capabilities, bool forEditor, ClientConnectionMS connMS = null)
        {
            // Script generation is handed to a MethodScriptDPV built from this technique.
            return new MethodScriptDPV(this, capabilities, forEditor, connMS);
        }

        protected override List<MethodError> Validate(DeviceCapabilities capab, bool isVersusOCP)
        {
            var errors = base.Validate(capab, isVersusOCP);
            // This check applies only with autoranging. It warns when the point rate exceeds half
            // the device's maximum autoranging sampling rate.
            if (Ranging.MaximumCurrentRange != Ranging.MinimumCurrentRange && Scanrate / StepPotential > capab.MaxSamlingRateAutoRanging / 2f)
            {
                errors.Add(new MethodError("For this pulse time current ranging is set forced since the maximum sampling rate for auto ranging is exceeded during the second part of the pulse. Decrease StepPotential to prevent forcing the current ranging.", enumTechniqueParameter.Scanrate, false));
            }
            float beginPotential = IsVersusOCP && OCPUseIndexedPar(0) && !float.IsNaN(VersusOCPBeginPotential) ? VersusOCPBeginPotential : BeginPotential;
            float endPotential = IsVersusOCP && OCPUseIndexedPar(1) && !float.IsNaN(VersusOCPEndPotential) ? VersusOCPEndPotential : EndPotential;
            // The pulse adds to the end potential on an upward scan and subtracts from it on a
            // downward scan. The check therefore tests the end potential plus or minus the pulse
            // against the device limits.
            if (beginPotential < endPotential && endPotential + PulsePotential > capab.MaxPotential)
            {
                errors.Add(new MethodError(string.Format("(Begin)Potential is increased to mV, but maximum is exceeded in this pulse: There is no real data and multiplexer problems can occur only in this particular range(Imax: 1 mA)", capab.MaxPotential), enumTechniqueParameter.None, true));
            }
            else if (beginPotential > endPotential && endPotential - PulsePotential < capab.MinPotential)
            {
                errors.Add(new MethodError(string.Format("(Begin)Potential is decreased to mV, but maximum is exceeded in this pulse: There is no real data and multiplexer problems can occur only in this particular range(Imax: 1 mA)", capab.MinPotential), enumTechniqueParameter.None, true));
            }
            // Warns when the bipot WE flag is set together with constant bipot mode.
            if ((ExtraValueMsk & ExtraValueMask.BipotWE) == ExtraValueMask.BipotWE && BipotModePS == EnumCalnoRenBipotMode.constant)
            {
                errors.Add(new MethodError(ToString() + " is not suitable for a Bipot cell with cell potential defined on WE2", enumTechniqueParameter.BipotPotential, true));
            }
            return errors;
        }

        /// <summary>
        /// Bandwidth is derived from a rise time of one eighth of the pulse time.
        /// </summary>
        protected override float DefaultBandwidth => Method.ConvertRiseTimeToBandwidth(PulseTime / 8);
    }
}
