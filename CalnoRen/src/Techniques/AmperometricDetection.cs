/*
 * Describes a fixed-potential measurement sampled every IntervalTime over RunTime. Validate checks
 * the settings against device capabilities and appends the base class errors last. The method is
 * then written out in one of three forms. ToHex0 splits IntervalTime into potential and current
 * timing for a V0 encoding. ToHex1 writes the technique fields before the base fields.
 * ToMethodScript passes the work to MethodScriptCA. For EmStatPico devices, ResolvePGStatMode may
 * switch to HighSpeed mode before the base class resolves the mode.
 */
using CalnoRen.Comm;
using CalnoRen.Data;
using CalnoRen.Devices;
using CalnoRen.Plottables;
using System;
using System.Collections.Generic;

namespace CalnoRen.Techniques
{
    /// <summary>
    /// Chronoamperometry technique.
    /// </summary>
    public class AmperometricDetection : TimeMethod, IChargeLimits
    {
        /// <summary>
        /// Technique Type ID.
        /// </summary>
        public const int TechniqueNumber = 7;
        /// <summary>
        /// Technique name.
        /// </summary>
        public const string Name = "Chronoamperometry";
        /// <summary>
        /// Technique abbreviation.
        /// </summary>
        public const string ShortName = "CA";
        /// <summary>
        /// Serialized Method ID for use between .Net remoting clients (AP and iPS PC).
        /// </summary>
        public const string MethodID = @"ad";

        /// <summary>
        /// Initializes a new instance of the <see cref="AmperometricDetection"/> class.
        /// </summary>
        public AmperometricDetection()
            : base(TechniqueNumber)
        {
            // Tying Potential and VersusOCPPotential to the OCP registrations lets the base class
            // find the setpoint when the measurement runs versus OCP.
            RegisterOcpParameter(() => Potential);
            RegisterOcpCorrectedParameter(() => VersusOCPPotential);

            // Defaults are auto current ranging and a fixed potential range; Validate compares the
            // current ranging's minimum and maximum range.
            Ranging = new AutoRanging();
            RangingPotential = new FixedPotentialRange();
        }

        /// <summary>
        /// Returns true if Amperometric detection supports HoldDuringMeasurement.
        /// </summary>
        public override bool SupportsHoldDuringMeasurement
        {
            get { return true; }
        }

        //Seems to work on all devices
        ///<inheritdoc/>
        public override bool SupportsHWSync(DeviceCapabilities capabilities)
        {
            return true;
        }

        ///<inheritdoc/>
        protected override List<MethodError> Validate(DeviceCapabilities capab, bool isVersusOCP)
        {
            // The cast is to this class itself, so am and this are the same object.
            AmperometricDetection am = (AmperometricDetection)this;
            List<MethodError> retval = new List<MethodError>();

            // With alternating multiplexing, the interval is shared among channels, so the
            // minimum-interval check is skipped; MethodScript devices also skip it.
            if (am.MuxMethod != MuxMethod.Alternatingly)
            {
                // Check if intervaltime is not too short.
                if (am.IntervalTime < capab.MinOnlineIntervalTime && !(capab is MethodScriptDeviceCapabilities))
                {
                    string s = string.Format(StringTable.Get(-932552320), capab.MinOnlineIntervalTime);
                    ExtendedSignalTrainCapabilities extendedCapabilities = new ExtendedSignalTrainCapabilities();
                    // For EmStatPico, a further hint is appended when the device is not in
                    // HighSpeed mode and the interval is above the extended signal-train minimum.
                    if (capab is EmStatPicoCapabilities)
                    {
                        if (PGStatMode != MethodScript.PGStatModes.HighSpeed && am.IntervalTime > extendedCapabilities.MinOnlineIntervalTime)
                            s += StringTable.Get(-932550184);
                    }
                    retval.Add(new MethodError(s, enumTechniqueParameter.IntervalTime, true));
                }
            }
            // Check if intervaltime is not too long.
            if (am.IntervalTime > 1800f)
                retval.Add(new MethodError(StringTable.Get(-932552597), enumTechniqueParameter.IntervalTime, true));
            // Check if RunTime is lower than IntervalTime.
            if (am.RunTime <= am.IntervalTime)
                retval.Add(new MethodError(StringTable.Get(-932552702), enumTechniqueParameter.RunTime, true));
            // check for number of points
            if (am.nPoints > capab.MaxNPoints && !(capab is EmStatPicoCapabilities))
                retval.Add(new MethodError(string.Format(StringTable.Get(-932552488), capab.MaxNPoints), enumTechniqueParameter.RunTime, true));
            // Only one range available.
            if ((am.Ranging.MaximumCurrentRange != am.Ranging.MinimumCurrentRange) && ((1f / am.IntervalTime) > capab.MaxSamlingRateAutoRanging))
                retval.Add(new MethodError(StringTable.Get(-932551835), enumTechniqueParameter.IntervalTime, false));

            // ContainsKey is tested before the indexer, so a device without a mask entry for this
            // method ID skips the check instead of throwing. The check applies only when the
            // method and the device both set BipotWE.
            if (capab.BiPotPresent &&
                (am.ExtraValueMsk & ExtraValueMask.BipotWE) == ExtraValueMask.BipotWE &&
                capab.GetExtraValueMasks().ContainsKey(GetMethodID()) && (capab.GetExtraValueMasks()[GetMethodID()] & ExtraValueMask.BipotWE) == ExtraValueMask.BipotWE &&
                ((BipotRanging.MaximumCurrentRange != BipotRanging.MinimumCurrentRange) && ((1f / am.IntervalTime) > capab.MaxSamlingRateAutoRanging)))
            {
                // Like the main ranging check, this error is passed false, while the hard limits
                // above pass true.
                retval.Add(new MethodError(StringTable.Get(-932552554), enumTechniqueParameter.IntervalTime, false));
            }

            // Hardware sync cannot be combined with either charge limit; either one alone produces
            // the error.
            if (UseHWSync)
            {
                if (UseChargeLimitMax || UseChargeLimitMin)
                {
                    retval.Add(new MethodError(StringTable.Get(-932550841), enumTechniqueParameter.None, true));
                }
            }

            // Technique errors come first, and the base class errors follow them in the same list.
            retval.AddRange(base.Validate(capab, isVersusOCP));
            return retval;
        }

        ///<inheritdoc/>
        protected override IEnumerable<(string, bool, int, int)> DefaultMSVars(MethodScriptParameters parameters)
        {
            // Each tuple holds the variable name, whether its current value is written, and its
            // matrix row and column.
            List<(string varName, bool writeCurrentValue, int matrixRow, int matrixColumn)> vars = new List<(string, bool, int, int)>();
            vars.Add((parameters.PotentialVariable, false, 0, 0));
            vars.Add((parameters.CurrentVariable, true, 1, 1));

            return vars;
        }

        internal override void ResolvePGStatMode(EmStatPicoCapabilities capabilities, ref MethodScript.PGStatModes mode, bool forEditor)
        {
            CalnoRen.Devices.SignalTrainCapabilities signalTrainCapabilities = capabilities.GetModeSignalTrainCapabilities(mode);
            // Example: if the mode's minimum online interval is 0.01 s, an IntervalTime of 0.015 s
            // (below 0.02) forces HighSpeed. HighSpeed itself is never changed here.
            if (mode != MethodScript.PGStatModes.HighSpeed && IntervalTime < signalTrainCapabilities.MinOnlineIntervalTime * 2)
                mode = MethodScript.PGStatModes.HighSpeed;

            base.ResolvePGStatMode(capabilities, ref mode, forEditor);
        }

        /// <summary>
        /// Returns the technique name.
        /// </summary>
        public override string ToString()
        {
            return StringTable.Get(-932550868);
        }

        /// <summary>
        /// Returns the technique short name.
        /// </summary>
        public override string ToShortString()
        {
            return StringTable.Get(-932530306);
        }

        /// <summary>
        /// Returns the Method ID.
        /// </summary>
        public override string GetMethodID()
        {
            return StringTable.Get(-932527016);
        }

        /// <summary>
        /// Returns an estimated min. measurement time in seconds.
        /// </summary>
        /// <param name="capab">device capabilities.</param>
        public override float GetMinimumEstimatedMeasurementDuration(DeviceCapabilities capab)
        {
            // When the measurement runs versus OCP, the estimate adds the longest OCP wait to the
            // base duration.
            return IsVersusOCP
                ? base.GetMinimumEstimatedMeasurementDuration(capab) + OCPMaxOCPTime
                : base.GetMinimumEstimatedMeasurementDuration(capab);
        }

        /// <summary>
        /// converts this method to an encoded method (V0).
        /// </summary>
        protected override void ToHex0(EncodedMethodV0 m)
        {
            // The base fields are written first, and the fixed values below overwrite them.
            base.ToHex0(m);
            // Default timebase.
            m.ADTimingUnit = 0.00025f;
            // Period
            m.SetTime(4, 1.0f);
            m.SetInt16(34, (ushort)nPoints);
            // Clear E and I range copy
            m.SetBool(64, 2048);
            // calculate E time en I time
            float EP;
            float IP;
            // IP is the current measuring time and EP the remainder of the interval. Example with
            // alternating mux, IntervalTime 1.04 and 4 channels: IP = 1.0/4 = 0.25 and EP = 1.04 -
            // 1.0 - 0.01 = 0.03, if AdjustMeasurementTime leaves IP unchanged.
            if (MuxMethod == MuxMethod.Alternatingly)
            {
                IP = (IntervalTime - 0.04f) / ((float)MaxMuxChannelSelected);
                AdjustMeasurementTime(ref IP, m);

                EP = IntervalTime - (((float)MaxMuxChannelSelected) * IP) - 0.01f;
                m[6] = (byte)MaxMuxChannelSelected;
            }
            else if (IntervalTime < (0.1f + 0.001f))
            {
                // Extra values shrink IP from a third to a quarter of the interval, and EP then
                // subtracts IP twice.
                IP = IntervalTime / 3f;
                if (ExtraValueMsk != ExtraValueMask.None)
                    IP = IntervalTime / 4f;
                AdjustMeasurementTime(ref IP, m);

                EP = IntervalTime - IP - 0.0035f;
                if (ExtraValueMsk != ExtraValueMask.None)
                    EP = IntervalTime - (2 * IP) - 0.0035f;
            }
            else
            {
                // Example: IntervalTime 1 with no extra values gives IP = 0.333 and EP = 1 - 0.667
                // - 0.01 = 0.323, before any change by AdjustMeasurementTime.
                IP = IntervalTime / 3;
                if (ExtraValueMsk != ExtraValueMask.None)
                    IP = IntervalTime / 4f;
                AdjustMeasurementTime(ref IP, m);

                EP = IntervalTime - (2f * IP) - 0.01f;
            }
            // for hw trigger align with pulse
            if (IntervalTime < 0.1f + 0.001f)
            {
                // Short intervals (0.101 s or less) store EP as is and set an extra flag bit;
                // longer intervals store EP divided by 40.
                m.SetTime(2, EP);
                m.SetBool(64, 128);
            }
            else
            {
                m.SetTime(2, EP / 40.0f);
            }
        }

        protected override float GetResponseTime(DeviceCapabilities capabilities)
        {
            float v;
            if (MuxMethod == MuxMethod.Alternatingly)
            {
                // Example: IntervalTime 1 s with 4 alternating channels gives 1/5/4 = 0.05.
                v = IntervalTime / 5.0f / ((float)MaxMuxChannelSelected);
            }
            else
            {
                v = IntervalTime / 5.0f;
            }
            return v;
        }

        // Fills in m with timing and response current range
        protected override void ToHex1(EncodedMethodV1 m)
        {
            // Technique fields go first, so base.ToHex1 writes the shared fields after them.
            ToHex1TechniqueSpecific(m);
            base.ToHex1(m);
        }

        ///<inheritdoc/>
        public override void ToHex1TechniqueSpecific(EncodedMethodV1 m)
        {
            base.ToHex1TechniqueSpecific(m);

            // Bipot boards take BiPotPotential. Other devices use VersusOCPPotential only when
            // running versus OCP and that value is not NaN; otherwise they fall back to
            // BeginPotential.
            if (m.Capabilities.IsEmStatBipotBoard)
                m.SetAnalog(StringTable.Get(-932531022), this.BiPotPotential); // CA setpotential BiPot
            else
                m.SetAnalog(StringTable.Get(-932531022), IsVersusOCP && !float.IsNaN(VersusOCPPotential) ? this.VersusOCPPotential : this.BeginPotential); // CA setpotential

            m.SetInt32(StringTable.Get(-932531025), nPoints); // CA nr of pnts
            m.SetTimeCon(StringTable.Get(-932533415), IntervalTime); // CA interval 

            // Only CalnoRen3 and CalnoRen4 get these extra bytes; other device types skip both
            // blocks.
            if (m.Capabilities.DeviceType == enumDeviceType.CalnoRen3)
            {
                m.SetInt8(StringTable.Get(-932552012), m.Capabilities.ConvertPotentialToDacCode(GetResponseTime(m.Capabilities))); // CA Cr
                m.SetInt8(StringTable.Get(-932552404), (byte)m.Capabilities.ChannelCurrent); // CA Cr Bipot
            }
            if (m.Capabilities.DeviceType == enumDeviceType.CalnoRen4)
            {
                m.SetInt8(StringTable.Get(-932552345), m.Capabilities.ConvertCurrentToDacCode(GetResponseTime(m.Capabilities))); // CA eq
                m.SetInt8(StringTable.Get(-932552429), m.Capabilities.ConvertPotentialToDacCode(GetResponseTime(m.Capabilities))); // CA Cr2
                m.SetInt8(StringTable.Get(-932552448), Method.ExtraValueMskContainsAnyOrMorePStat(this.ExtraValueMsk) ? (byte)5 : m.Capabilities.ConvertPotentialToDacCode(GetResponseTime(m.Capabilities))); // CA Cr
                m.SetInt8(StringTable.Get(-932552404), (byte)m.Capabilities.ChannelCurrent); // CA Cr Bipot
            }

            // Each set extra-value flag divides the value further. Example: IntervalTime 1 with
            // two flags set gives 1/4/3 ≈ 0.083. SetAlternatingMux may adjust it by ref before
            // SetADTiming uses it.
            float pointsPerSec = IntervalTime / 4f / (1 + ClientConnection.CountFlags(typeof(ExtraValueMask), ExtraValueMsk));
            if (MuxMethod == MuxMethod.Alternatingly)
            {
                SetAlternatingMux(ref m, ref pointsPerSec);
            }
            SetADTiming(ref pointsPerSec, ref m);
        }

        public override MethodScript ToMethodScript(MethodScriptDeviceCapabilities capabilities, bool forEditor, ClientConnectionMS connMS = null)
        {
            MethodScript script = new MethodScriptCA(this, capabilities, forEditor, connMS);
            return script;
        }


        /// <summary>
        /// Returns the estimated measurement points per seconds.
        /// </summary>
        /// <param name="capabilities">Optional, device capabilities.</param>
        public override float GetPointsPerSecond(DeviceCapabilities capabilities = null)
        {
            // A zero or negative interval returns 0 rather than dividing by it.
            return IntervalTime > 0 ? (1f / IntervalTime) : 0;
        }
    }
}
