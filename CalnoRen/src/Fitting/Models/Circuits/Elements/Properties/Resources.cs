/*
 * Gives each circuit element a display name and a one-letter symbol through read-only static
 * properties, each returning a fixed literal; the global Resources class forwards its element
 * members here, so both routes yield the same text.
 */
namespace CalnoRen.Fitting.Models.Circuits.Elements.Properties
{
    /// <summary>
    /// Names and symbols of the circuit elements (the resource file is not in the tree).
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// These are properties rather than constants, so callers read the value at run time
        /// instead of having the text copied into their own compiled code.
        /// </summary>
        internal static string Resistance => "Resistance";
        internal static string ResistanceSym => "R";
        internal static string Capacitance => "Capacitance";
        internal static string CapacitanceSym => "C";
        internal static string Inductance => "Inductance";
        internal static string InductanceSym => "L";
        internal static string CPE => "Constant Phase Element";
        internal static string CPESym => "Q";
        internal static string Warburg => "Warburg";
        internal static string WarburgSym => "W";
        internal static string WarburgO => "Warburg Open";
        /// <summary>
        /// Each letter pairs with its name only through these lines, for example WarburgO with "T"
        /// and WarburgS with "O".
        /// </summary>
        internal static string WarburgOSym => "T";
        internal static string WarburgS => "Warburg Short";
        internal static string WarburgSSym => "O";
        internal static string Gerischer => "Gerischer";
        internal static string GerischerSym => "G";
        internal static string BisquertO => "Bisquert Open";
        internal static string BisquertOSym => "M";
        internal static string BisquertS => "Bisquert Short";
        internal static string BisquertSSym => "N";
    }
}
