using System.Linq;
using CalnoRen;
using CalnoRen.Devices;

/// <summary>
/// Allows setting a dc current range and optionally a minimal potential range.
/// The minimal potential range is a current compensation feature that is active from the start of the script (no measuring required).
/// </summary>
internal sealed class RangeConfigScript : CustomMethodScript
{
	internal RangeConfigScript(MethodScriptDeviceCapabilities deviceCaps, MethodScript.PGStatModes mode, CurrentRange current, PotentialRange potentialRange = null)
		: base(deviceCaps)
	{
		// Every line is placed between the begin and end script lines, so the range settings form
		// one script body.
		Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.BeginScript, _indentation));

		//Current range & measure mode
		if (mode != MethodScript.PGStatModes.GalvanoStatic)
        {
			// The current range line comes before the optional potential range line.
			Builder.Add(RangeScriptLines.CreateRangeLine(current, deviceCaps, _indentation, MethodScriptDeviceCapabilities.PckIDs.CURRENT));

            //Potential range/current compensation
			if (potentialRange != null)
				Builder.Add(RangeScriptLines.CreateRangeLine(potentialRange, deviceCaps, _indentation, MethodScriptDeviceCapabilities.PckIDs.POTENTIAL_WE_RE));
		}
        else
        {
			// In galvanostatic mode the range applies to the applied current instead of the
			// measured current.
			Builder.Add(RangeScriptLines.CreateRangeLine(current, deviceCaps, _indentation, MethodScriptDeviceCapabilities.PckIDs.APPLIED_CURRENT));

			// Here the potential range is added even when it was left at its default of null.
			Builder.Add(RangeScriptLines.CreateRangeLine(potentialRange, deviceCaps, _indentation, MethodScriptDeviceCapabilities.PckIDs.POTENTIAL_WE_RE));
        }

		Builder.Add(new ScriptLine(MethodScriptDeviceCapabilities.MSCommands.EndScript, _indentation));
	}
}
