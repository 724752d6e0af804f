using Newtonsoft.Json;
using CalnoRen.Comm;
using CalnoRen.Data;
using CalnoRen.Devices;
using CalnoRen.Techniques;
using CalnoRen.Techniques.Impedance;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using static CalnoRen.MethodScript;

namespace CalnoRen
{
    /// <summary>
    /// Base class for all CalnoRen electrochemical methods, containing common parameters and behaviors for method configuration and execution.
    /// </summary>
    public abstract partial class Method : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets or sets the conditioning potential.
        /// </summary>
        [Description("E Condition")]
        [ScriptOverridable("ConditioningPotential", "V")]
        public float ConditioningPotential { get => minimumDuration; set => SetField(ref minimumDuration, value, () => ConditioningPotential); }

        /// <summary>
        /// Gets or sets the conditioning time.
        /// </summary>
        [ScriptOverridable("ConditioningTime", "s")]
        public float ConditioningTime { get => maximumDuration; set => SetField(ref maximumDuration, value, () => ConditioningTime); }

        /// <summary>
        /// Gets or sets the deposition potential.
        /// </summary>
        [Description("E Deposition")]
        [ScriptOverridable("DepositionPotential", "V")]
        public float DepositionPotential { get => startTime; set => SetField(ref startTime, value, () => DepositionPotential); }

        /// <summary>
        /// Gets or sets the deposition time.
        /// </summary>
        [ScriptOverridable("DepositionTime", "s")]
        public float DepositionTime { get => endTime; set => SetField(ref endTime, value, () => DepositionTime); }

        /// <summary>
        /// Gets or sets the equilibration time.
        /// </summary>
        [ScriptOverridable("EquilibrationTime", "s")]
        public virtual float EquilibrationTime { get => stepSize; set => SetField(ref stepSize, value, () => EquilibrationTime); }

        public float StandbyTime { get => holdTime; set => SetField(ref holdTime, value, () => StandbyTime); }

        /// <summary>
        /// Gets or sets the standby potential.
        /// </summary>
        [Description("E Standby")]
        public float StandbyPotential { get => sensitivity; set => SetField(ref sensitivity, value, () => StandbyPotential); }

        public bool CellOnAfterMeasurement { get => useAutoRangeFlag; set => SetField(ref useAutoRangeFlag, value, () => CellOnAfterMeasurement); }

        /// <summary>
        /// Calculates the total pretreatment duration.
        /// </summary>
        public virtual float PretreatmentDuration
        {
            // Standby time is not part of the pretreatment total.
            get { return ConditioningTime + EquilibrationTime + DepositionTime; }
        }

        /// <summary>
        /// Get the estimated measurement duration, taking potential multiplex cycles into account.
        /// </summary>
        /// <param name="capab">Capabilities of device that can run this method.</param>
        /// <param name="withLevelStageOverhead">When true and method has level task (<see cref="ILevelStepOverhead"/> is implemented), calculate estimated measurement duration insteadby using <see cref="ILevelStepOverhead.GetMinimumEstimatedDurationWithOverhead(DeviceCapabilities)"/>.</param>
        public virtual float GetMaximumEstimatedMeasurementDuration(DeviceCapabilities capab, bool withLevelStageOverhead = false)
        {
            // Falls back to the plain minimum estimate when the overhead is requested but the
            // method does not implement ILevelStepOverhead. Either result is multiplied by
            // MultiplexCycles; for example, 30 s over 3 sequential channels gives 90 s.
            ILevelStepOverhead? levelOverhead = withLevelStageOverhead ? this as ILevelStepOverhead : null;
            bool hasOverhead = levelOverhead != null;

            if (hasOverhead)
            {
                return levelOverhead.GetMinimumEstimatedDurationWithOverhead(capab) * MultiplexCycles;
            }
            else
            {
                return GetMinimumEstimatedMeasurementDuration(capab) * MultiplexCycles;
            }
        }

        /// <summary>
        /// Gets the interval between measurements.
        /// </summary>
        /// <param name="capab">Device capabilities.</param>
        public virtual float GetIntervalTime(DeviceCapabilities capab)
        {
            return 0;
        }

        /// <summary>
        /// Gets the number of multiplexed cycles.
        /// </summary>
        public int MultiplexCycles
        {
            get
            {
                // In sequential mode each selected channel is one full run, so the count can be 0
                // when none are selected. Every other mode counts as a single run.
                if (MuxMethod == MuxMethod.Sequentially)
                {
                    int channels = 0;
                    foreach (bool use in this.UseMuxChannel)
                        if (use)
                            channels++;

                    return channels;
                }
                else
                {
                    return 1;
                }
            }
        }

        public byte MaxMuxChannelSelected
        {
            get
            {
                int maximumSelected = 0;
                // Gives the one-based number of the highest selected channel, gaps included.
                // For example, [true, true, false, true] gives 4.
                for (int i = 0; i < this.UseMuxChannel.Length; i++)
                    if (this.UseMuxChannel[i])
                        maximumSelected = i + 1;

                return (byte)maximumSelected;
            }
        }

        /// <summary>
        /// Gets or sets the MUX method.
        /// </summary>
        public MuxMethod MuxMethod { get => muxMethodValue; set => SetField(ref muxMethodValue, value, () => MuxMethod); }
        public bool IsMainWE { get => defaultMuxEnabledFlag; set => defaultMuxEnabledFlag = value; }
        #region techniqueSpecific
        #region potentiometric
        public PolyEmStatMethodEx.enumEMode PolyStatMode
        {
            get { return EMode; }
        }


        [ScriptOverridable("BiPotPotential", "V")]
        public float BiPotPotential { get => rangeTolerance; set => SetField(ref rangeTolerance, value, () => BiPotPotential); }

        public CurrentRange BiPotCR
        {
            get
            {
                // Prefers the start range of BipotRanging and uses the cached field only when
                // BipotRanging is null.
                return BipotRanging?.StartCurrentRange ?? bipotCurrentRange;
            }
            set
            {
                bipotCurrentRange = value;
                // Pins minimum, maximum and start to the same range, which fixes the bipot range.
                // The setter requires BipotRanging to be non-null.
                BipotRanging.MinimumCurrentRange = value;
                BipotRanging.MaximumCurrentRange = value;
                BipotRanging.StartCurrentRange = value;
            }
        }
        public Ranging BipotRanging
        {
            get
            {
                return this.rangingCache;
            }
            set
            {
                // Unsubscribes from the old Ranging before replacing it, so changes to a detached
                // instance no longer update this method.
                if (this.rangingCache != null)
                {
                    this.rangingCache.RangingChanged -= new EventHandler(this.OnBipotRangingChanged);
                }
                this.rangingCache = value;
                if (this.rangingCache != null)
                {
                    this.rangingCache.RangingChanged += new EventHandler(this.OnBipotRangingChanged);
                }
                this.OnPropertyChanged(nameof(BipotRanging));
            }
        }

        private void OnBipotRangingChanged(object? sender, System.EventArgs e)
        {
            // Keeps the cached range in step with the ranging object so the getter fallback
            // matches the last known range.
            this.bipotCurrentRange = BipotRanging.CurrentRange;
            this.OnPropertyChanged(nameof(BipotRanging));
        }

        public EnumCalnoRenBipotMode BipotModePS { get => bipotModeValue; set => SetField(ref bipotModeValue, value, () => BipotModePS); }
        #endregion
        #endregion
        #region pretreatment
        /// <summary>
        /// Gets or sets the maximum value of the pretreatment potential protection range.
        /// </summary>
        public float PretLimitMaxValue { get => minimumPotential; set => SetField(ref minimumPotential, value, () => PretLimitMaxValue); }

        /// <summary>
        /// Gets or sets the minimum value of the pretreatment potential protection range.
        /// </summary>
        public float PretLimitMinValue { get => maximumPotential; set => SetField(ref maximumPotential, value, () => PretLimitMinValue); }

        /// <summary>
        /// Gets or sets whether the minimum pretreatment protection range should be used.
        /// </summary>
        public bool UsePretLimitMinValue { get => recordSpectrumFlag; set => SetField(ref recordSpectrumFlag, value, () => UsePretLimitMinValue); }

        /// <summary>
        /// Gets or sets whether the maximum pretreatment protection range should be used.
        /// </summary>
        public bool UsePretLimitMaxValue { get => useSyncFlag; set => SetField(ref useSyncFlag, value, () => UsePretLimitMaxValue); }
        #endregion
        #region measurement

        /// <summary>
        /// Gets or sets the maximum value of the measurement potential protection range.
        /// </summary>
        public float LimitMaxValue { get => preconditionTime; set => SetField(ref preconditionTime, value, () => LimitMaxValue); }

        /// <summary>
        /// Gets or sets the minimum value of the measurement potential protection range.
        /// </summary>
        public float LimitMinValue { get => equilibrationTime; set => SetField(ref equilibrationTime, value, () => LimitMinValue); }

        /// <summary>
        /// Gets or sets whether the minimum measurement protection range should be used.
        /// </summary>
        public bool UseLimitMinValue { get => keepRangeFlag; set => SetField(ref keepRangeFlag, value, () => UseLimitMinValue); }

        /// <summary>
        /// Gets or sets whether the maximum measurement protection range should be used.
        /// </summary>
        public bool UseLimitMaxValue { get => autoSwitchFlag; set => SetField(ref autoSwitchFlag, value, () => UseLimitMaxValue); }
        #endregion

        /// <summary>
        /// Gets or sets whether results should be stored on device.
        /// </summary>
        public bool SaveOnDevice { get => calibrationFlag; set => SetField(ref calibrationFlag, value, () => SaveOnDevice); }
        public string Overrides { get => scriptTextValue; set => scriptTextValue = value; }

        public int TriggerValueOnEquil { get => sampleCount ; set => SetField(ref sampleCount, value, () => TriggerValueOnEquil); }
        public bool UseTriggerOnEquil { get=> invertSignalFlag ; set => SetField(ref invertSignalFlag ,value, () => UseTriggerOnEquil); }
        public int TriggerValueOnStart { get => averageCount; set => SetField(ref averageCount, value, () => TriggerValueOnStart); }
        public bool UseTriggerOnFinish { get => autoGainFlag ; set => SetField(ref autoGainFlag, value, () => UseTriggerOnFinish); }
        public int TriggerValueOnFinish { get => filterIndex ; set => SetField(ref filterIndex, value, () => TriggerValueOnFinish); }
        public bool UseTriggerOnStart { get => bipotEnabledFlag; set => SetField(ref bipotEnabledFlag, value, () => UseTriggerOnStart); }
        public int TriggerValueOnDelay { get => channelIndex; set => SetField(ref channelIndex, value, () => TriggerValueOnDelay); }
        public bool UseTriggerOnDelay { get => reverseScanFlag; set => SetField(ref reverseScanFlag, value, () => UseTriggerOnDelay); }
        private float triggerDelayPeriod;
        public float TriggerDelayPeriod { get => triggerDelayPeriod; set => SetField(ref triggerDelayPeriod, value, () => TriggerDelayPeriod); }

        /// <summary>
        /// Determine PGStat mode automatically, based on the minimum and
        /// maximum potential of the range scan.
        /// </summary>
        /// <param name="isVersusOCPStep">Applies only to technques like PAD and MPP: the 
        /// potential applied is determined in the first step of the 
        /// pretreatment levels. If an OCP step is used, we don't know 
        /// the potential during the level determination, so then we 
        /// assume the worst case and use the Combined mode.</param>
        public void DeterminePGStatMode(DeviceCapabilities capabilities, bool isVersusOCPStep = false)
        {
            EmStatPicoCapabilities? EmSC = capabilities as EmStatPicoCapabilities;
            // Only EmStatPico devices get an automatic mode, and only when OverridePGStatMode is
            // false; otherwise PGStatMode keeps its current value.
            if (EmSC != null && !OverridePGStatMode)
            {
                // Starting from LowSpeed means this call ends in LowSpeed or Combined unless an
                // override of ResolvePGStatMode does otherwise.
                MethodScript.PGStatModes pGStatMode = MethodScript.PGStatModes.LowSpeed;
                ResolvePGStatMode(EmSC, ref pGStatMode, isVersusOCPStep);
                this.PGStatMode = pGStatMode;
            }
        }

        internal virtual void ResolvePGStatMode(EmStatPicoCapabilities EmSC, ref MethodScript.PGStatModes PGStatMode,  bool isVersusOCPStep)
        {
            // A requested bipot WE extra value on a device with bipot enabled forces LowSpeed,
            // whatever the potential span.
            if ((ExtraValueMsk & ExtraValueMask.BipotWE) == ExtraValueMask.BipotWE && EmSC.EnableBipot == true)
            {
                PGStatMode = MethodScript.PGStatModes.LowSpeed;
            }
            else
            {
                Expression<Func<float>> minPot;
                Expression<Func<float>> maxPot;
                this.GetPotentialBounds(out minPot, out maxPot, isVersusOCPStep);

                // If either bound is null, the mode passed in is kept unchanged.
                bool itsOK = minPot != null && maxPot != null;

                if (itsOK)
                {
                    // The bounds are expressions, so they are compiled and evaluated on every call
                    // and reflect the current property values.
                    float minPotential = minPot.Compile().Invoke();
                    float maxPotential = maxPot.Compile().Invoke();
                    float range = maxPotential - minPotential;

                    PotentialRangeCapabilities platformPotential = new PotentialRangeCapabilities();
                    ExtendedSignalTrainCapabilities PlatformPotentialHs = new ExtendedSignalTrainCapabilities();
                    new SignalTrainDevice();
                    // LowSpeed widens to Combined when the span or the lowest potential is outside
                    // the low-speed limits. HighSpeed drops to LowSpeed when the span exceeds the
                    // high-speed range, or to Combined when it also exceeds the low-speed range.
                    // Combined is left as it is.
                    switch (PGStatMode) {
                        case MethodScript.PGStatModes.LowSpeed:
                            if (range > platformPotential.MaxPotentialRange || minPotential < platformPotential.MinPotential)
                                PGStatMode = MethodScript.PGStatModes.Combined;
                            break;
                        case MethodScript.PGStatModes.HighSpeed:
                            if (range > PlatformPotentialHs.MaxPotentialRange) {
                                if (range > platformPotential.MaxPotentialRange) {
                                    PGStatMode = MethodScript.PGStatModes.Combined;
                                }
                                else {
                                    PGStatMode = MethodScript.PGStatModes.LowSpeed;
                                }
                            }
                        break;

                    }
                }
            }
        }





        #region commands
        /// <summary>
        /// Obtains the binary representation of the method.
        /// </summary>
        /// <param name="rev">Hex file transmission highest rev.</param>
        /// <param name="capabilities">Device capabilities</param>
        /// <returns>Returns a block of data containing all method settings</returns>
        /// <exception cref="NotSupportedException">Thrown when the requested transmission revision number is not supported</exception>
        public EncodedMethod ToHex(int rev, DeviceCapabilities capabilities)
        {
            // Only revisions 0 and 1 are encoded; any other value throws NotSupportedException.
            switch (rev)
            {
                case 0:
                    EncodedMethodV0 m0 = new EncodedMethodV0(capabilities);
                    ToHex0(m0);
                    return m0;
                case 1:
                    EncodedMethodV1 m1 = new EncodedMethodV1(capabilities);
                    ToHex1(m1);
                    return m1;
                default:
                    throw new NotSupportedException();
            }
        }



        public MethodScript ToMethodScript(MethodScriptDeviceCapabilities capabilities, ClientConnectionMS? connMS = null)
        {
            MethodScript ms = ToMethodScript(capabilities, true, connMS);
            return ms;
        }
        #endregion
        /// <summary>
        /// Obtains the bandwidth that will be applied on the actual measurement.
        /// </summary>
        /// <param name="capabilities">The properties of the device that conducts the measurement.</param>
        /// <returns>The bandwidth</returns>
        /// <remarks>For CalnoRen 4 devices, the bandwidth is determined by the device itself during the measurement. The value returned is based on the settle time setting.</remarks>
        public float GetBandwidth(DeviceCapabilities capabilities)
        {
            if (capabilities is CalnoRen4Capabilities)
            {
                // CalnoRen4 devices report bandwidth as the reciprocal of the response time; for
                // example, 0.5 s gives 2.
                return 1 / GetResponseTime(capabilities);
            }

            return Bandwidth;
        }

        protected virtual void ToHex1(EncodedMethodV1 m)
        {
            m.SetCurrentRange("Imin", this.Ranging.MinimumCurrentRange);
            m.SetCurrentRange("Imax", this.Ranging.MaximumCurrentRange);
            m.SetCurrentRange("Istart", this.Ranging.StartCurrentRange);

            // Potential range bytes are written only when the device has more than one potential
            // range. Potentiostatic methods always send 1 for all three.
            if (m.Capabilities.SupportedPotentialRanges.Count > 1)
            {
                var isGalvanostatic = this.MethodIsGalvanostatic;
                if (isGalvanostatic)
                {
                    m.SetInt8("PRstart", (byte)m.Capabilities.PotentialRangeToGainSetting(this.RangingPotential.StartPotentialRange.PR));
                    m.SetInt8("PRmin", (byte)m.Capabilities.PotentialRangeToGainSetting(this.RangingPotential.MinimumPotentialRange.PR));
                    m.SetInt8("PRmax", (byte)m.Capabilities.PotentialRangeToGainSetting(this.RangingPotential.MaximumPotentialRange.PR));

                }
                else
                {
                    m.SetInt8("PRstart", (byte)1);
                    m.SetInt8("PRmin", (byte)1);
                    m.SetInt8("PRmax", (byte)1);
                }

            }

            if (this.UseIRDropComp && m.Capabilities.SupportsIRDropComp)
            {
                // Bit 0x8000 of options marks iR drop compensation as active.
                m.options |= 0x8000;
                // The resistance is scaled against 1000000 / Factor of the start current range,
                // then by IRDropCompMaxValue. For example, Factor 1000 gives 1000; 250 ohm is then
                // 0.25 of that, and with a maximum value of 4095 it encodes as 1024 (1023.75
                // rounded). The result is cast to UInt16, so it must stay below 65536.
                m.SetInt16("IRDropR", (UInt16)Math.Round(this.IRDropCompRes / (1000000 / this.Ranging.StartCurrentRange.Factor) * m.Capabilities.IRDropCompMaxValue));
            }

            if (m.Capabilities.DeviceType == enumDeviceType.CalnoRen4)
            {
                m.SetInt8("i_rangeEquil", 0);
                m.SetInt8("SlaveChannel", m.Capabilities.IsSlaveChannel ? (byte)1 : (byte)0);
            }

            if (m.Capabilities.SupportsStorage && this.SaveOnDevice && SupportsDeviceStorage(m.Capabilities))
            {
                DateTime t = DateTime.Now;
                // Firmware 1.6 and later gets a dated title; older firmware gets a shorter title
                // with a .pssession extension. Incrementing muxChannelCode on each encode keeps
                // successive titles distinct. DateTime.Now is local time.
                if (m.Capabilities.FirmwareVersion >= 1.6)
                {
                    m.Set("ResultTitle", String.Format("{0}-{1}-{2}-{3}", t.ToString("dd-MM-yyyy"), this.ToShortString(), t.ToString("hh-mm-ss"), muxChannelCode++));
                }
                else
                {
                    m.Set("ResultTitle", Path.GetFileName(this.ToShortString()) + "-" + t.ToString("hhmm") + "-" + muxChannelCode++ + ".pssession");
                }
            }

            this.ApplyAdvancedTriggering(m);
            this.ApplyAnalogSettings(m);
        }

        internal void ApplyAdvancedTriggering(EncodedMethodV1 m)
        {
            if (m.Capabilities.SupportsAdvancedTriggering)
            {
                if (this.UseTriggerOnEquil)
                {
                    // Each trigger sets its own option bit: 0x0800 on equilibration, 0x1000 on
                    // start and 0x2000 on delay. Trigger values are cast to byte, so they must
                    // stay within 0 to 255.
                    m.options |= 0x0800;
                    m.SetInt8("TriggerOnEquil", (byte)this.TriggerValueOnEquil);
                }

                if (this.UseTriggerOnStart)
                {
                    m.options |= 0x1000;
                    m.SetInt8("TriggerOnStart", (byte)this.TriggerValueOnStart);
                }

                if (this.UseTriggerOnDelay)
                {
                    m.options |= 0x2000;
                    m.SetInt8("TriggerDelayInput", (byte)this.TriggerValueOnDelay);

                    // Delay is converted from seconds to points, then clamped to 1 through
                    // nPoints. For example, 2.5 s at 10 points/s gives 25, and with nPoints 20 it
                    // becomes 20. A period of 0.05 s gives 0, which becomes 1. The cast requires
                    // this method to implement INPointsMethod, otherwise it throws
                    // InvalidCastException.
                    int delaypoints = (int)(this.TriggerDelayPeriod * this.GetPointsPerSecond(null));
                    delaypoints = Math.Min(delaypoints, ((INPointsMethod)this).nPoints);
                    delaypoints = Math.Max(delaypoints, 1);
                    m.SetInt16("TriggerDelayPoints", (UInt16)delaypoints);
                }
            }
        }

        internal void ApplyAnalogSettings(EncodedMethodV1 m)
        {
            // On a bipot board both EDC and EO carry the bipot potential instead of the
            // conditioning and deposition potentials.
            if (m.Capabilities.IsEmStatBipotBoard)
            {
                m.SetAnalog("EDC", this.BiPotPotential);
                m.SetAnalog("EO", this.BiPotPotential);
            }
            else
            {
                m.SetAnalog("EDC", this.ConditioningPotential);
                m.SetAnalog("EO", this.DepositionPotential);
            }

            // Versus OCP, conditioning and deposition times are sent as 0, but equilibration time
            // is still sent. The ushort casts drop fractions, so 2.9 s is sent as 2.
            m.SetInt16("tEDCbl", this.IsVersusOCP ? (ushort)0 : (ushort)this.ConditioningTime);
            m.SetInt16("tEOp", this.IsVersusOCP ? (ushort)0 : (ushort)this.DepositionTime);
            m.SetInt16("teq", (ushort)this.EquilibrationTime);
        }


        public EncodedMethodV1 ToHex1TechniqueSpecific(DeviceCapabilities capabilities)
        {
            EncodedMethodV1 encodedMethod = new EncodedMethodV1(capabilities);
            ToHex1TechniqueSpecific(encodedMethod);
            return encodedMethod;
        }

        public virtual void ToHex1TechniqueSpecific(EncodedMethodV1 m)
        {
            m.SetInt8("technique", (byte)this.Technique);

            if (this.CellOnAfterMeasurement)
            {
                // Bit 0x0004 keeps the cell on after the measurement. The standby potential is
                // written only when device capabilities are present.
                m.options |= 0x0004;
                if (m.Capabilities != null)
                {
                    m.SetAnalog("Estby", this.StandbyPotential);
                }
            }

            // Bit 0x008 switches the stirrer on.
            if (this.UseStirrer)
                m.options |= 0x008;


            if (ExtraValueMsk != 0)
            {
                ExtraValueMask supportedMask = m.Capabilities.GetSupportedExtraValues(this);

                // Devices that accept several extra values get the requested mask ANDed with the
                // supported one. Other devices set bit 0x0040 and a channel index only when
                // exactly one of AuxInput, CEPotential or BipotWE is requested and supported.
                if (m.Capabilities.SupportsMultipleExtraValues)
                {
                    m.SetUInt32("EXTRAVALUE", (uint)this.ExtraValueMsk & (uint)supportedMask);
                }
                else if (ExtraValueMsk == ExtraValueMask.AuxInput && (supportedMask & ExtraValueMask.AuxInput) == ExtraValueMask.AuxInput)
                {
                    m.options |= 0x0040;
                    m.SetInt8("ChannelIndex", (byte)m.Capabilities.ChannelAUX);
                }
                else if (ExtraValueMsk == ExtraValueMask.CEPotential && (supportedMask & ExtraValueMask.CEPotential) == ExtraValueMask.CEPotential)
                {
                    m.options |= 0x0040;
                    m.SetInt8("ChannelIndex", (byte)m.Capabilities.ChannelCE);
                }
                else if (ExtraValueMsk == ExtraValueMask.BipotWE && (supportedMask & ExtraValueMask.BipotWE) == ExtraValueMask.BipotWE)
                {
                    m.options |= 0x0040;
                    m.SetInt8("ChannelIndex", (byte)m.Capabilities.ChannelWE2);
                }

                // Bipot settings are written whenever BipotWE is requested and supported,
                // independent of which branch above handled the channel.
                if ((ExtraValueMsk & ExtraValueMask.BipotWE) == ExtraValueMask.BipotWE && (supportedMask & ExtraValueMask.BipotWE) == ExtraValueMask.BipotWE)
                {
                    float correctedBipotPotential = this.BiPotPotential;

                    // Without calibration data, the uncorrected bipot potential is sent.
                    if (m.Capabilities.BiPotCalibration != null)
                    {
                        //Select the proper corrected entry from the Bipot calibration
                        correctedBipotPotential = m.Capabilities.BiPotCalibration.GetCorrectedPSBiPotPotential(correctedBipotPotential);
                    }

                    if (m.Capabilities.SupportsBipotSoftwareMode)
                    {
                        m.SetInt8("BiPotMode", (byte)this.BipotModePS);
                    }

                    // CalnoRen and CalnoRen3 take the bipot potential with inverted sign.
                    if (m.Capabilities.DeviceType == enumDeviceType.CalnoRen || m.Capabilities.DeviceType == enumDeviceType.CalnoRen3)
                    {
                        m.SetUInt32("iBiPot", (UInt32)m.Capabilities.DACBiPot.ToRaw(-correctedBipotPotential, true)); // allow bipot to be out of DAC range
                    }
                    else
                    {
                        m.SetUInt32("iBiPot", (UInt32)m.Capabilities.DACBiPot.ToRaw(correctedBipotPotential, true)); // allow bipot to be out of DAC range
                    }

                    m.SetInt8("CRBiPot", (byte)this.BiPotCR.CRbyte);
                }
            }
            else
            {
                // Devices that accept several extra values get an explicit zero mask when none are
                // requested.
                if (m.Capabilities.SupportsMultipleExtraValues)
                {
                    m.SetUInt32("EXTRAVALUE", 0);
                }
            }

            if (this is IFastMeasurement)
            {
                // Bit 1 marks a fast measurement, and only on devices that support offline
                // measurements.
                if (m.Capabilities.SupportsOfflineMeasurements && ((IFastMeasurement)this).IsFastMeasurement(m.Capabilities))
                    m.options |= 1;
            }

            if (this.UseLimitMinValue)
                SetLimitValue(m, this, m.Capabilities, LimitMinValue, true);

            if (this.UseLimitMaxValue)
                SetLimitValue(m, this, m.Capabilities, LimitMaxValue, false);

            // Overrides are applied after all technique settings.
            m.SetOverrides(this.Overrides);
        }

        internal static void SetLimitValue(EncodedMethodV1 m, Method method, DeviceCapabilities c, float value, bool isMin)
        {
            // The largest supported potential range is the default. Non-potentiometric methods
            // keep it and use it only for the galvanostatic CalnoRen4 range byte.
            var potentialRangeMax = c.SupportedPotentialRanges.Max();
            CurrentRange tmpCurrentRange;
            int rawValue;

            if (method is IPotentiometric opot)
            {
                potentialRangeMax = RangingPotential.GetOptimalRangeForPotential(value, c);

                // The potential range is clamped between the minimum and maximum of the method's
                // potential ranging.
                if (potentialRangeMax < method.RangingPotential.MinimumPotentialRange)
                {
                    potentialRangeMax = method.RangingPotential.MinimumPotentialRange;
                }

                potentialRangeMax = potentialRangeMax > method.RangingPotential.MaximumPotentialRange ? method.RangingPotential.MaximumPotentialRange : potentialRangeMax;
                // Raw ADC count is (value / Gain / Factor - Offset) / Resolution. For example, 0.5
                // V with gain 1, factor 1, offset 0 and resolution 0.001 gives 500.
                // Convert.ToInt32 rounds halves to even and throws OverflowException outside the
                // Int32 range.
                rawValue = Convert.ToInt32((value / c.ADCPotential.Gain / potentialRangeMax.Factor - c.ADCPotential.Offset) / c.ADCPotential.Resolution);

                // Potentiometric methods report the range byte from AppliedCurrentRange.
                tmpCurrentRange = opot.AppliedCurrentRange;
            }
            else
            {
                // The optimal current range for the limit is clamped between the minimum and
                // maximum of the method's current ranging.
                tmpCurrentRange = CurrentRange.FromCRByte(method.Ranging.GetOptimalRangeForCurrent(value, c));
                tmpCurrentRange = (tmpCurrentRange < method.Ranging.MinimumCurrentRange) ? method.Ranging.MinimumCurrentRange : tmpCurrentRange;
                tmpCurrentRange = (tmpCurrentRange > method.Ranging.MaximumCurrentRange) ? method.Ranging.MaximumCurrentRange : tmpCurrentRange;
                rawValue = Convert.ToInt32((value / c.ADCCurrent.Gain / tmpCurrentRange.Factor - c.ADCCurrent.Offset) / c.ADCCurrent.Resolution);
            }

            // Both branches are clamped to 0 through ADCCurrent.MaxRawValue, so a negative or
            // oversized limit encodes as the nearest end of that span.
            rawValue = rawValue > c.ADCCurrent.MaxRawValue ? c.ADCCurrent.MaxRawValue : rawValue;
            rawValue = rawValue < 0 ? 0 : rawValue;

            if (isMin)
            {
                // Bit 0x0080 enables the minimum alarm; the maximum alarm uses bit 0x0100.
                m.options |= 0x0080; // OCPalarm
                m.SetUInt32("OCPalarm", (UInt32)rawValue);

                // Non-galvanostatic methods send the current range byte. Galvanostatic methods
                // send the potential range gain only on CalnoRen4 devices; on other devices no
                // range byte is written.
                if (method.MethodIsGalvanostatic == false)
                    m.SetInt8("CROCPalarm", (byte)tmpCurrentRange.CRbyte);
                else if (c is CalnoRen4Capabilities)
                    m.SetInt8("CROCPalarm", (byte)m.Capabilities.PotentialRangeToGainSetting(potentialRangeMax.PR));
            }
            else
            {
                m.options |= 0x0100; // OVERALARM
                m.SetUInt32("OVERALARM", (UInt32)rawValue);

                if (method.MethodIsGalvanostatic == false)
                    m.SetInt8("CROVERALARM", (byte)tmpCurrentRange.CRbyte);
                else if (c is CalnoRen4Capabilities)
                    m.SetInt8("CROVERALARM", (byte)m.Capabilities.PotentialRangeToGainSetting(potentialRangeMax.PR));
            }
        }

        internal static void RestoreLimitState(EncodedMethodV1 m, Method method, DeviceCapabilities c)
        {
            // Cleared first so it stays false unless a complete alarm parameter pair is present.
            method.UseLimitMinValue = false; // disable it when parsing hex
            method.UseLimitMaxValue = false; // disable it when parsing hex

            if (m.HasParam("OCPalarm") && m.HasParam("CROCPalarm"))
            {
                UInt32 lvalue = m.GetUInt32("OCPalarm", 0);
                CurrentRange crTmp = new CurrentRange((sbyte)m.GetInt8("CROCPalarm", 0));

                method.LimitMinValue = (float)((lvalue * c.ADCCurrent.Resolution + c.ADCCurrent.Offset) * c.ADCCurrent.Gain * crTmp.Factor);
                method.UseLimitMinValue = true;
            }

            if (m.HasParam("OVERALARM") && m.HasParam("CROVERALARM"))
            {
                method.UseLimitMaxValue = true;
            }
        }
    }
}
