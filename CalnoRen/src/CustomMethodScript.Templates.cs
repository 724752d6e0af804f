/*
 * Builds small MethodScript programs by appending ScriptLine entries to the inherited Builder,
 * each wrapped between BeginScript and EndScript lines. One template opens and closes a file, and
 * one streams text lines into a file as SendString commands. Two declare variables, take
 * measurements tagged with packet identifiers and send them back with SendPacket. Every line is
 * added at the inherited _indentation, and the lines keep the order in which they are appended.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using CalnoRen;
using CalnoRen.Devices;

using static CalnoRen.Devices.MethodScriptDeviceCapabilities;

internal sealed class FileWriteScript : CustomMethodScript
{
    internal FileWriteScript(MethodScriptDeviceCapabilities device, string filename) : base(device)
    {
        Builder.Add(new ScriptLine(MSCommands.BeginScript, _indentation));
        // The file name is wrapped in double quotes and opened with mode argument 0, then closed
        // straight away with nothing written in between.
        Builder.Add(new ScriptLine(MSCommands.FileOpen, new string[] { "\"" + filename + "\"", 0.ToString() }, _indentation));
        Builder.Add(new ScriptLine(MSCommands.FileClose, _indentation));
        Builder.Add(new ScriptLine(MSCommands.EndScript, _indentation));
    }
}

internal sealed class SendStringsScript : CustomMethodScript
{
    internal SendStringsScript(MethodScriptDeviceCapabilities device, string filename, List<string> lines) : base(device)
    {
        Builder.Add(new ScriptLine(MSCommands.BeginScript, _indentation));
        // Here the file is opened with mode argument 1, and FileSetMode 2 is issued before any
        // text is sent.
        Builder.Add(new ScriptLine(MSCommands.FileOpen, new string[] { "\"" + filename + "\"", 1.ToString() }, _indentation));
        Builder.Add(new ScriptLine(MSCommands.FileSetMode, 2.ToString(), _indentation));

        foreach (string line in lines)
        {
            // Lines of 1 to 99 characters become one quoted SendString, and empty lines produce no
            // command at all.
            if (line.Length > 0 && line.Length < 100)
            {
                Builder.Add(new ScriptLine(MSCommands.SendString, RemoveControlCharacters("\"" + line + "\""), _indentation));
                continue;
            }

            if (line.Length >= 100)
            {
                // Longer lines are split by a regular expression and sent as several commands: the
                // first piece opens with a plain quote, and each later piece gets a different
                // prefix from the string table.
                var parts = new List<string>(Regex.Split(line, StringTable.Get(-932547687), RegexOptions.Singleline));
                int index = 0;
                Builder.Add(new ScriptLine(MSCommands.SendString, RemoveControlCharacters("\"" + parts[index++] + "\""), _indentation));
                while (index < parts.Count)
                {
                    Builder.Add(new ScriptLine(MSCommands.SendString, RemoveControlCharacters(StringTable.Get(-932547699) + parts[index++] + "\""), _indentation));
                }
            }
        }

        Builder.Add(new ScriptLine(MSCommands.FileClose, _indentation));
        Builder.Add(new ScriptLine(MSCommands.EndScript, _indentation));
    }

    /// <summary>
    /// Drops every character for which char.IsControl is true, such as tabs and line breaks, so a
    /// quoted line "a\tb" is sent as "ab". Quotes and other printable text pass through.
    /// </summary>
    private string RemoveControlCharacters(string text)
    {
        if (text == null)
            return null;

        var builder = new StringBuilder();
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            if (!char.IsControl(c))
                builder.Append(c);
        }
        return builder.ToString();
    }
}

internal sealed class PotentialMeasureScript : CustomMethodScript
{
    internal PotentialMeasureScript(MethodScriptDeviceCapabilities device, PckIDs packetId) : base(device)
    {
        Builder.Add(new ScriptLine(MSCommands.BeginScript, _indentation));

        Builder.Add(new ScriptLine(MSCommands.DeclareVariable, Parameters.PotentialVariable, _indentation));
        // Integer division: a PowerFreq of 50 gives 100 and 60 gives 83 because the fraction is
        // dropped. The result is formatted into the first argument of the measurement.
        int samplingTime = 5000 / Method.PowerFreq;
        Builder.Add(new ScriptLine(MSCommands.MeasureDataPoint, new string[] { string.Format(StringTable.Get(-932546859), samplingTime), Parameters.PotentialVariable, MethodScriptDeviceCapabilities.GetPckChar(packetId) }, _indentation));

        SendPacket(new string[] { Parameters.PotentialVariable });

        Builder.Add(new ScriptLine(MSCommands.EndScript, _indentation));
    }
}

internal sealed class MeasurementScript : CustomMethodScript
{
    internal MeasurementScript(MethodScriptDeviceCapabilities device, bool measureCurrent, MethodScript.PGStatModes mode, bool measureBipot = false, bool measureAuxiliary = false) : base(device)
    {
        // The variables are ordered potential, current, bipot current, auxiliary, and entries that
        // are not requested are left out. The fixed indexes used below rely on this order.
        var variables = new List<string> { Parameters.PotentialVariable };
        if (measureCurrent)
            variables.Add(Parameters.CurrentVariable);
        // The bipot variable is added only when current is also measured, so measureBipot on its
        // own has no effect.
        if (measureCurrent & measureBipot)
            variables.Add(Parameters.BipotCurrentVarialble);
        if (measureAuxiliary)
            variables.Add(Parameters.AuxiliaryVariable);

        Builder.Add(new ScriptLine(MSCommands.BeginScript, _indentation));

        DeclareVariables(variables.ToArray());

        if (measureCurrent & measureBipot)
            Builder.Add(new ScriptLine(MSCommands.MeasureDataPoint, new string[] { StringTable.Get(-932547954), variables[2], MethodScriptDeviceCapabilities.GetPckChar(PckIDs.CURRENT_BIPOT) }, _indentation));

        if (measureAuxiliary)
            Builder.Add(new ScriptLine(MSCommands.MeasureDataPoint, new string[] { StringTable.Get(-932547954), Parameters.AuxiliaryVariable, MethodScriptDeviceCapabilities.GetPckChar(PckIDs.AIN0) }, _indentation));

        // Measurements are emitted bipot, auxiliary, potential, current, while SendPacket below
        // sends the variables in declaration order.
        Builder.Add(new ScriptLine(MSCommands.MeasureDataPoint, new string[] { StringTable.Get(-932547954), variables[0], MethodScriptDeviceCapabilities.GetPckChar(PckIDs.POTENTIAL_WE_RE) }, _indentation));

        if (measureCurrent)
            Builder.Add(new ScriptLine(MSCommands.MeasureDataPoint, new string[] { StringTable.Get(-932547954), variables[1], MethodScriptDeviceCapabilities.GetPckChar(PckIDs.CURRENT) }, _indentation));

        SendPacket(variables.ToArray());

        Builder.Add(new ScriptLine(MSCommands.EndScript, _indentation));
    }
}
