using System;
using CalnoRen.DataFiles;

namespace CalnoRen.Units
{
    /// <summary>
    /// Fahrads for imaginary impedances.
    /// </summary>
    public partial class FahradImaginary : SIPrefixUnit
    {
        /// <summary>
        /// Initializes the prefixes for this unit type.
        /// </summary>
        protected override void InitPrefixes()
        {
            // Prefixes are listed in ascending factor order. The unprefixed factor 1 has an empty
            // symbol.
            Prefixes.Add(new Prefix(1e-15, "fΩ"));
            Prefixes.Add(new Prefix(1e-12, "pΩ"));
            Prefixes.Add(new Prefix(1e-9, "nΩ"));
            Prefixes.Add(new Prefix(1e-6, "µΩ"));
            Prefixes.Add(new Prefix(1e-3, "mΩ"));
            Prefixes.Add(new Prefix(1d, string.Empty));
            Prefixes.Add(new Prefix(1e3, "kΩ"));
            Prefixes.Add(new Prefix(1e6, "MΩ"));
            Prefixes.Add(new Prefix(1e9, "GΩ"));
            // Index 0 is the 1e-15 entry, so the default is the smallest prefix.
            DefaultPrefix = Prefixes[0];
        }

        private enum ImaginaryUnitKey
        {
            Type
        }

        /// <summary>
        /// Converts the current Fahrad instance into a json object.
        /// </summary>
        public override JsonBag ToJsonBag()
        {
            JsonBag bag = base.ToJsonBag();
            // Stores the runtime type's full name under the key "Type".
            bag[Enum.GetName(typeof(ImaginaryUnitKey), ImaginaryUnitKey.Type)] = this.GetType().ToString();
            return bag;
        }

        /// <summary>
        /// Formats the value including the Fahrad symbol and proper prefix.
        /// </summary>
        public override string Format(double f)
        {
            // "R" gives a round-trippable string with full double precision.
            return string.Format("{0:R}Ω", f);
        }

        /// <summary>
        /// Creates a clone of the unit
        /// </summary>
        public override Unit Clone()
        {
            // Clones by a JSON round trip with a null core version, so only serialized state is
            // copied.
            Unit u = new FahradImaginary(this.ToJsonBag(), null);
            return u;
        }
    }
}
