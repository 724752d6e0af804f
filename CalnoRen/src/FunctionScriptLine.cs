/*
 * Script line holding a method-script command, its indentation, and a function string stored in
 * Function.
 */
using CalnoRen.Devices;

namespace CalnoRen
{
    public class FunctionScriptLine : ScriptLine
    {
        public FunctionScriptLine(MethodScriptDeviceCapabilities.MSCommands command, string value, int indentation) : base(command, indentation)
        {
            Function = value;
        }
    }
}
