/*
 * Defines the AC voltammetry technique: a potential sweep from BeginPotential to EndPotential at
 * Scanrate, with a sine wave of set frequency and amplitude added on top. Validate checks these
 * values against a device's capabilities and returns a list of errors instead of throwing. ToHex0
 * and ToHex1 encode the parameters into two binary method layouts. ToHex0 also computes fACI,
 * which factorACI exposes, and ToHex1 sets it to 1 for CalnoRen3 devices. MethodScript devices
 * take a separate path through ToMethodScript and ACVMeasMS. Serialize and Deserialize write and
 * read the technique's own fields as key/value lines after the base fields.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using CalnoRen.Comm;
using CalnoRen.Data;
using CalnoRen.Devices;
using CalnoRen.Plottables;
using Buffer = CalnoRen.Comm.Buffer;

namespace CalnoRen.Techniques
{
    public class ACVoltammetry : PotentialMethod
    {
        /// <summary>
        /// Hides the base constant and is passed to the base constructor to identify this
        /// technique.
        /// </summary>
        public new const int TechniqueNumber = 4;

        /// <summary>
        /// Scale factor filled in only by ToHex0, or set to 1 by ToHex1 on CalnoRen3 devices; it
        /// stays 0 until one of those runs.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float fACI;

        /// <summary>
        /// Default sweep rate in V/s, matching the unit on the Scanrate attribute.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float scanrate = 0.05f;

        /// <summary>
        /// Default AC frequency in Hz.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float freqAC = 100f;

        /// <summary>
        /// Default sine amplitude, in V rms according to the SineWaveAmplitude attribute.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float amplitudeAC = 0.01f;

        public new const string Name = "AC Voltammetry";

        public new const string ShortName = "ACV";

        public const string MethodID = "acv";

        [ScriptOverridable("Scanrate", "V/s")]
        public float Scanrate
        {
            get
            {
                return scanrate;
            }
            set
            {
                SetField(ref scanrate, value, () => Scanrate);
            }
        }

        [ScriptOverridable("Frequency", "Hz")]
        public float Frequency
        {
            get
            {
                return freqAC;
            }
            set
            {
                SetField(ref freqAC, value, () => Frequency);
            }
        }

        /// <summary>
        /// Read-only; its value depends on which encoding ran last and on which device.
        /// </summary>
        public float factorACI
        {
            get
            {
                return fACI;
            }
        }

        [ScriptOverridable("SineWaveAmplitude", "V (rms)")]
        public float SineWaveAmplitude
        {
            get
            {
                return amplitudeAC;
            }
            set
            {
                SetField(ref amplitudeAC, value, () => SineWaveAmplitude);
            }
        }

        /// <summary>
        /// The Y axis range is fixed at -2 to 2 whatever the measured data are.
        /// </summary>
        public override float YBottom { get {return -2; } }

        public override float YTop { get {return 2; } }

        /// <summary>
        /// The X axis follows the sweep: for example, Begin 0.5 V and End -0.5 V give Descending;
        /// equal potentials give Ascending.
        /// </summary>
        public override CurveDirection XDirection { get { return BeginPotential > EndPotential ? CurveDirection.Descending : CurveDirection.Ascending; } }

        public override CurveDirection YDirection { get { return CurveDirection.Ascending; } }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool measureDccurrent = false;
        public bool MeasureDCcurrent
        {
            // The getter reads the DCcurrent bit of ExtraValueMsk, not the backing field, so the
            // mask is the value that counts.
            get { return (ExtraValueMsk & ExtraValueMask.DCcurrent) == ExtraValueMask.DCcurrent; }
            set
            {
                // The field and the mask bit are both updated, so Serialize, DefaultMSVars and the
                // mask all see the same value.
                SetField(ref measureDccurrent, value, () => MeasureDCcurrent);
                if (value)
                    ExtraValueMsk |= ExtraValueMask.DCcurrent;
                else
                    ExtraValueMsk &= ~ExtraValueMask.DCcurrent;
            }
        }

        public ACVoltammetry() : base(TechniqueNumber)
        {
            // Current autoranging is created without limits, and potential autoranging spans the
            // 10 mV to 1 V ranges.
            Ranging = new AutoRanging(null);
            RangingPotential = new AutoRangingPotential(new PotentialRange(PotentialRanges.pr10mV), new PotentialRange(PotentialRanges.pr1V), null);
            // Begin and End potentials are each registered with their OCP-corrected counterpart;
            // ToHex0 and ToHex1 pick the corrected value by index 0 and 1.
            RegisterOcpParameter(() => BeginPotential);
            RegisterOcpCorrectedParameter(() => VersusOCPBeginPotential);
            RegisterOcpParameter(() => EndPotential);
            RegisterOcpCorrectedParameter(() => VersusOCPEndPotential);
        }

        public override float GetIntervalTime(DeviceCapabilities capab)
        {
            // Interval time is step divided by scan rate: 0.01 V at 0.05 V/s gives 0.2 s. On
            // MethodScript devices the scan rate is first rounded to MethodSCRIPT precision, so
            // the time matches what the device runs.
            return GetRealStepPotential(capab) / (capab is MethodScriptDeviceCapabilities ? (float)MethodScript.ConvertToMethodSCRIPTPrecision(Scanrate) : Scanrate);
        }

        protected override List<MethodError> Validate(DeviceCapabilities capab, bool isVersusOCP)
        {
            bool fastSequenceAvailable;
            List<MethodError> methodErrors = new List<MethodError>();
            // Amplitude must stay within 0.001 to 0.25 V, and frequency may exceed the device
            // maximum by at most 0.1 Hz.
            if (SineWaveAmplitude < 0.001)
                methodErrors.Add(new MethodError(MethodErrorString.Expand(1, -8388049), enumTechniqueParameter.SineWaveAmplitude, true));
            if (SineWaveAmplitude > 0.25)
                methodErrors.Add(new MethodError(MethodErrorString.Expand(2, -8388048), enumTechniqueParameter.SineWaveAmplitude, true));
            if (Frequency > capab.MaxFrequencyACV + 0.1)
                methodErrors.Add(new MethodError(String.Format(MethodErrorString.Expand(4, -8388045), capab.MaxFrequencyACV), enumTechniqueParameter.Frequency, true));
            // Devices that are not MethodScript take the first branch, where points per second
            // (Scanrate / StepPotential) must lie between 0.099 and 5.1: 0.05 / 0.01 = 5 passes,
            // while 0.1 / 0.01 = 10 fails.
            fastSequenceAvailable = !(capab is MethodScriptDeviceCapabilities);
            if (fastSequenceAvailable)
            {
                if (Frequency < 0.119)
                    methodErrors.Add(new MethodError(MethodErrorString.Expand(5, -8388047), enumTechniqueParameter.Frequency, true));
                if (Scanrate / StepPotential < 0.099)
                    methodErrors.Add(new MethodError(MethodErrorString.Expand(6, -8388046), enumTechniqueParameter.None, true));
                if (Scanrate / StepPotential > 5.1)
                    methodErrors.Add(new MethodError(MethodErrorString.Expand(7, -8388047), enumTechniqueParameter.None, true));
            }
            else
            {
                // On MethodScript devices the lower frequency limit is 0.01 Hz, the step time must
                // be at least 0.06 s (a warning, not an error), and scan rate is capped at 0.24
                // V/s.
                if (Frequency < 1e-2)
                    methodErrors.Add(new MethodError(MethodErrorString.Expand(8, -8388047), enumTechniqueParameter.Frequency, true));
                if (GetRealStepPotential(capab) / Scanrate < Math.Max(0.000000, 0.06))
                    methodErrors.Add(new MethodError(MethodErrorString.Expand(9, -8388046), enumTechniqueParameter.None, false));
                if (Scanrate > 0.24)
                    methodErrors.Add(new MethodError(MethodErrorString.ExpandScanRateError(10, -8388048, 4, 2, "m", 1000), enumTechniqueParameter.None, true));
            }
            // The sampling rate limit under autoranging applies only when the minimum and maximum
            // current ranges differ.
            if (Ranging.MaximumCurrentRange != Ranging.MinimumCurrentRange && Scanrate / StepPotential > capab.MaxSamlingRateAutoRanging)
                methodErrors.Add(new MethodError(MethodErrorString.Expand(11, -8413624), enumTechniqueParameter.Scanrate, false));
            if (GetRealNPoints(capab) > capab.MaxNPoints)
                methodErrors.Add(new MethodError(String.Format(MethodErrorString.Expand(13, -8388047), capab.MaxNPoints), enumTechniqueParameter.None, true));
            float n = capab.DeviceType == CalnoRen.Comm.enumDeviceType.CalnoRen ? 0.08f : 0;
            float v = capab is MethodScriptDeviceCapabilities ? 4.5f : 3;
            // Example: v = 3, n = 0, Scanrate 0.05 and step 0.01 give 3 / 0.2 = 15, so Frequency
            // must be at least 15 Hz. With n = 0.08 the overhead is taken off the 0.2 s step time,
            // giving 3 / 0.12 = 25 Hz.
            float nptsmax = v / (GetRealStepPotential(capab) / Scanrate - n);
            // nptsmax is the lowest frequency that fits v sine periods into one step; the message
            // used depends on whether nptsmax is at most 250 (non-MethodScript) or at most 0.1
            // (MethodScript).
            if (Frequency < nptsmax)
            {
                if ((!(capab is MethodScriptDeviceCapabilities) && nptsmax <= 250) || (capab is MethodScriptDeviceCapabilities && nptsmax <= 0.1))
                    methodErrors.Add(new MethodError(String.Format(MethodErrorString.Expand(14, -8388047), nptsmax, v), enumTechniqueParameter.None, true));
                else
                    methodErrors.Add(new MethodError(String.Format(MethodErrorString.Expand(16, -8388048), nptsmax, v), enumTechniqueParameter.None, true));
            }
            // Technique-specific errors come first, followed by the base class errors.
            methodErrors.AddRange(base.Validate(capab, isVersusOCP));
            return methodErrors;
        }

        public override string ToString()
        {
            return ACVoltammetry.Name;
        }

        public override string ToShortString()
        {
            return ACVoltammetry.ShortName;
        }

        public override string GetMethodID()
        {
            return MethodID;
        }

        public override bool SupportsHWSync(DeviceCapabilities capabilities)
        {
            // Hardware sync is reported as supported for every device.
            return (true);
        }

        public override RangingTypes SupportedRangingType(DeviceCapabilities capabilities)
        {
            // MethodScript devices always report Both; other devices get the instance's configured
            // RangingType.
            return capabilities is CalnoRen.Devices.MethodScriptDeviceCapabilities ? RangingTypes.Both : RangingType;
        }

        /// <summary>
        /// Maps Frequency to a code by band, checked from the highest down: 100 Hz gives 0x01, 50
        /// Hz gives 0x04 and anything at or below 2 Hz gives 0xff. ToHex0 uses the code both as a
        /// multiplier in the 4096 cap and as a divisor in fACI.
        /// </summary>
        private byte GetFrequencyCodeFastAc()
        {
            if (Frequency > 80)
                return 0x01;
            if (Frequency > 60)
                return 0x02;
            if (Frequency > 44)
                return 0x04;
            if (Frequency > 27)
                return 0x08;
            if (Frequency > 16)
                return 0x10;
            if (Frequency > 8)
                return 0x20;
            if (Frequency > 4)
                return 0x40;
            if (Frequency > 2)
                return 0x80;
            else
                return 0xff;
        }

        protected override void ToHex0(EncodedMethodV0 m)
        {
            // The base encoding runs first, so the technique-specific bytes written below
            // overwrite any base values at the same offsets.
            base.ToHex0(m);
            m[0x01] = GetFrequencyCodeFastAc();

            float nptsf;
            // n is the time per potential step in seconds, or 0 when the scan rate is not
            // positive; nptsf takes two thirds of it.
            float n = Scanrate > 0 ? (StepPotential / Scanrate) : 0;
            nptsf = n / (float)1.50;

            short nptsac;
            int nptsamp;
            // Above 90 Hz two periods are counted per sample group (nptsamp = 2), which halves the
            // number of AC points.
            if (Frequency > 90)
                nptsamp = 2;
            else
                nptsamp = 1;

            // Trace with 0.01 V step, 0.05 V/s and 100 Hz: n = 0.2, nptsf ≈ 0.1333, nptsamp = 2,
            // and 0.1333 × 100 / 2 - 2 ≈ 4.67 rounds to 5. With code 0x01 the 4096 cap does not
            // apply, and the 2 to 255 clamp leaves 5.
            nptsac = System.Convert.ToInt16(nptsf * Frequency / nptsamp - 2);

            if (nptsac * GetFrequencyCodeFastAc() > 4096) //not exceed 4096ms interval time (~4s)
            {
                nptsac = System.Convert.ToInt16(4096 / GetFrequencyCodeFastAc());
            }
            nptsac = Math.Min((short)255, nptsac);
            nptsac = Math.Max((short)2, nptsac);

            // stab is about a quarter of nptsac, held between 1 and 5; for nptsac = 5, 1.25 rounds
            // to 1. Because nptsac is at least 2, nptsac - stab stays at least 1, so the division
            // in fACI never hits zero.
            int stab = System.Convert.ToInt16(nptsac / 4.0);
            stab = Math.Min(5, stab);
            stab = Math.Max(1, stab);

            m[0x06] = System.Convert.ToByte(stab);
            m[0x07] = System.Convert.ToByte(nptsac);
            m.SetBool(0x40, 2048);

            // nptsf is recomputed as the time the AC points actually take: (5 + 1) × 2 / 100 =
            // 0.12 s. stepBIAC is what remains of the step after that and 0.08 s, here 0.2 - 0.12
            // - 0.08 ≈ 0.
            nptsf = (nptsac + 1) * nptsamp / Frequency;

            float stepBIAC;
            stepBIAC = n - nptsf - 0.08f;
            m.SetTime(0x02, stepBIAC);

            UInt64 tsac;
            // For 100 Hz and nptsamp 2: 0.02 / 128 / 1.0850695E-06 ≈ 144, and 65536 - 144 = 65392
            // is stored little-endian. At zero frequency tsac is 0, and Math.Min keeps the stored
            // value at 65535.
            tsac = System.Convert.ToUInt16(Frequency * nptsamp > 0 ? (1 / Frequency) * nptsamp / (128) / (1.0850695E-06f) : 0);

            m.SetInt16LE(0x04, System.Convert.ToUInt16(Math.Min((uint)65535, 65536u - tsac)));

            m.SetInt16(0x22, (ushort)nPoints);

            m.SetAnalogDiff(0x12, SineWaveAmplitude);

            const float Em_inA5 = 0.0002f; // potential applied in between ac measurements.

            // When measuring versus OCP, the corrected potential replaces the plain one, but only
            // if that index is in use and the corrected value is not NaN.
            double BiasPot = IsVersusOCP && OCPUseIndexedPar(0) && !float.IsNaN(VersusOCPBeginPotential) ? VersusOCPBeginPotential : BeginPotential;
            double EndBiasPot = IsVersusOCP && OCPUseIndexedPar(1) && !float.IsNaN(VersusOCPEndPotential) ? VersusOCPEndPotential : EndPotential;
            float dEm;// potential step between measurements.
            // The 0.2 mV extra step takes the sign of the sweep direction before it is added to
            // the step size.
            if (EndBiasPot > BiasPot)
                dEm = Em_inA5;
            else
                dEm = -Em_inA5;

            // Upward with a 0.01 V step this writes (0.01 + 0.0002) × 1 = 0.0102; downward it
            // writes (0.01 - 0.0002) × -1 = -0.0098. Equal begin and end potentials give 0.
            m.SetAnalogDiff(0x14, (StepPotential + dEm) * Math.Sign(EndBiasPot - BiasPot));
            float sine_A4;
            ushort sinus_A4;
            double acPeriod;
            int i;
            
            // For 0.01 V, sine_A4 ≈ 0.01 × 2.83 / 1.024 × 2048 ≈ 56.6. At the 0.25 V limit it is
            // about 1415, so the table peak of twice that still fits in a ushort.
            sine_A4 = System.Convert.ToSingle(SineWaveAmplitude * 2.83f / 1.024f * 2048f);
            // The 128-entry table spans nptsamp full periods, so it holds two periods above 90 Hz.
            acPeriod = 2 * Math.PI / 128 * nptsamp;

            for (i = 1; i <= 128; i++)
            {
                // Each entry is offset by +1 so values run from 0 to 2 × sine_A4. Starting at i -
                // 32 puts the zero phase at entry 32, and entries are written big-endian from 0x42
                // through 0x141.
                sinus_A4 = System.Convert.ToUInt16((sine_A4 * (Math.Sin(acPeriod * (i - 32)) + 1))); //calculate sinusvalues
                m.SetInt16BE(0x42 + (i - 1) * 2, sinus_A4);
            }

            // With the trace above (nptsac 5, stab 1, code 0x01), fACI = 17.8 / 4 / 1 = 4.45.
            fACI = System.Convert.ToSingle(17.8f / (nptsac - stab) / GetFrequencyCodeFastAc());
        }

        protected override float GetResponseTime(DeviceCapabilities capabilities)
        {
            // One AC period, for example 0.01 s at 100 Hz.
            return 1f / Frequency;
        }

        protected override void ToHex1(EncodedMethodV1 m)
        {
            // Technique-specific bytes are written before the base encoding here, which is the
            // reverse of ToHex0.
            ToHex1TechniqueSpecific(m);
            base.ToHex1(m);
            int count;
            float nptsf;
            ushort amplitudeAD;

            // nptsf is two thirds of the device-adjusted step time, or 0 when the scan rate is not
            // positive.
            nptsf = Scanrate > 0 ? GetRealStepPotential(m.Capabilities) / Scanrate : 0;
            nptsf = nptsf / (float)1.50;

            float amplitude = SineWaveAmplitude;

            float BiasPot = IsVersusOCP && OCPUseIndexedPar(0) && !float.IsNaN(VersusOCPBeginPotential) ? VersusOCPBeginPotential : BeginPotential;
            float EndBiasPot = IsVersusOCP && OCPUseIndexedPar(1) && !float.IsNaN(VersusOCPEndPotential) ? VersusOCPEndPotential : EndPotential;

            if (m.Capabilities.EmStatBiPotMode == DeviceCapabilities.EnumEmStatBipotMode.offset || m.Capabilities.EmStatBiPotMode == DeviceCapabilities.EnumEmStatBipotMode.constant)
                m.SetAnalog(0x00, BiasPot);
            else
                m.SetAnalog(0x00, BiasPot);
            
            // The step is signed by sweep direction, and 0 is written when begin equals end.
            m.SetAnalogDiff(0x02, GetRealStepPotential(m.Capabilities) * Math.Sign(EndBiasPot - BiasPot));
            m.SetAnalogDiff(0x1b, amplitude);

            m.SetInt32(0x04, GetRealNPoints(m.Capabilities));

            if (m.Capabilities is CalnoRen3Capabilities)
            {
                var eis = m.Capabilities.EISsettings as EISSettingsPS3;
                // For CalnoRen3 devices the points per period come from the EIS rate limits, and
                // tadc splits one period evenly across them; it is 0 if either value is 0.
                ushort nPeriods = (ushort)ImpedimetricIterationMethodBase.GetNPoints(eis.MaxRateAD16, Frequency, m.Capabilities.EISsettings.MinPointsac,m.Capabilities.EISsettings.MaxPointsac);
                m.SetInt16(0x12, nPeriods);
                float tadc = Frequency > 0 && nPeriods > 0 ? (1 / Frequency) / nPeriods : 0;
                m.SetTimeCon(0x0E, tadc);
                m.SetInt16(0x16, eis.GetNadc(Frequency, tadc));
                byte filter = eis.GetFilterACByte(Frequency);
                m.SetInt8(0x1a, filter);
                m.SetInt16(0x18, 32768);
                // CalnoRen3 devices use a unit scale factor instead of the ToHex0 formula.
                fACI = 1;
                var filtcf = eis.GetFilterCFByte(Frequency, Ranging.CurrentRange.CRbyte, false);
                m.SetInt8(0x1e, filtcf);

                ushort muntsin = ImpedimetricIterationMethodBase.GetNumMeasurementSines(nptsf, Frequency);
                // count is the number of sines fitting a quarter of nptsf, held between 1 and 5;
                // the rest of muntsin is stored at 0x1c as the measuring sines.
                count = ImpedimetricIterationMethodBase.GetNumMeasurementSines(nptsf / 4, Frequency);
                count = Math.Min(5, count);
                count = Math.Max(1, count);
                m.SetInt16(0x16, (ushort)count);
                m.SetInt16(0x1c, (ushort)(muntsin - count));
                m.SetInt8(0x1c + 25, 0); //extra 1 byte
            }
            else if (m.Capabilities is CalnoRen4Capabilities)
            {
                count = ImpedimetricIterationMethodBase.GetNumMeasurementSines(nptsf / 4, Frequency);
                m.SetInt16(0x16, (ushort)count);

                // Frequency is split into a fraction and a power of ten: 100 Hz gives exRes 3 and
                // 0.1, stored as 6553 with exponent byte 131; 0.5 Hz gives exRes 0 and 32767 with
                // byte 128.
                var logFreq = Math.Log10(Frequency);
                int exRes = logFreq > 0 ? (int)(logFreq + 1) : (int)(logFreq);
                var relativeFrequency = Frequency / Math.Pow(10, exRes);

                m.SetInt16(0x1c + 34, (ushort)(relativeFrequency * 65535));
                m.SetInt8(0x1c + 10, (byte)((exRes - (-128)))); //exponent char
                m.SetInt8(0x1c + 23, m.Capabilities.ConvertCurrentToDacCode(GetResponseTime(m.Capabilities)));
                // Offset 0x30 + 27 holds the two-thirds step time for CalnoRen4 devices.
                m.SetTimeCon(0x30 + 11 + 4 + 8 + 4, nptsf);

                m.SetInt8(0x1c + 47, m.Capabilities.EISsettings.GetFilterCFByte(Frequency, 0, false));
                m.SetInt8(0x1c + 66, m.Capabilities.EISsettings.GetFilterCFByte(Frequency, 0, false));
            }

            // The full step time is written for every device family, or 0 when the scan rate is
            // not positive.
            m.SetTimeCon(0x1e, Scanrate > 0 ? GetRealStepPotential(m.Capabilities) / Scanrate : 0);

            // Amplitude is scaled so that MaxAmpMDAC maps to 16383; larger amplitudes are clamped
            // to that value, and the cast truncates the fraction.
            amplitudeAD = (ushort)(amplitude / m.Capabilities.EISsettings.MaxAmpMDAC * 16383);

            if (amplitudeAD > 16383) //not allowed to be higher
                amplitudeAD = 16383;

            m.SetInt16(0x1c + 31, amplitudeAD);
            m.SetInt8(0x1c + 36, (byte)m.Capabilities.ChannelCurrent);
        }

        public override float GetMinimumEstimatedMeasurementDuration(DeviceCapabilities capab)
        {
            // Duration is pretreatment plus points times step time, for example 100 points × 0.2 s
            // = 20 s plus pretreatment. It is 0 when the scan rate is not positive.
            int nPoints = GetRealNPoints(capab);
            float stepP = Scanrate > 0 ? GetRealStepPotential(capab) / Scanrate : 0;
            return (Scanrate > 0 ? PretreatmentDuration + nPoints * stepP : 0);
        }

        public override ActiveMeasurement ReceiveMeasurement(ClientConnection c, int muxChannel, MeasType measType, Buffer measBuff = null)
        {
            // Devices that are not MethodScript receive data through the generic measurement
            // class.
            return new GenericCommMeasurement(c, this, muxChannel, measType, measBuff);
        }

        public async override Task<ActiveMeasurement> ReceiveMeasurementAsync(ClientConnection c, int muxChannel, MeasType measType, Buffer measBuff = null, TaskBarrier taskBarrier = null)
        {
            // The awaited task finishes before the measurement is returned to the caller.
            var measurement = new GenericCommMeasurement(c, this, muxChannel, measType, measBuff, taskBarrier);
            await measurement.RunMeasurementTaskAsync();
            return measurement;
        }

        public override int GetRealNPoints(DeviceCapabilities capabilities)
        {
            return base.GetRealNPoints(capabilities);
        }

        public override float GetPointsPerSecond(DeviceCapabilities capabilities = null)
        {
            // Without capabilities the nominal StepPotential is used; with them the
            // device-adjusted step is used. Either way the result is 0 when the rate or step is
            // not positive.
            return capabilities == null ? (Scanrate > 0 && StepPotential > 0 ? Scanrate / StepPotential : 0) : (Scanrate > 0 && GetRealStepPotential(capabilities) > 0 ? Scanrate / GetRealStepPotential(capabilities) : 0);
        }


        public override void Serialize(TextWriter tw)
        {
            // The base fields are written first, then the "acv" tag and the four keys that
            // Deserialize looks for.
            base.Serialize(tw);
            ValueTextHelper.WriteTagged(tw, "acv");
            ValueTextHelper.WriteNamedFloat(tw, "f", Frequency);
            ValueTextHelper.WriteNamedFloat(tw, "E0", SineWaveAmplitude);
            ValueTextHelper.WriteNamedFloat(tw, "Sr", Scanrate);
            ValueTextHelper.WriteNamedBool(tw, "MeasureDC", MeasureDCcurrent);
        }


        public override void Deserialize(string contents)
        {
            // Every line is checked. Keys other than f, E0, Sr and MeasureDC are ignored, and a
            // repeated key overwrites the earlier value.
            base.Deserialize(contents);
            string key1 = string.Empty;
            string strValue = string.Empty;
            StringReader stringReader = new StringReader(contents);
            while (stringReader.Peek() > -1)
            {
                string line = stringReader.ReadLine();
                ValueTextHelper.SplitKeyValue(line, ref key1, ref strValue);
                string key2 = key1;
                string str;
                if ((str = key2) != null)
                {
                    if (!(str == "f"))
                    {
                        if (!(str == "E0"))
                        {
                            if (!(str == "Sr"))
                            {
                                if(str == "MeasureDC")
                                {
                                    // Setting through the property keeps the ExtraValueMsk bit in
                                    // step with the stored flag.
                                    MeasureDCcurrent = ValueTextHelper.ParseBool(strValue);
                                }
                            } else
                            {
                                Scanrate = ValueTextHelper.ParseFloat(strValue);
                            }
                        } else
                        {
                            SineWaveAmplitude = ValueTextHelper.ParseFloat(strValue);
                        }
                    } else
                    {
                        Frequency = ValueTextHelper.ParseFloat(strValue);
                    }
                }
            }
        }



        public override MethodScript ToMethodScript(MethodScriptDeviceCapabilities capabilities, bool forEditor, ClientConnectionMS connMS = null)
        {
            // MethodScript devices get a script built from this technique instead of the binary
            // encoding.
            return new MethodScriptACV(this, capabilities, forEditor, connMS);
        }

        protected override IEnumerable<(string, bool, int, int)> DefaultMSVars(MethodScriptParameters parameters)
        {
            var result = new List<(string, bool, int, int)>();

            result.Add((parameters.PotentialVariable, false, 0, 1));
            // The flag for the current variable follows MeasureDCcurrent; the other entries are
            // fixed.
            result.Add((parameters.CurrentVariable, MeasureDCcurrent, 1, 2));
            result.Add((parameters.ExtraVariable, false, 2, 1));
            result.Add((parameters.ExtraVariable2, true, 3, 2));
            result.Add((parameters.RealImpedanceVariable, false, 4, 0));
            result.Add((parameters.ImaginaryImpedanceVariable, false, 5, 0));

            return result;
        }

        public override ActiveMeasurement ReceiveMeasurementMS(ClientConnection c, int muxChannel, MeasType measType, Buffer measBuff = null)
        {
            // MethodScript measurements are received with the ACV-specific class rather than the
            // generic one.
            return new ACVMeasMS(c, this, muxChannel, measType, measBuff);
        }

        public async override Task<ActiveMeasurement> ReceiveMeasurementMSAsync(ClientConnection c, int muxChannel, MeasType measType, Buffer measBuff = null, TaskBarrier taskBarrier = null)
        {
            var measurement = new ACVMeasMS(c, this, muxChannel, measType, measBuff, taskBarrier);
            await measurement.RunMeasurementTaskAsync();
            return measurement;
        }

        /// <summary>
        /// The default bandwidth is ten times the AC frequency, so 100 Hz gives 1000.
        /// </summary>
        protected override float DefaultBandwidth => Frequency * 10;
    }
}
