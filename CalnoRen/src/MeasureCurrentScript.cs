/*
 * Builds a script that declares a current variable, measures it once over a duration derived from
 * the power frequency, and sends it in a packet, all between begin and end lines.
 */
using CalnoRen;
using CalnoRen.Data;
using CalnoRen.Devices;
using static CalnoRen.Method;

internal sealed class MeasureCurrentScript : CustomMethodScript
{
	internal MeasureCurrentScript(MethodScriptDeviceCapabilities deviceCaps) : base(deviceCaps)
	{
		Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.BeginScript, _indentation));
		Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.DeclareVariable, Parameters.CurrentVariable, _indentation));
        // Integer division: at 50 the result is 20 * 3 = 60 ms, while at 60 the 1000 / 60
        // truncates to 16, giving 48 ms.
        int millisecondsToSleep = 1000 / PowerFreq * 3;	//measure over 3 powerline cycles

		// The -c argument carries that duration, and the result is stored in the variable declared
		// above.
		Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.MeasureDataPoint, new string[] { $"-c{millisecondsToSleep}", Parameters.CurrentVariable, MethodScriptDeviceCapabilities.GetSingleId(MethodScriptDeviceCapabilities.PckIDs.CURRENT) }, _indentation));
		SendPacket(new string[] { Parameters.CurrentVariable });
					
		Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.EndScript, _indentation));
	}
}
