using System;

namespace CalnoRen.Units
{
    /// <summary>
    /// Represents the unit <see cref="MicroCoulomb"/>, with characteristics of SIPrefixed units.
    /// </summary>
    public partial class MicroCoulomb : AdjustedSIPrefixUnit
    {
        /// <summary>
        /// Writes the unit to a <see cref="CalnoRen.DataFiles.JsonBag"/>.
        /// </summary>
        /// <returns></returns>
        public override DataFiles.JsonBag ToJsonBag()
        {
            var result = base.ToJsonBag();

            // Stores the runtime type name so the bag can be mapped back to this class when read.
            result[nameof(Type)] = GetType().ToString();

            return result;
        }

        public override string Format(double f)
        {
            // Always three decimals in the current culture, e.g. 1.23456 gives "1.235"; no prefix
            // scaling is applied here.
            return string.Format("{0:F3}", f);
        }

        /// <summary>
        /// Creates a new instance of the unit that is identical to itself.
        /// </summary>
        /// <returns></returns>
        public override Unit Clone()
        {
            // The copy is made through the bag, so it carries only what ToJsonBag writes.
            return new MicroCoulomb(ToJsonBag(), null);
        }
    }
}
