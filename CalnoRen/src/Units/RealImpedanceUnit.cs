using System;

using CalnoRen.DataFiles;

namespace CalnoRen.Units
{
    public partial class RealImpedanceUnit: SIPrefixUnit
    {
        /// <summary> Convert this unit into a serializable format.</summary>
        /// <remarks> Overwrites this function from <see cref="Unit"/> to add support for
        /// correct type resolution.</remarks>
        public override JsonBag ToJsonBag()
        {
            JsonBag jb = base.ToJsonBag();
            // Stores the concrete type name so the real impedance unit is resolved to its own
            // class on load.
            jb[RealImpedanceKind.Type.ToString()] = this.GetType().ToString();
            return jb;
        }

        /// <summary> Create a copy of this object. </summary>
        /// <returns> The cloned object. </returns>
        public override Unit Clone()
        {
            // The copy is rebuilt from the serialized bag, so it holds only what ToJsonBag writes.
            return new RealImpedanceUnit(this.ToJsonBag());
        }

        enum RealImpedanceKind
        {
            Type,
        }
    }
}
