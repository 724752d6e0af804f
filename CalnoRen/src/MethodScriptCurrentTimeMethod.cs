/*
 * Builds MethodScript lines for a time-based measurement in which the cell is switched on without
 * a fixed potential, by appending ScriptLine entries to the shared Builder at the current
 * _indentation. When IncludePretreatment is true, the range, mode and bandwidth overrides write
 * nothing, because SetPretreatment writes those lines itself around the base pretreatment block.
 * How the cell is switched on depends on the device capabilities. Equilibration, when its time is
 * positive, applies zero current for that time.
 */
using CalnoRen.Techniques;

namespace CalnoRen
{
    public abstract class MethodScriptCurrentTimeMethod : MethodScriptTimeMethod
    {
        protected MethodScriptCurrentTimeMethod(Method method, CalnoRen.Devices.MethodScriptDeviceCapabilities capabilities, bool forEditor, CalnoRen.Comm.ClientConnectionMS connMS = null) : base(method, capabilities, forEditor, connMS) { }

        /// <summary>
        /// The method viewed as IPotentiometric, which supplies the applied current range and the
        /// equilibration time.
        /// </summary>
        IPotentiometric Tech => Method as IPotentiometric;

        /// <summary>
        /// Set input range and compliance limits of the cell.
        /// </summary>
        protected override void SetInputRange(Ranging iRanging, RangingPotential eRanging, bool isPretreatment = false, bool isVsOCP = false)
        {
            // Only potential ranging is written here, and iRanging is ignored. With pretreatment
            // included, SetPretreatment writes these lines after the pretreatment block instead,
            // so they appear once.
            if (!IncludePretreatment)
            {
                RangingPotential(eRanging);
            }
        }

        private void RangingPotential(RangingPotential ranging)
        {
            // Two auto-ranging blocks: the WE-RE potential from the given ranging, then the
            // applied current from the technique's own range.
            Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(ranging, Capabilities, _indentation, CalnoRen.Devices.MethodScriptDeviceCapabilities.PckIDs.POTENTIAL_WE_RE));
            Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(Tech.AppliedCurrentRange, Capabilities, _indentation, CalnoRen.Devices.MethodScriptDeviceCapabilities.PckIDs.APPLIED_CURRENT));
        }

        /// <summary>
        /// Set PGStat mode.
        /// </summary>
        protected override void SetPGStatMode(MethodScript.PGStatModes mode)
        {
            // Skipped for the same reason as the ranging: SetPretreatment restores the method's
            // mode itself.
            if (!IncludePretreatment)
            {
                base.SetPGStatMode(mode);
            }
        }

        /// <summary>
        /// Set measurement bandwidth.
        /// </summary>
        protected override void SetBandwidth()
        {
            if (!IncludePretreatment)
            {
                base.SetBandwidth();
            }
        }

        /// <summary>
        /// Sets the cell on, setting the potential if float.NaN is not passed
        /// </summary>
        protected override void SetCell(bool cellOn, float value = float.NaN, bool vsOCP = false)
        {
            if (cellOn)
            {
                // NaN means no potential was requested.
                if (!float.IsNaN(value))
                {
                    //set cell potential 
                    Builder.Add(new ScriptLine(Devices.MethodScriptDeviceCapabilities.MSCommands.SetCellPotential, MethodScript.ConvertValue(value), _indentation));
                    Builder.Add(new ScriptLine(Devices.MethodScriptDeviceCapabilities.MSCommands.SetCellOn, _indentation));
                }
                else
                {
                    // On Nexus devices, one potential data point is measured into the potential
                    // variable, and the cell is then switched on with an expression built from
                    // that variable.
                    bool useIRLimited = Capabilities is Devices.NexusCapabilities;
                    if (useIRLimited)
                    {
                        Builder.Add(new ScriptLine(Devices.MethodScriptDeviceCapabilities.MSCommands.MeasureDataPoint, new string[] {
                            MethodScript.ConvertValue(Capabilities.DZero(Method.Bandwidth)), Parameters.PotentialVariable, Devices.MethodScriptDeviceCapabilities.GetPckChar(Devices.MethodScriptDeviceCapabilities.PckIDs.POTENTIAL_WE_RE) }, _indentation));

                        Builder.Add(new ScriptLine(Devices.MethodScriptDeviceCapabilities.MSCommands.SetCellOn, new string[] {
                            "p" + Parameters.PotentialVariable + "-i*d" }, _indentation));
                    }
                    else
                    {
                        // On other devices the cell current is set to zero before the cell is
                        // switched on.
                        Builder.Add(new ScriptLine(Devices.MethodScriptDeviceCapabilities.MSCommands.SetCellCurrent, MethodScript.ConvertValue(0.0), _indentation));
                        Builder.Add(new ScriptLine(Devices.MethodScriptDeviceCapabilities.MSCommands.SetCellOn, _indentation));
                    }
                }

            }
            else
            {
                Builder.Add(new ScriptLine(Devices.MethodScriptDeviceCapabilities.MSCommands.SetCellOff, _indentation));
            }
        }

        protected override bool SupportsEquilibration => false;

        /// <summary>
        /// Setup the cell for pretreatment.
        /// </summary>
        protected override void SetPretreatment(bool resetERanging = true)
        {
            // The pretreatment runs in high-speed mode at the pre-measurement bandwidth with
            // current auto-ranging. The base pretreatment always gets false, whatever
            // resetERanging is. Afterwards the method's own mode, bandwidth and potential ranging
            // are restored and the cell is switched on through the NaN path.
            base.SetPGStatMode(MethodScript.PGStatModes.HighSpeed);
            SetBandwidth(PremeasurementBandwidth);
            Builder.AddRange(RangeScriptLines.CreateAutoRangingLines(Method.Ranging, Capabilities, _indentation, CalnoRen.Devices.MethodScriptDeviceCapabilities.PckIDs.CURRENT));
            base.SetPretreatment(false);
            base.SetPGStatMode(Method.PGStatMode);
            SetBandwidth(Method.Bandwidth);
            RangingPotential(Method.RangingPotential);
            SetCell(true, float.NaN, false);
        }


        /// <summary>
        /// Lets subclasses run the base pretreatment without the mode, bandwidth and range lines
        /// that the override adds.
        /// </summary>
        protected void SetBasePretreatment(bool resetERanging) => base.SetPretreatment(resetERanging);

        /// <summary>
        /// Setup the cell for equilibration.
        /// </summary>
        protected override void SetEquilabration()
        {
            if (Method.UseStirrer) SetStirrer(false);


            // Truncated to whole seconds, so 2.9 s becomes 2 and 0.5 s becomes 0, which skips
            // equilibration.
            var time_s = (int)Tech.GEquilibrationTime;
            if (time_s > 0)
            {
                // Applies zero current for time_s seconds on the 1 µA range.
                ApplyCurrent(time_s, 0, MethodScript.MeasurementLoopStages.Equilibration, CurrentRanges.cr1uA);
            }
        }
    }
}
