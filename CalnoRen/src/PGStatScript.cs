/*
 * Builds a script that puts one potentiostat channel into a chosen mode and cell state. The
 * constructor opens the script and dispatches on the mode to a setup routine that appends to the
 * shared Builder. It then closes the script, so every generated body sits between BeginScript and
 * EndScript. Potentiostatic modes fix the cell potential and may configure the bipot,
 * galvanostatic mode fixes the applied current, and DACOff only selects channel and mode. Each
 * setup routine checks its float inputs before appending anything.
 */
using CalnoRen;
using CalnoRen.Devices;
using System;
using static CalnoRen.Devices.MethodScriptDeviceCapabilities;
using static CalnoRen.MethodScript;

internal sealed class PGStatScript : CustomMethodScript
{
    internal PGStatScript(MethodScriptDeviceCapabilities caps, PGStatModes pgStatMode, bool useCell = false, CurrentRange currentRange = null, PotentialRange potentialRange = null, float expectedPotential = float.NaN, float currentLevel = float.NaN, float maxBandwidth = float.NaN, PotentionstatChannels potentiostatChannels = PotentionstatChannels.Ch0, bool useBipot = false, Method.EnumCalnoRenBipotMode bipotMode = Method.EnumCalnoRenBipotMode.offset, CurrentRange bipotRange = null, float bipotLevel = float.NaN) : base(caps)
    {
        Builder.Add(new ScriptLine(MSCommands.BeginScript, _indentation));

        switch (pgStatMode)
        {
            // Only the channel and mode are written here; no range, bandwidth or cell commands
            // follow.
            case PGStatModes.DACOff: //Standby, cell off
                Builder.Add(new ScriptLine(MSCommands.SetPGStatChannel, caps.SupportedChannelsToMicroRSV(potentiostatChannels), _indentation));
                Builder.Add(ScriptLine.SetPGStatMode(pgStatMode, _indentation));
                break;
            case PGStatModes.LowSpeed:
            case PGStatModes.Combined:
            case PGStatModes.HighSpeed:
                SetupPotentiostatPart(caps, pgStatMode, useCell, currentRange, expectedPotential, potentiostatChannels, useBipot, bipotMode, bipotRange, bipotLevel, maxBandwidth);
                break;
            case PGStatModes.GalvanoStatic:
                SetupGalvanostatPart(caps, pgStatMode, useCell, potentialRange, currentRange, currentLevel, maxBandwidth, potentiostatChannels);
                break;
            // OCP and PolyWE are recognised modes but have no script here, so they throw
            // NotSupportedException rather than the out-of-range error below.
            case PGStatModes.OCP:
            case PGStatModes.PolyWE:
                throw new NotSupportedException();
            default:
                throw new ArgumentOutOfRangeException(nameof(pgStatMode), pgStatMode, null);
        }

        Builder.Add(new ScriptLine(MSCommands.EndScript, _indentation));

    }

    /// <summary>
    /// Appends the potentiostatic setup in a fixed order: channel and mode, current range,
    /// bandwidth, potential limits, potential and finally the cell switch, so the cell is switched
    /// last.
    /// </summary>
    private void SetupPotentiostatPart(MethodScriptDeviceCapabilities caps, PGStatModes pgStatMode, bool useCell, CurrentRange currentRange, float expectedPotential, PotentionstatChannels potentiostatChannels, bool useBipot, Method.EnumCalnoRenBipotMode bipotMode, CurrentRange bipotRange, float bipotLevel, float maxBandwidth)
    {
        // Both floats are required in these modes because each is written into a line below
        // without further checks.
        if (float.IsNaN(maxBandwidth))
        {
            throw new ArgumentException("Max bandwidth is not defined");
        }
        if (float.IsNaN(expectedPotential))
        {
            throw new ArgumentException("Current setpoint is not defined");
        }

        if (useBipot)
        {
            Builder.Add(new ScriptLine(MSCommands.SetPGStatChannel, caps.SupportedChannelsToMicroRSV(potentiostatChannels), _indentation));
            // EmStatPico devices are always put in LowSpeed when the bipot is used, whatever mode
            // was requested.
            Builder.Add(ScriptLine.SetPGStatMode(this.Capabilities is EmStatPicoCapabilities ? PGStatModes.LowSpeed : pgStatMode, _indentation));
            // The enum value is shifted by one before writing, so a member with value 0 is sent as
            // 1.
            Builder.Add(new ScriptLine(MSCommands.SetBiPotMode, ((int)bipotMode) + 1, _indentation));
            Builder.Add(new ScriptLine(MSCommands.SetBipotPotential, MethodScript.ConvertValue(bipotLevel, 0), _indentation));
            // The bipot current range goes under the CURRENT_BIPOT packet id, separate from the
            // main current range set after this branch.
            Builder.Add(RangeScriptLines.CreateRangeLine(bipotRange, caps, _indentation, MethodScriptDeviceCapabilities.PckIDs.CURRENT_BIPOT));
        }
        else
        {
            // On devices reporting more than one supported channel, another channel is set to
            // DACOff before the requested one is set up: Ch1 turns off Ch2, and any other choice
            // turns off Ch3.
            if (Enum<PotentionstatChannels>.GetFlagCount(Capabilities.SupportedPotentiostatChannels) > 1)
            {
                Builder.Add(new ScriptLine(MSCommands.SetPGStatChannel, caps.SupportedChannelsToMicroRSV(potentiostatChannels == PotentionstatChannels.Ch1 ? PotentionstatChannels.Ch2 : PotentionstatChannels.Ch3), _indentation));
                Builder.Add(ScriptLine.SetPGStatMode(PGStatModes.DACOff, _indentation));
            }

            // select channel and mode
            Builder.Add(new ScriptLine(MSCommands.SetPGStatChannel, caps.SupportedChannelsToMicroRSV(potentiostatChannels), _indentation));
            Builder.Add(ScriptLine.SetPGStatMode(pgStatMode, _indentation));
        }

        // Setting the current range to SetRange <num> <range>
        Builder.Add(RangeScriptLines.CreateRangeLine(currentRange, caps, _indentation, MethodScriptDeviceCapabilities.PckIDs.CURRENT));
        Builder.Add(new ScriptLine(MSCommands.SetMaxBandwidth, MethodScript.ConvertValue(maxBandwidth, 0), _indentation));
        // Minimum and maximum are both the expected potential, so the cell potential range is
        // pinned to that single value.
        Builder.Add(new ScriptLine(MSCommands.SetRangeMinMax, new[] { "cell", MethodScript.ConvertValue(expectedPotential, 0), MethodScript.ConvertValue(expectedPotential, 0) }, _indentation));
        Builder.Add(new ScriptLine(MSCommands.SetCellPotential, MethodScript.ConvertValue(expectedPotential, 0), _indentation));
        Builder.Add(new ScriptLine(useCell ? MSCommands.SetCellOn : MSCommands.SetCellOff, _indentation));

    }

    /// <summary>
    /// Appends the galvanostatic setup: channel and mode, potential and applied-current ranges,
    /// bandwidth, cell switch, and the current setpoint last.
    /// </summary>
    private void SetupGalvanostatPart(MethodScriptDeviceCapabilities caps, PGStatModes pgStatMode, bool useCell, PotentialRange potentialRange, CurrentRange currentRange, float currentLevel, float maxBandwidth, PotentionstatChannels potentiostatChannels)
    {
        if (float.IsNaN(maxBandwidth))
        {
            throw new ArgumentException("Max bandwidth is not defined");
        }
        // The current level is checked only when the cell is switched on; with the cell off,
        // currentLevel is written to SetCellCurrent whatever its value.
        if (useCell && float.IsNaN(currentLevel))
        {
            throw new ArgumentException("Current setpoint is not defined");
        }

        // Only on Nexus devices with the cell on is the potential measured first and handed to
        // SetCellOn. The variable is declared before the measurement line that refers to it.
        bool measurePotential = Capabilities is NexusCapabilities && useCell;
        if (measurePotential)
        {
            DeclareVariables(new[] { Parameters.PotentialVariable });
        }

        // select channel and mode
        Builder.Add(new ScriptLine(MSCommands.SetPGStatChannel, caps.SupportedChannelsToMicroRSV(potentiostatChannels), _indentation));
        Builder.Add(ScriptLine.SetPGStatMode(pgStatMode, _indentation));

        Builder.Add(RangeScriptLines.CreateRangeLine(potentialRange, caps, _indentation, MethodScriptDeviceCapabilities.PckIDs.POTENTIAL_WE_RE));
        Builder.Add(RangeScriptLines.CreateRangeLine(currentRange, caps, _indentation, MethodScriptDeviceCapabilities.PckIDs.APPLIED_CURRENT));
        Builder.Add(new ScriptLine(MSCommands.SetMaxBandwidth, MethodScript.ConvertValue(maxBandwidth, 0), _indentation));

        if (measurePotential)
        {
            Builder.Add(new ScriptLine(MSCommands.MeasureDataPoint, new[] { "", Parameters.PotentialVariable, MethodScriptDeviceCapabilities.GetPckChar(MethodScriptDeviceCapabilities.PckIDs.POTENTIAL_WE_RE) }, _indentation));
            Builder.Add(new ScriptLine(MSCommands.SetCellOn, new[] { "" + Parameters.PotentialVariable + "" }, _indentation));
        }
        else
        {
            Builder.Add(new ScriptLine(useCell ? MSCommands.SetCellOn : MSCommands.SetCellOff, _indentation));
        }

        Builder.Add(new ScriptLine(MSCommands.SetCellCurrent, MethodScript.ConvertValue(currentLevel, 0), _indentation));
    }


}
