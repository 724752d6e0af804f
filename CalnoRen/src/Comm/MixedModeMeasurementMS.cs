/*
 * Records a measurement made of several stages, each a single technique, repeated for a set number
 * of cycles, and splits the data from each device packet into time, potential, current and
 * impedance values. A stage counter is advanced each time the base class reads PlottableFinished.
 * The stage and cycle indexes are both derived from that counter. ProcessStage or
 * ProcessStageAsync must run before the packets of a stage are parsed. It picks the current stage,
 * reports it, and fills appliedValue, sweepState or eisData, which packet parsing then reads to
 * fill in values the device does not send.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CalnoRen.Data;
using CalnoRen.Devices;
using CalnoRen.Plottables;
using CalnoRen.Techniques;
using CalnoRen.Units;
using PSMath = System.Math;
using static CalnoRen.Techniques.MixedMode;

namespace CalnoRen.Comm
{
    public class MixedModeMeasurementMS : TimeMeasMS, IMixedModeMeasurement
    {
        internal MixedModeMeasurementMS(ClientConnection comm, Method m, int ch, MeasType type, Buffer buff)
            : base(comm, m, ch, type, buff, true)
        {
        }
        /// <summary>
        /// Same as the other constructor, except that a TaskBarrier is also handed to the base
        /// class.
        /// </summary>
        internal MixedModeMeasurementMS(ClientConnection comm, Method m, int ch, MeasType type, Buffer buff, TaskBarrier barrier)
            : base(comm, m, ch, type, true, buff, barrier)
        {
        }

        #region Private properties

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private float[] techniqueArray;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private int stageCounter = 0;

        private MixedMode GetMixedMode()
        {
            return Method as MixedMode;
        }

        private MixedMode.EnumMixedModeStageType? GetCurrentStageType()
        {
            // A stage that does not implement IMixedModeStage gives null, and Impedance packet
            // handling is then skipped.
            var s = currentStage as IMixedModeStage;
            return s != null ? (MixedMode.EnumMixedModeStageType?)s.StageType : null;
        }

        /// <summary>
        /// Position inside the current cycle. With 3 stages, counter 4 gives index 1, so the second
        /// stage of the second cycle.
        /// </summary>
        private int GetStageIndex()
        {
            return stageCounter == 0 ? 0 : stageCounter % GetMixedMode().Stages.Count;
        }
        /// <summary>
        /// Completed cycles so far. With 3 stages, counter 4 gives 4/3 = 1.33, floored to cycle
        /// index 1.
        /// </summary>
        private int GetCycleIndex()
        {
            return (int)PSMath.Floor(stageCounter / (double)GetMixedMode().Stages.Count);
        }
        #endregion

        /// <summary>
        /// Each read of this property moves on to the next stage, so reading it anywhere else would
        /// skip a stage. With 3 stages and nCycles 2, it first returns true on its sixth read.
        /// </summary>
        protected override bool PlottableFinished
        {
            get
            {
                stageCounter++;
                return stageCounter == GetMixedMode().Stages.Count * GetMixedMode().nCycles;
            }
        }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private Method currentStage;

        /// <summary>
        /// The counter is reset here so that a repeated run starts again at cycle 0, stage 0.
        /// </summary>
        protected override void TechniqueSpecificInit(int channel)
        {
            stageCounter = 0;

            String title = AddTitleSuffix(Method.ToShortString() + " " + new MicroAmpere().Abbreviation + " vs ", channel);
            String title2 = AddTitleSuffix(Method.ToShortString() + " " + new Volt().Abbreviation + " vs ", channel);

            // The file name comes from the channel suffix alone, lowercased with spaces removed.
            String filename = AddTitleSuffix("", channel).ToLower().Replace(" ", "");
            GenericTechniqueSpecificInit(filename);

            //Add curve
            Curve newCurve = new Curve(TimeData, DataSet.GetDataArrays(DataArrayType.Current).Last(), title, false);
            // The curve's own mux channel is kept without multiplexing. Sequential multiplexing
            // uses LastMuxChannel, and any other mode uses the channel passed in.
            newCurve.MuxChannel = Method.MuxMethod == MuxMethod.None ? newCurve.MuxChannel : Method.MuxMethod == MuxMethod.Sequentially ? LastMuxChannel : channel;
            //If peaks need to be calculated, this t umust become (a bit complicated) a 'HardwareCurve'
            AddCurve(newCurve);
            // Current and potential are each plotted against time, using the newest data array of
            // each type, and both curves are listed as live.
            LiveCurves.Add(newCurve);

            newCurve = new Curve(TimeData, DataSet.GetDataArrays(DataArrayType.Potential).Last(), title2, false);
            newCurve.MuxChannel = Method.MuxMethod == MuxMethod.None ? newCurve.MuxChannel : Method.MuxMethod == MuxMethod.Sequentially ? LastMuxChannel : channel;
            //If peaks need to be calculated, this must become (a bit complicated) a 'HardwareCurve'
            AddCurve(newCurve);
            LiveCurves.Add(newCurve);
        }

        #region Private methods
        /// <summary>
        /// The stage is chosen and its conversion state prepared before the base handling runs, so
        /// that the first packet of the new stage is converted with the right values.
        /// </summary>
        internal override void ProcessStage(MethodScriptDeviceCapabilities.DeviceCapabilityCode technique)
        {
            currentStage = GetMixedMode().Stages[GetStageIndex()];
            ReportStage();
            InitStage(technique);
            // The base stage change runs only while stageChangeHandled is false, and the flag is
            // left false afterwards.
            if (!stageChangeHandled)
            { //Interleaved EISGalvano uses different techniques that require a separate stage change
                stageChangeHandled = false;
                base.ProcessStage(technique);
            }
            RaiseStageStarting(technique);
        }
        /// <summary>
        /// The async form of ProcessStage, with the same order of steps.
        /// </summary>
        internal override async Task ProcessStageAsync(MethodScriptDeviceCapabilities.DeviceCapabilityCode technique)
        {
            currentStage = GetMixedMode().Stages[GetStageIndex()];
            ReportStage();
            InitStage(technique);
            if (!stageChangeHandled)
            { //Interleaved EISGalvano uses different techniques that require a separate stage change
                stageChangeHandled = false;
                await base.ProcessStageAsync(technique);
            }
            RaiseStageStarting(technique);
        }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private float appliedValue;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private EISData eisData;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private double eisStartTime;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool stageChangeHandled = false;

        private void ReportStage()
        {
            // Sends "e<cycle>,<stage>" with both numbers counted from 1, for example "e2,2" at
            // counter 4 with 3 stages.
            Conn.RaiseMessageObject(string.Format("e{0},{1}", GetCycleIndex() + 1, GetStageIndex() + 1));
        }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private int[] sweepState; //[rve_steps_remaining, rve_mV, rve_step_mV, datapoint_offset] rve = range value error

        private void InitStage(MethodScriptDeviceCapabilities.DeviceCapabilityCode technique)
        {
            // Any earlier EIS stage's data is closed before a new stage starts, whatever technique
            // the new stage uses.
            eisData?.FinishWithHash(true);
            switch (technique)
            { //Needed for current/potential conversion when processing packet
                case MethodScriptDeviceCapabilities.DeviceCapabilityCode.LSV:
                    LinearSweep lsv = currentStage as LinearSweep;
                    sweepState = new int[4];
                    // Sweep direction: +1 when the sweep rises and -1 otherwise.
                    sweepState[0] = lsv.BeginPotential < lsv.EndPotential ? 1 : -1;
                    // This does not take into account E_range potential differences, not applicable to newer instruments
                    float mV = (float)MethodScript.ConvertToMethodSCRIPTPrecision(GetCycleIndex() == 0 && GetStageIndex() == 0 ? lsv.BeginPotential : lsv.BeginPotential + sweepState[0] * lsv.StepPotential);
                    // Stored as a signed raw DAC value, because ToRawBiPolar is given the absolute
                    // value and the sign is put back afterwards.
                    sweepState[1] = PSMath.Sign(mV) * Conn.Capabilities.DACPotential.ToRawBiPolar(PSMath.Abs(mV));
                    sweepState[2] = PSMath.Abs(Conn.Capabilities.DACPotential.ToRawBiPolar((float)MethodScript.ConvertToMethodSCRIPTPrecision(lsv.StepPotential)));
                    // Number of potential points recorded before this stage. The point count
                    // within the stage is measured from it.
                    sweepState[3] = PotentialData[0].Count;
                    break;
                case MethodScriptDeviceCapabilities.DeviceCapabilityCode.CA:
                    AmperometricDetection amp = currentStage as AmperometricDetection;
                    // Sign times raw DAC code times step size gives the potential the DAC will
                    // actually apply.
                    appliedValue = PSMath.Sign(amp.Potential) * Conn.Capabilities.DACPotential.ToRawBiPolar((float)MethodScript.ConvertToMethodSCRIPTPrecision(PSMath.Abs(amp.Potential))) * Conn.Capabilities.DACPotential.StepSize;
                    break;
                case MethodScriptDeviceCapabilities.DeviceCapabilityCode.CP:
                    Potentiometry galv = currentStage as Potentiometry;
                    // As for CA, but the current DAC value is also scaled by the applied current
                    // range factor.
                    appliedValue = PSMath.Sign(galv.Current) * Conn.Capabilities.DACCurrent.ToRawBiPolar((float)MethodScript.ConvertToMethodSCRIPTPrecision(PSMath.Abs(galv.Current))) * Conn.Capabilities.DACCurrent.StepSize * galv.AppliedCurrentRange.Factor;//Does not use rve range compensation, legacy
                    break;
                case MethodScriptDeviceCapabilities.DeviceCapabilityCode.EIS:
                    eisData = new EISData(currentStage as ImpedimetricMethod, Conn.AuxInputSelected.Name, Conn.AuxInputSelected.Unit);
                    // Titles get a cycle number only when more than one cycle runs, so that the
                    // EIS sets from different cycles can be told apart.
                    if (GetMixedMode().nCycles > 1)
                        eisData.Title += string.Format(" (Cycle #{0})", GetCycleIndex() + 1);
                    eisStartTime = TimeData?.LastOrDefault()?.Value ?? 0d;
                    AddEISdata(eisData, false); //Add instead of setting so that we can recalculate peaks later
                    break;
            }
        }

        private event EventHandler<EnumMixedModeStageType> stageStarting;
        /// <summary>
        /// Maps the technique to the matching stage type for subscribers. A technique not listed
        /// here throws.
        /// </summary>
        private void RaiseStageStarting(MethodScriptDeviceCapabilities.DeviceCapabilityCode technique)
        {
            switch (technique)
            {
                case MethodScriptDeviceCapabilities.DeviceCapabilityCode.CA:
                    stageStarting?.Invoke(this, EnumMixedModeStageType.ConstantE);
                    break;
                case MethodScriptDeviceCapabilities.DeviceCapabilityCode.LSV:
                    stageStarting?.Invoke(this, EnumMixedModeStageType.SweepE);
                    break;
                case MethodScriptDeviceCapabilities.DeviceCapabilityCode.CP:
                    stageStarting?.Invoke(this, EnumMixedModeStageType.ConstantI);
                    break;
                case MethodScriptDeviceCapabilities.DeviceCapabilityCode.OCP:
                    stageStarting?.Invoke(this, EnumMixedModeStageType.OpenCircuit);
                    break;
                case MethodScriptDeviceCapabilities.DeviceCapabilityCode.EIS:
                    stageStarting?.Invoke(this, EnumMixedModeStageType.Impedance);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("technique", technique, null);
            }
        }

        #region Packet
        /// <summary>
        /// Every non-empty packet counts as one point. Impedance packets add their own time inside
        /// GetTechniqueSpecificPck, so no time is added here for them.
        /// </summary>
        protected override void ParseMeasurePacket(string p, float intervalTime, ref int nPointsAdded)
        {
            if (!String.IsNullOrEmpty(p))
            {
                if(GetCurrentStageType().GetValueOrDefault() != EnumMixedModeStageType.Impedance)
                {
                    string[] pcks = (p.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
                    GetTechniqueSpecificPck(pcks);

                    // The interval passed in is replaced by the current stage's own interval time.
                    intervalTime = currentStage.GetIntervalTime(Conn.Capabilities);

                    double lastTime = TimeData?.LastOrDefault()?.Value ?? 0d;
                    // The first point gets time offset 0. Later points add one interval: a last
                    // time of 2.0 with interval 0.1 gives 2.1.
                    double lastT = TimeData?.Count > 0 ? intervalTime : 0;
                    // Time is added only while TimeData has exactly _pointIndex entries, so each point
                    // gets one time value.
                    bool addTime = TimeData != null && TimeData.Count == _pointIndex;
                    if (addTime)
                        TimeData.Add(new GenericValue(lastTime + lastT));

                    _pointIndex++;
                    nPointsAdded += 1;
                }
                else
                {
                    string[] pcks = (p.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
                    GetTechniqueSpecificPck(pcks);
                    _pointIndex++;
                    nPointsAdded += 1;
                }
            }
        }

        /// <summary>
        /// Values the device does not report for a stage type are built from the stage settings.
        /// The potential and current for channel 0 are then added for every stage type.
        /// </summary>
        protected override void GetTechniqueSpecificPck(String[] pcks)
        {
            ReadingStatus cps = ReadingStatus.Unknown, crs = ReadingStatus.Unknown;
            Data.VoltageReading v;
            Data.CurrentReading i;

            switch (GetCurrentStageType())
            {
                case EnumMixedModeStageType.ConstantE:
                    // When no potential is read, the applied potential worked out in InitStage is
                    // used.
                    if (!ClientConnectionMS.ReadPotential3(pcks, out v, cps)) //In constant-E, potential reading is never reported
                        v = new Data.VoltageReading((double)appliedValue, ReadingStatus.Unknown, null, TimingStatus.Unknown);
                    ClientConnectionMS.ReadCurrentById(pcks, out i, crs);
                    break;
                case EnumMixedModeStageType.SweepE:
                    if (!ClientConnectionMS.ReadPotential3(pcks, out v, cps)) //In linearsweep, mV are calculated in real time because getting ranges back for every point makes it much slower
                    {
                        // Raw start plus direction times points-so-far times raw step, converted
                        // to volts. For example, start 100, direction +1, offset 50, count 53,
                        // step 2 gives 106 times StepSize.
                        float mV = (sweepState[1] + sweepState[0] * (PotentialData[0].Count - sweepState[3]) * sweepState[2]) * Conn.Capabilities.DACPotential.StepSize;
                        v = new Data.VoltageReading((double)mV, ReadingStatus.Unknown, null, TimingStatus.Unknown);
                    }
                    ClientConnectionMS.ReadCurrentById(pcks, out i, crs);
                    break;
                case EnumMixedModeStageType.ConstantI:
                    ClientConnectionMS.ReadPotential3(pcks, out v, cps); //In galvanostatic, potential gets reported
                    // When no current is read, the applied current is used, together with the
                    // stage's applied current range.
                    if (!ClientConnectionMS.ReadCurrentById(pcks, out i, crs)) //In galvanostatic, current is never reported
                        i = new Data.CurrentReading((double)appliedValue, (currentStage as Potentiometry).AppliedCurrentRange, ReadingStatus.Unknown, TimingStatus.Unknown);
                    break;
                case EnumMixedModeStageType.OpenCircuit:
                    ClientConnectionMS.ReadPotential3(pcks, out v, cps); //In OCP, potential gets reported
                    // OCP current is recorded as 0 on the last supported applied range, or on 1 µA
                    // when no ranges are listed.
                    i = new Data.CurrentReading(0, Conn.Capabilities.SupportedAppliedRanges?.LastOrDefault() ?? new CurrentRange(CurrentRanges.cr1uA), ReadingStatus.Unknown, TimingStatus.Unknown); //In OCP, current is never reported
                    break;
                case EnumMixedModeStageType.Impedance:
                    ClientConnectionMS.ParseEisReadings(pcks, out double vdc, out double real, out double imaginary, out CurrentRange ar, out ReadingStatus crs_i, out PotentialRange er, out ReadingStatus cps_i, out double t, out double aifr, out Data.CurrentReading acCurrent, out i, out  var aux, out  var dv, false);
                    // When no DC potential reading comes back, a reading with Unknown status is
                    // used.
                    v = dv is Data.VoltageReading dvReading ? dvReading : new Data.VoltageReading() { ReadingStatus = ReadingStatus.Unknown };
                    var freqTimestamp = eisStartTime + t;
                    // Phase in degrees is atan2(imaginary, real) converted from radians. For
                    // example, real 1 and imaginary -1 give -45.
                    eisData.AddRow(0, freqTimestamp, new Data.VoltageReading(((ImpedimetricMethod)currentStage).BeginPotential, cps_i, er, TimingStatus.Unknown), vdc, i, acCurrent, real, imaginary, new System.Numerics.Complex(real, imaginary).Phase / System.Math.PI * 180, dv, aux);
                    TimeData.Add(new GenericValue(freqTimestamp));
                    break;
                default:
                    throw new ArgumentOutOfRangeException("Unexpected mixedmode stage type");
            }
            PotentialData[0]?.Add(v);
            CurrentData[0]?.Add(i);

            // Extra values are parsed after the main readings, for every stage type.
            GetExtraValuePcks(pcks);
        }

        /// <summary>
        /// Uses only the generic arrays and adds none of its own.
        /// </summary>
        protected override List<DataArray> GetTechniqueSpecificArrays()
        {
            List<DataArray> arlist = GetGenericTechniqueSpecificArrays();
            return arlist;
        }
        #endregion

        /// <summary>
        /// Public access to the private stageStarting event, which RaiseStageStarting fires once
        /// per stage after that stage's setup.
        /// </summary>
        public event EventHandler<EnumMixedModeStageType> StageStarting
        {
            add
            {
                stageStarting += value;
            }
            remove
            {
                stageStarting -= value;
            }
        }
        #endregion
    }
}
