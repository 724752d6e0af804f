/*
 * Type tags returned by the signal classes' TypeName, each with a short label in a Description
 * attribute. The first eleven members take implicit values 0 to 10. Notes, sigTimestamp and
 * undefined are fixed at 12, 13 and 100, which leaves 11 unused. Adding a member before sig3Dts
 * would shift every later implicit number.
 */
using System.ComponentModel;

namespace Nexus.Core.Signals.Types
{
    public enum SignalType
    {
        /// <summary>
        /// ToString returns the member name, e.g. "sig0D"; reading this label needs reflection on
        /// the attribute.
        /// </summary>
        [Description("0D")]
        sig0D,
        [Description("0Dt")]
        sig0Dt,
        [Description("0Dts")]
        sig0Dts,
        [Description("1D")]
        sig1D,
        [Description("1Dt")]
        sig1Dt,
        [Description("1Dts")]
        sig1Dts,
        [Description("2D")]
        sig2D,
        [Description("2Dt")]
        sig2Dt,
        [Description("2Dts")]
        sig2Dts,
        [Description("3Dt")]
        sig3Dt,
        [Description("3Dts")]
        sig3Dts,
        /// <summary>
        /// This number and the two below are explicit, so they do not depend on position the way
        /// the implicit members above do.
        /// </summary>
        [Description("Notes")]
        Notes = 12,
        [Description("Timestamp")]
        sigTimestamp = 13,
        /// <summary>
        /// None of these signal classes return this tag.
        /// </summary>
        [Description("Undefined signal")]
        undefined = 100
    }
}
