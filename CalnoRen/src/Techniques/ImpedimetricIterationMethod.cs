/*
 * Turns the settings of a fixed-frequency impedance iteration into an encoded device method, and
 * also serializes those settings and starts measurements. ToHex1 writes the shared fields and
 * derives the equilibration sine count. It then hands off by device type to ToHexPS3 or ToHexPS4,
 * and finishes with the MDAC amplitude, PGA gain, option bits and triggering. Derived values that
 * are not overridden are stored back into the method's fields, such as Frequency, Nadc, FilterCF
 * and AcCoupled. Later steps, and later encodings, therefore see the adjusted values rather than
 * the user's inputs.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using CalnoRen.Comm;
using CalnoRen.Data;
using CalnoRen.Devices;
using CalnoRen.Calibration;

namespace CalnoRen.Techniques
{
    public class ImpedimetricIterationMethod : ImpedimetricIterationMethodBase
    {
        /// <summary>
        /// ID of the technique
        /// </summary>
        public const string MethodID = "eis_it";

        /// <summary>
        /// Amplitude input that ToHex1 scales into the MDAC code when MDAC is not overridden; it is
        /// serialized under the "NrOfMultiSines" key.
        /// </summary>
        internal float MdacAmplitude;

        internal float AuxPotential;

        /// <summary>
        /// Starts with a fixed 1 µA current range, a fixed potential range and potentiostatic mode;
        /// ToHex1 writes this single current range as the current, minimum and maximum range alike.
        /// </summary>
        internal ImpedimetricIterationMethod() : base(21)
        {
            Ranging = new FixedCurrentRange(new CurrentRange(CurrentRanges.cr1uA), null);
            RangingPotential = new FixedPotentialRange();
            MethodIsGalvanostatic = false;
        }

        /// <summary>
        /// Returns a short string description of the method.
        /// </summary>
        /// <returns>String description of the method</returns>
        public override string ToShortString()
        {
            return "fixed-frequency EIS iteration";
        }

        /// <summary>Returns the method ID.</summary>
        /// <returns>Method ID.</returns>
        public override string GetMethodID()
        {
            return "eis_it";
        }

        internal override SineCurve GetSineCurve()
        {
            DataArrayTime p = new DataArrayTime("Time");
            DataArrayPotentials p2 = new DataArrayPotentials("E DC", DataArrayType.Potential);
            SineCurve result = new SineCurve(this, p, p2, 0f, 0.0);
            float[] array = new float[SineTable.Length];
            // Sample i gets time i times this period; for example, Frequency 50 gives times 0,
            // 0.02, 0.04 s, and so on, across the length of SineTable.
            float num = 1f / Frequency;
            for (int i = 0; i < array.Length; i++)
            {
                p.Add(new GenericValue(num * (float)i));
                // Each potential point takes its value straight from SineTable, with no potential
                // range attached and unknown timing status.
                p2.Add(new CalnoRen.Data.VoltageReading(SineTable[i], ReadingStatus.OK, (PotentialRange)null, TimingStatus.Unknown));
            }
            return new SineCurve(this, p, p2, 0f, 0.0);
        }

        public void ToHexPS3(EncodedMethodV1 m)
        {
            // This requires a PS3 calibration whose Settings is EISSettingsPS3. Either as-cast
            // otherwise yields null, and the first member access then throws.
            EISCalibrationPS3 eISCalibration = m.Capabilities.EISCalibration as CalnoRen.Calibration.EISCalibrationPS3;
            EISSettingsPS3 cfg = eISCalibration.Settings as EISSettingsPS3;
            // Without an override, the integration time splits one period into nPointsac points;
            // for example, 10 Hz and 100 points give 1 ms.
            if (!IsOverridden(EnumOverrides.tIntac))
            {
                tIntac = 1f / Frequency / (float)nPointsac;
            }
            // The device may not achieve the requested time exactly, so Frequency is recomputed
            // from the timing that SetTimeCon actually returns. Every later step in this method
            // uses that adjusted frequency.
            realtIntac = m.SetTimeCon("tIntac", tIntac);
            Frequency = (float)GetRealFrequency(realtIntac) / (float)nPointsac;
            if (!IsOverridden(EnumOverrides.NumMeasurementSines))
            {
                NumMeasurementSines = GetNumMeasurementSines(SampleInterval, Frequency);
            }
            m.SetInt16("NumMeasurementSines", NumMeasurementSines);
            m.SetInt16("nPointsac", nPointsac);
            // This applies only with a single equilibration sine and when Frequency times SineStep
            // is below 1. For example, 100 points, SineStep 0.1 s and 2 Hz give (int)(100 × 0.8) =
            // 80 as Neqstart. NumEquilibrationSines must already be set by ToHex1.
            if ((!IsOverridden(EnumOverrides.Neqstart)) && NumEquilibrationSines == 1 && Frequency < 1f / SineStep)
            {
                int num = (int)(nPointsac * (1f - SineStep * Frequency));
                if (num <= (int)nPointsac)
                {
                    Neqstart = (ushort)num;
                }
            }
            m.SetInt16("Neqstart", Neqstart);
            if (!IsOverridden(EnumOverrides.Nadc))
            {
                Nadc = cfg.GetNadc(Frequency, tIntac);
            }
            m.SetInt16("Nadc", Nadc);
            NadcStart = 0;
            // NadcStart stays 0 unless Frequency is below 1 Hz and the computed count is smaller
            // than Nadc. For example, tIntac 0.01 s gives 0.01 / 100 / 5E-06 = 20.
            if (Frequency < 1f && (int)(tIntac / 100f / 5E-06f) < (int)Nadc)
            {
                NadcStart = (ushort)(int)(tIntac / 100f / 5E-06f);
            }
            m.SetInt16("NadcStart", NadcStart);
            byte b = 0;
            // Without a FilterCF override, the byte starts at 16, the calibration's filter byte is
            // added to it, and the result is stored back into FilterCF. With an override, the
            // stored FilterCF is used unchanged.
            if (!IsOverridden(EnumOverrides.FilterCF))
            {
                b = 16;
            }
            if (!IsOverridden(EnumOverrides.FilterCF))
            {
                b += cfg.GetFilterCFByte(Frequency, Ranging.CurrentRange.CRbyte);
                FilterCF = b;
            }
            else
            {
                b = FilterCF;
            }
            if (!IsOverridden(EnumOverrides.HSTAB))
            {
                HSTAB = cfg.UseHSTAB(Frequency, Ranging.CurrentRange.CRbyte);
            }
            // The HSTAB flag adds 64 and the AC-coupling flag adds 128 to the same FilterCF byte
            // before it is written.
            b += (HSTAB ? (byte)64 : (byte)0);
            // When AcCoupled is overridden, it is still recomputed from acCoupledMinFreq if the
            // latest calibration type is selected and the calibration enables AC coupling;
            // otherwise the override value stays. When it is not overridden, it is forced off.
            if (IsOverridden(EnumOverrides.AcCoupled))
            {
                if (ImpedimetricMeasurementBase.CalibrationType == (int)ImpedimetricMeasurementBase.CalibrationTypes.Latest && eISCalibration.AcCoupledIsEnabled)
                {
                    AcCoupled = (Frequency > cfg.acCoupledMinFreq);
                }
            }
            else
            {
                AcCoupled = false;
            }
            b += (AcCoupled ? (byte)128 : (byte)0);
            m.SetInt8("FilterCF", b);
            // Without an override, AC coupling takes the calibration's AC offset outright. DC
            // coupling instead adds the DC correction to PGAoffset and clamps the sum to 0–65535
            // before the ushort cast.
            int num2 = PGAoffset;
            if (!IsOverridden(EnumOverrides.PGAoffset) && AcCoupled)
            {
                num2 = eISCalibration.PGAoffsetCorrectionAcCoupled;
            }
            else if (!IsOverridden(EnumOverrides.PGAoffset))
            {
                num2 = PGAoffset + eISCalibration.PGAoffsetCorrectionDcCoupled;
                num2 = ((num2 > 65535) ? 65535 : num2);
                num2 = ((num2 < 0) ? 0 : num2);
            }
            m.SetInt16("PGAoffset", (ushort)num2);
            if (!IsOverridden(EnumOverrides.FilterAC))
            {
                FilterAc = cfg.GetFilterACByte(Frequency);
            }
            m.SetInt8("FilterAc", FilterAc);
            if (!IsOverridden(EnumOverrides.Channel))
            {
                m.SetInt8("Channel", 34);
            }
            else
            {
                m.SetInt8("Channel", Channel);
            }
            if (!IsOverridden(EnumOverrides.ADC))
            {
                // The external AD flag is set only for frequencies below MaxFreqAD16.
                UseExternalAD = ((double)Frequency < cfg.MaxFreqAD16);
                m.SetInt8("UseExtAD", (byte)(UseExternalAD ? 1 : 0));
            }
            else
            {
                m.SetInt8("UseExtAD", UseExternalAD ? ((byte)1) : ((byte)0));
            }
        }

        public void ToHexPS4(EncodedMethodV1 m)
        {
            EISSettingsPS4 cfg = m.Capabilities.EISsettings as EISSettingsPS4;
            // The override bit mask is written first. Fields such as NumMeasurementSines,
            // nPointsac and Nadc are written only when overridden, while the filters, channel and
            // HSTAB byte are always written, either from an override or from a derived value.
            m.SetUInt32("Overrides", (uint)Overrides);
            m.SetTimeCon("tIntac", SampleInterval);
            if (IsOverridden(EnumOverrides.NumMeasurementSines))
            {
                m.SetInt16("NumMeasurementSines", NumMeasurementSines);
            }
            m.SetTimeCon("tIntdc", SineStep);
            if (IsOverridden(EnumOverrides.nPointsac))
            {
                m.SetInt16("nPointsac", nPointsac);
            }
            if (IsOverridden(EnumOverrides.Nadc))
            {
                m.SetInt16("Nadc", Nadc);
            }
            if (IsOverridden(EnumOverrides.FilterDAC))
            {
                m.SetInt8("FilterDAC", FilterDAC);
            }
            else
            {
                m.SetInt8("FilterDAC", cfg.GetFilterCFByte(Frequency, 0, false));
            }
            if (IsOverridden(EnumOverrides.FilterADC))
            {
                m.SetInt8("FilterADC", FilterADC);
            }
            else
            {
                m.SetInt8("FilterADC", cfg.GetFilterCFByte(Frequency, 0, true));
            }
            if (!IsOverridden(EnumOverrides.Channel))
            {
                m.SetInt8("Channel", (byte)m.Capabilities.ChannelCurrent);
            }
            else
            {
                m.SetInt8("Channel", Channel);
            }
            m.SetUInt32("MaxSamplingRate", MaxSamplingRate);
            if (!IsOverridden(EnumOverrides.HSTABByte))
            {
                // Without an override, the HSTAB byte is derived by converting the response time
                // for these capabilities into a code. The result is stored in HSTABByte.
                HSTABByte = m.Capabilities.ConvertCurrentToCodeChecked(GetResponseTime(m.Capabilities), MethodIsGalvanostatic);
            }
            m.SetInt8("HSTABbyte", HSTABByte);
            if (!IsOverridden(EnumOverrides.Celltype))
            {
                m.SetInt8("Celltype", 0);
            }
            else
            {
                m.SetInt8("Celltype", Celltype);
            }
            // Frequency is encoded as a 16-bit mantissa below 1 and an exponent byte offset by
            // 128. For example, 1000 Hz gives log 3, so the exponent is 4 and the mantissa is 0.1
            // × 65535 = 6553, with exponent byte 132. At 0.5 Hz, the truncated log is 0, giving
            // mantissa 32767 and byte 128.
            double num = Math.Log10((double)Frequency);
            int num2 = (num > 0.0) ? ((int)num + 1) : ((int)num);
            double d = (double)Frequency / Math.Pow(10.0, (double)num2);
            m.SetInt16("InitialFRAFrequency", (ushort)(d * 65535.0));
            m.SetInt8("InitialFRAFrequency_exp", (byte)(num2 - -128));
        }

        protected override void ToHex1(EncodedMethodV1 m)
        {
            EISSettings eISsettings = m.Capabilities.EISsettings;
            m.SetInt8("Tech", (byte)Technique);
            m.SetAnalog("E conditioning", ConditioningPotential);
            m.SetInt16("tcond", (ushort)ConditioningTime);
            m.SetAnalog("E deposition", DepositionPotential);
            m.SetInt16("tdep", (ushort)DepositionTime);
            m.SetAnalog("E begin", BeginPotential);
            m.SetAnalog("E start", BeginPotential);
            // Begin and start currents are written for every device except CalnoRen3.
            if (!(m.Capabilities is CalnoRen3Capabilities))
            {
                m.SetAnalog("I begin", BeginCurrent);
                m.SetAnalog("I start", BeginCurrent);
            }
            m.SetInt16("teq", (ushort)EquilibrationTime);
            m.SetCurrentRange("Rcurr", Ranging.CurrentRange);
            m.SetCurrentRange("Rcurr_max", Ranging.CurrentRange);
            m.SetCurrentRange("Rcurr_min", Ranging.CurrentRange);
            // Potential range gain settings are written only when the device supports more than
            // one potential range.
            if (m.Capabilities.SupportedPotentialRanges.Count > 1)
            {
                m.SetInt8("Rpot", (byte)m.Capabilities.PotentialRangeToGainSetting(RangingPotential.StartPotentialRange.PR));
                m.SetInt8("RpotMin", (byte)m.Capabilities.PotentialRangeToGainSetting(RangingPotential.MinimumPotentialRange.PR));
                m.SetInt8("RpotMax", (byte)m.Capabilities.PotentialRangeToGainSetting(RangingPotential.MaximumPotentialRange.PR));
            }
            if (m.Capabilities is CalnoRen4Capabilities)
            {
                m.SetUInt32("extended_settings_msk", (uint)ExtraValueMsk);
            }
            // Without an override, the equilibration count is one fifth of the measurement sine
            // count, clamped to the settings' MinEquilSines and MaxEquilSines; for example, 23
            // sines give 4. This must run before ToHexPS3, which reads the count when setting
            // Neqstart.
            if (!IsOverridden(EnumOverrides.NumEquilibrationSines))
            {
                NumEquilibrationSines = (ushort)(GetNumMeasurementSines(SampleInterval, Frequency) / 5);
                if (NumEquilibrationSines < eISsettings.MinEquilSines)
                {
                    NumEquilibrationSines = eISsettings.MinEquilSines;
                }
                if (NumEquilibrationSines > eISsettings.MaxEquilSines)
                {
                    NumEquilibrationSines = eISsettings.MaxEquilSines;
                }
            }
            m.SetInt16("NumEquilibrationSines", NumEquilibrationSines);
            // Only these two device types get the extra fields. ToHexPS3 also updates Frequency
            // and AcCoupled, which the PGA gain check further down reads.
            if (m.Capabilities.DeviceType == enumDeviceType.CalnoRen3)
            {
                ToHexPS3(m);
            }
            if (m.Capabilities.DeviceType == enumDeviceType.CalnoRen4)
            {
                ToHexPS4(m);
            }
            if (!IsOverridden(EnumOverrides.MDAC))
            {
                // The amplitude is scaled against MaxAmpMDAC onto a 0–16383 code and capped at
                // 16383. For example, 0.01 against a maximum of 0.1 gives 1638.
                MDAC = (ushort)(MdacAmplitude / eISsettings.MaxAmpMDAC * 16383f);
                if (MDAC > 16383)
                {
                    MDAC = 16383;
                }
            }
            m.SetInt16("MDAC", MDAC);
            // Without a gain override, a gain below 1 is raised to 1 when the input is not
            // AC-coupled and Frequency is below the first MaxFreqPGAgain entry.
            if (!IsOverridden(EnumOverrides.PGAgain) && !AcCoupled && PGAgain < 1 && (double)Frequency < eISsettings.MaxFreqPGAgain[0])
            {
                PGAgain = 1;
            }
            m.SetInt8("PGAgain", PGAgain);
            // Bit 512 is always set. Bit 4 (standby potential) is set only on CalnoRen4, and bit 8
            // only when the stirrer is used.
            m.options |= 512;
            if (m.Capabilities is CalnoRen4Capabilities && CellOnAfterMeasurement)
            {
                m.options |= 4;
                m.SetAnalog("E Standby", StandbyPotential);
            }
            if (UseStirrer)
            {
                m.options |= 8;
            }
            ApplyAdvancedTriggering(m);
            // The finished encoding is kept as a string in ToHex1String.
            ToHex1String = m.ToString();
        }

        /// <summary>
        /// Receives a EIS_IT measurement point. Asynchronous handling of multisine data.
        /// </summary>
        /// <param name="conn">Connection</param>
        /// <param name="muxChannel">Multiplex channel (unused)</param>
        /// <param name="measBuff">(optional) Buffer containing whole measurement</param>
        /// <param name="measType">Measurement type (optional, default is ActMeasType.All)</param>
        /// <returns>Active measurement</returns>
        public override ActiveMeasurement ReceiveMeasurement(ClientConnection conn, int muxChannel, MeasType measType, CalnoRen.Comm.Buffer measBuff = null)
        {
            // Only constructs the measurement object; unlike the asynchronous version, it does not
            // call StartAsync.
            return new global::ImpedimetricMeasurement(conn, this, muxChannel, measType);
        }

        /// <summary>
        /// Receives a EIS_IT measurement point from the connection asynchronously. Asynchronous handling of multisine data.
        /// </summary>
        /// <param name="conn">Connection</param>
        /// <param name="muxChannel">Multiplex channel (unused)</param>
        /// <param name="measBuff">(optional) Buffer containing whole measurement</param>
        /// <param name="measType">Measurement type (optional, default is ActMeasType.All)</param>
        /// <param name="taskBarrier">Object that contains info to control tasks over multiple connections.</param>
        /// <returns></returns>
        public async override Task<ActiveMeasurement> ReceiveMeasurementAsync(ClientConnection conn, int muxChannel, MeasType measType, CalnoRen.Comm.Buffer measBuff = null, TaskBarrier taskBarrier = null)
        {
            // The task barrier is passed in, and the measurement is started and awaited before it
            // is returned to the caller.
            global::ImpedimetricMeasurement e = new global::ImpedimetricMeasurement(conn, this, muxChannel, measType, taskBarrier);
            await e.StartAsync();
            return e;
        }

        /// <summary>
        ///     Serializes the settings of the technique-specific method class.
        /// </summary>
        /// <param name="tw">The TextWriter to write the data.</param>
        public override void SerializeTechniqueSpecific(TextWriter tw)
        {
            // The values are written under the same keys that DeSerializeTechniqueSpecific reads,
            // so MdacAmplitude makes the round trip under "NrOfMultiSines". The base class then
            // appends its own settings.
            ValueTextHelper.WriteTagged(tw, "NrOfMultiSines");
            ValueTextHelper.WriteNamedFloat(tw, "E AC start", BeginPotential);
            ValueTextHelper.WriteNamedFloat(tw, "E DC", AuxPotential);
            ValueTextHelper.WriteNamedFloat(tw, "NrOfMultiSines", MdacAmplitude);
            base.SerializeTechniqueSpecific(tw);
        }

        /// <summary>
        ///     DeSerializes the settings of a technique-specific method class.
        /// </summary>
        /// <param name="contents">The text to read the data from.</param>
        public override void DeSerializeTechniqueSpecific(string contents)
        {
            string value = string.Empty; string text = string.Empty;
            StringReader stringReader = new StringReader(contents);
            // The text is read one line at a time until Peek reports the end. Keys not handled
            // here are ignored, and the full text is then passed to the base class to read its own
            // keys.
            while (stringReader.Peek() > -1)
            {
                ValueTextHelper.SplitKeyValue(stringReader.ReadLine(), ref value, ref text);
                switch (value)
                {
                    case "E AC start":
                        BeginPotential = ValueTextHelper.ParseFloat(text);
                        break;
                    case "E DC":
                        AuxPotential = ValueTextHelper.ParseFloat(text);
                        break;
                    case "NrOfMultiSines":
                        MdacAmplitude = ValueTextHelper.ParseFloat(text);
                        break;
                }
            }
            base.DeSerializeTechniqueSpecific(contents);
        }
    }
}
