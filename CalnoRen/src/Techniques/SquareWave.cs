using System;
using System.Collections.Generic;
using System.ComponentModel;
using CalnoRen.Comm;
using System.IO;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Linq;
using System.Runtime.CompilerServices;
using CalnoRen.Devices;

namespace CalnoRen.Techniques
{
    /// <summary>
    /// Class handling Square Wave Voltammetry
    /// </summary>
    public class SquareWave : PotentialMethod
    {
        /// <summary>
        /// The technique number.
        /// </summary>
        public const int TechniqueNumber = 2;
        /// <summary>
        /// The name.
        /// </summary>
        public const string Name = "Square Wave Voltammetry";
        /// <summary>
        /// The short name.
        /// </summary>
        public const string ShortName = "SWV";
        /// <summary>
        /// Identifier for method file
        /// </summary>
        public const string MethodID = "swv";

        /// <summary>
        /// Initializes a new instance of the <see cref="SquareWave"/> class.
        /// </summary>
        public SquareWave() : base(TechniqueNumber)
        {
            Ranging = new AutoRanging();
            RangingPotential = new FixedPotentialRange();
            RegisterOcpParameter(() => BeginPotential);
            RegisterOcpCorrectedParameter(() => VersusOCPBeginPotential);
            RegisterOcpParameter(() => EndPotential);
            RegisterOcpCorrectedParameter(() => VersusOCPEndPotential);
        }

        /// <summary>
        /// Gets the minimum estimated duration of the measurement.
        /// </summary>
        /// <param name="capab"></param>
        public override float GetMinimumEstimatedMeasurementDuration(DeviceCapabilities capab)
        {
            if (StepPotential > 0f && Frequency > 0f)
            {
                return (float)PretreatmentDuration + GetRealNPoints(capab) / Frequency;
            }
            return 0f;
        }

        /// <summary>
        /// Gets or sets the amplitude.
        /// </summary>
        /// <value>The amplitude.</value>
        [Description("Amplitude")]
        public float PulseAmplitude
        {
            get
            {
                return pulseAmplitude;
            }
            set
            {
                SetField(ref pulseAmplitude, value, () => PulseAmplitude);
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        float pulseAmplitude = 0.1f;

        /// <summary>
        /// Gets or sets the frequency.
        /// </summary>
        /// <value>The frequency.</value>
        [ScriptOverridable("Frequency", "Hz")]
        public float Frequency
        {
            get
            {
                return frequency;
            }
            set
            {
                SetField(ref frequency, value, () => Frequency);
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        float frequency = 20f;

        /// <summary>
        /// Gets or sets a value indicating whether [measure i forward reverse].
        /// </summary>
        /// <value><c>true</c> if [measure i forward reverse]; otherwise, <c>false</c>.</value>
        public bool MeasureIForwardReverse
        {
            get { return (ExtraValueMsk & (ExtraValueMask.IForwardReverse)) == ExtraValueMask.IForwardReverse; }
            set
            {
                SetField(ref measureIForwardReverse, value, () => MeasureIForwardReverse);

                if (value) ExtraValueMsk |= ExtraValueMask.IForwardReverse;
                else ExtraValueMsk &= ~ExtraValueMask.IForwardReverse;
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        bool measureIForwardReverse;

        /// <summary>
        /// gets interval time [s] of technique
        /// </summary>
        /// <param name="capab"></param>
        public override float GetIntervalTime(DeviceCapabilities capab)
        {
            float it = 1.0f / (capab is MethodScriptDeviceCapabilities ? (float)MethodScript.ConvertToMethodSCRIPTPrecision(Frequency) : Frequency);
            return it;
        }

        /// <summary>
        /// Validate properties expressed as strings
        /// </summary>
        /// <param name="capab"></param>
        /// <param name="isVersusOCP"></param>
        protected override List<MethodError> Validate(DeviceCapabilities capab, bool isVersusOCP)
        {
            List<MethodError> errorlist = new List<MethodError>();

            //Frequency
            double maxFrequency = 0.5 / capab.MinOnlineIntervalTime;

            if (Frequency > maxFrequency)
            {
                string message = string.Format("Measured frequency >{0:f0} Hz, possible loss of phase accuracy above this", maxFrequency);
                ExtendedSignalTrainCapabilities highSpeedMode = new ExtendedSignalTrainCapabilities();
                if (capab is EmStatPicoCapabilities && PGStatMode != MethodScript.PGStatModes.HighSpeed && Frequency < 0.5 / highSpeedMode.MinOnlineIntervalTime)
                {
                    message += " Higher frequencies are supported in high speed mode.";
                }
                errorlist.Add(new MethodError(message, enumTechniqueParameter.Frequency, true));
            }
            float MinimumCellTime = 1.0f / capab.MinimumPulseTimeScanMethod / 3.3333333f;
            if (Frequency < MinimumCellTime)
            {
                errorlist.Add(new MethodError("Minimum frequency is " + MinimumCellTime + " Hz if Ecell ON.", enumTechniqueParameter.Frequency, true));
            }
            if (GetRealNPoints(capab) > capab.MaxNPoints)
            {
                errorlist.Add(new MethodError("Maximum amount of measured points is " + capab.MaxNPoints.ToString() + " for SWV.", enumTechniqueParameter.None, true));
            }
            // Minimum amplitude 2 * Resolution E = 2 * 50 uV (ignore gain)
            if (PulseAmplitude < 9.99E-5)
                errorlist.Add(new MethodError("Minimum amplitude is 0.1 mV. This is twice the potential step resolution because each square-wave is generated in two halves.", enumTechniqueParameter.PulseAmplitude, true));
            // Only halfway max potential because each square-wave is generated in two halves.
            if (PulseAmplitude > 0.25) errorlist.Add(new MethodError("Maximum amplitude is 250 mV. This is half the potential range, because each square-wave is generated in two halves.", enumTechniqueParameter.PulseAmplitude, true));

            float beginpot = IsVersusOCP && OCPUseIndexedPar(0) && !float.IsNaN(VersusOCPBeginPotential) ? VersusOCPBeginPotential : BeginPotential;
            float endpot = IsVersusOCP && OCPUseIndexedPar(1) && !float.IsNaN(VersusOCPEndPotential) ? VersusOCPEndPotential : EndPotential;
            if (beginpot < endpot && endpot + PulseAmplitude > capab.MaxPotential)
                errorlist.Add(new MethodError($"E_begin or E_end + E_amplitude is above instrument range ({capab.MaxPotential} V)", enumTechniqueParameter.None, true));
            else if (beginpot > endpot && endpot - PulseAmplitude < capab.MinPotential)
                errorlist.Add(new MethodError($"Ebegin or Eend - Eamplitude is below instrument range ({capab.MinPotential} V)", enumTechniqueParameter.None, true));

            errorlist.AddRange(base.Validate(capab, isVersusOCP));

            // call this after the rest has been validated
            if (Ranging.MaximumCurrentRange != Ranging.MinimumCurrentRange && Frequency > Math.Min(capab.MaxSamlingRateAutoRanging / 2, 100))
            {
                errorlist.Add(new MethodError("SWV measurements can be incorrect when using multiple current ranges.", enumTechniqueParameter.Frequency, false));
            }

            if (capab.BiPotPresent
                && (ExtraValueMsk & ExtraValueMask.BipotWE) == ExtraValueMask.BipotWE
                && capab.GetExtraValueMasks().ContainsKey(GetMethodID())
                && (capab.GetExtraValueMasks()[GetMethodID()] & ExtraValueMask.BipotWE) == ExtraValueMask.BipotWE
                && BipotRanging.MaximumCurrentRange != BipotRanging.MinimumCurrentRange
                && Frequency > Math.Min(capab.MaxSamlingRateAutoRanging / 2, 100))
            {
                errorlist.Add(new MethodError("SWV measurements can be incorrect when using multiple current ranges.", enumTechniqueParameter.IntervalTime, false));
            }

            if ((ExtraValueMsk & ExtraValueMask.BipotWE) == ExtraValueMask.BipotWE && BipotModePS == CalnoRen.Method.EnumCalnoRenBipotMode.constant)
                errorlist.Add(new MethodError(ToString() + " with constant bipot potential is disabled due to buggy OS." +
                                              " Use another o/s version or a different method or set the bipot mode to scan.", enumTechniqueParameter.BipotPotential, true));

            return errorlist;
        }

        internal override void ResolvePGStatMode(EmStatPicoCapabilities capab, ref MethodScript.PGStatModes PGStatMode, bool forEditor)
        {
            SignalTrainCapabilities mode = capab.GetModeSignalTrainCapabilities(PGStatMode);

            if (capab != null && PGStatMode != MethodScript.PGStatModes.HighSpeed && Frequency > (0.5 / mode.MinOnlineIntervalTime))
            {
                PGStatMode = MethodScript.PGStatModes.HighSpeed;
            }

            base.ResolvePGStatMode(capab, ref PGStatMode, forEditor);
        }
        protected override List<System.Linq.Expressions.Expression<Func<float>>> GetPotentialRangeParameters(bool isVersusOCPStep)
        {
            var basePars = GetBasePotentialRangeParameters(isVersusOCPStep);
            var beginpot = IsVersusOCP && OCPUseIndexedPar(0) && !float.IsNaN(VersusOCPBeginPotential) ? VersusOCPBeginPotential : BeginPotential;
            var endpot = IsVersusOCP && OCPUseIndexedPar(1) && !float.IsNaN(VersusOCPEndPotential) ? VersusOCPEndPotential : EndPotential;
            if (beginpot < endpot)
            {
                if (OCPUsePar(() => BeginPotential) && !float.IsNaN(VersusOCPBeginPotential)) { basePars.Add(() => VersusOCPBeginPotential - PulseAmplitude); }
                else { basePars.Add(() => BeginPotential - PulseAmplitude); };
                if (OCPUsePar(() => EndPotential) && !float.IsNaN(VersusOCPEndPotential)) { basePars.Add(() => VersusOCPEndPotential + PulseAmplitude); }
                else { basePars.Add(() => EndPotential + PulseAmplitude); }
            }
            else
            {
                if (OCPUsePar(() => BeginPotential) && !float.IsNaN(VersusOCPBeginPotential)) { basePars.Add(() => VersusOCPBeginPotential + PulseAmplitude); }
                else { basePars.Add(() => BeginPotential + PulseAmplitude); };
                if (OCPUsePar(() => EndPotential) && !float.IsNaN(VersusOCPEndPotential)) { basePars.Add(() => VersusOCPEndPotential - PulseAmplitude); }
                else { basePars.Add(() => EndPotential - PulseAmplitude); }
            }
            return basePars;
        }

        protected override void GetTechniqueOffsetBounds(out float min, out float max)
        {
            float beginpot = (IsVersusOCP && OCPUseIndexedPar(0) && !float.IsNaN(VersusOCPBeginPotential)) ? VersusOCPBeginPotential : BeginPotential;
            float endpot = (IsVersusOCP && OCPUseIndexedPar(1) && !float.IsNaN(VersusOCPEndPotential)) ? VersusOCPEndPotential : EndPotential;
            if (beginpot < endpot)
            {
                min = beginpot - PulseAmplitude;
                max = endpot + PulseAmplitude;
            }
            else
            {
                min = endpot - PulseAmplitude;
                max = beginpot + PulseAmplitude;
            }
        }

        protected override IEnumerable<(string, bool, int, int)> DefaultMSVars(MethodScriptParameters parameters)
        {
            var vars = new List<(string, bool, int, int)>
            {
                (parameters.PotentialVariable, false, 0, 0),
                (parameters.CurrentVariable, true, 1, 2),
                (parameters.ForwardCurrentVariable, MeasureIForwardReverse, 2, 1),
                (parameters.ReverseCurrentVariable, false, 3, 0),
            };
            return vars;
        }

        protected override float GetSampleProcessingWindow()
        {
            return 0.75F / (Frequency * 2F);
        }

        protected override float ConvertedMaxSamplingRate(float originalRate)
        {
            return originalRate / 2;
        }

        /// <summary>
        /// Gets the maximum data rate or bandwidth error message.
        /// </summary>
        /// <value>The maximum data rate or bandwidth error message.</value>
        protected override string MSMaxDataRateOrBandwidthErrorMessage
        {
            get
            {
                return ToString() + " may give incorrect results because of the current bandwidth or scan rate. Adjust the 'Bandwidth' or 'Max. scan rate' values. " +
#if MOBILE
                    Environment.NewLine +
#endif
                    "Measurement will continue anyway.";
            }
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String" /> that represents this instance.</returns>
        public override string ToString()
        {
            return "Square Wave Voltammetry (E)";
        }

        /// <summary>
        /// Short string.
        /// </summary>
        /// <returns></returns>
        public override string ToShortString()
        {
            return "SWV";
        }

        /// <summary>
        /// Gets the method ID.
        /// </summary>
        /// <returns></returns>
        public override string GetMethodID()
        {
            return MethodID;
        }

        /// <summary>
        /// Determines whether the capabilitites support hw sync
        /// </summary>
        /// <param name="capabilities"></param>
        /// <returns></returns>
        public override bool SupportsHWSync(DeviceCapabilities capabilities)
        {
            return true;
        }

        protected override void ToHex0(EncodedMethodV0 m)
        {
            //fix remote backwards compatiblity issue, if somehow reverse is selected in SWV
            bool turn_off_reverse = ExtraValueMsk == ExtraValueMask.Reverse;
            if (turn_off_reverse) ExtraValueMsk = ExtraValueMask.None;

            base.ToHex0(m);

            var tperiod = this.Frequency > 0 ? 1 / this.Frequency : 0;
            var tqperiod = tperiod / 4;

            var begin = IsVersusOCP && OCPUseIndexedPar(0) && !float.IsNaN(VersusOCPBeginPotential) ? VersusOCPBeginPotential : BeginPotential;
            var end = IsVersusOCP && OCPUseIndexedPar(1) && !float.IsNaN(VersusOCPEndPotential) ? VersusOCPEndPotential : EndPotential;

            m.SetAnalogDiff(StatPar.SWV_PotAmplitude, 2 * PulseAmplitude * Math.Sign(end - begin));

            AdjustMeasurementTime(ref tqperiod, m);

            // Calculate time intervals
            float t1, t2;

            t1 = tperiod / 2 - tqperiod; // Time interval 1
            t2 = t1; // Time interval 2

            // Set timings
            m.SetInt16(StatPar.MaxNrOfPoints, (ushort)this.nPoints);

            bool fDirectETimingMode = t1 > 0.01;

            if (fDirectETimingMode)
            {
                m.SetBool(StatPar.DirectETimingMode, true);
            }
            else
            {
                t2 -= 0.0002f;
            }

            // Add dead time for each current range change to value in non 100% mode
            if (this.Ranging.MaximumCurrentRange != this.Ranging.MinimumCurrentRange)
            {
                t1 = t1 - 0.0013f;
                t2 = t2 + 0.0013f;
            }

            m.SetTime(StatPar.SWV_PulseTime, t2);
            m.SetTime(StatPar.SWV_PulseTimeP, t1);

            float ePrePulsePotential = (end > begin)
                                     ? 0.0002f
                                     : -0.0002f;
            m.SetAnalogDiff(StatPar.FinalPotential,
                (StepPotential + ePrePulsePotential) * Math.Sign(end - begin));
        }

        protected override float GetResponseTime(CalnoRen.Devices.DeviceCapabilities capabilities)
        {
            var responseTime = capabilities is CalnoRen3Capabilities ? Frequency > 0 ? (0.5F / Frequency / 20F) : 0F
                                                                     : Frequency > 0 ? (0.5F / Frequency / 07F) : 0F;
            return responseTime;
        }

        /// <summary>
        /// Puts the measurement into MethodScript binary format
        /// </summary>
        protected override void ToHex1(EncodedMethodV1 m)
        {
            ToHex1TechniqueSpecific(m);

            base.ToHex1(m);

            if (MeasureIForwardReverse)
            {
                if (m.Capabilities.SupportsMultipleExtraValues)
                {
                    m.SetUInt32(StatPar.ExtraValueMask, (uint)ExtraValueMsk);
                }
                else
                {
                    // older calnoren (CalnoRen4 and EmStat Pico) so don't measure the reverse current.
                    m.SetInt8(StatPar.ExtraValueMask, 0);
                    m.options |= EncodedMethodV1.StatusOptionMeasureForward;
                }
            }

            float begin = IsVersusOCP && OCPUseIndexedPar(0) && !float.IsNaN(VersusOCPBeginPotential) ? VersusOCPBeginPotential : BeginPotential;
            float end = IsVersusOCP && OCPUseIndexedPar(1) && !float.IsNaN(VersusOCPEndPotential) ? VersusOCPEndPotential : EndPotential;

            if (m.Capabilities.IsEmStatBipotBoard)
            {
                m.SetAnalog(StatPar.InitialPotential, BiPotPotential);
            }
            else
            {
                m.SetAnalog(StatPar.InitialPotential, begin);
            }

            m.SetAnalogDiff(StatPar.FinalPotential, StepPotential * Math.Sign(end - begin));
            m.SetAnalogDiff(StatPar.SWV_PotAmplitude, PulseAmplitude * Math.Sign(end - begin));

            m.SetInt32(StatPar.Nr_of_If_Samp, GetRealNPoints(m.Capabilities) + 1); //+1 last point

            m.SetTimeCon(StatPar.SWV_Time, this.Frequency > 0 ? 1 / this.Frequency : 0);

            // calculate AD conversion time using 1 / (6 * frequency)
            var AD_tperiod = this.Frequency > 0 ? 1 / (6 * this.Frequency) : 0;
            SetADTiming(ref AD_tperiod, ref m);

            if (m.Capabilities is CalnoRen3Capabilities)
            {
                m.SetTimeCon(StatPar.Ton, (this.Frequency > 0 ? (0.5F / Frequency - AD_tperiod - 0.00012f) : 0)); // On - time SWV
                m.SetInt8(StatPar.U_RespTime, m.Capabilities.ConvertPotentialToDacCode(GetResponseTime(m.Capabilities)));
                m.SetInt8(StatPar.SWV_PulseMeasDelay, (byte)m.Capabilities.ChannelCurrent);
            }
            else if (m.Capabilities.DeviceType == CalnoRen.Comm.enumDeviceType.CalnoRen4)
            {
                m.SetTimeCon(StatPar.Ton, (this.Frequency > 0 ? (0.5F / Frequency - AD_tperiod - 0.00012f) : 0)); // On - time SWV
                m.SetInt8(StatPar.LowSpeedResponseTime, m.Capabilities.ConvertPotentialToDacCode(GetResponseTime(m.Capabilities)));
                m.SetInt8(StatPar.HighSpeedResponseTime, m.Capabilities.ConvertPotentialToDacCode(GetResponseTime(m.Capabilities)));
                m.SetInt8(StatPar.HighSpeedResponseTimePoly, m.Capabilities.ConvertCurrentToDacCode(GetResponseTime(m.Capabilities)));
                m.SetInt8(StatPar.SWV_PulseMeasDelay, (byte)m.Capabilities.ChannelCurrent);
            }
            else
            {
                //scale for EmStat 28 bit firmware
                double onTime = (0.5F / Frequency - AD_tperiod) / 1.52e-5;
                m.SetInt16(StatPar.Ton, onTime >= 65535d ? (ushort)65535 : onTime <= 0d ? (ushort)0 : Convert.ToUInt16(onTime)); // On - time SWV
            }
        }

        /// <summary>
        /// Gets the script that execute the technique.
        /// </summary>
        /// <param name="capabilities"></param>
        /// <param name="forEditor"></param>
        /// <param name="connMS"></param>
        /// <returns></returns>
        public override MethodScript ToMethodScript(MethodScriptDeviceCapabilities capabilities, bool forEditor, ClientConnectionMS connMS = null)
        {
            return new MethodScriptSWV(this, capabilities, forEditor, connMS);
        }

        /// <summary>
        /// Receives the measurement.
        /// </summary>
        /// <param name="c">The c.</param>
        /// <param name="muxChannel"></param>
        /// <param name="measType"></param>
        /// <param name="measBuff"></param>
        /// <returns>A </returns>
        public override ActiveMeasurement ReceiveMeasurementMS(ClientConnection c, int muxChannel, MeasType measType, CalnoRen.Comm.Buffer measBuff = null)
        {
            return new SWVMeasMS(c, this, muxChannel, measType, measBuff);
        }

        /// <summary>
        /// Receives the measurement asynchronously.
        /// </summary>
        /// <param name="c">The connection.</param>
        /// <param name="muxChannel"></param>
        /// <param name="measType"></param>
        /// <param name="measBuff"></param>
        /// <param name="taskBarrier"></param>
        /// <returns>
        /// task
        /// </returns>
        public override async Task<ActiveMeasurement> ReceiveMeasurementMSAsync(ClientConnection c, int muxChannel, MeasType measType, CalnoRen.Comm.Buffer measBuff = null, TaskBarrier taskBarrier = null)
        {
            var meas = new SWVMeasMS(c, this, muxChannel, measType, measBuff, taskBarrier);
            await meas.RunMeasurementTaskAsync();
            return meas;
        }

        /// <summary>
        /// Points per second.
        /// </summary>
        /// <returns></returns>
        public override float GetPointsPerSecond(DeviceCapabilities capabilities = null)
        {
            float pps = Convert.ToInt32(Math.Round(Frequency));

            return pps;
        }

        /// <summary>
        /// Serializes to text.
        /// </summary>
        /// <param name="tw">The tw.</param>
        public override void Serialize(TextWriter tw)
        {
            base.Serialize(tw);
            ValueTextHelper.WriteTagged(tw, ToString() + " parameters");

            ValueTextHelper.WriteNamedFloat(tw, Method.PAR_FREQUENCY, Frequency);
            ValueTextHelper.WriteNamedFloat(tw, Method.PAR_PULSEAMPLITUDE, PulseAmplitude);
            ValueTextHelper.WriteNamedBool(tw, Method.PAR_MEASUREI_FORWARD_REVERSE, MeasureIForwardReverse);
        }


        /// <summary>
        /// Deserializes from text.
        /// </summary>
        /// <param name="contents">The contents.</param>
        public override void Deserialize(string contents)
        {
            base.Deserialize(contents);

            string fName = string.Empty, sValue = string.Empty;

            StringReader s = new StringReader(contents);

            while (s.Peek() > -1)
            {
                string line = s.ReadLine();

                ValueTextHelper.SplitKeyValue(line, ref fName, ref sValue);

                switch (fName)
                {
                    case Method.PAR_FREQUENCY:
                        Frequency = ValueTextHelper.ParseFloat(sValue);
                        break;
                    case Method.PAR_PULSEAMPLITUDE:
                        PulseAmplitude = ValueTextHelper.ParseFloat(sValue);
                        break;
                    case Method.PAR_MEASUREI_FORWARD_REVERSE:
                        MeasureIForwardReverse = ValueTextHelper.ParseBool(sValue);
                        break;
                    default:
                        continue;
                }
            } // End reading file
        }

        /// <summary>
        /// gets default bandwidth for technique
        /// </summary>
        /// <returns></returns>
        protected override float DefaultBandwidth
        {
            get
            {
                float deltaE = 1.0f, tOn = 16.0f;
                return ConvertRiseTimeToBandwidth(deltaE / (tOn * Frequency));
            }
        }
    }
}
