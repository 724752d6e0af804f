/*
 * Holds a script line whose command text is stored apart from its single argument, which the base
 * receives as a one-element array.
 */
using CalnoRen.Devices;
using System;

namespace CalnoRen
{
    public class CustomScriptLine : ScriptLine
    {
        private readonly string custom_command;

        public CustomScriptLine(string command, String arg, int indentation)
             : base(new string[] { arg }, indentation)
        {
            custom_command = command;
        }

        public String CustomCommand { get { return custom_command; } }
    }
}
