/*
 * Models a galvanostatic impedance iteration measurement: it holds the currents and ranges to
 * apply, encodes them into an EncodedMethodV1 for the device, builds a one-period sine curve, and
 * reads and writes its own keyed lines in the method file. ToHex1 writes the shared fields first
 * and then adds the device-specific block; ToHexPS4 also writes HSTABByte back onto the object.
 * The applied current range and outputCurrentAmplitude are shared by encoding and serialization,
 * so a value loaded from a file is the one sent to the device. Measurements are received as
 * ImpedimetricMeasurement objects.
 */
using System;
using System.IO;
using System.Web;
using System.Threading.Tasks;

using CalnoRen;
using CalnoRen.Comm;
using CalnoRen.Data;
using CalnoRen.Devices;
using System.Xml.Serialization;

namespace CalnoRen.Techniques
{
    public partial class ImpedimetricGstatIterationMethod : ImpedimetricIterationMethodBase, IPotentiometric
    {
        /// <summary>
        /// ToShortString returns this exact value, and GetMethodID returns the lower-case MethodID,
        /// so the two identifiers differ only in case.
        /// </summary>
        public const string ShortName = "GEIS_it";
        public const string MethodID = "geis_it";

        #region Constructor
        /// <summary>
        /// Starts with a fixed 1 uA range and copies that range into AppliedCurrentRange, so
        /// MaxCurrRange matches the initial range until it is set again. MethodIsGalvanostatic is
        /// passed to ConvertCurrentToCodeChecked in ToHexPS4.
        /// </summary>
        internal ImpedimetricGstatIterationMethod() : base(22)
        {
            Ranging = new FixedCurrentRange(new CurrentRange(CurrentRanges.cr1uA)); // default value
            RangingPotential = new FixedPotentialRange();
            AppliedCurrentRange = Ranging.CurrentRange;
            MethodIsGalvanostatic = true;
        }

        #endregion

        #region Properties

        float gequilTime;
        /// <summary>
        /// Gets or sets the delay between switching to the first and second half sine measurements and measuring the response.
        /// </summary>
        public float GEquilibrationTime
        {
            get { return gequilTime; }
            set { SetField(ref gequilTime, value, () => GEquilibrationTime); }
        }

        #endregion

        #region Methods

        public override string ToShortString()
        {
            return ShortName;
        }

        public override string GetMethodID()
        {
            return MethodID;
        }

        /// <summary>
        /// The getter always returns 0 and the setter ignores the value it is given.
        /// </summary>
        public override int OCPmode
        {
            get { return 0; }
            set { }
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Gets / sets the applied current range
        /// </summary>
        public CurrentRange AppliedCurrentRange
        {
            get { return appliedCurrentRange; }
            set { appliedCurrentRange = value; }
        }

        /// <summary>
        /// Gets / sets the applied current range without raising an event.
        /// </summary>
        public void SetAppliedCurrentRangeSilent(CurrentRange range)
        {
            AppliedCurrentRange = range;
        }

        /// <summary>
        /// Stores the originally set applied current range of this method in order to keep track of any setting changes to its 
        /// corresponding ranging information.
        /// </summary>
        public CurrentRanges? OriginalAppliedCurrentRange { get; set; } = null;

        /// <summary>The CalnoRen3 block has no fields for a galvanostatic impedance iteration.</summary>
        private void ToHexPS3(EncodedMethodV1 m) =>
            throw new NotSupportedException("Galvanostatic impedance iterations cannot be encoded for the CalnoRen3.");

        /// <summary>
        /// Names given to the time and potential arrays that GetSineCurve builds.
        /// </summary>
        private const string STRING_TIME = "Time", STRING_VU = "Potential";

        /// <summary>Keys of the technique-specific lines in the method file.</summary>
        private static class PlatReference
        {
            /// <summary>
            /// Serialization writes this tag line before the four named values, and deserialization
            /// matches lines against the same key constants.
            /// </summary>
            public const string techgen17 = "<Technique Name=\"GEIS_IT\">";
            public const string geis_beg_I = "geis_beg_I", geis_end_I = "geis_end_I", HSTABMax = "HSTABMax", MaxCurrrange = "MaxCurrrange";
        }

        /// <summary>
        /// Picks the applied current range that fits the applied and end currents.
        /// </summary>
        public void SetCompatibleAppliedRangeSilent(DeviceCapabilities capabilities)
        {
            // Writes the backing field directly. Only EndCurrent is passed to
            // DetermineOptimalAppliedCurrentRange.
            appliedCurrentRange = this.DetermineOptimalAppliedCurrentRange(new float[] { EndCurrent }, capabilities);
        }

        /// <summary>
        /// Does the same as the silent version, because assigning the applied range does not raise
        /// anything here.
        /// </summary>
        public void SetCompatibleAppliedRange(DeviceCapabilities capabilities) => SetCompatibleAppliedRangeSilent(capabilities);

        #endregion
        #region Properties
        public float EndCurrent { get; internal set;}
        #endregion
        #region Methods

        /// <summary>
        /// Builds one sine period with one point per SineTable entry; the vs array only sets the
        /// point count.
        /// </summary>
        internal override SineCurve GetSineCurve()
        {
            DataArrayTime t = new DataArrayTime(STRING_TIME);
            DataArrayPotentials v = new DataArrayPotentials(STRING_VU, DataArrayType.Potential);
            float[] vs = new float[SineTable.Length];
            // The time step is one period divided by the table length. For example, 100 Hz with 50
            // entries gives T = 0.0002 s, so the times run 0, 0.0002, ... 0.0098.
            float T = 1 / Frequency / vs.Length;
            for (int i = 0; i < vs.Length; i++)
            {
                t.Add(new GenericValue(T * i));
                v.Add(new GenericValue(SineTable[i]));
            }
            return new SineCurve(this, t, v);
        }
        #endregion

        #region ToHex
        /// <summary>
        /// Writes the device-specific EIS fields. Each field either uses its overridden value or,
        /// when it is not overridden, a value derived from the device capabilities or the
        /// frequency.
        /// </summary>
        public void ToHexPS4(EncodedMethodV1 m)
        {
            EISSettingsPS4 dic = m.Capabilities.EISsettings as EISSettingsPS4;

            // Stores the override flags so the device can tell which of the following fields were
            // set explicitly.
            m.SetUInt32(MethodFieldName.EIS_Overrides, (uint)Overrides);

            m.SetTimeCon("time_con", SampleInterval);  // time con
            // The half-cycle count, nPointsAC and nADC are written only when overridden; otherwise
            // these fields are left out.
            if (IsOverridden(EnumOverrides.NumMeasurementSines))
            {
                m.SetInt16("nseishalfcycles", NumMeasurementSines);
            }
            m.SetTimeCon("swtime", SineStep);
            if (IsOverridden(EnumOverrides.nPointsac))
                m.SetInt16("nPointsAC", nPointsac);
            if (IsOverridden(EnumOverrides.Nadc))
                m.SetInt16("nADC", Nadc);
            // If not overridden, the DAC and ADC filter bytes come from GetFilterCFByte for the
            // current frequency; the last argument is false for the DAC and true for the ADC.
            if (IsOverridden(EnumOverrides.FilterDAC))
                m.SetInt8("FilterDAC", FilterDAC);
            else
                m.SetInt8("FilterDAC", dic.GetFilterCFByte(Frequency, 0, false));
            if (IsOverridden(EnumOverrides.FilterADC))
                m.SetInt8("FilterADC", FilterADC);
            else
                m.SetInt8("FilterADC", dic.GetFilterCFByte(Frequency, 0, true));
            // Without an override, the channel comes from the device's ChannelCurrent capability.
            if (!IsOverridden(EnumOverrides.Channel))
                m.SetInt8("Channel", (byte)m.Capabilities.ChannelCurrent);
            else
                m.SetInt8("Channel", Channel);
            m.SetUInt32("MaxSamplingRate", MaxSamplingRate);
            // The computed code is stored in HSTABByte itself, so it stays on the object after
            // encoding.
            if (!IsOverridden(EnumOverrides.HSTABByte))
                HSTABByte = m.Capabilities.ConvertCurrentToCodeChecked(GetResponseTime(m.Capabilities), MethodIsGalvanostatic);
            m.SetInt8("swcode", HSTABByte);
            if (!IsOverridden(EnumOverrides.Celltype))
                m.SetInt8("cellcode", 0);
            else
                m.SetInt8("cellcode", Celltype);

            // compute additional precision bits
            double exact = Math.Log10((double)Frequency);

            // The exponent is chosen so the mantissa falls between 0.1 and 1. 1000 Hz gives log10
            // = 3 and exp = 4, so fmant = 0.1. 0.5 Hz gives log10 = -0.30, truncated to exp = 0,
            // so fmant = 0.5. 1 Hz gives exp = 0 and fmant = 1.
            int exp = (exact > 0) ? (int)exact + 1 : (int)exact;

            double fmant = Frequency / Math.Pow(10d, exp);

            // Scaling a mantissa of at most 1 by 65535 keeps it within ushort range: 0.1 becomes
            // 6553 and 1 becomes 65535.
            m.SetInt16(MethodFieldName.EIS_Freq_Manissa0_15, (ushort)(fmant * 65535));
            // Subtracting sbyte.MinValue adds 128, so exp = 4 is sent as 132 and exp = 0 as 128.
            m.SetInt8(MethodFieldName.EIS_Freq_Exponent, (byte)(exp - (sbyte.MinValue)));

        }
        /// <summary>
        /// The order of steps matters: the shared fields go first, then the device-specific block,
        /// then MDAC, PGA, the option bits and triggering. The final snapshot into ToHex1String
        /// therefore contains every field.
        /// </summary>
        protected override void ToHex1(EncodedMethodV1 m)
        {
            EISSettings dc = m.Capabilities.EISsettings;
            m.SetInt8("pstech", (byte)Technique);
            m.SetAnalog(MethodFieldName.EIS_ConditioningPotential, ConditioningPotential);
            m.SetInt16(MethodFieldName.EIS_ConditioningTime, (ushort)ConditioningTime);
            m.SetAnalog(MethodFieldName.EIS_DepositionPotential, DepositionPotential);               
            m.SetInt16(MethodFieldName.EIS_DepositionTime, (ushort)DepositionTime);
            m.SetAnalog(MethodFieldName.EIS_BeginPotential, BeginPotential);
            m.SetAnalog(MethodFieldName.StartPotential, BeginPotential);
            m.SetAnalog(MethodFieldName.EIS_BeginCurrent, BeginCurrent);

            m.SetAnalog("eendcurrent", BeginCurrent);
            m.SetAnalog("maxpotential", BeginCurrent);

            m.SetInt16(MethodFieldName.EIS_GEquilTime, (ushort)GEquilibrationTime);
            // The initial, boost and limited ranges all take the single fixed Ranging range, while
            // the maximum range takes the applied range.
            m.SetCurrentRange(MethodFieldName.InitialRange, Ranging.CurrentRange);
            m.SetCurrentRange(MethodFieldName.BoostRange, Ranging.CurrentRange);
            m.SetCurrentRange(MethodFieldName.LimitedRange, Ranging.CurrentRange);
            m.SetCurrentRange(MethodFieldName.MaxCurrRange, AppliedCurrentRange);

            // The potential range gain settings are written only when the device supports more
            // than one potential range.
            if (m.Capabilities.SupportedPotentialRanges.Count > 1)
            {
                m.SetInt8(MethodFieldName.StartPotentialRange, (byte)m.Capabilities.PotentialRangeToGainSetting(RangingPotential.StartPotentialRange.PR));
                m.SetInt8(MethodFieldName.MinLimitRange, (byte)m.Capabilities.PotentialRangeToGainSetting(RangingPotential.MinimumPotentialRange.PR));
                m.SetInt8(MethodFieldName.MaxLimitRange, (byte)m.Capabilities.PotentialRangeToGainSetting(RangingPotential.MaximumPotentialRange.PR));
            }

            if (m.Capabilities is CalnoRen4Capabilities)
            {
                m.SetUInt32(MethodFieldName.EIS_extravalueMsk, (uint)ExtraValueMsk);
            }
            // Without an override, the equilibration count is a fifth of the measurement sines,
            // clamped to the device's limits. For example, 50 measurement sines give 10, which is
            // then raised to MinEquilSines or lowered to MaxEquilSines if it falls outside them.
            if (!IsOverridden(EnumOverrides.NumEquilibrationSines))
            {
                NumEquilibrationSines = (ushort)(GetNumMeasurementSines(SampleInterval, Frequency) / 5);
                if (NumEquilibrationSines < dc.MinEquilSines)
                {
                    NumEquilibrationSines = dc.MinEquilSines;
                }
                if (NumEquilibrationSines > dc.MaxEquilSines)
                {
                    NumEquilibrationSines = dc.MaxEquilSines;
                }
            }
            m.SetInt16(MethodFieldName.NEquilSines, NumEquilibrationSines);

            // For a CalnoRen3 device ToHexPS3 throws NotSupportedException, so encoding stops
            // there.
            if (m.Capabilities.DeviceType == Comm.enumDeviceType.CalnoRen3)
            {
                ToHexPS3(m);
            }
            if (m.Capabilities.DeviceType == Comm.enumDeviceType.CalnoRen4)
            {
                ToHexPS4(m);
            }
            // The amplitude is scaled as a fraction of MaxAmpMDAC onto 14 bits. Half of MaxAmpMDAC
            // gives 8191, and anything above the full value is capped at 16383.
            if (!IsOverridden(EnumOverrides.MDAC))
            {
                MDAC = (ushort)((outputCurrentAmplitude / dc.MaxAmpMDAC) * 16383.0f);
                if (MDAC > 16383) //if exceed 14 bits set MAximum, it is not allowed
                {
                    MDAC = 16383;
                }
            }
            m.SetInt16(MethodFieldName.MDAC, MDAC);

            // When the PGA gain is not overridden and the input is not AC coupled, a gain below 1
            // is raised to 1 for frequencies under the first MaxFreqPGAgain entry.
            if (!IsOverridden(EnumOverrides.PGAgain) && !AcCoupled)
            {
                if ((PGAgain < 1) && (Frequency < dc.MaxFreqPGAgain[0]))
                {
                    PGAgain = 1;
                }
            }
            m.SetInt8(MethodFieldName.PGASet, PGAgain);

            // Bit 0x200 is always set for this method, and 0x8 is added only when the stirrer is
            // used.
            m.options |= 0x200;
            if (UseStirrer)
                m.options |= 0x8;

            ApplyAdvancedTriggering(m);
            // Taken after triggering is applied, so the stored string reflects the complete
            // encoded method.
            ToHex1String = m.ToString();
        }
        #endregion

        #region Communication
        /// <summary>
        /// Creates the measurement object only; unlike the async version, it does not start it.
        /// </summary>
        public override ActiveMeasurement ReceiveMeasurement(ClientConnection conn, int muxChannel, MeasType measType, CalnoRen.Comm.Buffer measBuff = null)
        {
            return new global::ImpedimetricMeasurement(conn, this, muxChannel, measType);
        }

        /// <summary>
        /// Awaits StartAsync before returning, so callers receive a measurement that has already
        /// started; the task barrier is passed through to it.
        /// </summary>
        public async override Task<ActiveMeasurement> ReceiveMeasurementAsync(ClientConnection conn, int muxChannel, MeasType measType, CalnoRen.Comm.Buffer measBuff = null, TaskBarrier taskBarrier = null)
        {
            global::ImpedimetricMeasurement am = new global::ImpedimetricMeasurement(conn, this, muxChannel, measType, taskBarrier);
            await am.StartAsync();
            return am;
        }
        #endregion

        #region Serialization

        /// <summary>
        /// The current amplitude used to compute MDAC. It is saved and loaded under the HSTABMax
        /// key.
        /// </summary>
        internal float outputCurrentAmplitude;
        CurrentRange appliedCurrentRange;

        #region Serialization
        /// <summary>
        /// Writes the technique tag and this method's four values before the base class appends the
        /// shared settings.
        /// </summary>
        public override void SerializeTechniqueSpecific(TextWriter tw)
        {
            ValueTextHelper.WriteTagged(tw, PlatReference.techgen17);
            ValueTextHelper.WriteNamedFloat(tw, PlatReference.geis_beg_I, this.BeginCurrent);
            ValueTextHelper.WriteNamedFloat(tw, PlatReference.geis_end_I, this.EndCurrent);
            ValueTextHelper.WriteNamedFloat(tw, PlatReference.HSTABMax, outputCurrentAmplitude);
            // The range is written as its CRbyte number and read back through ParseSByte into a
            // new CurrentRange.
            ValueTextHelper.WriteNamedInt(tw, PlatReference.MaxCurrrange, (int)AppliedCurrentRange.CRbyte);
            base.SerializeTechniqueSpecific(tw);
        }
        /// <summary>
        /// Scans every line and sets only the four keys this class knows; other lines match no case
        /// and are skipped.
        /// </summary>
        public override void DeSerializeTechniqueSpecific(string contents)
        {
            string value, insName;
            insName = String.Empty;
            value = String.Empty;
            StringReader rdr = new StringReader(contents);
            while (rdr.Peek() > -1)
            {
                string line = rdr.ReadLine();
                // SplitKeyValue fills insName and value by reference for the switch below.
                ValueTextHelper.SplitKeyValue(line, ref insName, ref value);
                switch (insName)
                {
                    case PlatReference.geis_beg_I:
                        BeginCurrent = ValueTextHelper.ParseFloat(value);
                        continue;
                    case PlatReference.geis_end_I:
                        EndCurrent = ValueTextHelper.ParseFloat(value);
                        continue;
                    case PlatReference.HSTABMax:
                        outputCurrentAmplitude = ValueTextHelper.ParseFloat(value);
                        continue;
                    case PlatReference.MaxCurrrange:
                        AppliedCurrentRange = new CurrentRange(ValueTextHelper.ParseSByte(value));
                        continue;
                }
            }
            // The base class then parses the same full contents for the shared settings.
            base.DeSerializeTechniqueSpecific(contents);
        }
        #endregion

        #endregion
    }
}
