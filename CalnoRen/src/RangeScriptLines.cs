/*
 * Turns current and potential ranges into SetRange and SetAutoRanging script lines for a given
 * packet id. Range objects become device input values through the capabilities' RangeToInputRange
 * and MethodScript.ConvertValue, so one range can yield different numbers on different devices.
 * Each builder comes as a pair, with and without an indentation argument. The public autoranging
 * builders return two lines: a SetRange for the start range, then a SetAutoRanging with the
 * minimum and maximum. Ranging objects and single ranges are unpacked into these same min, max and
 * start builders.
 */
using CalnoRen;
using CalnoRen.Devices;
using System.Collections.Generic;
using static CalnoRen.Devices.MethodScriptDeviceCapabilities;

internal static class RangeScriptLines
{
    #region Set range

    internal static ScriptLine CreateRangeLine(CurrentRange range, MethodScriptDeviceCapabilities caps, MethodScriptDeviceCapabilities.PckIDs channel)
    {

        // The channel is written as GetPckChar of the packet id, followed by the device-specific range
        // value.
        var sl = new ScriptLine(MSCommands.SetRange, new[] { MethodScriptDeviceCapabilities.GetPckChar(channel), ConvertRangeToInput(range, caps) });
        return sl;
    }

    /// <summary>
    /// Same as the overload above but passes the caller's indentation to ScriptLine; PGStatScript
    /// uses this form with its own _indentation.
    /// </summary>
    internal static ScriptLine CreateRangeLine(CurrentRange range, MethodScriptDeviceCapabilities caps, int indentation, MethodScriptDeviceCapabilities.PckIDs channel)
    {
        var sl = new ScriptLine(MSCommands.SetRange, new[] { MethodScriptDeviceCapabilities.GetPckChar(channel), ConvertRangeToInput(range, caps) }, indentation);
        return sl;
    }

    /// <summary>
    /// The range string is written as is, with no conversion through the device capabilities, so it
    /// must already be in device input form.
    /// </summary>
    internal static ScriptLine CreateRangeLine(string range, MethodScriptDeviceCapabilities.PckIDs channel)
    {

        var sl = new ScriptLine(MSCommands.SetRange, new[] { MethodScriptDeviceCapabilities.GetPckChar(channel), range });
        return sl;
    }

    /// <summary>
    /// Indented form of the raw-string SetRange line.
    /// </summary>
    internal static ScriptLine CreateRangeLine(string range, int indentation, MethodScriptDeviceCapabilities.PckIDs channel)
    {
        var sl = new ScriptLine(MSCommands.SetRange, new[] { MethodScriptDeviceCapabilities.GetPckChar(channel), range }, indentation);
        return sl;
    }

    #endregion

    #region Set auto ranging

    /// <summary>
    /// Writes one SetAutoRanging line with the packet id char, the converted minimum and the
    /// converted maximum, in that order. It is private, so outside code reaches it only through the
    /// public pairs below.
    /// </summary>
    private static ScriptLine CreateAutoRangingLines(CurrentRange min, CurrentRange max, MethodScriptDeviceCapabilities caps, MethodScriptDeviceCapabilities.PckIDs channel)
    {
        var sl = new ScriptLine(MSCommands.SetAutoRanging, new[] { MethodScriptDeviceCapabilities.GetPckChar(channel), ConvertRangeToInput(min, caps), ConvertRangeToInput(max, caps) });
        return sl;
    }

    /// <summary>
    /// Indented form of the current SetAutoRanging line.
    /// </summary>
    private static ScriptLine CreateAutoRangingLines(CurrentRange min, CurrentRange max, MethodScriptDeviceCapabilities caps, int indentation, MethodScriptDeviceCapabilities.PckIDs channel)
    {
        var sl = new ScriptLine(MSCommands.SetAutoRanging, new[] { MethodScriptDeviceCapabilities.GetPckChar(channel), ConvertRangeToInput(min, caps), ConvertRangeToInput(max, caps) }, indentation);
        return sl;
    }

    internal static IEnumerable<ScriptLine> CreateAutoRangingLines(CurrentRange min, CurrentRange max, CurrentRange start, MethodScriptDeviceCapabilities caps, MethodScriptDeviceCapabilities.PckIDs channel)
    {
        // Slot 0 holds the SetRange for the start range and slot 1 the SetAutoRanging limits, and
        // callers receive that order. The array itself is returned, so both lines are already
        // built when the call returns rather than on enumeration.
        ScriptLine[] scrL = new ScriptLine[2];
        IEnumerable<ScriptLine> listscr = scrL; //implentation of IEnumerable interface
        scrL[0] = CreateRangeLine(start, caps, channel);
        scrL[1] = CreateAutoRangingLines(min, max, caps, channel);
        return listscr;
    }

    /// <summary>
    /// Indented variant; both lines receive the same indentation.
    /// </summary>
    internal static IEnumerable<ScriptLine> CreateAutoRangingLines(CurrentRange min, CurrentRange max, CurrentRange start, MethodScriptDeviceCapabilities caps, int indentation, MethodScriptDeviceCapabilities.PckIDs channel)
    {
        ScriptLine[] scrL = new ScriptLine[2];
        IEnumerable<ScriptLine> listscr = scrL; //implentation of IEnumerable interface
        scrL[0] = CreateRangeLine(start, caps, indentation, channel);
        scrL[1] = CreateAutoRangingLines(min, max, caps, indentation, channel);
        return listscr;
    }

    /// <summary>
    /// The start range is given as a raw string and written unconverted, while min and max still go
    /// through the device conversion.
    /// </summary>
    internal static IEnumerable<ScriptLine> CreateAutoRangingLines(CurrentRange min, CurrentRange max, string start, MethodScriptDeviceCapabilities caps, MethodScriptDeviceCapabilities.PckIDs channel)
    {
        ScriptLine[] scrL = new ScriptLine[2];
        IEnumerable<ScriptLine> listscr = scrL; //implentation of IEnumerable interface
        scrL[0] = CreateRangeLine(start, channel);
        scrL[1] = CreateAutoRangingLines(min, max, caps, channel);
        return listscr;
    }

    /// <summary>
    /// Indented form of the raw-start current pair.
    /// </summary>
    internal static IEnumerable<ScriptLine> CreateAutoRangingLines(CurrentRange min, CurrentRange max, string start, MethodScriptDeviceCapabilities caps, int indentation, MethodScriptDeviceCapabilities.PckIDs channel)
    {
        ScriptLine[] scrL = new ScriptLine[2];
        IEnumerable<ScriptLine> listscr = scrL; //implentation of IEnumerable interface
        scrL[0] = CreateRangeLine(start, indentation, channel);
        scrL[1] = CreateAutoRangingLines(min, max, caps, indentation, channel);
        return listscr;
    }

    /// <summary>
    /// Unpacks a Ranging object into its minimum, maximum and start current ranges; a null range
    /// throws NullReferenceException on the first property read.
    /// </summary>
    internal static IEnumerable<ScriptLine> CreateAutoRangingLines(Ranging range, MethodScriptDeviceCapabilities caps, MethodScriptDeviceCapabilities.PckIDs channel)
    {
        var scriptLin = CreateAutoRangingLines(range.MinimumCurrentRange, range.MaximumCurrentRange, range.StartCurrentRange, caps, channel);
        return scriptLin;
    }

    /// <summary>
    /// Indented form of the Ranging unpacking, with the same property order.
    /// </summary>
    internal static IEnumerable<ScriptLine> CreateAutoRangingLines(Ranging range, MethodScriptDeviceCapabilities caps, int indentation, MethodScriptDeviceCapabilities.PckIDs channel)
    {
        var scriptLin = CreateAutoRangingLines(range.MinimumCurrentRange, range.MaximumCurrentRange, range.StartCurrentRange, caps, indentation, channel);
        return scriptLin;
    }
    /// <summary>
    /// Passes the one range as minimum, maximum and start, so autoranging is confined to that
    /// range; a range R gives SetRange R, then SetAutoRanging R R.
    /// </summary>
    internal static IEnumerable<ScriptLine> CreateAutoRangingLines(CurrentRange range, MethodScriptDeviceCapabilities caps, MethodScriptDeviceCapabilities.PckIDs channel)
    {
        var scriptLin = CreateAutoRangingLines(range, range, range, caps, channel);
        return scriptLin;
    }
    /// <summary>
    /// Indented form of the single-range pin for current.
    /// </summary>
    internal static IEnumerable<ScriptLine> CreateAutoRangingLines(CurrentRange range, MethodScriptDeviceCapabilities caps, int indentation, MethodScriptDeviceCapabilities.PckIDs channel)
    {
        var scriptLin = CreateAutoRangingLines(range, range, range, caps, indentation, channel);
        return scriptLin;
    }
    #endregion

    #region Set range potential

    /// <summary>
    /// Potential counterpart of the current SetRange line; the range is converted by the
    /// PotentialRange overload of ConvertRangeToInput.
    /// </summary>
    internal static ScriptLine CreateRangeLine(PotentialRange range, MethodScriptDeviceCapabilities caps, MethodScriptDeviceCapabilities.PckIDs channel)
    {

        var sl = new ScriptLine(MSCommands.SetRange, new[] { MethodScriptDeviceCapabilities.GetPckChar(channel), ConvertRangeToInput(range, caps) });
        return sl;
    }

    /// <summary>
    /// Indented form; PGStatScript uses it for the POTENTIAL_WE_RE range in galvanostatic mode.
    /// </summary>
    internal static ScriptLine CreateRangeLine(PotentialRange range, MethodScriptDeviceCapabilities caps, int indentation, MethodScriptDeviceCapabilities.PckIDs channel)
    {
        var sl = new ScriptLine(MSCommands.SetRange, new[] { MethodScriptDeviceCapabilities.GetPckChar(channel), ConvertRangeToInput(range, caps) }, indentation);
        return sl;
    }

    #endregion

    #region Set auto ranging potential

    /// <summary>
    /// Potential SetAutoRanging line: packet id char, converted minimum, converted maximum.
    /// </summary>
    private static ScriptLine CreateAutoRangingLines(PotentialRange min, PotentialRange max, MethodScriptDeviceCapabilities caps, MethodScriptDeviceCapabilities.PckIDs channel)
    {
        var sl = new ScriptLine(MSCommands.SetAutoRanging, new[] { MethodScriptDeviceCapabilities.GetPckChar(channel), ConvertRangeToInput(min, caps), ConvertRangeToInput(max, caps) });
        return sl;
    }

    private static ScriptLine CreateAutoRangingLines(PotentialRange min, PotentialRange max, MethodScriptDeviceCapabilities caps, int indentation, MethodScriptDeviceCapabilities.PckIDs channel)
    {
        var sl = new ScriptLine(MSCommands.SetAutoRanging, new[] { MethodScriptDeviceCapabilities.GetPckChar(channel), ConvertRangeToInput(min, caps), ConvertRangeToInput(max, caps) }, indentation);
        return sl;
    }

    /// <summary>
    /// Potential version of the two-line pair: start range first, autoranging limits second.
    /// </summary>
    internal static IEnumerable<ScriptLine> CreateAutoRangingLines(PotentialRange min, PotentialRange max, PotentialRange start, MethodScriptDeviceCapabilities caps, MethodScriptDeviceCapabilities.PckIDs channel)
    {
        ScriptLine[] scrL = new ScriptLine[2];
        IEnumerable<ScriptLine> listscr = scrL; //implentation of IEnumerable interface
        scrL[0] = CreateRangeLine(start, caps, channel);
        scrL[1] = CreateAutoRangingLines(min, max, caps, channel);
        return listscr;
    }

    /// <summary>
    /// Indented potential pair; both lines share the indentation.
    /// </summary>
    internal static IEnumerable<ScriptLine> CreateAutoRangingLines(PotentialRange min, PotentialRange max, PotentialRange start, MethodScriptDeviceCapabilities caps, int indentation, MethodScriptDeviceCapabilities.PckIDs channel)
    {
        ScriptLine[] scrL = new ScriptLine[2];
        IEnumerable<ScriptLine> listscr = scrL; //implentation of IEnumerable interface
        scrL[0] = CreateRangeLine(start, caps, indentation, channel);
        scrL[1] = CreateAutoRangingLines(min, max, caps, indentation, channel);
        return listscr;
    }

    /// <summary>
    /// Raw start string written unconverted, with the potential limits converted through the
    /// device.
    /// </summary>
    internal static IEnumerable<ScriptLine> CreateAutoRangingLines(PotentialRange min, PotentialRange max, string start, MethodScriptDeviceCapabilities caps, MethodScriptDeviceCapabilities.PckIDs channel)
    {
        ScriptLine[] scrL = new ScriptLine[2];
        IEnumerable<ScriptLine> listscr = scrL; //implentation of IEnumerable interface
        scrL[0] = CreateRangeLine(start, channel);
        scrL[1] = CreateAutoRangingLines(min, max, caps, channel);
        return listscr;
    }

    /// <summary>
    /// Indented form of the raw-start potential pair.
    /// </summary>
    internal static IEnumerable<ScriptLine> CreateAutoRangingLines(PotentialRange min, PotentialRange max, string start, MethodScriptDeviceCapabilities caps, int indentation, MethodScriptDeviceCapabilities.PckIDs channel)
    {
        ScriptLine[] scrL = new ScriptLine[2];
        IEnumerable<ScriptLine> listscr = scrL; //implentation of IEnumerable interface
        scrL[0] = CreateRangeLine(start, indentation, channel);
        scrL[1] = CreateAutoRangingLines(min, max, caps, indentation, channel);
        return listscr;
    }

    /// <summary>
    /// Reads the minimum, maximum and start potential ranges of a RangingPotential and forwards
    /// them unchanged.
    /// </summary>
    internal static IEnumerable<ScriptLine> CreateAutoRangingLines(RangingPotential range, MethodScriptDeviceCapabilities caps, MethodScriptDeviceCapabilities.PckIDs channel)
    {

        var scriptLin = CreateAutoRangingLines(range.MinimumPotentialRange, range.MaximumPotentialRange, range.StartPotentialRange, caps, channel);
        return scriptLin;
    }

    internal static IEnumerable<ScriptLine> CreateAutoRangingLines(RangingPotential range, MethodScriptDeviceCapabilities caps, int indentation, MethodScriptDeviceCapabilities.PckIDs channel)
    {

        var scriptLin = CreateAutoRangingLines(range.MinimumPotentialRange, range.MaximumPotentialRange, range.StartPotentialRange, caps, indentation, channel);
        return scriptLin;
    }

    /// <summary>
    /// A single potential range used as minimum, maximum and start pins autoranging to that range.
    /// </summary>
    internal static IEnumerable<ScriptLine> CreateAutoRangingLines(PotentialRange range, MethodScriptDeviceCapabilities caps, MethodScriptDeviceCapabilities.PckIDs channel)
    {
        var scriptLin = CreateAutoRangingLines(range, range, range, caps, channel);
        return scriptLin;
    }

    /// <summary>
    /// Indented form of the single-range pin for potential.
    /// </summary>
    internal static IEnumerable<ScriptLine> CreateAutoRangingLines(PotentialRange range, MethodScriptDeviceCapabilities caps, int indentation, MethodScriptDeviceCapabilities.PckIDs channel)
    {
        var scriptLin = CreateAutoRangingLines(range, range, range, caps, indentation, channel);
        return scriptLin;
    }
    #endregion

    #region Conversions
    /// <summary>
    /// Maps the range to the device's input value with RangeToInputRange, then formats it with
    /// ConvertValue and second argument 0, as PGStatScript also does for bandwidth and potential
    /// values.
    /// </summary>
    internal static string ConvertRangeToInput(CurrentRange range, MethodScriptDeviceCapabilities caps)
    {
        var scrL = MethodScript.ConvertValue(caps.RangeToInputRange(range), 0);
        return scrL;
    }

    /// <summary>
    /// Same conversion for potential ranges; the device capabilities decide the numeric input, so
    /// one PotentialRange may be written differently on different devices.
    /// </summary>
    internal static string ConvertRangeToInput(PotentialRange range, MethodScriptDeviceCapabilities caps)
    {
        var scrP = MethodScript.ConvertValue(caps.RangeToInputRange(range), 0);
        return scrP;
    }
    #endregion
}
