using System;
using CalnoRen.DataFiles;

namespace CalnoRen.Units
{
    public partial class AdmittanceUnit: SIPrefixUnit
    {
        /// <summary> Convert this unit into a serializable format.</summary>
        /// <remarks> Overwrites this function from <see cref="Unit"/> to add support for
        /// correct type resolution.</remarks>
        public override JsonBag ToJsonBag()
        {
            JsonBag jb = base.ToJsonBag();
            // Records the runtime type so the admittance unit is restored as the same class when
            // read back.
            jb[AdmittanceKind.Type.ToString()] = this.GetType().ToString();
            return jb;
        }

        /// <summary> Create a copy of this object. </summary>
        /// <returns> The cloned object. </returns>
        public override Unit Clone()
        {
            // Cloning round-trips through ToJsonBag, so unserialized state is not carried over.
            return new AdmittanceUnit(this.ToJsonBag());
        }

        enum AdmittanceKind
        {
            Type,
        }
    }
}
