using System;

using CalnoRen.DataFiles;

namespace CalnoRen.Units
{
    /// <summary> 
    /// Voltage unit for auxiliary input.
    /// </summary>
    public partial class VauxV: FixedUnit
    {
        /// <summary> Convert this unit into a serializable format.</summary>
        /// <remarks> Overwrites this function from <see cref="Unit"/> to add support for
        /// correct type resolution.</remarks>
        public override JsonBag ToJsonBag()
        {
            // The base bag is built first so the type entry is added on top of the unit's own
            // fields.
            JsonBag jb = base.ToJsonBag();
            // Stores the runtime type name so a reader can rebuild a VauxV rather than a plain
            // unit.
            jb[AuxVoltageKind.Type.ToString()] = this.GetType().ToString();
            return jb;
        }

        /// <summary> Create a copy of this object. </summary>
        /// <returns> The cloned object. </returns>
        public override Unit Clone()
        {
            // Cloning goes through the serialized form, so any field not written by ToJsonBag is
            // lost in the copy.
            return new VauxV(this.ToJsonBag());
        }

        enum AuxVoltageKind
        {
            Type,
        }
    }
}
