/*
 * Builds the script lines for impedance measurements by overriding the loop-stage hooks of the
 * MethodScript base, and decides for each stage whether to defer to the base behaviour or emit its
 * own timing commands. For a fixed-frequency time scan, and for an Equilibration stage with AC
 * equilibration, InsertTimeVariable emits tick-based timing, UpdateCalculatedVariables bounds
 * ExtraVariable with an abort limit, and AwaitInterval waits out each interval. The time-data
 * hooks stand aside in the Measurement stage, where InsertTimeVariable already resets the clock.
 * UpdateTimeDataVariable also stands aside during AC equilibration. Time-domain arrays are sent
 * element by element as packets when ShowISTDD is set, and CommonToPSVars supplies the bracket
 * text that forms those element references.
 */
using CalnoRen.Devices;

using CalnoRen.Data;
using CalnoRen.DataFiles;
using CalnoRen.Devices;
using CalnoRen.Techniques;

using System.Collections.Generic;


namespace CalnoRen
{
    /// <summary>
    /// Subclasses supply whether AC equilibration is used and how long it lasts. Much of the logic
    /// reads properties of GetEISMethod() directly, so Method must be an ImpedimetricMethodBase
    /// whenever those paths run.
    /// </summary>
    public abstract class MethodScriptISBase : MethodScript
    {
        protected MethodScriptISBase(Method method, CalnoRen.Devices.MethodScriptDeviceCapabilities capabilities, bool forEditor, CalnoRen.Comm.ClientConnectionMS connMS = null) : base(method, capabilities, forEditor, connMS) { }

        /// <summary>
        /// When true, Equilibration gets tick timing at a fixed 0.2 interval and an abort limit at
        /// EquilibrationTime in place of the base time-data update. AwaitInterval also emits its
        /// command in every stage that calls it.
        /// </summary>
        protected abstract bool HasACEquilibration { get; }
        /// <summary>
        /// Upper bound for ExtraVariable during AC equilibration, passed to SetLimits with
        /// LimitAction.Abort.
        /// </summary>
        protected abstract float EquilibrationTime { get; }

        /// <summary>
        /// Gets the impedimetric method
        /// </summary>
        /// <returns></returns>
        private ImpedimetricMethodBase GetEISMethod()
        {
            // The as-cast yields null rather than throwing when Method is of another type.
            return Method as ImpedimetricMethodBase;
        }



        /// <summary>
        /// Creates and inserts time variable at beginning of the measurement loop
        /// </summary>
        /// <param name="variables"></param>
        /// <param name="currentMeasurementLoopStage"></param>
        protected override void InsertTimeVariable(List<string> variables, MeasurementLoopStages currentMeasurementLoopStage)
        {
            // Init and VersusOCP always use the base time variable. Equilibration does so only on
            // devices without an IS starting range, so on those devices HasACEquilibration has no
            // effect here.
            bool condition = currentMeasurementLoopStage == MeasurementLoopStages.Init ||
                currentMeasurementLoopStage == MeasurementLoopStages.VersusOCP ||
                (currentMeasurementLoopStage == MeasurementLoopStages.Equilibration && !Capabilities.SupportsISStartingRange);
            if (condition)
            {
                base.InsertTimeVariable(variables, currentMeasurementLoopStage);
            }
            else
            {
                // Short-circuiting means GetEISMethod is only read in the Measurement stage.
                // Example: Equilibration on a device with an IS starting range and
                // HasACEquilibration false emits nothing here at all.
                if (
                    (currentMeasurementLoopStage == MeasurementLoopStages.Measurement && GetEISMethod().ScanType == Techniques.Impedance.enumScanType.TimeScan && GetEISMethod().FreqType == Techniques.Impedance.enumFrequencyType.Fixed) ||
                    (currentMeasurementLoopStage == MeasurementLoopStages.Equilibration && HasACEquilibration)
                    )
                {
                    // The first callback resets the tick clock and sets the interval, using the
                    // method's IntervalTime in Measurement and a fixed 0.2 in Equilibration. The
                    // second callback reads the tick into ExtraVariable.
                    SetConditionalStatement(new string[] { Parameters.ExtraVariable + CommonToPSVars.GetTimeVarSuffix() },
                        () =>
                        {
                            Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.TickReset, _indentation));
                            Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetInterval,
                                ConvertValue(currentMeasurementLoopStage == MeasurementLoopStages.Measurement ? GetEISMethod().IntervalTime : 0.2f, 0), _indentation));
                        },
                        () =>
                        {
                            Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.Tick, Parameters.ExtraVariable, _indentation));
                        });

                }
            }

        }
        /// <summary>
        /// Insert Timedata variable.
        /// For the measurement loop, the timedata clock is already reset in the InsertTimeVariable
        /// </summary>
        /// <param name="currentMeasurementLoopStage"></param>
        protected override void InitTimeDataVariable(MeasurementLoopStages currentMeasurementLoopStage)
        {
            if (currentMeasurementLoopStage != MeasurementLoopStages.Measurement)
            {
                base.InitTimeDataVariable(currentMeasurementLoopStage);
            }
        }

        protected override void UpdateTimeDataVariable(MeasurementLoopStages currentMeasurementLoopStage, float? interval = null)
        {
            // The base update runs only outside Measurement, whatever the scan type, and outside
            // Equilibration when AC equilibration is on. Example: Equilibration with
            // HasACEquilibration false still calls the base.
            if (currentMeasurementLoopStage != MeasurementLoopStages.Measurement && (currentMeasurementLoopStage != MeasurementLoopStages.Equilibration || !HasACEquilibration))
            {
                base.UpdateTimeDataVariable(currentMeasurementLoopStage, interval);
            }
        }

        /// <summary>
        /// Left empty, so impedance scripts add no optional extra-value arguments or variables.
        /// </summary>
        protected override void AppendOptionalExtraValueArgs(List<string> args, ref List<string> variables, MeasurementLoopStages currentMeasurementLoopStage)
        {
            return;
        }

        /// <summary>
        /// Empty override: no digital trigger line is emitted at the start.
        /// </summary>
        protected override void SetDigitalTriggerOnStart()
        {
            return;
        }

        /// <summary>
        /// Returns no variables and an empty line list, so callers get nothing to measure or emit
        /// for the extra variable.
        /// </summary>
        protected override string[] MeasureExtraVariable(out List<ScriptLine> scriptLines)
        {
            scriptLines = new List<ScriptLine>();
            return new string[0];
        }

        protected override void AwaitInterval()
        {
            // Precedence groups this as (time scan and fixed frequency) or HasACEquilibration. The
            // stage is not checked, so with AC equilibration the wait is emitted in every stage
            // that calls this. GetEISMethod is read first, whatever HasACEquilibration is.
            bool condition = GetEISMethod().ScanType == Techniques.Impedance.enumScanType.TimeScan &&
                GetEISMethod().FreqType == Techniques.Impedance.enumFrequencyType.Fixed || HasACEquilibration;

            if (condition)
            {
                Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.AwaitInterval, _indentation));
            }
        }

        protected override void UpdateCalculatedVariables(MeasurementLoopStages currentMeasurementLoopStage)
        {
            // Base calculations come first, so the lines added below follow them in the script.
            base.UpdateCalculatedVariables(currentMeasurementLoopStage);
            if (currentMeasurementLoopStage == MeasurementLoopStages.Measurement)
            {
                if (GetEISMethod().ScanType == Techniques.Impedance.enumScanType.TimeScan && 
                    GetEISMethod().FreqType == Techniques.Impedance.enumFrequencyType.Fixed)
                {
                    // Only one callback is given here. It adds IntervalTime to ExtraVariable,
                    // tagged with the TIME packet identifier, keeping the time variable in step
                    // with the interval set in InsertTimeVariable.
                    SetConditionalStatement(new string[] { Parameters.ExtraVariable + CommonToPSVars.GetTimeVarSuffix() },
                        () =>
                        {
                            Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.Add, new string[] { Parameters.ExtraVariable,
                                ConvertValue(GetEISMethod().IntervalTime, 0),
                                MethodScriptDeviceCapabilities.GetPckID(MethodScriptDeviceCapabilities.PckIDs.TIME) }, _indentation));
                        });

                    // When time-domain data is shown, a loop over Index2Variable with increment
                    // sends one packet per pass with the current and potential elements. The
                    // additional time-domain array is included when dual EIS is recorded.
                    if (ShowISTDD)
                    {
                        if (RecordDualEIS)
                        {

                            SetGenericLoop(() =>
                            {
                                SendPacket(new List<string>() { Parameters.CurrentArray + CommonToPSVars.GetIndexAtEndArgVarSuffix() + Parameters.IndexVariable + CommonToPSVars.GetTimeVarSuffix(),
                            Parameters.PotentialArray + CommonToPSVars.GetIndexAtEndArgVarSuffix() + Parameters.IndexVariable + CommonToPSVars.GetTimeVarSuffix(),
                            Parameters.AdditionalTimeDomainArray + CommonToPSVars.GetIndexAtEndArgVarSuffix() + Parameters.IndexVariable + CommonToPSVars.GetTimeVarSuffix() });

                            }, Parameters.Index2Variable, increment: true);
                        }
                        else
                        {

                            SetGenericLoop(() =>
                            {
                                SendPacket(new List<string>() { Parameters.CurrentArray + CommonToPSVars.GetIndexAtEndArgVarSuffix() + Parameters.IndexVariable + CommonToPSVars.GetTimeVarSuffix(),
                            Parameters.PotentialArray + CommonToPSVars.GetIndexAtEndArgVarSuffix() + Parameters.IndexVariable + CommonToPSVars.GetTimeVarSuffix() });

                            }, Parameters.Index2Variable, increment: true);
                        }
                    }
                    // Added after the packet loop: ExtraVariable is bounded by the method's
                    // RunTime and the script aborts once the limit is passed.
                    SetLimits(Parameters.ExtraVariable, GetEISMethod().RunTime, CommonToPSVars.GetTimeVarSuffix(), LimitAction.Abort);
                }
                else
                {
                    // Other scan types send the same packets but add no time increment and no
                    // RunTime limit.
                    if (ShowISTDD)
                    {
                        if (RecordDualEIS)
                        {
                            SetGenericLoop(() =>
                            {
                                SendPacket(new List<string>() { Parameters.CurrentArray + CommonToPSVars.GetIndexAtEndArgVarSuffix() + Parameters.IndexVariable + CommonToPSVars.GetTimeVarSuffix(),
                            Parameters.PotentialArray + CommonToPSVars.GetIndexAtEndArgVarSuffix() + Parameters.IndexVariable + CommonToPSVars.GetTimeVarSuffix(),
                            Parameters.AdditionalTimeDomainArray + CommonToPSVars.GetIndexAtEndArgVarSuffix() + Parameters.IndexVariable + CommonToPSVars.GetTimeVarSuffix()});
                            }, Parameters.Index2Variable, increment: true);
                        }
                        else
                        {
                            SetGenericLoop(() =>
                            {
                                SendPacket(new List<string>() { Parameters.CurrentArray + CommonToPSVars.GetIndexAtEndArgVarSuffix() + Parameters.IndexVariable + CommonToPSVars.GetTimeVarSuffix(),
                            Parameters.PotentialArray + CommonToPSVars.GetIndexAtEndArgVarSuffix() + Parameters.IndexVariable + CommonToPSVars.GetTimeVarSuffix()});
                            }, Parameters.Index2Variable, increment: true);
                        }
                    }
                }


            }
            else if (currentMeasurementLoopStage == MeasurementLoopStages.Equilibration && HasACEquilibration)
            {
                // AC equilibration is bounded by an abort limit on ExtraVariable at
                // EquilibrationTime.
                SetLimits(Parameters.ExtraVariable, EquilibrationTime, CommonToPSVars.GetTimeVarSuffix(), LimitAction.Abort);

            }

        }
    }
}

namespace CalnoRen
{
    /// <summary>Text that joins script variable names into element references (array[index]).</summary>
    internal static class CommonToPSVars
    {
        /// <summary>
        /// Opens the element index. Arguments are joined as name + "[" + index + "]", so an array c
        /// and index i give c[i].
        /// </summary>
        internal static string GetIndexAtEndArgVarSuffix() => "[";
        /// <summary>
        /// Closes the element reference; despite the name, it returns only the closing bracket.
        /// </summary>
        internal static string GetTimeVarSuffix() => "]";
    }
}
