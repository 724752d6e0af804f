/*
 * Emits a script that declares one variable, measures one bipot-current data point into it, sends
 * it as a packet and ends.
 */
using CalnoRen;
using CalnoRen.Devices;
using static CalnoRen.Devices.MethodScriptDeviceCapabilities;

internal sealed class BipotCurrentScript : CustomMethodScript
{
    internal BipotCurrentScript(MethodScriptDeviceCapabilities caps) : base(caps)
    {
        Builder.Add(new ScriptLine(MSCommands.BeginScript, _indentation));

        Builder.Add(new ScriptLine(MSCommands.DeclareVariable, Parameters.BipotCurrentVarialble, _indentation));
        // Integer division, then times three: a PowerFreq of 50 gives 20 * 3 = 60, and 60 gives 16
        // * 3 = 48.
        int timeout = (1000 / Method.PowerFreq) * 3;
        Builder.Add(new ScriptLine(MSCommands.MeasureDataPoint, new[] { timeout.ToString(), Parameters.BipotCurrentVarialble, MethodScriptDeviceCapabilities.GetPckChar(MethodScriptDeviceCapabilities.PckIDs.CURRENT_BIPOT) }, _indentation));
        SendPacket(new[] { Parameters.BipotCurrentVarialble });


        Builder.Add(new ScriptLine(MSCommands.EndScript, _indentation));
    }
}
