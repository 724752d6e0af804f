/*
 * Defines normal pulse voltammetry and how it is turned into device settings. Step time is
 * StepPotential divided by Scanrate and is shared by the interval, duration, points-per-second and
 * encoding code, with 0 used when the scan rate is not positive. ToHex0 and ToHex1 fill the two
 * encoded formats, with board-specific pulse-width and bandwidth fields in the newer format.
 * Validate limits the point rate when current auto ranging is used.
 */
using System;
using System.Collections.Generic;
using CalnoRen.Comm;
using CalnoRen.Devices;

namespace CalnoRen.Techniques
{
    public class NormalPulse : Pulse
    {
        /// <summary>
        /// Technique number
        /// </summary>
        public const int TechniqueNumber = 3;
        public const string Name = "Normal Pulse Voltammetry";
        public const string ShortName = "NPV";
        public const string MethodID = "npv";

        /// <summary>
        /// Begin and end potentials are registered as OCP parameters, each paired with its
        /// VersusOCP corrected value that ToHex1 uses when measuring against OCP.
        /// </summary>
        public NormalPulse() : base(TechniqueNumber)
        {
            this.RegisterOcpParameter<float>((System.Linq.Expressions.Expression<Func<float>>)(() => this.BeginPotential));
            this.RegisterOcpCorrectedParameter<float>((System.Linq.Expressions.Expression<Func<float>>)(() => this.VersusOCPBeginPotential));
            this.RegisterOcpParameter<float>((System.Linq.Expressions.Expression<Func<float>>)(() => this.EndPotential));
            this.RegisterOcpCorrectedParameter<float>((System.Linq.Expressions.Expression<Func<float>>)(() => this.VersusOCPEndPotential));
        }

        /// <summary>
        /// Returns the minimum estimated duration of a measurement [s].
        /// </summary>
        public override float GetMinimumEstimatedMeasurementDuration(DeviceCapabilities capab) => (double)this.Scanrate > 0.0 ? (float)(this.PretreatmentDuration + this.GetRealNPoints(capab) * this.GetIntervalTime(capab)) : 0.0f;

        /// <summary>
        /// For MethodScript devices the scan rate is first rounded to MethodSCRIPT precision. For
        /// example, a real step of 0.01 V at 0.1 V/s gives an interval of 0.1 s.
        /// </summary>
        public override float GetIntervalTime(DeviceCapabilities capab) => this.GetRealStepPotential(capab) / ((object)capab is MethodScriptDeviceCapabilities ? (float)MethodScript.ConvertToMethodSCRIPTPrecision(this.Scanrate) : this.Scanrate);

        public override string ToString() => "Normal Pulse Voltammetry";

        public override string ToShortString() => "NPV";

        public override string GetMethodID() => "npv";

        /// <summary>
        /// Starts from the base encoding and then overwrites the step time and point count.
        /// </summary>
        protected override void ToHex0(EncodedMethodV0 m)
        {
            base.ToHex0(m);
            // The time left after the pulse is reduced by a fixed overhead: 0.5 ms with a fixed
            // current range and 1.8 ms with auto ranging.
            float num1 = (double)this.Scanrate > 0.0 ? this.StepPotential / this.Scanrate : 0.0f;
            float num2 = num1 - this.PulseTime;
            if (this.Ranging.MaximumCurrentRange == this.Ranging.MinimumCurrentRange)
                num2 -= 5E-04f;
            else
                num2 -= 0.0018f;
            // When more than 10 ms remain, a flag bit is set and another 3 ms are subtracted. For
            // example, step 0.01 V at 0.05 V/s is 0.2 s; a 0.05 s pulse leaves 0.15 s, a fixed
            // range leaves 0.1495 s, and the flag brings it to 0.1465 s.
            if ((double)num2 > 0.01)
            {
                m.SetBool((byte)64, 2048);
                num2 -= 0.003f;
            }
            m.SetTime((byte)2, num2);
            m.SetInt16((byte)34, (ushort)this.GetRealNPoints(m.Capabilities));
        }

        /// <summary>
        /// The response time is one seventh of the pulse time and is used below for the board
        /// bandwidth codes.
        /// </summary>
        protected override float GetResponseTime(DeviceCapabilities capabilities) => this.PulseTime / 7f;

        protected override void ToHex1(EncodedMethodV1 m)
        {
            // Technique-specific fields are set before the base encoding runs.
            this.ToHex1TechniqueSpecific(m);
            base.ToHex1(m);
            // VersusOCP values replace the plain potentials only when measuring against OCP, the
            // indexed parameter is enabled and the value is not NaN. Begin uses index 0 and end
            // uses index 1.
            float num = this.IsVersusOCP && this.OCPUseIndexedPar(0) && !float.IsNaN(this.VersusOCPBeginPotential) ? this.VersusOCPBeginPotential : this.BeginPotential;
            float v2 = this.IsVersusOCP && this.OCPUseIndexedPar(1) && !float.IsNaN(this.VersusOCPEndPotential) ? this.VersusOCPEndPotential : this.EndPotential;
            float v3 = (double)this.Scanrate > 0.0 ? this.StepPotential / this.Scanrate : 0.0f;
            if (m.Capabilities.IsEmStatBipotBoard)
                m.SetAnalog("Begin potential", this.BiPotPotential);
            else
                m.SetAnalog("Begin potential", num);
            // The step is signed by the scan direction. For example, begin 0.5 V and end -0.5 V
            // encode -StepPotential.
            m.SetAnalogDiff(nameof(StepPotential), Math.Sign(v2 - num) * this.StepPotential);
            m.SetInt32("Number of pulses", this.GetRealNPoints(m.Capabilities));
            m.SetTimeCon("StepTime", v3);
            // SetADTiming receives a quarter of the pulse time by reference and may change it; the
            // pulse width written below is PulseTime minus the value it leaves.
            float v4 = this.PulseTime / 4f;
            this.SetADTiming(ref v4, ref m);
            // Which fields are written depends on the board type. The remaining case writes the
            // width divided by 1.52e-5 as a 16-bit count clamped to the range 0 to 65535; for
            // example, a 0.0375 s width gives about 2467.
            if (m.Capabilities is CalnoRen3Capabilities)
            {
                m.SetTimeCon("PulseWidth", this.PulseTime - v4);
                m.SetInt8("Resistance Range", m.Capabilities.ConvertPotentialToDacCode(this.GetResponseTime(m.Capabilities)));
                m.SetInt8("Analog bandwidth", (byte)m.Capabilities.ChannelCurrent);
            }
            else if (m.Capabilities.DeviceType == enumDeviceType.CalnoRen4)
            {
                m.SetTimeCon("PulseWidth", this.PulseTime - v4);
                m.SetInt8("Bandwidth", m.Capabilities.ConvertPotentialToDacCode(this.GetResponseTime(m.Capabilities)));
                m.SetInt8("CR_Bandwidth", m.Capabilities.ConvertPotentialToDacCode(this.GetResponseTime(m.Capabilities)));
                m.SetInt8("I_Range", m.Capabilities.ConvertCurrentToDacCode(this.GetResponseTime(m.Capabilities)));
                m.SetInt8("Analog bandwidth", (byte)m.Capabilities.ChannelCurrent);
            }
            else
                m.SetInt16("PulseWidth", (double)(this.PulseTime - v4) / 1.5199999827419966E-05 > (double)ushort.MaxValue ? ushort.MaxValue : Convert.ToUInt16((double)(this.PulseTime - v4) / 1.5199999827419966E-05 <= 0.0 ? 0.0 : (double)(this.PulseTime - v4) / 1.5199999827419966E-05));
        }

        /// <summary>
        /// Without capabilities the nominal StepPotential is used, and with capabilities the real
        /// step is used; the result is 0 if either value is not positive. For example, 0.1 V/s with
        /// a 0.01 V step gives 10 points per second.
        /// </summary>
        public override float GetPointsPerSecond(DeviceCapabilities capabilities = null) => capabilities == null ? ((double)this.Scanrate <= 0.0 || (double)this.StepPotential <= 0.0 ? 0.0f : this.Scanrate / this.StepPotential) : ((double)this.Scanrate <= 0.0 || (double)this.GetRealStepPotential(capabilities) <= 0.0 ? 0.0f : this.Scanrate / this.GetRealStepPotential(capabilities));

        public override MethodScript ToMethodScript(MethodScriptDeviceCapabilities capabilities, bool forEditor, ClientConnectionMS connMS = null) => (MethodScript)new MethodScriptNPV((Method)this, capabilities, forEditor, connMS);

        protected override List<MethodError> Validate(DeviceCapabilities capab, bool isVersusOCP)
        {
            List<MethodError> methodErrorList = base.Validate(capab, isVersusOCP);
            // With current auto ranging, the point rate may be at most half of
            // MaxSamlingRateAutoRanging. For example, a 100 Hz limit allows 50 points per second.
            if (this.Ranging.MaximumCurrentRange != this.Ranging.MinimumCurrentRange && this.Scanrate / this.StepPotential > capab.MaxSamlingRateAutoRanging / 2f)
                methodErrorList.Add(new MethodError("The samplerate is to high for auto ranging. When using auto ranging the max sample rate is " + capab.MaxSamlingRateAutoRanging.ToString() + " Hz", enumTechniqueParameter.Scanrate, false));
            return methodErrorList;
        }

        /// <summary>
        /// The default bandwidth is derived from a rise time of one eighth of the pulse time.
        /// </summary>
        protected override float DefaultBandwidth => Method.ConvertRiseTimeToBandwidth(this.PulseTime / 8f);
    }
}
