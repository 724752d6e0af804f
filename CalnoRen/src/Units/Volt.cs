using System;
using CalnoRen.DataFiles;


namespace CalnoRen.Units
{
    public partial class Volt : SIPrefixUnit
    {
        /// <summary> Convert this unit into a serializable format.</summary>
        /// <remarks> Overwrites this function from <see cref="Unit"/> to add support for
        /// correct type resolution.</remarks>
        public override JsonBag ToJsonBag()
        {
            // Base fields first; the type entry below is added after them.
            JsonBag jb = base.ToJsonBag();
            // The runtime type name lets deserialization recreate a Volt, including any subclass,
            // rather than a generic unit.
            jb[VoltageKind.Type.ToString()] = this.GetType().ToString();
            return jb;
        }

        /// <summary> Format a double value using the given unit. </summary>
        /// <param name="f"> The value to format. </param>
        /// <returns> The formatted value. </returns>
        public override string Format(double f)
        {
            // Always two decimals, with no prefix or unit text, for example 1.005 gives "1.00" or
            // "1.01" depending on rounding and 12 gives "12.00".
            return string.Format("{0:0.00}", f);
        }

        /// <summary> Create a copy of this object. </summary>
        /// <returns> The cloned object. </returns>
        public override Unit Clone()
        {
            // The copy is rebuilt from the serialized bag, so it holds only what ToJsonBag writes.
            return new Volt(this.ToJsonBag());
        }

        enum VoltageKind
        {
            Type,
        }

    }
}
