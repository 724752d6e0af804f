using System;

using CalnoRen.DataFiles;


namespace CalnoRen.Units
{
    public partial class RealAdmittanceUnit: SIPrefixUnit
    {
        /// <summary> Convert this unit into a serializable format.</summary>
        /// <remarks> Overwrites this function from <see cref="Unit"/> to add support for
        /// correct type resolution.</remarks>
        public override JsonBag ToJsonBag()
        {
            JsonBag jb = base.ToJsonBag();
            // Stores the concrete type name so the real admittance unit is resolved to its own
            // class on load.
            jb[RealAdmittanceKind.Type.ToString()] = this.GetType().ToString();
            return jb;
        }

        /// <summary> Create a copy of this object. </summary>
        /// <returns> The cloned object. </returns>
        public override Unit Clone()
        {
            // The clone is built from the serialized bag and holds only what that bag contains.
            return new RealAdmittanceUnit(this.ToJsonBag());
        }

        enum RealAdmittanceKind
        {
            Type,
        }
    }
}
