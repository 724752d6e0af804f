using System;
using CalnoRen.DataFiles;

namespace CalnoRen.Units
{
    public partial class ImpedanceUnit: SIPrefixUnit
    {

        /// <summary> Format a double value using the given unit. </summary>
        /// <param name="value"> The value to format. </param>
        /// <returns> The formatted value. </returns>
        public override string Format(double value)
        {
            // Values above 1000 in magnitude use scientific notation, for example 12345 gives
            // "1.2E+4".
            if (Math.Abs(value) > 1000)
            {
                return string.Format("{0:0.0E+0}", value);
            }
            else if (Math.Abs(value) < 0.01)
            {
                // Values below 0.01 in magnitude, zero included, also use scientific notation, for
                // example 0.005 gives "5.0E-3".
                return string.Format("{0:0.0E+0}", value);
            }
            else
            {
                // Between these bounds there is one to five decimals, for example 12.3456789 gives
                // "12.34568".
                return string.Format("{0:0.0####}", value);
            }
        }

        /// <summary> Convert this unit into a serializable format.</summary>
        /// <remarks> Overwrites this function from <see cref="Unit"/> to add support for
        /// correct type resolution.</remarks>
        public override JsonBag ToJsonBag()
        {
            JsonBag jb = base.ToJsonBag();
            // Stores the concrete type name so the impedance unit is resolved to its own class on
            // load.
            jb[ImpedanceKind.Type.ToString()] = this.GetType().ToString();
            return jb;
        }

        /// <summary> Create a copy of this object. </summary>
        /// <returns> The cloned object. </returns>
        public override Unit Clone()
        {
            // Cloning round-trips through ToJsonBag, so unserialized state is not carried over.
            return new ImpedanceUnit(this.ToJsonBag());
        }

        enum ImpedanceKind
        {
            Type,
        }
    }
}
