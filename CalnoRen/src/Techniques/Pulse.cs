/*
 * Abstract base for pulse-style potential scans that adds a pulse height, a pulse duration and a
 * scan rate to the inherited potential-method parameters. Validate checks these values against the
 * device capabilities and then appends the base checks. ResolvePGStatMode may switch an EmStat
 * Pico to HighSpeed mode before the base resolves the mode. ToHex0 encodes the step, pulse and
 * measuring time into the version 0 method format. Serialize and Deserialize round-trip the three
 * values as named text entries, with the scan rate stored under the BaseResources.ParPulseRepeat
 * key.
 */
using Newtonsoft.Json;
using CalnoRen.Comm;
using CalnoRen.Data;
using CalnoRen.Devices;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace CalnoRen.Techniques
{
    public abstract class Pulse : PotentialMethod
    {

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float m_sweeprate = 0.1F;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float m_pulsepotential = 0.2F;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float m_pulsetime = 0.02F;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string TooShortForPGstatOrOutOfRange = "The Scanrate seems to be too fast for the PGStat, and it is out of range. (Pulse time is too short compared to step height).";

        /// <summary>
        /// Derived techniques pass in their technique number, and each starts with automatic
        /// current ranging and a fixed potential range.
        /// </summary>
        public Pulse(int t) : base(t)
        {
            base.Ranging = new AutoRanging();
            base.RangingPotential = new FixedPotentialRange();
        }

        /// <summary>
        /// Together with StepPotential this fixes the step period, StepPotential / Scanrate, which
        /// both Validate and GetSampleProcessingWindow rely on.
        /// </summary>
        [ScriptOverridable("Scanrate", "V/s")]
        public float Scanrate
        {
            get { return m_sweeprate; }
            set { 
                SetField(ref m_sweeprate, value, () => Scanrate); 
            }
        }
        [ScriptOverridable("PulsePotential", "V")]
        public float PulsePotential
        {
            get { return m_pulsepotential; }
            set {
                SetField(ref m_pulsepotential, value, () => PulsePotential);
            }
        }
        [ScriptOverridable("PulseTime", "s")]
        public float PulseTime
        {
            get { return m_pulsetime; }
            set
            {
                SetField(ref m_pulsetime, value, () => PulseTime);
            }
        }

        public override bool SupportsHWSync(DeviceCapabilities capabilities)
        {
            return true;
        }

        protected override List<MethodError> Validate(DeviceCapabilities capab, bool isVersusOCP)
        {
            List<MethodError> errors = new List<MethodError>();

            if (capab is CalnoRen.Devices.EmstatCapabilities)
            {
                // EmStat devices use a fixed lower bound of 0.00499 s instead of the capability's
                // MinOnlineIntervalTime.
                if(PulseTime < 0.00499)
                {
                    errors.Add(new MethodError("Pulse time is too short.", enumTechniqueParameter.PulseTime, true));
                }
            }
            else
            {
                if (PulseTime < capab.MinOnlineIntervalTime)
                {
                    string msg = "The shortest pulse time available is " + capab.MinOnlineIntervalTime.ToString("#.##") + " s" + ".";
                    // On an EmStat Pico outside HighSpeed mode, the Pico warning is appended when
                    // the pulse time is still above the extended signal train minimum.
                    // ResolvePGStatMode switches such methods to HighSpeed when the pulse is
                    // shorter than the current mode allows.
                    if(capab is EmStatPicoCapabilities && PGStatMode != MethodScript.PGStatModes.HighSpeed && PulseTime > new ExtendedSignalTrainCapabilities().MinOnlineIntervalTime)
                    {
                        msg += EmStatPico.PulseWarningMsg;
                    }
                    errors.Add(new MethodError(msg, enumTechniqueParameter.PulseTime, true));
                }
            }

            // The upper bound comes from capab.MinimumPulseTimeScanMethod.
            if (PulseTime > capab.MinimumPulseTimeScanMethod)
            {
                errors.Add(new MethodError(string.Format("Pulse time too long, current limit is {0}.", capab.MinimumPulseTimeScanMethod), enumTechniqueParameter.PulseTime, true));
            }

            if (PulsePotential > capab.MaxPotential)
            {
                errors.Add(new MethodError(string.Format("The maximum applied potential is {0} V.", capab.MaxPotential), enumTechniqueParameter.PulsePotential, true));
            }

            if (PulsePotential < capab.MinPotential)
            {
                errors.Add(new MethodError(string.Format("The minimum applied potential is {0} V", capab.MinPotential), enumTechniqueParameter.PulsePotential, true));
            }

            // The step period StepPotential / Scanrate must be at least about 1.9998 pulse times.
            // Example: StepPotential 0.01 V and PulseTime 0.02 s give a limit of 0.01 / 1.9998 /
            // 0.02 ≈ 0.25 V/s, so the default 0.1 V/s passes. The else branch runs only when this
            // check passes, and only for devices that are not MethodScript devices.
            if (Scanrate > (StepPotential / 1.9998 / PulseTime))
            {
                errors.Add(new MethodError(string.Format("Scanrate should be lower than {0} V/s.",  Math.Round((StepPotential / 1.9998 / PulseTime), 4)), enumTechniqueParameter.None, true));
            }
            else if (!(capab is MethodScriptDeviceCapabilities) && Scanrate > 200.1 * StepPotential)
            {
                // Here the step period must be at least 1/200.1 s. With StepPotential 0.01 V the
                // limit is 2.001 V/s.
                errors.Add(new MethodError("Scanrate should be lower than " + Math.Round(200.1 * StepPotential, 4) + " V/s.", enumTechniqueParameter.None, true));
            }

            if (GetRealNPoints(capab) > capab.MaxNPoints)
            {
                errors.Add(new MethodError(string.Format("At this step potential only {0} of the data can be returned on each step.", capab.MaxNPoints), enumTechniqueParameter.None, true));
            }

            // srate is the step period in seconds, so any step longer than 5 s is rejected. For
            // example, 0.01 V at 0.001 V/s gives 10 s.
            double srate = StepPotential / Scanrate;
            if (srate > 5)
            {
                errors.Add(new MethodError("The data sampling rate exceeds the DAC input rate.", enumTechniqueParameter.Scanrate, true));
            }

            //Check basic errors
            errors.AddRange(base.Validate(capab, isVersusOCP));

            return errors;
        }

        internal override void ResolvePGStatMode(EmStatPicoCapabilities cap, ref MethodScript.PGStatModes PGStatMode, bool ignoreAutoMode)
        {
            // The capabilities of the currently selected mode give the minimum interval that the
            // pulse must meet.
            var modecap = cap.GetModeSignalTrainCapabilities(PGStatMode);

            if (PGStatMode != MethodScript.PGStatModes.HighSpeed && PulseTime < modecap.MinOnlineIntervalTime)
            {
                PGStatMode = MethodScript.PGStatModes.HighSpeed;
            }

            // The base runs after the possible switch, so it sees HighSpeed mode when that was
            // chosen here.
            base.ResolvePGStatMode(cap, ref PGStatMode, ignoreAutoMode);
        }

        protected override IEnumerable<(string, bool, int, int)> DefaultMSVars(MethodScriptParameters parameters)
        {
            // Entry 0 is the potential variable at array parameter 0, and entry 1 is the current
            // variable (flag true) at array parameter 1.
            var list = new List<(string variable, bool isI, int StartArrayPar, int EndArrayPar)>();

            //Set potential var
            list.Add((parameters.PotentialVariable, false, 0, 0));

            //Set current var
            list.Add((parameters.CurrentVariable, true, 1, 1));
            return list;
        }


        protected override float GetSampleProcessingWindow()
        {
            // Three quarters of the time left in each step after the pulse. Example: StepPotential
            // 0.01 V at 0.1 V/s gives a 0.1 s step; subtracting PulseTime 0.02 s leaves 0.08 s, so
            // the window is 0.06 s.
            return 0.75f * (StepPotential / Scanrate - PulseTime);
        }

        /// <summary>
        /// Reports half of the maximum sampling rate passed in.
        /// </summary>
        protected override float ConvertedMaxSamplingRate(float originalRate) => originalRate / 2;

        protected override string MSMaxDataRateOrBandwidthErrorMessage => TooShortForPGstatOrOutOfRange;

        public override string ToString()
        {
            return "Schroedinger's Meth.";
        }
        public override string ToShortString()
        {
            return BaseResources.AwaiterTechName;
        }
        protected override void ToHex0(EncodedMethodV0 m)
        {
            base.ToHex0(m);
            // A quarter of the pulse is the measuring time. AdjustMeasurementTime can change it,
            // and slot 4 receives the pulse time minus that adjusted value.
            float points = PulseTime / 4;
            AdjustMeasurementTime(ref points, m);
            // When measuring versus OCP with the indexed parameter enabled, a non-NaN OCP-relative
            // begin or end replaces the absolute value.
            float begin = IsVersusOCP && OCPUseIndexedPar(0) && !float.IsNaN(VersusOCPBeginPotential) ? VersusOCPBeginPotential : BeginPotential;
            float end = IsVersusOCP && OCPUseIndexedPar(1) && !float.IsNaN(VersusOCPEndPotential) ? VersusOCPEndPotential : EndPotential;
            float extra;
            // The 0.2 mV extra follows the scan direction before the sign is applied. With
            // StepPotential 0.01 V, scanning up writes 0.0102 to slot 20, and scanning down writes
            // (0.01 - 0.0002) × -1 = -0.0098. If begin equals end, Math.Sign returns 0, so slots
            // 20 and 18 both receive 0.
            if (end > begin)
            {
                extra = 0.0002F;
            }
            else {
                extra = -0.0002F;
            }
            m.SetAnalogDiff(20, ((StepPotential + extra) * Math.Sign(end-begin)));
            // The pulse height carries the sign of the scan direction.
            m.SetAnalogDiff(18, PulsePotential * Math.Sign(end-begin));
            m.SetTime(4, PulseTime - points);
        }

        public override void Serialize(System.IO.TextWriter tw)
        {
            base.Serialize(tw);
            // A tag line with ToString's text comes before the three named values.
            ValueTextHelper.WriteTagged(tw, ToString());
            ValueTextHelper.WriteNamedFloat(tw, "PulsePotential", PulsePotential);
            ValueTextHelper.WriteNamedFloat(tw, "PulseTime", PulseTime);
            // The scan rate is written under BaseResources.ParPulseRepeat, and Deserialize reads
            // it back under the same key.
            ValueTextHelper.WriteNamedFloat(tw, BaseResources.ParPulseRepeat, Scanrate);
        }

        public override void Deserialize(string contents)
        {
            // Base fields are restored first. The loop then reads every line and ignores all keys
            // except the three below.
            base.Deserialize(contents);

            string line = string.Empty;
            string key, value;
            var tr = new System.IO.StringReader(contents);
            key = string.Empty; value = string.Empty;
            while (tr.Peek() > -1)
            {
                line = tr.ReadLine();
                ValueTextHelper.SplitKeyValue(line, ref key, ref value);
                switch (key)
                {
                    case "PulsePotential": PulsePotential = ValueTextHelper.ParseFloat(value); break;
                    case "PulseTime": PulseTime = ValueTextHelper.ParseFloat(value); break;
                    // This is a pattern case because the key is a runtime resource string, not a
                    // constant.
                    case var k when k == BaseResources.ParPulseRepeat: Scanrate = ValueTextHelper.ParseFloat(value); break;
                }
            }
        }    
    }
}
