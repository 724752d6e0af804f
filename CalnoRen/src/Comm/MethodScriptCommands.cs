using CalnoRen.Devices;
using static CalnoRen.Devices.MethodScriptDeviceCapabilities;

namespace CalnoRen
{
    // Short scripts the MethodSCRIPT connection sends for manual control of the cell.

    /// <summary>A script of one command between the begin and end lines.</summary>
    internal abstract class SingleCommandScript : CustomMethodScript
    {
        protected SingleCommandScript(MethodScriptDeviceCapabilities caps, MSCommands command, string arg) : base(caps)
        {
            Builder.Add(new ScriptLine(MSCommands.BeginScript, _indentation));
            Builder.Add(new ScriptLine(command, new[] { arg }, _indentation));
            Builder.Add(new ScriptLine(MSCommands.EndScript, _indentation));
        }
    }

    /// <summary>Sets the cell potential (V).</summary>
    internal sealed class PotentialSetting : SingleCommandScript
    {
        internal PotentialSetting(MethodScriptDeviceCapabilities caps, float potential) : base(caps, MSCommands.SetCellPotential, ConvertValue(potential))
        {
        }
    }

    /// <summary>Sets the cell potential (V) without touching the potential range.</summary>
    internal sealed class PotentialNoRangeScript : SingleCommandScript
    {
        internal PotentialNoRangeScript(MethodScriptDeviceCapabilities caps, float potential) : base(caps, MSCommands.SetCellPotential, ConvertValue(potential))
        {
        }
    }

    /// <summary>Sets the cell current (A) in galvanostatic mode.</summary>
    internal sealed class CurrentSetScript : SingleCommandScript
    {
        internal CurrentSetScript(MethodScriptDeviceCapabilities caps, float current) : base(caps, MSCommands.SetCellCurrent, ConvertValue(current))
        {
        }
    }

    /// <summary>Sets the potentiostat mode and the current and potential ranges.</summary>
    internal sealed class SetCellRangesScript : CustomMethodScript
    {
        internal SetCellRangesScript(MethodScriptDeviceCapabilities caps, PGStatModes mode, CurrentRange cr, PotentialRange pr) : base(caps)
        {
            Builder.Add(new ScriptLine(MSCommands.BeginScript, _indentation));
            Builder.Add(ScriptLine.SetPGStatMode(mode));
            if (cr != null)
                Builder.Add(RangeScriptLines.CreateRangeLine(cr, caps, PckIDs.CURRENT));
            if (pr != null)
                Builder.Add(RangeScriptLines.CreateRangeLine(pr, caps, PckIDs.POTENTIAL_WE_RE));
            Builder.Add(new ScriptLine(MSCommands.EndScript, _indentation));
        }
    }

    /// <summary>Sets mode and ranges and switches the cell on or off.</summary>
    internal sealed class SetCellStateRangesScript : CustomMethodScript
    {
        internal SetCellStateRangesScript(MethodScriptDeviceCapabilities caps, PGStatModes mode, bool cellOn, CurrentRange cr, PotentialRange pr) : base(caps)
        {
            Builder.Add(new ScriptLine(MSCommands.BeginScript, _indentation));
            Builder.Add(ScriptLine.SetPGStatMode(mode));
            if (cr != null)
                Builder.Add(RangeScriptLines.CreateRangeLine(cr, caps, PckIDs.CURRENT));
            if (pr != null)
                Builder.Add(RangeScriptLines.CreateRangeLine(pr, caps, PckIDs.POTENTIAL_WE_RE));
            Builder.Add(new ScriptLine(cellOn ? MSCommands.SetCellOn : MSCommands.SetCellOff, _indentation));
            Builder.Add(new ScriptLine(MSCommands.EndScript, _indentation));
        }
    }

    /// <summary>Sets the maximum bandwidth (Hz).</summary>
    internal sealed class SetBandwidthScript : SingleCommandScript
    {
        internal SetBandwidthScript(MethodScriptDeviceCapabilities caps, float bandwidth) : base(caps, MSCommands.SetMaxBandwidth, ConvertValue(bandwidth))
        {
        }
    }

    /// <summary>Selects a multiplexer channel.</summary>
    internal sealed class MuxChannelCommand : SingleCommandScript
    {
        internal MuxChannelCommand(MethodScriptDeviceCapabilities caps, int channel) : base(caps, MSCommands.SetMuxChannel, channel.ToString())
        {
        }
    }

    /// <summary>Configures the digital lines of the mask as outputs and sets them to the value.</summary>
    internal sealed class SetterCommand : CustomMethodScript
    {
        internal SetterCommand(MethodScriptDeviceCapabilities caps, int value, int outputMask) : base(caps)
        {
            Builder.Add(new ScriptLine(MSCommands.BeginScript, _indentation));
            Builder.Add(new ScriptLine(MSCommands.ConfigGPIO, new[] { $"0x{outputMask:x}", "1" }, _indentation));
            Builder.Add(new ScriptLine(MSCommands.SetGPIO, new[] { $"0x{value:x}" }, _indentation));
            Builder.Add(new ScriptLine(MSCommands.EndScript, _indentation));
        }
    }

    /// <summary>Reads the digital input lines of the mask and sends them as a pin-mask package.</summary>
    internal sealed class ScriptCommand : CustomMethodScript
    {
        internal ScriptCommand(MethodScriptDeviceCapabilities caps, byte mask) : base(caps)
        {
            Builder.Add(new ScriptLine(MSCommands.BeginScript, _indentation));
            Builder.Add(new ScriptLine(MSCommands.DeclareVariable, new[] { Parameters.PinVariable }, _indentation));
            Builder.Add(new CustomScriptLine("get_gpio", Parameters.PinVariable + " 0x" + mask.ToString("x"), _indentation));
            SendPacket(new[] { Parameters.PinVariable });
            Builder.Add(new ScriptLine(MSCommands.EndScript, _indentation));
        }
    }

    /// <summary>A script of one named instrument command with one value.</summary>
    internal sealed class ScriptBuilder : CustomMethodScript
    {
        internal ScriptBuilder(MethodScriptDeviceCapabilities caps, string command, int value) : base(caps)
        {
            Builder.Add(new ScriptLine(MSCommands.BeginScript, _indentation));
            Builder.Add(new CustomScriptLine(command, value.ToString(), _indentation));
            Builder.Add(new ScriptLine(MSCommands.EndScript, _indentation));
        }
    }

    /// <summary>Sets the external (auxiliary) output voltage.</summary>
    internal sealed class ExternalOutputScript : CustomMethodScript
    {
        internal ExternalOutputScript(MethodScriptDeviceCapabilities caps, float voltage) : base(caps)
        {
            Builder.Add(new ScriptLine(MSCommands.BeginScript, _indentation));
            Builder.Add(new CustomScriptLine("set_ext_out", ConvertValue(voltage), _indentation));
            Builder.Add(new ScriptLine(MSCommands.EndScript, _indentation));
        }
    }

    /// <summary>Asks the multiplexer how many channels it has and sends the count as a package.</summary>
    internal sealed class MuxScriptBuilder : CustomMethodScript
    {
        internal MuxScriptBuilder(MethodScriptDeviceCapabilities caps) : base(caps)
        {
            Builder.Add(new ScriptLine(MSCommands.BeginScript, _indentation));
            Builder.Add(new ScriptLine(MSCommands.DeclareVariable, new[] { Parameters.IndexVariable }, _indentation));
            Builder.Add(new CustomScriptLine("mux_get_card_count", Parameters.IndexVariable, _indentation));
            SendPacket(new[] { Parameters.IndexVariable });
            Builder.Add(new ScriptLine(MSCommands.EndScript, _indentation));
        }
    }
}
