/// <summary>
/// Builds a short MethodScript in its constructor: it begins the script, declares a potential
/// variable, measures one data point into it, passes that variable to SendPacket and ends the
/// script.
/// </summary>
internal sealed class PotentialMeasurementScript2 : CalnoRen.CustomMethodScript
{
	internal PotentialMeasurementScript2(CalnoRen.Devices.MethodScriptDeviceCapabilities capabilities)
		: base(capabilities)
	{
		Builder.Add(new CalnoRen.ScriptLine(CalnoRen.Devices.MethodScriptDeviceCapabilities.MSCommands.BeginScript, _indentation));
		Builder.Add(new CalnoRen.ScriptLine(CalnoRen.Devices.MethodScriptDeviceCapabilities.MSCommands.DeclareVariable, Parameters.PotentialVariable, _indentation));
		// This is integer division, so PowerFreq 50 gives 20 × 3 = 60, and PowerFreq 60 gives 16 ×
		// 3 = 48. A PowerFreq of zero throws DivideByZeroException.
		int num = 1000 / CalnoRen.Method.PowerFreq * 3;
		Builder.Add(new CalnoRen.ScriptLine(CalnoRen.Devices.MethodScriptDeviceCapabilities.MSCommands.MeasureDataPoint, new string[] { string.Format(StringTable.Get(-932546859), num), Parameters.PotentialVariable, CalnoRen.Devices.MethodScriptDeviceCapabilities.GetPckChar(CalnoRen.Devices.MethodScriptDeviceCapabilities.PckIDs.POTENTIAL_WE_RE) }, _indentation));
		SendPacket(new[] { Parameters.PotentialVariable });
		Builder.Add(new CalnoRen.ScriptLine(CalnoRen.Devices.MethodScriptDeviceCapabilities.MSCommands.EndScript, _indentation));
	}
}
