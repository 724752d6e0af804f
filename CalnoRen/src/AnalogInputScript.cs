/*
 * Builds a MethodScript that reads one analog input channel once. It starts the script, declares
 * the auxiliary variable, measures one data point into it after a delay tied to the power
 * frequency, sends that variable as a packet, and ends the script. Lines are added in script
 * order, so the variable is declared before the measure and send lines use it.
 */
using System;

internal sealed class AnalogInputScript : CalnoRen.CustomMethodScript
{
    internal AnalogInputScript(CalnoRen.Devices.MethodScriptDeviceCapabilities msCaps, int channel) : base(msCaps)
    {
        Builder.Add(new CalnoRen.ScriptLine(CalnoRen.Devices.MethodScriptDeviceCapabilities.MSCommands.BeginScript, _indentation));
        Builder.Add(new CalnoRen.ScriptLine(CalnoRen.Devices.MethodScriptDeviceCapabilities.MSCommands.DeclareVariable, Parameters.AuxiliaryVariable, _indentation));
        // Integer milliseconds for three periods of PowerFreq: at 50, 1000/50=20 and 20*3=60; at
        // 60, 1000/60 truncates to 16, giving 48.
        int delay = 1000 / CalnoRen.Method.PowerFreq * 3;
        CalnoRen.Devices.MethodScriptDeviceCapabilities.PckIDs pckID;
        // Only channels 0, 1 and 2 map to a packet ID; any other channel throws before the measure
        // line is added.
        switch (channel)
        {
            case 0:
                pckID = CalnoRen.Devices.MethodScriptDeviceCapabilities.PckIDs.AIN0;
                break;

            case 1:
                pckID = CalnoRen.Devices.MethodScriptDeviceCapabilities.PckIDs.AIN1;
                break;

            case 2:
                pckID = CalnoRen.Devices.MethodScriptDeviceCapabilities.PckIDs.AIN2;
                break;

            default:
                throw new Exception(string.Format(StringTable.Get(-932547016), channel));
        }

        // The arguments are the formatted delay, the variable to fill and the packet character of
        // the chosen channel.
        Builder.Add(new CalnoRen.ScriptLine(CalnoRen.Devices.MethodScriptDeviceCapabilities.MSCommands.MeasureDataPoint, new string[] { string.Format(StringTable.Get(-932546859), delay), Parameters.AuxiliaryVariable, CalnoRen.Devices.MethodScriptDeviceCapabilities.GetPckChar(pckID) }, _indentation));
        SendPacket(new[] { Parameters.AuxiliaryVariable });
        Builder.Add(new CalnoRen.ScriptLine(CalnoRen.Devices.MethodScriptDeviceCapabilities.MSCommands.EndScript, _indentation));
    }
}
