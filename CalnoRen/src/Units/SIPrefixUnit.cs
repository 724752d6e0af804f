using System;

namespace CalnoRen.Units
{
    /// <summary>
    /// A base class from which units can inherit; these units support metric prefixes like the centi in Centimetre.
    /// </summary>
    public abstract partial class SIPrefixUnit : Unit
    {
        /// <summary>
        /// Adds the prefixs.
        /// </summary>
        protected virtual void InitPrefixes()
        {
            // Added in ascending order of factor, from pico to giga, so a list index follows the
            // size of the prefix.
            Prefixes.Add(new Prefix(1e-12, "p"));
            Prefixes.Add(new Prefix(1e-09, "n"));
            Prefixes.Add(new Prefix(1e-06, "µ"));
            Prefixes.Add(new Prefix(1e-03, "m"));
            Prefixes.Add(new Prefix(1e+00, ""));
            Prefixes.Add(new Prefix(1e+03, "k"));
            Prefixes.Add(new Prefix(1e+06, "M"));
            Prefixes.Add(new Prefix(1e+09, "G"));
            // The default is the unprefixed unit (1e+00), the fifth entry.
            DefaultPrefix = Prefixes[4];
        }

        /// <summary>
        /// Writes the unit to a <see cref="CalnoRen.DataFiles.JsonBag"/>.
        /// </summary>
        /// <returns></returns>
        public override DataFiles.JsonBag ToJsonBag()
        {
            var result = base.ToJsonBag();

            // Stores the runtime type name so derived classes are saved with their own type.
            result[nameof(Type)] = GetType().ToString();

            return result;
        }
    }
}
