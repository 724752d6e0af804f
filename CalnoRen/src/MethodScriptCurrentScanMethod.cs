/*
 * Abstract base for current-scan techniques that builds their MethodScript pretreatment, cell
 * switching and equilibration lines. When pretreatment is included, the input ranging, mode and
 * bandwidth hooks emit nothing. SetPretreatment then writes those settings itself: first
 * high-speed pretreatment settings with current auto-ranging, then the measurement mode, bandwidth
 * and potential and applied-current ranging. Equilibration is reported as unsupported, yet
 * SetEquilabration still emits a zero-current step when the whole-second equilibration time is
 * positive.
 */
using CalnoRen.Devices;
using CalnoRen.Techniques;
using System.Collections.Generic;
using static CalnoRen.MethodScript;

namespace CalnoRen
{
    public abstract class MethodScriptCurrentScanMethod : MethodScriptScanMethod
    {
        protected MethodScriptCurrentScanMethod(Method method, CalnoRen.Devices.MethodScriptDeviceCapabilities capabilities, bool forEditor, CalnoRen.Comm.ClientConnectionMS connMS = null) : base(method, capabilities, forEditor, connMS) { }

        private ICurrentScan CurrentScan => this.Method as ICurrentScan;

        protected override void SetInputRange(Ranging iRanging, RangingPotential eRanging, bool isPretreatment = false, bool isVsOCP = false)
        {
            // Skipped with pretreatment because SetPretreatment emits the same ranging after the
            // base pretreatment.
            if (!IncludePretreatment) SetePGStatRanging(eRanging);
        }

        private void SetePGStatRanging(RangingPotential a)
        {
            Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(a, Capabilities, _indentation, MethodScriptDeviceCapabilities.PckIDs.POTENTIAL_WE_RE));
            // Each call adds auto-ranging lines: first the potential between working and reference
            // electrode, then the applied current range.
            Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(CurrentScan.AppliedCurrentRange, Capabilities, _indentation, MethodScriptDeviceCapabilities.PckIDs.APPLIED_CURRENT));
        }

        protected override void SetPGStatMode(PGStatModes mode)
        {
            if (!IncludePretreatment) base.SetPGStatMode(mode);
        }

        protected override void SetBandwidth()
        {
            if (!IncludePretreatment) base.SetBandwidth();
        }

        protected override void SetCell(bool cellOn, float value = float.NaN, bool vsOCP = false)
        {
            if (cellOn)
            {
                // An explicit value is applied as a cell potential; without one, the cell is
                // switched on according to the device capabilities.
                if (!float.IsNaN(value))
                {
                    Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetCellPotential, ConvertValue(value), indentation: _indentation));
                    Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetCellOn, indentation: _indentation));
                }
                else
                {
                    if (Capabilities is NexusCapabilities)
                    {
                        // On Nexus capabilities the potential is measured after a
                        // bandwidth-dependent delay into the potential variable, and the cell is
                        // then switched on at that measured potential.
                        Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.MeasureDataPoint, args: new[] { ConvertValue(Capabilities.SetCellDelay(this.Method.Bandwidth)), Parameters.PotentialVariable, MethodScriptDeviceCapabilities.GetPckIDString(MethodScriptDeviceCapabilities.PckIDs.POTENTIAL_WE_RE) }, indentation: _indentation));
                        Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetCellOn, args: new[] { Parameters.PotentialVariable }, indentation: _indentation));
                    }
                    else
                    {
                        // Other devices get a zero cell current before the cell is switched on.
                        Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetCellCurrent, ConvertValue(0, 0), indentation: _indentation));
                        Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetCellOn, indentation: _indentation));
                    }
                }
            }
            else Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetCellOff, indentation: _indentation));
        }

        protected override bool SupportsEquilibration
        {
            get
            {
                return false;
            }
        }

        protected override void SetPretreatment(bool resetERanging = true)
        {
            // Calls the base mode directly because this class's override emits nothing while
            // IncludePretreatment is set.
            base.SetPGStatMode(PGStatModes.HighSpeed);
            SetBandwidth(PremeasurementBandwidth);

            // Set iRange
            Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(this.Method.Ranging, Capabilities, _indentation, MethodScriptDeviceCapabilities.PckIDs.CURRENT));
            // Passes false so the base does not reset potential ranging; SetePGStatRanging sets it
            // below after the measurement mode and bandwidth are restored.
            base.SetPretreatment(false);
            base.SetPGStatMode(this.Method.PGStatMode);
            SetBandwidth(this.Method.Bandwidth);
            SetePGStatRanging(this.Method.RangingPotential);

            SetCell(true);
        }

        protected override void SetEquilabration()
        {
            // stop the stirrer
            if (this.Method.UseStirrer) SetStirrer(false);
            // The cast truncates, so an equilibration time of 0.9 becomes 0 and no equilibration
            // step is emitted.
            int eqTime = (int)CurrentScan.GEquilibrationTime;
            if (eqTime > 0) ApplyCurrent(eqTime, 0F, MeasurementLoopStages.Equilibration, CurrentRanges.cr1uA);
        }
    }
}
