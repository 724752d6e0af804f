using System;

namespace CalnoRen.Units
{
    /// <summary>
    /// Represents the unit &lt;see cref="MicroAmpere"/&gt;, with characteristics of SIPrefixed units.
    /// </summary>
    public partial class MicroAmpere : AdjustedSIPrefixUnit
    {
        /// <summary>
        /// Writes the unit to a <see cref="CalnoRen.DataFiles.JsonBag"/>.
        /// </summary>
        /// <returns></returns>
        public override DataFiles.JsonBag ToJsonBag()
        {
            var result = base.ToJsonBag();

            // Stores the runtime type name so a reader of the bag can tell which unit class to
            // rebuild; this overwrites any Type entry the base wrote.
            result[nameof(Type)] = GetType().ToString();

            return result;
        }

        /// <summary>
        /// Creates a new instance of the unit that is identical to itself.
        /// </summary>
        /// <returns></returns>
        public override Unit Clone()
        {
            // The copy is made by a round trip through the bag, so only state written by ToJsonBag
            // reaches it.
            return new MicroAmpere(ToJsonBag(), null);
        }
    }
}
