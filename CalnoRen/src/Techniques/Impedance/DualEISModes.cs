using System;

namespace CalnoRen.Techniques.Impedance
{
    /// <summary>
    /// Enumeration that contains the different DualEIS modes. Can be combined as a bitwise combination.
    /// </summary>
    [Flags]
    public enum DualEISModes
    {
        /// <summary>
        /// Values are powers of two so modes can be combined with bitwise OR, e.g. 1 | 4 = 5.
        /// </summary>
        Bipot = 1,
        ReferenceVersusSense2 = 2,
        SenseWorkingElectrodeVsSense2 = 4
    }
}
