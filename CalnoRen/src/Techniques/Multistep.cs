/*
 * Models a multi-step chrono technique as a list of levels and a cycle count. Each level carries a
 * set value, a duration, a record flag, optional limits and an optional start trigger. Runtime,
 * expected point counts and overhead estimates come from the levels multiplied by the cycle count.
 * Validate checks the levels, cycles and interval against the device capabilities, and
 * BuildEncodedMethod turns one chosen level into an encoded string. Serialize and Deserialize
 * exchange the same named key/value lines. Levels starts unset and only a derived class can assign
 * it, so nSteps, BeginPotential and the other level-based members need it assigned first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using CalnoRen.Comm;
using CalnoRen.Devices;

namespace CalnoRen.Techniques
{
    /// <summary>
    /// class used for multi-step methods (Chrono methods)
    /// </summary>
    public abstract class Multistep : TimeMethod, ILevelStepOverhead
    {
        /// <summary>Techniques with charge limits also record the charge.</summary>
        public bool IsCoulometricTechnique => this is IChargeLimits;

        /// <summary>
        /// Decides what each level's Level value means: a potential in Amperometry and a current in
        /// Potentiometry, as Validate and BuildEncodedMethod both branch on it.
        /// </summary>
        public enum EnumMode
        {
            Amperometry,
            Potentiometry
        }

        /// <summary>
        /// Only stored and serialized in this class; none of its calculations read it.
        /// </summary>
        public float Delta;
        public EnumMode Mode = EnumMode.Amperometry;
        /// <summary>
        /// Starts at 1; Validate accepts values from 1 to 20000.
        /// </summary>
        int cycles = 1;
        /// <summary>
        /// Null until a derived class assigns it through the protected Levels setter; almost every
        /// member here indexes it.
        /// </summary>
        Levels levels;
        /// <summary>
        /// Global switch: a level's own min/max limit settings reach the encoded method only while
        /// this is true.
        /// </summary>
        bool limits= false;
        /// <summary>
        /// Read only by Validate, in the check that combines multiplexing with limits.
        /// </summary>
        bool selrecord = false;

        /// <summary>
        /// base constructor of the multi-step method
        /// </summary>
        /// <param name="techniqueNumber">number of the technique</param> 
        protected internal Multistep(EnumMode mode, int techniqueNumber)
            : base(techniqueNumber)
        {
            // Both modes auto-range the current; they differ in how the potential range is
            // handled.
            if (mode == EnumMode.Amperometry)
            {
                this.Ranging = new AutoRanging(null);
                // Amperometry controls the potential, so its potential range stays fixed.
                this.RangingPotential = new FixedPotentialRange();
            }
            else
            {
                this.Ranging = new AutoRanging(null);
                this.RangingPotential = new AutoRangingPotential(null);
                // Potentiometry auto-ranges the potential as well and plots potential on the Y
                // axis by default.
                DefaultYAxis = Data.DataArrayType.Potential;
            }

            this.Mode = mode;
        }

        /// <summary>
        /// Generic change event watcher used by the CA, CP, MPP class and it's derivatives. Tracks changes to the individual EILevel objects, and calls OnPropertyChanged if one or more of the EILevel objects change.
        /// </summary>
        protected void Levels_LevelChanged(object sender, EventArgs e)
        { //generic change event watcher for the CA, CP, MPP class and it's derivatives. keeps tracks of changes to the individual levels.
            // Raises a change for the whole Levels property, so anything bound to it or derived
            // from it, such as RunTime and nPoints, is re-read.
            this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Levels)));
        }

        #region properties
        public override bool SupportsHoldDuringMeasurement
        {
            // Holding during the measurement is allowed for every multi-step technique.
            get { return true; }
        }

        public override int OCPmode
        {
            // Always reports 0; the setter discards any value assigned.
            get { return 0; }
            set { }
        }

        /// <summary>
        /// get the levels of the multi-step method
        /// </summary>
        public Levels Levels
        {
            get { return levels; }
            protected set { levels = value; }
        }

        public bool UseLimits
        {
            get { return limits; }
            // SetField stores the value and raises the property change notification.
            set { this.SetField(ref limits, value, () => UseLimits); }
        }

        public bool UseSelectiveRecord
        {
            get { return selrecord; }
            set { this.SetField(ref selrecord, value, () => UseSelectiveRecord); }
        }

        /// <summary>
        /// Number of steps
        /// </summary>
        public int nSteps
        {
            get
            {
                // Reads Levels.Count directly, so it throws if Levels has not been assigned yet.
                return this.Levels.Count;
            }
            set
            {
                // Levels resizes itself. There is no backing field for SetField to compare, so the
                // change is raised explicitly.
                Levels.SetLevelCount(value);
                OnPropertyChanged(() => nSteps);
            }
        }

        /// <summary>
        /// Number of times to cycle the method
        /// </summary>
        public int nCycles
        {
            get
            { return cycles; }
            // Assignments outside 1..20000 are stored as given and only reported later by
            // Validate.
            set
            { this.SetField(ref cycles, value, () => nCycles); }
        }

        /// <summary>
        /// Calculated value for the minimum estimated time needed to complete this method. Used with cancel tasks.
        /// </summary>
        /// <param name="capab"></param>
        public override float GetMinimumEstimatedMeasurementDuration(DeviceCapabilities capab)
        {
            // Counts every step, whether recorded or not, because the device still runs unrecorded
            // steps. Example: steps of 2 s (recorded) and 3 s (not recorded), 2 cycles and 5 s
            // pretreatment give 5 + 10 = 15 s.
            return this.PretreatmentDuration + this.runTime(false);
        }

        /// <summary>
        /// Calculated value for the minimum estimated time needed to complete this method with overhead time. Used with sweep/multiplex/repeat tasks.
        /// </summary>
        /// <param name="capabilities"></param>
        public float GetMinimumEstimatedDurationWithOverhead(DeviceCapabilities capabilities)
        {
            // Adds a fixed device overhead for each step of each cycle. Example: 3 steps, 4 cycles
            // and 0.01 s overhead add 0.12 s to the minimum duration.
            return this.PretreatmentDuration + this.runTime(false) + this.nSteps * this.nCycles * capabilities.LevelStepOverheadTime;
        }

        /// <summary>
        /// Total runtime of the method.
        /// </summary>

        public override float RunTime
        {
            // The plotted runtime counts only recorded steps, so the x-axis right edge (XRight)
            // covers only the time that produces data.
            get { return runTime(true); }
            set { base.RunTime = value; }
        }

        /// <summary>
        /// With onlyrecordedsteps set, steps whose Record is false are skipped. Example: durations
        /// 2 s and 3 s with Record true and false over 2 cycles give 4 s with the flag set and 10 s
        /// without it.
        /// </summary>
        private float runTime(bool onlyrecordedsteps)
        {
            float t = 0;
            int ii = 0;
            while (ii < this.nSteps)
            {
                if (!onlyrecordedsteps || this.Levels[ii].Record == true)
                    t += this.Levels[ii].Duration;
                ii++;
            }
            float rt = t * this.nCycles;
            return rt;
        }

        /// <summary>
        /// Calculated value for the number of points expected to be acquired by this method (using the given capabilities)
        /// </summary>
        public override int GetNPoints(DeviceCapabilities capabilities)
        {
            // For MethodSCRIPT devices the count follows how the device itself rounds durations
            // and intervals, rather than using the generic base formula.
            if (capabilities is MethodScriptDeviceCapabilities)
            {
                // With no levels or zero cycles there are no points, and the loops below are not
                // entered.
                if (this.Levels.Count == 0 || this.nCycles == 0)
                {
                    return 0;
                }

                //the MethodSCRIPT lab functions use floats for calculating duration. Conver to MethodScript precision.

                // round to .5 away from zero. MethodSCRIPT hardware does the same.

                int initialNumberOfPoints = 0;
                // The first recorded level has one interval added to its duration, which gives one
                // more point than a later level of the same length. Example: 1 s at 0.1 s interval
                // gives round(1.1 / 0.1) = 11 points.
                if (this.Levels[0].Record)
                {
                    double durationFirst = MethodScript.ConvertToMethodSCRIPTPrecision(this.Levels[0].Duration + this.IntervalTime);
                    double intervalTime = MethodScript.ConvertToMethodSCRIPTPrecision(this.IntervalTime);
                    initialNumberOfPoints += (int)Math.Round(durationFirst / intervalTime, MidpointRounding.AwayFromZero);
                }

                // The rest of the first cycle counts plain duration divided by interval, each
                // rounded separately, so a 1 s level at 0.1 s gives 10 points.
                for (int i = 1; i < this.Levels.Count; i++)
                {
                    if (this.Levels[i].Record)
                    {
                        double durationItr = MethodScript.ConvertToMethodSCRIPTPrecision(this.Levels[i].Duration);
                        double intervalTime = MethodScript.ConvertToMethodSCRIPTPrecision(this.IntervalTime);
                        initialNumberOfPoints += (int)Math.Round(durationItr / intervalTime, MidpointRounding.AwayFromZero);
                    }
                }

                if (this.nCycles == 1)
                {
                    return initialNumberOfPoints;
                }

                // Repeated cycles count every recorded level, including the first, without the
                // extra interval.
                int pointsInRepeat = 0;
                for (int i = 0; i < this.Levels.Count; i++)
                {
                    if (this.Levels[i].Record)
                    {
                        double durationItr = MethodScript.ConvertToMethodSCRIPTPrecision(this.Levels[i].Duration);
                        double intervalTime = MethodScript.ConvertToMethodSCRIPTPrecision(this.IntervalTime);
                        pointsInRepeat += (int)Math.Round(durationItr / intervalTime, MidpointRounding.AwayFromZero);
                    }
                }
                // Example: two recorded 1 s levels at 0.1 s over 3 cycles give a first cycle of 11
                // + 10 = 21, then 20 per repeat, for 21 + 2 × 20 = 61 points.
                return initialNumberOfPoints + pointsInRepeat * (this.nCycles - 1);
            }
            // Other device families use the generic estimate from the base class.
            return base.GetNPoints(capabilities);
        }

        /// <summary>
        /// The right boundary of the x-axis
        /// </summary>
        public override float XRight => RunTime;

        /// <summary>
        /// Initial potential of the method
        /// </summary>
        public override float BeginPotential
        {
            // The start value is the first level's Level, so at least one level must exist; in
            // Potentiometry that value is a current.
            get { return this.Levels[0].Level; }
            set { Levels[0].Level = value; }
        }

        /// <summary>
        /// Total number of datapoints acquired in the multistep method
        /// </summary>
        public override int nPoints
        {
            get
            {
                // Unlike the MethodSCRIPT count, this sums every level regardless of Record and
                // adds one point overall.
                float totaltime = 0;
                foreach (EILevel t in Levels) totaltime += t.Duration;
                totaltime *= nCycles;

                // Example: levels of 1 s and 2 s over 2 cycles at 0.5 s give floor(6 / 0.5) + 1 =
                // 13. A non-positive interval yields 0 instead of dividing.
                if (IntervalTime > 0)
                    return Convert.ToInt32(Math.Floor(totaltime / IntervalTime) + 1);

                return 0;
            }
        }

        public override bool SupportsDeviceStorage(DeviceCapabilities deviceCapabilities)
        {
            // On-device storage is offered only for MethodSCRIPT capabilities and
            // DefaultCapabilities.
            return deviceCapabilities is MethodScriptDeviceCapabilities || deviceCapabilities is DefaultCapabilities;
        }

        public override bool SupportsHWSync(DeviceCapabilities capabilities)
        {
            // Hardware sync is offered only for EmStat4-family capabilities.
            return capabilities is EmStat4CommonCapabilities;
        }

        /// <summary>
        /// Validate parameters 
        /// </summary>
        /// <param name="capab">DeviceCapabilities from the CalnoRene to validate against, which describe the spec of the instrument</param>
        /// <returns>list of validation errors</returns>
        protected override List<MethodError> Validate(DeviceCapabilities capab, bool isVersusOCP)
        {
            // Every check appends to this list rather than returning early, so the caller sees all
            // problems at once.
            var errorList = new List<MethodError>();

            if (IntervalTime < capab.MinOnlineIntervalTime)
            {
                string errorMessage = $"The interval (sampling) time is too short. The minimum allowed interval time is {capab.MinOnlineIntervalTime} s.";
                // The extra hint appears only on Pico devices that are not already in HighSpeed
                // and whose interval is above the extended signal-train minimum, so switching
                // modes could actually help.
                var signalTrainCapabilities = new ExtendedSignalTrainCapabilities();
                if (capab is EmStatPicoCapabilities && this.PGStatMode != MethodScript.PGStatModes.HighSpeed && this.IntervalTime > signalTrainCapabilities.MinOnlineIntervalTime)
                {
                    errorMessage += " High Speed mode can be used at lower interval times.";
                }

                errorList.Add(new MethodError(errorMessage, enumTechniqueParameter.IntervalTime, true));
            }

            // Cycle bounds are checked independently, so a value outside the range produces
            // exactly one of the two errors.
            if (nCycles < 1)
            {
                errorList.Add(new MethodError("The number of cycles must be at least 1.", enumTechniqueParameter.nCycles, true));
            }

            if (nCycles > 20000)
            {
                errorList.Add(new MethodError("The number of cycles in the method must be smaller than or equal to 20000.", enumTechniqueParameter.nCycles, true));
            }

            // Only an upper bound on steps is checked here; a method with zero steps is instead
            // caught by the point-count checks below.
            if (nSteps > 255)
            {
                errorList.Add(new MethodError("The number of steps in the method must be smaller than or equal to 255.", enumTechniqueParameter.nSteps, true));
            }

            if (Mode == EnumMode.Amperometry)
            {
                // In Amperometry each Level is a potential, checked against the device potential
                // bounds.
                for (int i = 0; i < nSteps; i++)
                {
                    if (this.Levels[i].Level > capab.MaxPotential)
                        errorList.Add(new MethodError($"The potential of step {i + 1} exceeds the maximum allowed value of {capab.MaxPotential.ToString()} V.", enumTechniqueParameter.None, true));

                    if (this.Levels[i].Level < capab.MinPotential)
                        errorList.Add(new MethodError($"The potential of step {i + 1} exceeds the minimum allowed value of {capab.MinPotential.ToString()} V.", enumTechniqueParameter.None, true));
                }
            }
            else
            {
                // In Potentiometry each Level is a current, checked against the device current
                // bounds.
                for (int i = 0; i < nSteps; i++)
                {
                    // This check relies on every potentiometric Multistep being a
                    // MultistepPotentiometry, because the as-cast is dereferenced directly. With
                    // CRbyte 7 on CalnoRen4Capabilities the limit is half of MaxCurrent, and the
                    // else-if then skips the full-range check.
                    if (capab is CalnoRen4Capabilities && ((Multistep)this as MultistepPotentiometry).AppliedCurrentRange.CRbyte == 7 && this.Levels[i].Level > capab.MaxCurrent / 2f)
                        errorList.Add(new MethodError($"The current of step {i + 1} exceeds the maximum allowed value of {(capab.MaxCurrent / 2f).ToString()} A for this current range.", enumTechniqueParameter.None, true));
                    else if (this.Levels[i].Level > capab.MaxCurrent)
                        errorList.Add(new MethodError($"The current of step {i + 1} exceeds the maximum allowed value of {capab.MaxCurrent.ToString()} A.", enumTechniqueParameter.None, true));

                    if (capab is CalnoRen4Capabilities && ((Multistep)this as MultistepPotentiometry).AppliedCurrentRange.CRbyte == 7 && this.Levels[i].Level < capab.MinCurrent / 2f)
                        errorList.Add(new MethodError($"The current of step {i + 1} exceeds the minimum allowed value of {(capab.MinCurrent / 2f).ToString()} A for this current range.", enumTechniqueParameter.None, true));
                    else if (this.Levels[i].Level < capab.MinCurrent)
                        errorList.Add(new MethodError($"The current of step {i + 1} exceeds the minimum allowed value of {capab.MinCurrent.ToString()} A.", enumTechniqueParameter.None, true));
                }
            }

            // Duration checks run in both modes. Only the second step (index 1) of
            // Chronocoulometry is exempt from having to be longer than the sampling interval.
            for (int i = 0; i < nSteps; i++)
            {
                if (this.Levels[i].Duration <= IntervalTime && !(i == 1 && this is Chronocoulometry))
                {
                    errorList.Add(new MethodError($"The duration of step {i + 1} must be larger than the sampling interval.", enumTechniqueParameter.None, true));
                }

                // This error is created with false as its final argument, unlike the other
                // duration checks here.
                if (this.Levels[i].Duration < capab.MinLevelStepDuration)
                {
                    errorList.Add(new MethodError($"The duration of advanced step {i + 1} must be at least {capab.MinLevelStepDuration} s.", enumTechniqueParameter.None, false));
                }

                // The per-step point count is a plain ratio without rounding. Example: 10 s at
                // 0.001 s gives 10000, which is compared with capab.MaxNPoints.
                if (this.Levels[i].Duration / IntervalTime > capab.MaxNPoints)
                {
                    errorList.Add(new MethodError($"The number of measurement points in step {Convert.ToString(i + 1)} must be smaller than or equal to {capab.MaxNPoints}.", enumTechniqueParameter.None, true));
                }
            }

            // Both point checks use nPoints, which counts unrecorded steps too and includes the
            // extra point.
            if (nPoints > 1000000)
            {
                errorList.Add(new MethodError($"The number of measurement points must be smaller than or equal to {1000000}.", enumTechniqueParameter.None, true));
            }

            if (nPoints < 2)
            {
                errorList.Add(new MethodError($"The number of measurement points must be larger than 1.", enumTechniqueParameter.None, true));
            }

            // Rejected only when every condition holds: alternating mux over more than one
            // channel, selective recording with at least one unrecorded level, and limits with at
            // least one level that has a limit enabled.
            if (this.MuxMethod == MuxMethod.Alternatingly && MaxMuxChannelSelected > 1 && UseSelectiveRecord && UseLimits && this.Levels.Any(a => !a.Record) && this.Levels.Any(a => a.UseMinLimit || a.UseMaxLimit))
            {
                errorList.Add(new MethodError("Selective recording and lower and upper limits cannot be enabled if Set Mux at t0 method is EACH ITERATION.", enumTechniqueParameter.None, true));
            }

            // Chrono methods are reported as unsupported on this device type, with the error
            // attached to the IntervalTime parameter.
            if (capab.DeviceType == Comm.enumDeviceType.CalnoRen)
            {
                errorList.Add(new MethodError("This device does not support chrono methods. Please connect another device.", enumTechniqueParameter.IntervalTime, false));
            }

            // Errors from this class come first in the list, followed by those from the base
            // validation.
            errorList.AddRange(base.Validate(capab, isVersusOCP));
            return errorList;
        }

        internal override void ResolvePGStatMode(EmStatPicoCapabilities capab, ref MethodScript.PGStatModes pgStatMode, bool warmup)
        {
            // Forces HighSpeed when the interval is below twice the current mode's minimum online
            // interval. Example: a 0.01 s minimum and a 0.015 s interval gives 0.015 < 0.02, so
            // the mode switches. The base class then continues resolving with the possibly changed
            // mode.
            var modeCapabilities = capab.GetModeSignalTrainCapabilities(pgStatMode);
            if (pgStatMode != MethodScript.PGStatModes.HighSpeed && IntervalTime < modeCapabilities.MinOnlineIntervalTime * 2)
            {
                pgStatMode = MethodScript.PGStatModes.HighSpeed;
            }

            base.ResolvePGStatMode(capab, ref pgStatMode, warmup);
        }

        internal string BuildEncodedMethod(int ff, bool hwsync, bool irangeonly, DeviceCapabilities capabilities, ushort options, Method tgen)
        {
            // Encodes a single level, selected by index ff, starting from the caller's options
            // bits, which the steps below may clear or set.
            var c = new EncodedMethodV1(capabilities) { options = options };

            if (hwsync)
            {
                // When hardware sync is requested, its output count, length and delay fields are
                // all written as zero.
                c.SetInt16("n_hwsync_out", 0);
                c.SetInt16("hwsync_len", 0);
                c.SetInt16("hwsync_delay", 0);
            }

            //limits
            if (capabilities.EmStatBiPotMode == DeviceCapabilities.EnumEmStatBipotMode.none || capabilities.EmStatBiPotMode == DeviceCapabilities.EnumEmStatBipotMode.control)
            {
                // The method-wide minimum limit from tgen is the default; a level limit can
                // replace it below.
                bool dolimitmin = tgen.UseLimitMinValue;
                // The level's minimum wins unless tgen's minimum is higher. Example: tgen minimum
                // 1 and level minimum 0.5 keeps tgen's 1, while a level minimum of 2 is used
                // instead. This branch also requires device support for current limits.
                if (UseLimits && capabilities.SupportsILimits && this.Levels[ff].UseMinLimit && (!tgen.UseLimitMinValue || !(tgen.LimitMinValue > this.Levels[ff].MinLimit)))
                {
                    Method.SetLimitValue(c, this, capabilities, this.Levels[ff].MinLimit, true);
                    dolimitmin = false;
                }
                else if (!dolimitmin)
                {
                    // With neither a level nor a method-wide minimum, the 0x80 bit of options is
                    // cleared.
                    c.options &= 0xFF7F;
                }

                if (dolimitmin)
                {
                    Method.SetLimitValue(c, this, capabilities, tgen.LimitMinValue, true);
                }

                bool dolimitmax = tgen.UseLimitMaxValue;
                // The maximum mirrors the minimum but keeps the lower of the two values, and it
                // does not check SupportsILimits. Example: tgen maximum 5 and level maximum 3 uses
                // 3.
                if (UseLimits && this.Levels[ff].UseMaxLimit && (!tgen.UseLimitMaxValue || !(tgen.LimitMaxValue < this.Levels[ff].MaxLimit)))
                {
                    Method.SetLimitValue(c, this, capabilities, this.Levels[ff].MaxLimit, false);
                    dolimitmax = false;
                }
                else if (!dolimitmax)
                {
                    // With neither a level nor a method-wide maximum, the 0x100 bit of options is
                    // cleared.
                    c.options &= 0xFEFF;
                }

                if (dolimitmax)
                {
                    Method.SetLimitValue(c, this, capabilities, tgen.LimitMaxValue, false);
                }

                // adv trigger
                if (UseTriggerOnStart && capabilities.SupportsAdvancedTriggering && this.Levels[ff].UseTriggerOnStart)
                {
                    c.options |= 4096; // flags: use_trig=1
                    // The trigger value is cast to a byte, so only values from 0 to 255 keep their
                    // meaning.
                    c.SetInt8("eq_trig_val", (byte)this.Levels[ff].TriggerValueOnStart);
                }
                // level
                c.SetAnalog((Mode == EnumMode.Amperometry) ? "scale_e_begin" : "scale_i_begin", this.Levels[ff].Level);
            }

            if (IntervalTime > 0)
            {
                // The sample count for this level is floored. Example: 1.05 s at 0.1 s gives 10.
                // With a non-positive interval the field is not set at all.
                c.SetInt32("n", Convert.ToInt32(Math.Floor(this.Levels[ff].Duration / IntervalTime)));
            }

            string s = c.ToString();
            return s;
        }

        public override ActiveMeasurement ReceiveMeasurement(ClientConnection conn, int muxChannel, MeasType measType, Comm.Buffer measBuff = null)
        {
            ActiveMeasurement meas;
            // CalnoRen devices use the MC measurement class, matching the async variant below.
            if (conn.DeviceType == Comm.enumDeviceType.CalnoRen)
            {
                // CalnoRen connections get the MC measurement class; every other device type uses
                // the generic multistep measurement.
                meas = new MultistepMeasurementMC(conn, this, muxChannel, measType);
            }
            else
            {
                meas = new MultistepMeasurement(conn, this, muxChannel, measType);
            }
            return meas;
        }

        public override async Task<ActiveMeasurement> ReceiveMeasurementAsync(ClientConnection conn, int muxChannel, MeasType measType, Comm.Buffer measBuff = null, TaskBarrier taskBarrier = null)
        {
            if (conn.DeviceType == Comm.enumDeviceType.CalnoRen)
            {
                // The task barrier is passed to both measurement types so they can coordinate with
                // other concurrent measurements.
                var meas = new MultistepMeasurementMC(conn, this, muxChannel, measType, taskBarrier);
                // For CalnoRen devices the whole measurement task is awaited before returning. For
                // other devices the measurement is only initialized.
                await meas.RunMeasurementTaskAsync();
                return meas;
            }
            else
            {
                var meas = new MultistepMeasurement(conn, this, muxChannel, measType, taskBarrier);
                // Only initialization is awaited here, so the measurement may still be running
                // when it is returned.
                await meas.InitializeAsync();
                return meas;
            }
        }

        /// <summary>
        /// Calculated value for the number of datapoints to acquire per second based on the interval time.
        /// </summary>	
        public override float GetPointsPerSecond(DeviceCapabilities capabilities = null)
        {
            // Example: a 0.1 s interval gives 10 points per second; a non-positive interval gives
            // 0 rather than dividing.
            float pointsPerSec = IntervalTime > 0.0 ? (1f / IntervalTime) : 0;
            return pointsPerSec;
        }

        protected override float GetResponseTime(DeviceCapabilities capabilities)
        {
            // The response time is one fifth of the interval. Example: 0.1 s gives 0.02 s.
            float responseTime = IntervalTime / 5;
            return responseTime;
        }
        #endregion

        #region Serialization
        /// <summary>
        /// Serializes this multistep object
        /// </summary>
        public override void Serialize(TextWriter tw)
        {
            // Base fields are written first, then the technique tag line, then the keys below.
            base.Serialize(tw);
            this.OnSerialize(tw);

            ValueTextHelper.WriteNamedFloat(tw, "delta", this.Delta);
            // Each array is written with nSteps entries, so its length follows the current level
            // count.
            ValueTextHelper.WriteNamedInt(tw, "ncycles", this.nCycles);
            // Stored names differ from level property names ("mode" holds Level, "step" holds
            // Duration, "ulimitmin" holds MinLimit). Each name must match its case in Deserialize.
            ValueTextHelper.WriteNamedFloatArray(tw, "mode", this.Levels.GetLevelFloatValues("Level"), this.nSteps);
            ValueTextHelper.WriteNamedFloatArray(tw, "step", this.Levels.GetLevelFloatValues("Duration"), this.nSteps);
            ValueTextHelper.WriteNamedBool(tw, "uselimits", this.UseLimits);
            ValueTextHelper.WriteNamedBool(tw, "selrec", this.UseSelectiveRecord);
            ValueTextHelper.WriteNamedBoolArray(tw, "nlimitmin", this.Levels.GetLevelBoolValues("UseMinLimit"), this.nSteps);
            ValueTextHelper.WriteNamedFloatArray(tw, "ulimitmin", this.Levels.GetLevelFloatValues("MinLimit"), this.nSteps);
            ValueTextHelper.WriteNamedBoolArray(tw, "nlimitmax", this.Levels.GetLevelBoolValues("UseMaxLimit"), this.nSteps);
            ValueTextHelper.WriteNamedFloatArray(tw, "ulimitmax", this.Levels.GetLevelFloatValues("MaxLimit"), this.nSteps);
            // "ntrigger" holds UseTriggerOnStart, "mintrval" holds Record and "usetrigger" holds
            // TriggerValueOnStart. Deserialize maps each of these names back to the same property.
            ValueTextHelper.WriteNamedBoolArray(tw, "ntrigger", this.Levels.GetLevelBoolValues("UseTriggerOnStart"), this.nSteps);
            ValueTextHelper.WriteNamedBoolArray(tw, "mintrval", this.Levels.GetLevelBoolValues("Record"), this.nSteps);
            ValueTextHelper.WriteNamedIntArray(tw, "usetrigger", this.Levels.GetLevelIntValues("TriggerValueOnStart"), this.nSteps);
        }

        /// <summary>
        /// Virtual so a derived technique can write a different tag line; by default it tags the
        /// line with this object's ToString text.
        /// </summary>
        protected virtual void OnSerialize(TextWriter tw)
        {
            ValueTextHelper.WriteTagged(tw, this.ToString() + " technique");
        }

        /// <summary>
        /// Sets the method with the data from the serialized string
        /// </summary>
        public override void Deserialize(string contents)
        {
            // The base class parses its own keys first. The loop below then rescans every line and
            // ignores any name it does not know, which includes the base keys and the tag line.
            base.Deserialize(contents);

            string data = string.Empty;
            string value = string.Empty, name = string.Empty;
            using (var sr = new System.IO.StringReader(contents))
                while (sr.Peek() > -1)
                {
                    data = sr.ReadLine();
                    // The ref variables are reused on every line and overwritten by each call to
                    // SplitKeyValue.
                    ValueTextHelper.SplitKeyValue(data, ref name, ref value);

                    switch (name)
                    {
                        case "delta":
                            this.Delta = ValueTextHelper.ParseFloat(value);
                            break;
                        case "ncycles":
                            // Assigned through the property, so a change notification is raised
                            // and out-of-range values are left for Validate to report.
                            this.nCycles = ValueTextHelper.ParseInt(value);
                            break;
                        case "mode":
                            // The "mode" key restores each level's Level, not the Mode field; Mode
                            // is set only by the constructor.
                            this.Levels.SetLevelProperty("Level", ValueTextHelper.ParseObjectArray(value));
                            break;
                        case "step":
                            this.Levels.SetLevelProperty("Duration", ValueTextHelper.ParseObjectArray(value));
                            break;
                        case "uselimits":
                            this.UseLimits = ValueTextHelper.ParseBool(value);
                            break;
                        case "selrec":
                            this.UseSelectiveRecord = ValueTextHelper.ParseBool(value);
                            break;
                        case "nlimitmin":
                            this.Levels.SetLevelProperty("UseMinLimit", ValueTextHelper.ParseObjectArray(value));
                            break;
                        case "ulimitmin":
                            this.Levels.SetLevelProperty("MinLimit", ValueTextHelper.ParseObjectArray(value));
                            break;
                        case "nlimitmax":
                            this.Levels.SetLevelProperty("UseMaxLimit", ValueTextHelper.ParseObjectArray(value));
                            break;
                        case "ulimitmax":
                            this.Levels.SetLevelProperty("MaxLimit", ValueTextHelper.ParseObjectArray(value));
                            break;
                        case "ntrigger":
                            this.Levels.SetLevelProperty("UseTriggerOnStart", ValueTextHelper.ParseObjectArray(value));
                            break;
                        case "mintrval":
                            this.Levels.SetLevelProperty("Record", ValueTextHelper.ParseObjectArray(value));
                            break;
                        case "usetrigger":
                            this.Levels.SetLevelProperty("TriggerValueOnStart", ValueTextHelper.ParseObjectArray(value));
                            break;
                        // Unknown names are skipped, so files containing extra keys still load.
                        default:
                            break;
                    }
                }
        }
        #endregion serialization
    }
}
