/*
 * Builds a script with one mux configuration line, made from a model code and a channel number,
 * between begin and end lines.
 */
using System;
using CalnoRen;
using CalnoRen.Devices;

internal sealed class MuxConfigScript : CustomMethodScript
{
	public MuxConfigScript(MethodScriptDeviceCapabilities deviceCaps, MuxModel model, uint channel) : base(deviceCaps)
	{
		Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.BeginScript, _indentation));
		
		string modelSettingLine = "";
		// Each listed model maps to its own code; any other model throws, so the constructor fails
		// before a configuration line is added.
		switch(model)
		{
			case MuxModel.MUX8:
				modelSettingLine = "t8";
				break;
			case MuxModel.MUX16:
				modelSettingLine = "t16";
				break;
			case MuxModel.MUX8R2:
				modelSettingLine = "t8R2";
				break;
			case MuxModel.PicoMUX16:
				modelSettingLine = "t16Pico";
				break;
			case MuxModel.PicoMUX256:
				modelSettingLine = "t256";
				break;
			default:
				throw new ArgumentOutOfRangeException("No MUX settings string available");
		}
		// The channel is zero-padded to three digits: channel 7 gives e007, while 1234 stays
		// e1234.
		string channelSettingLine = "e" + channel.ToString("D3");
		string[] args = new string[] { modelSettingLine, channelSettingLine};
		Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.MuxConfig, args, _indentation));
		
		Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.EndScript, _indentation));
	}
}
