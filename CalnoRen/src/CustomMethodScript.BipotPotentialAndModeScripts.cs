/*
 * Three script builders each fill the inherited Builder with MethodScript lines in order from
 * constructors alone, starting with BeginScript and ending with EndScript. BipotCurrentScript2
 * switches to channel Ch1, takes one current reading into a declared variable, sends it and
 * switches back to Ch0. PotentialMeasurementScript takes two potential readings of the chosen
 * packet type, with a wait between them, and sends only the variable. PGStatModeScript sets
 * current and potential ranges for the given mode and then turns the cell on or off.
 */
using CalnoRen;
using CalnoRen.Devices;

internal sealed class BipotCurrentScript2 : CustomMethodScript
{
    internal BipotCurrentScript2(MethodScriptDeviceCapabilities caps) : base(caps)
    {
        Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.BeginScript, _indentation));

        // The measurement that follows runs on Ch1, and the switch back to Ch0 comes after the
        // packet is sent, so the device is left on Ch0 when the script ends.
        var command = caps.PGStatChannelCommand(PotentionstatChannels.Ch1);
        Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetPGStatChannel, command, _indentation));
        Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.DeclareVariable, Parameters.BipotCurrentVarialble, _indentation));

        // Integer division truncates before the multiply. A PowerFreq of 50 gives 1000/50*3 = 60,
        // and 60 gives 16*3 = 48, not 50.
        int powerFreqUs = 1000 / Method.PowerFreq * 3;//3 power cycles

        Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.MeasureDataPoint,
            new[] { string.Format("EIS_DelayTime:{0}", powerFreqUs), //hack delay measurement
                             Parameters.BipotCurrentVarialble,
                             MethodScriptDeviceCapabilities.Serialize(MethodScriptDeviceCapabilities.PckIDs.CURRENT) }, _indentation));

        SendPacket(new[] { Parameters.BipotCurrentVarialble }); //if pstat does not measure in time, won't get a result
        Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetPGStatChannel, caps.PGStatChannelCommand(PotentionstatChannels.Ch0), _indentation));
        Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.EndScript, _indentation));
    }

}

internal sealed class PotentialMeasurementScript : CustomMethodScript
{
    internal PotentialMeasurementScript(MethodScriptDeviceCapabilities caps, MethodScriptDeviceCapabilities.PckIDs pckID, float timeOffset, int powerFreq = 0) : base(caps)
    {
        Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.BeginScript, _indentation));
        Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.DeclareVariable, Parameters.PotentialVariable, _indentation));

        // A powerFreq of zero, the default, means the delay comes from Method.PowerFreq. Any other
        // value is used directly as the delay.
        bool selfpowerfreq = powerFreq == 0;
        if (selfpowerfreq)
        {
            // For example, a PowerFreq of 50 gives 5000/50 = 100, and 60 gives 83 after
            // truncation.
            powerFreq = 5000 / Method.PowerFreq;
        }

        Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.MeasureDataPoint,
                         new[] { "EIS_FirstPotential",
                         Parameters.PotentialVariable, //the variable
                         MethodScriptDeviceCapabilities.Serialize(pckID) }, _indentation));

        // If ConvertValue returns null, the Wait line gets an empty argument instead.
        Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.Wait, ConvertValue(timeOffset) ?? "", _indentation));

        // This reading overwrites the same variable as the first one, so the packet only carries
        // this second value.
        Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.MeasureDataPoint,
                         new[] { string.Format("EIS_DelayTime:{0}", powerFreq), //hack delay measurement
                         Parameters.PotentialVariable, //the variable
                         MethodScriptDeviceCapabilities.Serialize(pckID) }, _indentation));

        SendPacket(new[] { Parameters.PotentialVariable }); //if pstat does not measure in time, won't get a result
        Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.EndScript, _indentation));
    }
}

internal sealed class PGStatModeScript : CustomMethodScript
{
    internal PGStatModeScript(MethodScriptDeviceCapabilities caps, MethodScript.PGStatModes mode, bool setOn, CurrentRange cr, PotentialRange pr = null) : base(caps)
    {
        // This can only become true in the galvanostatic branch. Every other mode ends with a
        // plain SetCellOn or SetCellOff.
        bool extraset = false;
        Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.BeginScript, _indentation));
        //set ranges and charge
        if (mode != MethodScript.PGStatModes.GalvanoStatic)
        {
            // In non-galvanostatic modes the current range uses the CURRENT packet ID, and a
            // potential range is added only when pr is given.
            Builder.Add(RangeScriptLines.CreateRangeLine(cr, caps, _indentation, MethodScriptDeviceCapabilities.PckIDs.CURRENT));
            if (pr != null)
            {
                Builder.Add(RangeScriptLines.CreateRangeLine(pr, caps, _indentation, MethodScriptDeviceCapabilities.PckIDs.POTENTIAL_WE_RE));
            }
        }
        else
        {
            extraset = Capabilities is NexusCapabilities && setOn; //hack on Nexus 2002 (maybe 675), when setting cell on, the range is set to max instead of selected, set potential, potential range and charge.
            // The variable is declared before the range lines so it already exists when the
            // MoveToStart measurement at the end fills it.
            if (extraset) { DeclareVariables(new[] { Parameters.PotentialVariable }); }
            // The galvanostatic branch uses APPLIED_CURRENT for the current range. It adds the
            // potential range line without checking pr for null.
            Builder.Add(RangeScriptLines.CreateRangeLine(cr, caps, _indentation, MethodScriptDeviceCapabilities.PckIDs.APPLIED_CURRENT));
            Builder.Add(RangeScriptLines.CreateRangeLine(pr, caps, _indentation, MethodScriptDeviceCapabilities.PckIDs.POTENTIAL_WE_RE));
        }

        //first potential for hack
        if (extraset)
        {
            Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.MeasureDataPoint,
                                             new[] { "MoveToStart",
                                             Parameters.PotentialVariable, //the variable
                                             MethodScriptDeviceCapabilities.Serialize(MethodScriptDeviceCapabilities.PckIDs.POTENTIAL_WE_RE) }, _indentation));

            // The cell is turned on at the potential just measured into the variable, with the
            // suffix appended to the variable name.
            Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.SetCellOn, new[] { $"{Parameters.PotentialVariable}VtVsRef" }, _indentation));
        }
        else
        {
            // This branch handles any setOn value when extraset is false: true gives SetCellOn and
            // false gives SetCellOff.
            Builder.Add(new ScriptLine(setOn ? MethodScriptDeviceCapabilities.MSCommands.SetCellOn : MethodScriptDeviceCapabilities.MSCommands.SetCellOff, _indentation));
        }

        Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.EndScript, _indentation));
    }
}
